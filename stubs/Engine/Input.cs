// Stand-in for the engine's Input (set by the host between frames), KeyCode, Screen and Time (real clock).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine;

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    Home = 278, End = 279, PageUp = 280, PageDown = 281
}

public static class Input
{
    private static readonly HashSet<KeyCode> Held = new(), Last = new(), Now = new(), Down = new(), Up = new();
    private static readonly bool[] MouseHeld = new bool[3], MouseLast = new bool[3], MouseNow = new bool[3];
    private static readonly Dictionary<string, float> Axes = new();

    public static Vector3 mousePosition { get; set; }
    public static int touchCount => 0;

    public static void SetKey(KeyCode key, bool held)
    {
        if (held) Held.Add(key);
        else Held.Remove(key);
    }

    public static void SetMouseButton(int button, bool held) => MouseHeld[button] = held;
    public static void SetAxis(string name, float value) => Axes[name] = value;

    public static bool GetKey(KeyCode key) => Now.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
    public static bool GetMouseButton(int button) => MouseNow[button];
    public static bool GetMouseButtonDown(int button) => MouseNow[button] && !MouseLast[button];
    public static bool GetMouseButtonUp(int button) => !MouseNow[button] && MouseLast[button];
    public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var v) ? v : 0f;
    public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");

    // Edges for this frame: what is held now against what was held at the previous frame.
    internal static void BeginFrame()
    {
        Down.Clear();
        Up.Clear();
        foreach (var k in Held) if (!Last.Contains(k)) Down.Add(k);
        foreach (var k in Last) if (!Held.Contains(k)) Up.Add(k);
        Now.Clear();
        Now.UnionWith(Held);
        Last.Clear();
        Last.UnionWith(Held);
        for (var i = 0; i < 3; i++)
        {
            MouseLast[i] = MouseNow[i];
            MouseNow[i] = MouseHeld[i];
        }
    }

    internal static void Reset()
    {
        foreach (var set in new[] { Held, Last, Now, Down, Up }) set.Clear();
        Array.Clear(MouseHeld);
        Array.Clear(MouseLast);
        Array.Clear(MouseNow);
        Axes.Clear();
        mousePosition = Vector3.zero;
    }
}

public static class Screen
{
    public static int width { get; set; } = 1080;
    public static int height { get; set; } = 1920;
}

public static class Time
{
    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    private static double _last = -1;

    public static float time { get; private set; }
    public static float deltaTime { get; private set; }
    public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

    // deltaTime is capped at a third of a second, as the engine's maximum delta time does.
    internal static void BeginFrame()
    {
        var now = Clock.Elapsed.TotalSeconds;
        deltaTime = _last < 0 ? 0f : (float)Math.Min(now - _last, 1 / 3.0);
        _last = now;
        time = (float)now;
    }
}
