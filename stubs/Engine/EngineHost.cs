// Stand-in for the engine's player loop: the host API (scenes, frames, prefabs), life cycle calls, cloning, destruction and the synchronisation context.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine;

public static class EngineHost
{
    public static void RegisterScene(string name, Action build) => Engine.Scenes.Add((name, build));
    public static void ClearScenes() => Engine.Scenes.Clear();

    public static void Frame()
    {
        using var _ = Engine.Enter();
        Engine.FrameCount++;
        Time.BeginFrame();
        Input.BeginFrame();
        Engine.AwakeAll();
        foreach (var mb in Engine.Behaviours())
            if (!mb.started && Engine.Runnable(mb)) { mb.started = true; Engine.Call(mb, "Start"); }
        Engine.CallAll("Update");
        Coroutines.Resume(false);
        Engine.CallAll("LateUpdate");
        Coroutines.Resume(true);
        Engine.FlushDestroyed();
        Engine.LoadPending();
        Engine.Context.RunPending();
    }

    public static void RunFor(float seconds)
    {
        var clock = Stopwatch.StartNew();
        do Engine.Step(clock);
        while (clock.Elapsed.TotalSeconds < seconds);
    }

    public static bool RunUntil(Func<bool> cond, float timeoutSeconds = 10f)
    {
        var clock = Stopwatch.StartNew();
        while (!cond())
        {
            if (clock.Elapsed.TotalSeconds >= timeoutSeconds) return cond();
            Engine.Step(clock);
        }
        return true;
    }

    public static void Quit()
    {
        using (Engine.Enter())
        {
            foreach (var mb in Engine.Behaviours()) Engine.Call(mb, "OnApplicationQuit");
            Engine.Context.RunPending();
        }
        PlayerPrefs.Save();
    }

    public static void Reset()
    {
        using (Engine.Enter())
        {
            Engine.Building = false;
            foreach (var go in Engine.All.ToList())
                if (go.transform.parent is null) Engine.DestroyNow(go);
            Engine.All.Clear();
            Engine.DestroyQueue.Clear();
            Engine.Pending = -1;
            Engine.PendingOp = null;
            Engine.Active = new SceneManagement.Scene("", -1);
            Coroutines.Clear();
            Engine.Context.Close();
            Engine.Context = new EngineContext();
            Input.Reset();
        }
    }

    public static GameObject Prefab(GameObject go)
    {
        go.transform.SetParent(null, false);
        go.prefabRoot = true;
        return go;
    }

    public static List<GameObject> Roots() => Engine.SceneObjects().Where(g => g.transform.parent is null).ToList();
}

internal static class Engine
{
    internal static readonly List<GameObject> All = new();
    internal static readonly List<Object> DestroyQueue = new();
    internal static readonly List<(string name, Action build)> Scenes = new();
    internal static EngineContext Context = new();
    internal static bool Building;
    internal static int FrameCount;
    internal static int Pending = -1;
    internal static AsyncOperation PendingOp;
    internal static SceneManagement.Scene Active = new("", -1);
    private static readonly Dictionary<(Type, string), MethodInfo> Methods = new();

    // Makes the engine's context current for the calling thread until disposed.
    internal static IDisposable Enter()
    {
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(Context);
        Context.Thread = Environment.CurrentManagedThreadId;
        return new Restore(previous);
    }

