// Stand-in for the engine: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    private string _name = "";
    internal bool destroyed;
    internal bool doomed; // Destroy() was called; the object goes at the end of the frame

    public virtual string name { get => _name; set => _name = value; }

    internal static bool Alive(Object o) => o is not null && !o.destroyed;

    public static bool operator ==(Object a, Object b)
    {
        bool la = Alive(a), lb = Alive(b);
        return la && lb ? ReferenceEquals(a, b) : la == lb;
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => Alive(o);
    public override bool Equals(object other) => other is null ? !Alive(this) : ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => name + " (" + GetType().FullName + ")";

    public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, false);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, true);

    public static void Destroy(Object obj)
    {
        if (!Alive(obj) || obj.doomed) return;
        obj.doomed = true;
        Engine.DestroyQueue.Add(obj);
    }

    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        if (go is null) return;
        if (go.transform.parent is not null)
        {
            Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            return;
        }
        go.kept = true;
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
        var found = new List<T>();
        foreach (var go in Engine.SceneObjects())
        {
            if (!go.activeInHierarchy) continue;
            if (go is T g) found.Add(g);
            foreach (var c in go.components)
                if (c is T t && Alive(c)) found.Add(t);
        }
        return found.ToArray();
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal bool kept, prefabRoot;
    internal bool active = true;

    public string tag { get; set; } = "Untagged";
    public int layer { get; set; }

    public GameObject() : this("New Game Object") { }

    public GameObject(string name)
    {
        this.name = name;
        Attach(new RectTransform());
        Engine.All.Add(this);
    }

    public Transform transform => (Transform)components[0];
    public GameObject gameObject => this;
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
    internal GameObject Root => transform.parent is null ? this : transform.parent.gameObject.Root;
    internal bool IsPrefab => Root.prefabRoot;

    public void SetActive(bool value)
    {
        if (destroyed || active == value) return;
        var was = activeInHierarchy;
        active = value;
        var now = activeInHierarchy;
        if (was && !now) Coroutines.StopInactive();
        if (!was && now && !Engine.Building && !IsPrefab) Engine.AwakeTree(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    internal Component AddComponent(Type type)
    {
        foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (GetComponent(req.m_Type0) is null) AddComponent(req.m_Type0);
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        if (c is MonoBehaviour mb && !Engine.Building && !IsPrefab && activeInHierarchy) Engine.Awake(mb);
        return c;
    }

    internal void Attach(Component c)
    {
        c.go = this;
        components.Add(c);
    }

    public T GetComponent<T>()
    {
        foreach (var c in components)
            if (c is T t && !c.destroyed) return t;
        return default;
    }

    public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

    public bool TryGetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component is not null;
    }

    public bool CompareTag(string tag) => this.tag == tag;

    public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

    public static GameObject[] FindGameObjectsWithTag(string tag) =>
        Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
}

public class Component : Object
{
    internal GameObject go;

    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }
    public string tag { get => go.tag; set => go.tag = value; }
    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(Type type) => go.GetComponent(type);
    public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    public bool CompareTag(string tag) => go.CompareTag(tag);
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            return null;
        }
        return Coroutines.Start(this, routine);
    }
}

public class Transform : Component, IEnumerable
{
    internal Transform parentT;
    internal readonly List<Transform> children = new();
    private Vector3 _euler;

    public virtual Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;

    // World position is the parent's position plus the local one (rotation and scale are not composed).
    public Vector3 position
    {
        get => parentT is null ? localPosition : parentT.position + localPosition;
        set => localPosition = parentT is null ? value : value - parentT.position;
    }

    public Vector3 eulerAngles
    {
        get => _euler;
        set => _euler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
    }

    public Transform parent { get => parentT; set => SetParent(value); }
    public int childCount => children.Count;
    internal Transform root => parentT is null ? this : parentT.root;

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        var world = position;
        parentT?.children.Remove(this);
        parentT = parent;
        parent?.children.Add(this);
        if (worldPositionStays) position = world;
    }

    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    public void Translate(Vector3 translation) => position += translation;
    public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
    public void Rotate(float xAngle, float yAngle, float zAngle) => eulerAngles += new Vector3(xAngle, yAngle, zAngle);

    private static float Wrap(float a) => ((a % 360f) + 360f) % 360f;
}

public sealed class RectTransform : Transform
{
    public Vector2 anchoredPosition
    {
        get => new Vector2(localPosition.x, localPosition.y);
        set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type m_Type0;
    public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditMode : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }
