// Stand-in for the Unity engine's rendering types, not the real engine: nothing is drawn. Meshes,
// renderers, materials, text, lines, lights and cameras keep their data and bounds; ScreenCapture
// writes a blank 1920x1080 PNG.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextAlignment { Left, Center }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum LineTextureMode { Stretch }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public class Mesh : Object
    {
        Vector3[] _vertices = System.Array.Empty<Vector3>();
        int[] _triangles = System.Array.Empty<int>();
        Vector2[] _uv = System.Array.Empty<Vector2>();
        internal Vector3[] normals = System.Array.Empty<Vector3>();
        internal Bounds bounds;

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        /// <summary>
        /// Assigning triangles leaves the bounds as they were, while Unity recalculates the
        /// bounding volume when a triangle array is assigned.
        /// </summary>
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }

        public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); RecalculateBounds(); }

        /// <summary>
        /// Only UV channel 0 is stored and any other channel is dropped silently, whereas Unity
        /// keeps each channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = uvs.ToArray(); }

        /// <summary>
        /// The submesh argument is ignored and the list replaces every triangle, while Unity sets
        /// only the indices of the given submesh.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            _triangles = triangles.ToArray();
            for (int i = 0; i < _triangles.Length; i++) _triangles[i] += baseVertex;
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            bounds = new Bounds(_vertices.Length > 0 ? _vertices[0] : Vector3.zero, Vector3.zero);
            for (int i = 1; i < _vertices.Length; i++) bounds.Encapsulate(_vertices[i]);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        internal override void CollectAssetsInternal(List<Object> into) { if (sharedMesh != null) into.Add(sharedMesh); }
    }

    public class Renderer : Component
    {
        Material _material;
        bool _instanced;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => _material; set { _material = value; _instanced = false; } }

        /// <summary>Like Unity: the first read swaps in a copy of the shared material owned by this renderer.</summary>
        public Material material
        {
            get
            {
                if (!_instanced && _material != null)
                {
                    _material = new Material(_material) { name = _material.name + " (Instance)" };
                    _instanced = true;
                }
                return _material;
            }
            set => sharedMaterial = value;
        }

        public Bounds localBounds => LocalBoundsInternal();
        public Bounds bounds => WorldBoundsInternal();

        /// <summary>The mesh's bounds, or the text's when a TextMesh drives this renderer.</summary>
        internal virtual Bounds LocalBoundsInternal()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null) return filter.sharedMesh.bounds;
            var text = GetComponent<TextMesh>();
            return text != null ? text.BoundsInternal() : new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>The world box around the local bounds' eight corners.</summary>
        internal virtual Bounds WorldBoundsInternal()
        {
            Bounds local = LocalBoundsInternal();
            Vector3 c = local.center, e = local.extents;
            var world = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
                world.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return world;
        }

        internal override void CollectAssetsInternal(List<Object> into) { if (_material != null) into.Add(_material); }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _points = { Vector3.zero, Vector3.forward };
        int _count = 2;

        public int positionCount
        {
            get => _count;
            set
            {
                value = Mathf.Max(0, value);
                if (value > _points.Length) System.Array.Resize(ref _points, Mathf.Max(value, _points.Length * 2));
                for (int i = _count; i < value; i++) _points[i] = Vector3.zero;
                _count = value;
            }
        }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public bool useWorldSpace { get; set; } = true;

        /// <summary>
        /// An index outside 0 to positionCount - 1 is dropped silently, where Unity logs an error.
        /// </summary>
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < _count) _points[index] = position; }

        internal Vector3 GetPositionInternal(int index) => _points[index];

        internal override Bounds LocalBoundsInternal() => PointBounds(false);
        internal override Bounds WorldBoundsInternal() => PointBounds(true);

        Bounds PointBounds(bool world)
        {
            if (_count == 0) return new Bounds(world ? transform.position : Vector3.zero, Vector3.zero);
            bool local = world && !useWorldSpace;
            var b = new Bounds(local ? transform.TransformPoint(_points[0]) : _points[0], Vector3.zero);
            for (int i = 1; i < _count; i++) b.Encapsulate(local ? transform.TransformPoint(_points[i]) : _points[i]);
            float w = Mathf.Max(startWidth, endWidth);
            b.size += new Vector3(w, w, w);
            return b;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> Cache = new Dictionary<string, Shader>();

        Shader() { }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Every non-empty name yields a shader, made and cached on first use, whereas Unity
            // returns null when no shader has that name.
            if (!Cache.TryGetValue(name, out var shader) || shader == null) Cache[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        static readonly HashSet<string> Usual = new HashSet<string>
        {
            "_Color", "_BaseColor", "_MainTex", "_BaseMap", "_EmissionColor", "_Metallic", "_Glossiness", "_Smoothness", "_Cutoff", "_BumpMap",
        };
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly HashSet<string> keywords = new HashSet<string>();
        internal Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }

        public Color color { get => colors.TryGetValue("_Color", out var c) ? c : Color.white; set => colors["_Color"] = value; }
        public int renderQueue { get; set; } = 2000;

        /// <summary>
        /// The answer comes from a fixed list of common names plus any property set on this
        /// material, not from the shader, whereas Unity asks the shader.
        /// </summary>
        public bool HasProperty(string name) => Usual.Contains(name) || colors.ContainsKey(name) || floats.ContainsKey(name);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public class Font : Object
    {
        Material _material;

        internal Font() { }

        /// <summary>
        /// The size argument is ignored and no OS font is loaded; only the name is kept.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };

        public Material material => _material != null ? _material : _material = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" };
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;
        public Font font { get; set; }

        /// <summary>A TextMesh requires a MeshRenderer, as in Unity.</summary>
        internal override void OnAddedInternal()
        {
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }

        /// <summary>Estimate: a line is fontSize * characterSize / 10 high and a character half as wide, placed by the anchor.</summary>
        internal Bounds BoundsInternal()
        {
            string s = text ?? "";
            int lines = 1, longest = 0, run = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\n') { lines++; run = 0; }
                else if (++run > longest) longest = run;
            }
            if (longest == 0) return new Bounds(Vector3.zero, Vector3.zero);
            float line = (fontSize > 0 ? fontSize : 13) * characterSize * 0.1f, w = longest * line * 0.5f, h = lines * line;
            int a = (int)anchor;
            return new Bounds(new Vector3((1 - a % 3) * w * 0.5f, (a / 3 - 1) * h * 0.5f, 0f), new Vector3(w, h, 0f));
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour
    {
        internal const float ScreenWidth = 1920f, ScreenHeight = 1080f;
        static readonly List<Camera> All = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get
            {
                for (int i = 0; i < All.Count; i++)
                {
                    var c = All[i];
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        /// <summary>Screen pixels (origin bottom left) to a ray from the near plane, by the vertical field of view.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            // The screen is fixed at 1920x1080 here, whereas Unity maps the point through the
            // camera's actual pixel size.
            var local = new Vector3((pos.x / ScreenWidth * 2f - 1f) * tan * ScreenWidth / ScreenHeight, (pos.y / ScreenHeight * 2f - 1f) * tan, 1f);
            var t = transform;
            Vector3 dir = t.rotation * local;
            return new Ray(t.position + dir * nearClipPlane, dir);
        }

        internal override void OnAddedInternal() => All.Add(this);
        internal override void OnDestroyedInternal() => PhysicsWorld.Remove(All, this);
    }

    public static class ScreenCapture
    {
        static readonly List<string> Pending = new List<string>();
        static byte[] _png;

        public static void CaptureScreenshot(string filename) => Pending.Add(filename);

        internal static void ResetInternal() => Pending.Clear();

        /// <summary>Writes the screenshots asked for this frame: blank (black) 1920x1080 PNGs.</summary>
        internal static void EndOfFrameInternal()
        {
            if (Pending.Count == 0) return;
            _png ??= BlankPng((int)Camera.ScreenWidth, (int)Camera.ScreenHeight);
            foreach (var path in Pending)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    File.WriteAllBytes(path, _png);
                }
                catch (System.Exception e) { Debug.LogWarning("ScreenCapture: " + e.Message); }
            }
            Pending.Clear();
        }

        static byte[] BlankPng(int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, width); BigEndian(header, 4, height);
            header[8] = 8; header[9] = 2; // 8-bit RGB
            Chunk(png, "IHDR", header);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 3]; // filter byte 0, then black pixels
                for (int y = 0; y < height; y++) z.Write(row);
            }
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", System.Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            var crc = new byte[4];
            BigEndian(crc, 0, (int)(Crc(data, Crc(head, 0xFFFFFFFFu, 4)) ^ 0xFFFFFFFFu));
            s.Write(crc);
        }

        static uint Crc(byte[] bytes, uint c, int from = 0)
        {
            for (int i = from; i < bytes.Length; i++)
            {
                c ^= bytes[i];
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            return c;
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }

    /// <summary>CreatePrimitive's parts: a unit mesh with Unity's bounds, the default material and the collider.</summary>
    internal static class Primitives
    {
        static Mesh _sphere, _cube, _cylinder;
        static Material _default;

        internal static void Populate(GameObject go, PrimitiveType type)
        {
            go.AddComponent<MeshFilter>().sharedMesh = MeshFor(type);
            go.AddComponent<MeshRenderer>().sharedMaterial =
                _default != null ? _default : _default = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            // Any type other than sphere or cube gets the cylinder mesh and a CapsuleCollider,
            // while in Unity a capsule, plane or quad has its own mesh and a plane or quad gets a
            // MeshCollider.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<CapsuleCollider>();
        }

        static Mesh MeshFor(PrimitiveType type)
        {
            const float d = 0.35355339f, c = 0.70710678f;
            // These lathed meshes are far coarser than Unity's; the sphere has only 8 segments and
            // 5 rings, and the cube shares its corner vertices, so RecalculateNormals smooths them
            // where Unity's cube has flat faces.
            if (type == PrimitiveType.Sphere)
                return _sphere != null ? _sphere : _sphere = Lathe("Sphere", 8, 0f, 0f, -0.5f, d, -d, 0.5f, 0f, d, d, 0f, 0.5f);
            if (type == PrimitiveType.Cube)
                return _cube != null ? _cube : _cube = Lathe("Cube", 4, Mathf.PI / 4f, 0f, -0.5f, c, -0.5f, c, 0.5f, 0f, 0.5f);
            return _cylinder != null ? _cylinder : _cylinder = Lathe("Cylinder", 8, 0f, 0f, -1f, 0.5f, -1f, 0.5f, 1f, 0f, 1f);
        }

        /// <summary>Turns a profile of (radius, height) pairs around the y axis.</summary>
        static Mesh Lathe(string name, int segments, float start, params float[] profile)
        {
            int rings = profile.Length / 2;
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            for (int r = 0; r < rings; r++)
                for (int s = 0; s <= segments; s++)
                {
                    float a = start + s * 2f * Mathf.PI / segments;
                    verts.Add(new Vector3(Mathf.Cos(a) * profile[2 * r], profile[2 * r + 1], Mathf.Sin(a) * profile[2 * r]));
                    uvs.Add(new Vector2((float)s / segments, (float)r / (rings - 1)));
                }
            for (int r = 0; r + 1 < rings; r++)
                for (int s = 0; s < segments; s++)
                {
                    int i = r * (segments + 1) + s, j = i + segments + 1;
                    tris.Add(i); tris.Add(j); tris.Add(i + 1); tris.Add(i + 1); tris.Add(j); tris.Add(j + 1);
                }
            var m = new Mesh { name = name };
            m.SetVertices(verts);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            return m;
        }
    }
}