    private sealed class Restore(SynchronizationContext previous) : IDisposable
    {
        public void Dispose()
        {
            Context.Thread = -1;
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    // One frame, then a sleep to keep about 60 frames a second.
    internal static void Step(Stopwatch clock)
    {
        var start = clock.Elapsed;
        EngineHost.Frame();
        var rest = TimeSpan.FromSeconds(1 / 60.0) - (clock.Elapsed - start);
        if (rest > TimeSpan.Zero) Thread.Sleep(rest);
    }

    internal static List<GameObject> SceneObjects() => All.Where(g => !g.destroyed && !g.IsPrefab).ToList();
    internal static List<MonoBehaviour> Behaviours() => SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

    internal static bool Runnable(MonoBehaviour mb) =>
        Object.Alive(mb) && mb.awoken && mb.enabled && !mb.doomed && !Doomed(mb.go) && mb.go.activeInHierarchy && !mb.go.IsPrefab;

    private static bool Doomed(GameObject go) => go.doomed || (go.transform.parent is { } p && Doomed(p.gameObject));

    internal static void CallAll(string method)
    {
        foreach (var mb in Behaviours())
            if (mb.started && Runnable(mb)) Call(mb, method);
    }

    // Life cycle methods, private or public, found by reflection; an exception is logged and the frame goes on.
    internal static void Call(MonoBehaviour mb, string method)
    {
        var key = (mb.GetType(), method);
        if (!Methods.TryGetValue(key, out var info))
        {
            for (var t = mb.GetType(); info is null && t != typeof(MonoBehaviour); t = t.BaseType)
                info = t.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
            Methods[key] = info;
        }
        try
        {
            if (info?.Invoke(mb, null) is IEnumerator routine) mb.StartCoroutine(routine);
        }
        catch (Exception e) { Debug.LogException(e is TargetInvocationException { InnerException: { } inner } ? inner : e); }
    }

    internal static void Awake(MonoBehaviour mb)
    {
        mb.awoken = true;
        Call(mb, "Awake");
    }

    // Awake for every behaviour of an active scene object that has not had it yet, in creation order.
    internal static void AwakeAll()
    {
        foreach (var go in SceneObjects()) AwakeOne(go);
    }

    internal static void AwakeTree(GameObject go)
    {
        AwakeOne(go);
        foreach (var child in go.transform.children.ToList()) AwakeTree(child.gameObject);
    }

    private static void AwakeOne(GameObject go)
    {
        foreach (var c in go.components.ToList())
            if (c is MonoBehaviour { awoken: false } mb && Object.Alive(mb) && go.activeInHierarchy && !go.IsPrefab) Awake(mb);
    }

    internal static void FlushDestroyed()
    {
        var doomed = DestroyQueue.ToList();
        DestroyQueue.Clear();
        foreach (var o in doomed) DestroyNow(o);
    }

    internal static void DestroyNow(Object o)
    {
        if (!Object.Alive(o)) return;
        switch (o)
        {
            case GameObject g:
                g.transform.parentT?.children.Remove(g.transform);
                DestroyTree(g);
                All.RemoveAll(x => x.destroyed);
                break;
            case Transform:
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                o.doomed = false;
                break;
            case Component c:
                if (c is MonoBehaviour { awoken: true } mb) Call(mb, "OnDestroy");
                c.destroyed = true;
                c.go.components.Remove(c);
                break;
            default:
                o.destroyed = true;
                break;
        }
    }

    private static void DestroyTree(GameObject g)
    {
        foreach (var c in g.components.ToList())
            if (c is MonoBehaviour { awoken: true } mb) Call(mb, "OnDestroy");
        foreach (var c in g.components) c.destroyed = true;
        g.destroyed = true;
        foreach (var child in g.transform.children.ToList()) DestroyTree(child.gameObject);
    }

    // End of frame: every scene object not kept goes, the builder runs, then Awake on what it built.
    internal static void LoadPending()
    {
        if (Pending < 0) return;
        var (index, op) = (Pending, PendingOp);
        (Pending, PendingOp) = (-1, null);
        foreach (var go in SceneObjects())
            if (go.transform.parent is null && !go.kept) DestroyNow(go);
        Active = new SceneManagement.Scene(Scenes[index].name, index);
        Building = true;
        try { Scenes[index].build(); }
        catch (Exception e) { Debug.LogException(e); }
        finally { Building = false; }
        AwakeAll();
        op.done = true;
    }

    // Instantiate: copies the hierarchy, then the components' fields with references into the copy remapped.
    internal static T Clone<T>(T original, Transform parent, bool underParent) where T : Object
    {
        if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var source = original as GameObject ?? (original as Component)?.gameObject
            ?? throw new ArgumentException("Only GameObjects and components can be instantiated.");
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var pairs = new List<(Component from, Component to)>();
        var copy = CloneTree(source, map, pairs);
        copy.name = source.name + "(Clone)";
        copy.transform.localPosition = underParent ? source.transform.localPosition : source.transform.position;
        if (underParent && parent is not null)
        {
            copy.transform.parentT = parent;
            parent.children.Add(copy.transform);
        }
        foreach (var (from, to) in pairs) CopyFields(from, to, map);
        if (!Building && !copy.IsPrefab) AwakeTree(copy);
        return (T)map[original];
    }

    private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
    {
        var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
        map[source] = copy;
        map[source.transform] = copy.transform;
        copy.transform.localPosition = source.transform.localPosition;
        copy.transform.localScale = source.transform.localScale;
        copy.transform.eulerAngles = source.transform.eulerAngles;
        foreach (var c in source.components.Skip(1).Where(c => !c.destroyed))
        {
            var twin = (Component)Activator.CreateInstance(c.GetType(), true);
            copy.Attach(twin);
            map[c] = twin;
            pairs.Add((c, twin));
        }
        foreach (var child in source.transform.children)
        {
            var childCopy = CloneTree(child.gameObject, map, pairs);
            childCopy.transform.parentT = copy.transform;
            copy.transform.children.Add(childCopy.transform);
        }
        return copy;
    }

    // Engine components copy all their fields; scripts copy what the engine serialises (public or [SerializeField]).
    private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
    {
        for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
        {
            var engine = t.Assembly == typeof(Object).Assembly;
            foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (engine || !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                    && (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(SerializeField), false)))
                    f.SetValue(to, Remap(f.GetValue(from), map));
        }
        if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
    }

