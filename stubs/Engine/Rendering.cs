// Stand-in for the engine's drawing and sound, kept as values: Camera, SpriteRenderer, Material, Shader, Sprite, Texture2D, AudioClip, AudioSource.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        // The first active, enabled camera tagged MainCamera.
        public static Camera main => Engine.SceneObjects()
            .Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c is not null && c.enabled);

        // Orthographic: world = camera position + (screen - screen centre) * (2 * orthographicSize / height).
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var scale = 2f * orthographicSize / Screen.height;
            var c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * scale, c.y + (position.y - Screen.height / 2f) * scale, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var scale = 2f * orthographicSize / Screen.height;
            var c = transform.position;
            return new Vector3((position.x - c.x) / scale + Screen.width / 2f, (position.y - c.y) / scale + Screen.height / 2f, position.z - c.z);
        }
    }

    public class SpriteRenderer : Component
    {
        private Material _material;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
        public Material material { get => _material ??= new Material("Sprites-Default"); set => _material = value; }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Vector4> _values = new();

        internal Material(string name) => this.name = name;

        public Material(Material source)
        {
            name = source.name;
            _values = new Dictionary<int, Vector4>(source._values);
        }

        public void SetColor(int nameID, Color value) => _values[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
        public Color GetColor(int nameID) => _values.TryGetValue(nameID, out var v) ? new Color(v.x, v.y, v.z, v.w) : default;
        public Vector4 GetVector(int nameID) => _values.TryGetValue(nameID, out var v) ? v : default;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new();

        private Shader() { }

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }
    }

    public class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new() { texture = texture, rect = rect };
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }

        // Reads the size from the PNG header (IHDR); other data is refused.
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data is not { Length: >= 24 } || !data.Take(8).SequenceEqual(signature) || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Rendering
{
    internal static class Placeholder { }
}
