// Stand-in for the engine's coroutines: Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitUntil, AsyncOperation and the scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new();
    internal object wait;
    internal int frame;
    internal float until;
    internal bool done;

    internal Coroutine() { }
}

public sealed class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public sealed class WaitForEndOfFrame { }

public sealed class WaitUntil
{
    internal readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
}

public class AsyncOperation
{
    internal bool done;
    public virtual bool isDone => done;
}

internal static class Coroutines
{
    private static readonly List<Coroutine> Running = new();

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
        var co = new Coroutine { owner = owner };
        co.stack.Push(routine);
        Running.Add(co);
        Step(co);
        return co;
    }

    // Runs the coroutine up to its next yield; a yielded IEnumerator runs nested at once. An exception ends it, logged.
    private static void Step(Coroutine co)
    {
        while (co.stack.TryPeek(out var e))
        {
            bool more;
            try { more = e.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); break; }
            if (!more) co.stack.Pop();
            else if (e.Current is IEnumerator nested) co.stack.Push(nested);
            else
            {
                (co.wait, co.frame) = (e.Current, Engine.FrameCount);
                if (co.wait is WaitForSeconds w) co.until = Time.realtimeSinceStartup + w.seconds;
                return;
            }
        }
        co.done = true;
    }

    // Phase "coroutines" (after Update) or "end of frame" (after LateUpdate): resumes what is ready. A coroutine whose
    // behaviour is gone stops; one that yielded in this frame waits for the next (except WaitForEndOfFrame).
    internal static void Resume(bool endOfFrame)
    {
        foreach (var co in Running.ToList())
        {
            if (co.done || co.wait is WaitForEndOfFrame != endOfFrame || !endOfFrame && co.frame >= Engine.FrameCount) continue;
            if (!Object.Alive(co.owner)) co.done = true;
            else if (Ready(co)) Step(co);
        }
        Running.RemoveAll(c => c.done);
    }

    private static bool Ready(Coroutine co)
    {
        try
        {
            return co.wait switch
            {
                WaitForSeconds => Time.realtimeSinceStartup >= co.until,
                WaitUntil w => w.predicate(),
                Coroutine other => other.done,
                AsyncOperation op => op.isDone,
                _ => true
            };
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            co.done = true;
            return false;
        }
    }

    internal static void StopInactive()
    {
        foreach (var co in Running.Where(c => !c.owner.gameObject.activeInHierarchy)) co.done = true;
    }

    internal static void Clear() => Running.Clear();
}
