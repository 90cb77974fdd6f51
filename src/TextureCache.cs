using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprites and sounds loaded once from Resources. Numbered lists run from 0 to the first missing index.
/// </summary>
public class TextureCache {
    private static TextureCache _current;
    public static TextureCache Current => _current ??= new TextureCache();

    private const string SkinKeys = "rbgypomcwd-";

    public readonly Sprite[] backgrounds = LoadAll<Sprite>("BGs/{0}");
    public readonly AudioClip[] musics = LoadAll<AudioClip>("Musics/{0}");
    public readonly Sprite[] musicsIcons = LoadAll<Sprite>("MusicsIcons/{0}");
    public readonly Sprite[] plateaux = LoadAll<Sprite>("Plateaux/{0}");
    public readonly Sprite etoilePleine = Resources.Load<Sprite>("Stars/full");
    public readonly Sprite etoileVide = Resources.Load<Sprite>("Stars/empty");
    public readonly Dictionary<char, Sprite>[] skins;

    private TextureCache() {
        var skinList = new List<Dictionary<char, Sprite>>();
        while (Resources.Load<Sprite>($"Skins/{skinList.Count}/-") != null) {
            var skin = new Dictionary<char, Sprite>();
            foreach (var c in SkinKeys) skin[c] = Resources.Load<Sprite>($"Skins/{skinList.Count}/{c}");
            skinList.Add(skin);
        }
        skins = skinList.ToArray();
    }

    private static T[] LoadAll<T>(string format) where T : Object {
        var list = new List<T>();
        T loaded;
        while ((loaded = Resources.Load<T>(string.Format(format, list.Count))) != null) list.Add(loaded);
        return list.ToArray();
    }
}
