using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example;

/// <summary>
/// Starts the game: builds the scenes, loads the main menu and runs the frames, taking one console
/// command per line of standard input (see Run) and quitting at the end of input.
/// </summary>
public static class Program {
    private static readonly HashSet<KeyCode> Held = new();

    public static int Main() {
        Screen.width = 1080;
        Screen.height = 1920;
        var prefs = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
        PlayerPrefs.FilePath = string.IsNullOrEmpty(prefs) ? Path.Combine(AppContext.BaseDirectory, "playerprefs.json") : prefs;
        Scenes.Register();
        SceneManager.LoadScene(0);
        EngineHost.RunFor(0.3f);

        var lines = new BlockingCollection<string>();
        new Thread(() => {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted) {
            if (lines.TryTake(out var command)) {
                Run(command.Trim());
                continue;
            }
            EngineHost.Frame();
            Thread.Sleep(16);
        }
        EngineHost.Quit();
        PlayerPrefs.Save();
        return 0;
    }

    /// <summary>Runs one command, then a few frames.</summary>
    public static void Run(string command) {
        if (command == "" || command.StartsWith("#")) return;
        Console.WriteLine("> " + command);
        var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var arg = parts.Length > 1 ? parts[1] : "";
        try {
            switch (parts[0]) {
                case "scene":
                    if (int.TryParse(arg, out var index)) SceneManager.LoadScene(index);
                    else SceneManager.LoadScene(arg);
                    break;
                case "click":
                    var button = Find(arg)?.GetComponent<Button>();
                    if (button == null) Console.WriteLine("no button at " + arg);
                    else if (!button.gameObject.activeInHierarchy || !button.interactable) Console.WriteLine("not clickable: " + arg);
                    else button.onClick.Invoke();
                    break;
                case "type":
                    var go = Find(arg);
                    var text = parts.Length > 2 ? parts[2] : "";
                    if (go != null && go.TryGetComponent(out InputField field)) field.text = text;
                    else if (go != null && go.TryGetComponent(out TMP_InputField tmpField)) tmpField.text = text;
                    else Console.WriteLine("no input field at " + arg);
                    break;
                case "key":
                    var key = Key(arg);
                    Input.SetKey(key, true);
                    EngineHost.Frame();
                    Input.SetKey(key, false);
                    break;
                case "scroll":
                    Input.SetAxis("Mouse ScrollWheel", float.Parse(arg, CultureInfo.InvariantCulture));
                    EngineHost.Frame();
                    Input.SetAxis("Mouse ScrollWheel", 0f);
                    break;
                case "hold":
                    foreach (var k in command.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)) {
                        Held.Add(Key(k));
                        Input.SetKey(Key(k), true);
                    }
                    break;
                case "release":
                    foreach (var k in Held) Input.SetKey(k, false);
                    Held.Clear();
                    break;
                case "tap":
                    var target = Find(arg);
                    if (target == null || Camera.main == null) {
                        Console.WriteLine("nothing to tap at " + arg);
                        break;
                    }
                    Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
                    Input.SetMouseButton(0, true);
                    EngineHost.Frame();
                    Input.SetMouseButton(0, false);
                    EngineHost.Frame();
                    break;
                case "wait":
                    EngineHost.RunFor(float.Parse(arg, CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Show();
                    break;
                default:
                    Console.WriteLine("commands: scene NAME, click PATH, type PATH TEXT, key KEY, scroll AMOUNT, hold KEY..., release, tap PATH, wait SECONDS, show");
                    break;
            }
        } catch (Exception e) {
            Console.WriteLine($"error: {e.Message}");
        }
        EngineHost.RunFor(0.25f);
    }

    private static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

    private static IEnumerable<GameObject> Children(GameObject go) {
        foreach (Transform t in go.transform) yield return t.gameObject;
    }

    /// <summary>
    /// Names from a root down; "Name#2" is the third of the siblings with that name,
    /// as show writes them.
    /// </summary>
    public static GameObject Find(string path) {
        IEnumerable<GameObject> level = EngineHost.Roots();
        GameObject found = null;
        foreach (var segment in path.Split('/')) {
            var hash = segment.LastIndexOf('#');
            var nth = hash > 0 && int.TryParse(segment[(hash + 1)..], out var n) ? n : 0;
            var name = hash > 0 && segment[(hash + 1)..].All(char.IsDigit) ? segment[..hash] : segment;
            found = level.Where(g => g.name == name).Skip(nth).FirstOrDefault();
            if (found == null) return null;
            level = Children(found).ToList();
        }
        return found;
    }

    /// <summary>Prints every active object of the scene, indented by depth.</summary>
    public static void Show() {
        var sb = new StringBuilder();
        Print(sb, EngineHost.Roots(), 0);
        Console.Write(sb.ToString());
    }

    private static void Print(StringBuilder sb, IEnumerable<GameObject> objects, int depth) {
        var seen = new Dictionary<string, int>();
        foreach (var go in objects) {
            var nth = seen.TryGetValue(go.name, out var c) ? c : 0;
            seen[go.name] = nth + 1;
            if (!go.activeSelf) continue;
            var details = new StringBuilder();
            Describe(details, go);
            // The engine's unnamed helpers (sound players, sync) show only while they do something.
            if (go.name == "New Game Object" && details.Length == 0 && go.transform.childCount == 0) continue;
            sb.Append(' ', depth * 2).Append(go.name);
            if (nth > 0) sb.Append('#').Append(nth);
            sb.Append(details).AppendLine();
            Print(sb, Children(go), depth + 1);
        }
    }

    private static void Describe(StringBuilder sb, GameObject go) {
        if (go.TryGetComponent(out TMP_InputField tmpField)) sb.Append($" [input \"{Esc(tmpField.text)}\"]");
        if (go.TryGetComponent(out InputField field)) sb.Append($" [input \"{Esc(field.text)}\"]");
        if (go.TryGetComponent(out TMP_Text tmp)) sb.Append($" \"{Esc(tmp.text)}\"").Append(Col(tmp.color));
        if (go.TryGetComponent(out Text text)) sb.Append($" \"{Esc(text.text)}\"").Append(Col(text.color));
        if (go.TryGetComponent(out Image image)) sb.Append(SpriteName(image.sprite)).Append(Col(image.color));
        if (go.TryGetComponent(out TetraSwapMaterialLogo _)) sb.Append($" _HSLAAdjust={image.material.GetVector(Shader.PropertyToID("_HSLAAdjust")).x:0.###}");
        if (go.TryGetComponent(out SpriteRenderer sr)) {
            var p = go.transform.position;
            sb.Append(SpriteName(sr.sprite)).Append(Col(sr.color)).Append($" at ({p.x:0.#}, {p.y:0.#}, {p.z:0.#})");
        }
        if (go.TryGetComponent(out Button button)) sb.Append(button.interactable ? " [button]" : " [button, not interactable]");
        if (go.TryGetComponent(out CanvasGroup group) && group.alpha != 1f) sb.Append($" alpha={group.alpha:0.##}");
        if (go.TryGetComponent(out Camera cam)) {
            var p = go.transform.position;
            sb.Append($" [camera at ({p.x:0.#}, {p.y:0.#}, {p.z:0.#}) size {cam.orthographicSize:0.#}]");
        }
        if (go.TryGetComponent(out AudioSource audio) && audio.isPlaying) sb.Append($" [playing {audio.clip?.name}]");
    }

    private static string Esc(string s) => (s ?? "").Replace("\n", "\\n");

    private static string SpriteName(Sprite s) => s == null ? "" : $" sprite={s.name}";

    private static string Col(Color c) => c.r == 1f && c.g == 1f && c.b == 1f && c.a == 1f ? ""
        : $" #{B(c.r)}{B(c.g)}{B(c.b)}{(c.a == 1f ? "" : B(c.a))}";

    private static string B(float v) => ((int)Math.Round(Math.Clamp(v, 0f, 1f) * 255)).ToString("X2");
}
