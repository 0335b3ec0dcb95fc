// Stand-in for the Unity engine's assets (UnityEngine): Resources.Load from Assets/Resources (plain JSON prefabs,
// PNG textures and sprites, WAV clips, materials), Instantiate, textures, meshes, WWW and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
            if (!Directory.Exists(dir)) return null;
            foreach (var file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
            {
                string key = file + "|" + (type == typeof(Sprite));
                Object o;
                if (!cache.TryGetValue(key, out o) || !o)
                {
                    o = LoadFile(file, type == typeof(Sprite));
                    if (o == null) continue;
                    o.name = Path.GetFileNameWithoutExtension(file);
                    cache[key] = o;
                }
                if (type.IsInstanceOfType(o)) return o;
            }
            return null;
        }

        static Object LoadFile(string file, bool sprite)
        {
            switch (Path.GetExtension(file))
            {
                case ".prefab": return Prefab.Build(JsonDocument.Parse(File.ReadAllText(file)).RootElement, null, true);
                case ".png":
                    var tex = Texture2D.FromPng(File.ReadAllBytes(file));
                    // A sprite loaded here gets its texture from FromPng, so it has the PNG's size
                    // but blank pixels.
                    return sprite ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
                case ".wav": return AudioClip.FromWav(File.ReadAllBytes(file));
                // A .mat file gives an empty Material whatever the file holds, unlike Unity, which
                // loads the material's shader and properties.
                case ".mat": return new Material();
            }
            return null;
        }

        public static void UnloadAsset(Object asset)
        {
            foreach (var kv in new List<KeyValuePair<string, Object>>(cache))
                if (ReferenceEquals(kv.Value, asset)) cache.Remove(kv.Key);
        }
    }

    /// <summary>The stand-in's prefab: plain JSON of objects (name, active, pos, rot, scale, components, children).</summary>
    internal static class Prefab
    {
        static readonly Dictionary<GameObject, JsonElement> sources = new Dictionary<GameObject, JsonElement>();

        internal static GameObject Build(JsonElement e, Transform parent, bool asset)
        {
            var go = new GameObject(e.GetProperty("name").GetString(), asset);
            JsonElement v;
            if (e.TryGetProperty("active", out v)) go.m_active = v.GetBoolean();
            if (asset && parent == null) sources[go] = e;
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("components", out v))
                foreach (var ce in v.EnumerateArray())
                {
                    string name = ce.GetProperty("type").GetString();
                    var type = typeof(Object).Assembly.GetType("UnityEngine." + name) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + name, true);
                    var c = go.AddComponent(type);
                    foreach (var p in ce.EnumerateObject())
                        if (p.Name != "type") Set(c, p.Name, p.Value);
                }
            if (e.TryGetProperty("pos", out v)) go.transform.localPosition = Vec(v);
            if (e.TryGetProperty("rot", out v)) { Vector3 r = Vec(v); go.transform.localRotation = Quaternion.Euler(r.x, r.y, r.z); }
            if (e.TryGetProperty("scale", out v)) go.transform.localScale = Vec(v);
            if (e.TryGetProperty("children", out v))
                foreach (var ch in v.EnumerateArray()) Build(ch, go.transform, asset);
            return go;
        }

        static Vector3 Vec(JsonElement v)
        {
            var a = new List<float>();
            foreach (var n in v.EnumerateArray()) a.Add(n.GetSingle());
            return new Vector3(a[0], a[1], a.Count > 2 ? a[2] : 0);
        }

        static void Set(Component c, string name, JsonElement value)
        {
            var f = c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var p = c.GetType().GetProperty(name);
            Type t = f != null ? f.FieldType : p.PropertyType;
            object o;
            if (t == typeof(Vector2)) o = (Vector2)Vec(value);
            else if (t == typeof(Sprite)) o = Resources.Load<Sprite>(value.GetString());
            else if (t == typeof(string)) o = value.GetString();
            else o = Convert.ChangeType(value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False ? (object)value.GetBoolean() : value.GetDouble(), t);
            if (f != null) f.SetValue(c, o); else p.SetValue(c, o);
        }

        internal static GameObject Instantiate(GameObject original)
        {
            var go = Build(sources[original], null, false);
            go.name = original.name + "(Clone)";
            return go;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            // format and mipChain are ignored and three bytes per pixel are always kept, unlike
            // Unity, which lays out pixels and mipmaps according to the given format.
            pixels = new byte[width * height * 3];
        }

        // Nothing is rendered: the pixels read from the screen stay blank.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>
        /// Always writes an 8-bit RGB PNG of the held buffer, which nothing here fills, so the
        /// image is black; Unity encodes the texture's real pixels.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                raw.Write(pixels, y * width * 3, width * 3);
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, width);
            BigEndian(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        internal static Texture2D FromPng(byte[] png)
        {
            // Only the width and height are read from the PNG header and the pixel data is left
            // blank, whereas a Unity texture made from a PNG holds the decoded image.
            return new Texture2D(ReadBigEndian(png, 16), ReadBigEndian(png, 20), TextureFormat.RGB24, false);
        }

        static int ReadBigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
        static void BigEndian(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; }
        public bool useMipMap { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is ignored and the sprite keeps none, unlike Unity's Sprite.Create.
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        // Length from the WAV header: data size over bytes per second.
        internal static AudioClip FromWav(byte[] wav)
        {
            int channels = 1, rate = 44100, bits = 16, data = 0;
            for (int i = 12; i + 8 <= wav.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, i, 4);
                int size = BitConverter.ToInt32(wav, i + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, i + 10);
                    rate = BitConverter.ToInt32(wav, i + 12);
                    bits = BitConverter.ToInt16(wav, i + 22);
                }
                else if (id == "data") data = size;
                i += 8 + size + (size & 1);
            }
            return new AudioClip { length = (float)data / (rate * channels * bits / 8) };
        }
    }

    public sealed class Material : Object { }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        /// <summary>
        /// MarkDynamic and RecalculateBounds do nothing here, whereas Unity marks the mesh for
        /// frequent updates and recomputes its bounds from the vertices.
        /// </summary>
        public void MarkDynamic() { }
        public void Clear(bool keepVertexLayout) { vertices = null; uv = null; triangles = null; }
        public void RecalculateBounds() { }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        byte[] m_bytes;
        string m_error;

        public WWW(string url)
        {
            if (url.StartsWith("file://"))
            {
                try { m_bytes = File.ReadAllBytes(url.Substring(7)); }
                catch (Exception e) { m_error = e.Message; }
                done = true;
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    var response = await client.GetAsync(url);
                    m_bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { m_error = e.Message; }
                done = true;
            });
        }

        public bool isDone { get { return done; } }
        public byte[] bytes { get { return m_bytes; } }
        public string error { get { return m_error; } }
        public Texture2D texture { get { return Texture2D.FromPng(m_bytes); } }
        public void Dispose() { }
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }

    /// <summary>Kept in a file in persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> values = new Dictionary<string, int>();
        static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Load()
        {
            values.Clear();
            if (!File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                var kv = line.Split('\t');
                values[kv[0]] = int.Parse(kv[1]);
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { int v; return values.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in values) lines.Add(kv.Key + "\t" + kv.Value);
            File.WriteAllLines(file, lines);
        }
    }
}
