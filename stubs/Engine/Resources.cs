// Stand-in for the engine's Resources and TextAsset: assets read from the Resources folder beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine;

public class TextAsset : Object
{
    internal TextAsset(string text) => this.text = text;
    public string text { get; }
}

public static class Resources
{
    private static readonly Dictionary<string, Object> Cache = new();

    // .txt/.json give a TextAsset, .png a Sprite, .wav an AudioClip; a missing path gives null.
    public static Object Load(string path)
    {
        lock (Cache)
        {
            if (Cache.TryGetValue(path, out var cached)) return cached;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var name = Path.GetFileName(path);
            Object asset = null;
            if (File.Exists(file + ".txt")) asset = new TextAsset(File.ReadAllText(file + ".txt"));
            else if (File.Exists(file + ".json")) asset = new TextAsset(File.ReadAllText(file + ".json"));
            else if (File.Exists(file + ".png"))
            {
                var texture = new Texture2D(2, 2) { name = name };
                texture.LoadImage(File.ReadAllBytes(file + ".png"));
                asset = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            }
            else if (File.Exists(file + ".wav")) asset = new AudioClip();
            if (asset is null) return null;
            asset.name = name;
            Cache[path] = asset;
            return asset;
        }
    }

    public static T Load<T>(string path) where T : Object => Load(path) switch
    {
        T asset => asset,
        Sprite sprite when typeof(T) == typeof(Texture2D) => sprite.texture as T,
        _ => null
    };
}
