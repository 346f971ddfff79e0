// Stand-in for UnityEngine.Material, Shader, Mesh and MeshFilter (Unity engine): properties and geometry are kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        private Shader() { }

        /// <summary>
        /// This is always true here; Unity reports whether the shader can run on the current
        /// graphics hardware.
        /// </summary>
        public bool isSupported { get { return true; } }
        /// <summary>
        /// This is fixed at 2000, the geometry queue, for every shader, whereas Unity returns the
        /// queue the shader declares, such as a later one for transparent shaders.
        /// </summary>
        public int renderQueue { get { return 2000; } }

        // Every shader name is known: the same name gives the same Shader.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s) || s == null)
                {
                    s = new Shader();
                    s.name = name;
                    s_Shaders[name] = s;
                }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name ?? "", out id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name ?? ""] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        sealed class Props
        {
            public Dictionary<int, Color> colors = new Dictionary<int, Color>();
            public Dictionary<int, float> floats = new Dictionary<int, float>();
            public Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
            public Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
            public Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
            public Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();
            public HashSet<string> keywords = new HashSet<string>();

            public Props Copy()
            {
                return new Props
                {
                    colors = new Dictionary<int, Color>(colors), floats = new Dictionary<int, float>(floats),
                    vectors = new Dictionary<int, Vector4>(vectors), textures = new Dictionary<int, Texture>(textures),
                    offsets = new Dictionary<int, Vector2>(offsets), scales = new Dictionary<int, Vector2>(scales),
                    keywords = new HashSet<string>(keywords),
                };
            }
        }

        Props m_PropsField = new Props();
        int m_OwnerId;
        int m_RenderQueue = -1;

        // A copy made by Instantiate gets its own properties on first use.
        Props P
        {
            get
            {
                if (m_OwnerId != GetInstanceID()) { m_PropsField = m_PropsField.Copy(); m_OwnerId = GetInstanceID(); }
                return m_PropsField;
            }
        }

        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        // A blank placeholder.
        private Material() : this(Shader.Find("Standard")) { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            m_OwnerId = GetInstanceID();
        }

        public Material(Material source)
        {
            m_OwnerId = GetInstanceID();
            if (source == null)
            {
                shader = Shader.Find("Standard");
                name = "";
                return;
            }
            shader = source.shader;
            name = source.name;
            m_PropsField = source.P.Copy();
            m_OwnerId = GetInstanceID();
            m_RenderQueue = source.m_RenderQueue;
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset(s_MainTex); } set { SetTextureOffset(s_MainTex, value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale(s_MainTex); } set { SetTextureScale(s_MainTex, value); } }
        public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); } set { m_RenderQueue = value; } }
        public string[] shaderKeywords { get { return new List<string>(P.keywords).ToArray(); } set { P.keywords = new HashSet<string>(value ?? new string[0]); } }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }

        /// <summary>
        /// This is true only for ids set on this material as a color, float (ints included), vector
        /// or texture; texture offsets and scales do not count. Unity checks the properties the
        /// shader declares, so "_Color" reads false here until it has been set.
        /// </summary>
        public bool HasProperty(int nameID)
        {
            return P.colors.ContainsKey(nameID) || P.floats.ContainsKey(nameID) || P.vectors.ContainsKey(nameID) || P.textures.ContainsKey(nameID);
        }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { P.colors[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        /// <summary>
        /// An unset color reads as white for _Color and as transparent black for any other id,
        /// whereas Unity reads the default the shader declares for that property.
        /// </summary>
        public Color GetColor(int nameID) { Color c; return P.colors.TryGetValue(nameID, out c) ? c : (nameID == s_Color ? Color.white : new Color(0f, 0f, 0f, 0f)); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { P.floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { float f; return P.floats.TryGetValue(nameID, out f) ? f : 0f; }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { P.vectors[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { Vector4 v; return P.vectors.TryGetValue(nameID, out v) ? v : Vector4.zero; }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { P.textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { Texture t; return P.textures.TryGetValue(nameID, out t) ? t : null; }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { P.offsets[nameID] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { Vector2 v; return P.offsets.TryGetValue(nameID, out v) ? v : Vector2.zero; }

        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        public void SetTextureScale(int nameID, Vector2 value) { P.scales[nameID] = value; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { Vector2 v; return P.scales.TryGetValue(nameID, out v) ? v : Vector2.one; }

        public void EnableKeyword(string keyword) { P.keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { P.keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return P.keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            m_PropsField = mat.P.Copy();
            m_OwnerId = GetInstanceID();
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        public Mesh() { name = ""; }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        /// <summary>
        /// Indices are not checked against the vertex count, unlike Unity, which rejects triangles
        /// that point past the vertices; here a bad index only throws later, in RecalculateNormals.
        /// </summary>
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; } }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get; set; }

        public void Clear() { Clear(true); }

        /// <summary>
        /// keepVertexLayout is ignored here; in Unity it only decides whether the vertex attribute
        /// layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            uv = new Vector2[0];
            colors = new Color[0];
            normals = new Vector3[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        /// <summary>
        /// The submesh index is ignored here and by GetTriangles, so the mesh acts as a single
        /// submesh and its whole triangle list is replaced. Unity sets only the given submesh and
        /// fails for an index at or beyond subMeshCount.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
        public int[] GetTriangles(int submesh) { return triangles; }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }

        public Mesh mesh
        {
            get
            {
                if (!m_Instanced)
                {
                    var copy = new Mesh();
                    if (m_Mesh != null)
                    {
                        copy.name = m_Mesh.name + " Instance";
                        copy.vertices = m_Mesh.vertices;
                        copy.triangles = m_Mesh.triangles;
                        copy.uv = m_Mesh.uv;
                        copy.colors = m_Mesh.colors;
                        copy.normals = m_Mesh.normals;
                    }
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
