// Stand-in for the engine's UI: UnityEngine.UI (Button, Image, Text, InputField), Canvas, CanvasGroup, TextAnchor and UnityEngine.Events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        private static readonly Material DefaultMaterial = new("Default UI Material");
        private Material _material;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Material material { get => _material ?? DefaultMaterial; set => _material = value; }
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick { get; set; } = new();
        public bool interactable { get; set; } = true;
        public Image image => GetComponent<Image>();
    }

    public class Text : Behaviour
    {
        private string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public Color color { get; set; } = new(0.196f, 0.196f, 0.196f, 1f);
    }

    public class InputField : Behaviour
    {
        private string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<in T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new();

        public void RemoveAllListeners() => listeners.Clear();

        internal void Run(Action<Delegate> call)
        {
            foreach (var listener in listeners.ToList())
            {
                try
                {
                    call(listener);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // A copy for Instantiate: listeners on objects inside the copied hierarchy point at their copies.
        internal UnityEventBase CloneWith(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy!.listeners = listeners.Select(d => d.Target is Object o && remap(o) is var t && !ReferenceEquals(t, o)
                ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => Run(d => ((UnityAction)d)());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) => Run(d => ((UnityAction<T0>)d)(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    internal static class Placeholder { }
}