    private static object Remap(object value, Dictionary<object, object> map)
    {
        switch (value)
        {
            case Object o:
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            case Events.UnityEventBase e:
                return e.CloneWith(x => Remap(x, map));
            case Array { Rank: 1 } a:
                var arrayCopy = (Array)a.Clone();
                if (!a.GetType().GetElementType()!.IsValueType)
                    for (var i = 0; i < a.Length; i++) arrayCopy.SetValue(Remap(a.GetValue(i), map), i);
                return arrayCopy;
            case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                var listCopy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) listCopy!.Add(Remap(item, map));
                return listCopy;
            default:
                return value;
        }
    }
}

// Continuations of async methods are queued here and run by Frame() on the frame loop's thread.
internal sealed class EngineContext : SynchronizationContext
{
    private readonly ConcurrentQueue<(SendOrPostCallback callback, object state, ManualResetEventSlim done)> _queue = new();
    internal volatile int Thread = -1;
    private volatile bool _closed;

    // Once closed by Reset, what the old objects' async methods post is dropped.
    public override void Post(SendOrPostCallback d, object state)
    {
        if (!_closed) _queue.Enqueue((d, state, null));
    }
    public override SynchronizationContext CreateCopy() => this;

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Thread == Environment.CurrentManagedThreadId)
        {
            d(state);
            return;
        }
        if (_closed) return;
        using var done = new ManualResetEventSlim();
        _queue.Enqueue((d, state, done));
        done.Wait();
    }

    // Runs what was queued when it started; what those callbacks queue waits for the next frame.
    internal void RunPending()
    {
        for (var n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
        {
            try { item.callback(item.state); }
            catch (Exception e) { Debug.LogException(e); }
            finally { item.done?.Set(); }
        }
    }

    internal void Close()
    {
        _closed = true;
        while (_queue.TryDequeue(out var item)) item.done?.Set();
    }
}
