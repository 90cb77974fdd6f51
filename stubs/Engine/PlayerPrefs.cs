// Stand-in for the engine's PlayerPrefs: strings in memory, written as JSON to the file the host names.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public static class PlayerPrefs
{
    private static readonly object Gate = new();
    private static Dictionary<string, string> _values = new();
    private static string _filePath;

    // Setting it loads that file if it exists; Save writes it; null keeps the prefs in memory only.
    public static string FilePath
    {
        get => _filePath;
        set
        {
            lock (Gate)
            {
                _filePath = value;
                if (value is not null && File.Exists(value))
                    _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(value)) ?? new();
            }
        }
    }

    public static string GetString(string key, string defaultValue = "")
    {
        lock (Gate) return _values.TryGetValue(key, out var v) ? v : defaultValue;
    }

    public static void SetString(string key, string value)
    {
        lock (Gate) _values[key] = value;
    }

    public static bool HasKey(string key)
    {
        lock (Gate) return _values.ContainsKey(key);
    }

    public static void DeleteKey(string key)
    {
        lock (Gate) _values.Remove(key);
    }

    public static void DeleteAll()
    {
        lock (Gate) _values.Clear();
    }

    public static void Save()
    {
        lock (Gate)
        {
            if (_filePath is null) return;
            var dir = Path.GetDirectoryName(Path.GetFullPath(_filePath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(_filePath, JsonSerializer.Serialize(_values));
        }
    }
}
