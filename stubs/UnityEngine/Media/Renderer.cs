// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer, LineRenderer, TrailRenderer, ParticleSystemRenderer, SortingLayer and UnityEngine.Rendering.ReflectionProbeUsage (Unity engine): draw settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
}

namespace UnityEngine
{
    /// <summary>
    /// Here a layer's id is its position in the name list, so id and value are the same number. In
    /// Unity, a layer's id is a separate unique id that does not give the order; only value gives
    /// the order.
    /// </summary>
    public struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };
        int m_Id;

        // Layer ids are 0 for "Default", then one per new name in the order first seen.
        static int Id(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            lock (s_Names)
            {
                int i = s_Names.IndexOf(name);
                // A name not seen before is added as a new layer here, so a lookup by name always
                // gives an id. In Unity the set of layers is fixed by the project's settings.
                if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
                return i;
            }
        }

        public int id { get { return m_Id; } }
        public string name { get { return IDToName(m_Id); } }
        public int value { get { return m_Id; } }

        public static SortingLayer[] layers
        {
            get
            {
                lock (s_Names)
                {
                    var r = new SortingLayer[s_Names.Count];
                    for (int i = 0; i < r.Length; i++) r[i].m_Id = i;
                    return r;
                }
            }
        }

        public static int NameToID(string name) { return Id(name); }
        public static int GetLayerValueFromName(string name) { return Id(name); }
        public static int GetLayerValueFromID(int id) { return id; }
        public static bool IsValid(int id) { lock (s_Names) return id >= 0 && id < s_Names.Count; }

        public static string IDToName(int id)
        {
            lock (s_Names) return id >= 0 && id < s_Names.Count ? s_Names[id] : "<unknown layer>";
        }
    }

    public class Renderer : Component
    {
        Material m_SharedMaterial;
        Material m_InstanceField;
        int m_RendererOwnerId;

        public Renderer() { m_RendererOwnerId = GetInstanceID(); }

        // A copy made by Instantiate shares the original's material until it asks for its own.
        Material m_Instance
        {
            get
            {
                if (m_RendererOwnerId != GetInstanceID()) { m_InstanceField = null; m_RendererOwnerId = GetInstanceID(); }
                return m_InstanceField;
            }
            set { m_RendererOwnerId = GetInstanceID(); m_InstanceField = value; }
        }
        bool m_Enabled = true;
        int m_SortingLayerId;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get { return m_SortingLayerId; } set { m_SortingLayerId = value; } }
        public string sortingLayerName { get { return SortingLayer.IDToName(m_SortingLayerId); } set { m_SortingLayerId = SortingLayer.NameToID(value); } }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; m_Instance = null; }
        }

        /// <summary>
        /// Only one material is kept: setting an array keeps element 0, and reading gives at most
        /// one. Unity keeps one material per submesh.
        /// </summary>
        public Material[] sharedMaterials
        {
            get { return m_SharedMaterial == null ? new Material[0] : new[] { m_SharedMaterial }; }
            set { sharedMaterial = value != null && value.Length > 0 ? value[0] : null; }
        }

        // As in Unity, reading material makes (once) an instance of the shared material for this
        // renderer alone.
        public Material material
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material(Shader.Find("Sprites/Default"));
                    m_Instance.name = (m_SharedMaterial != null ? m_SharedMaterial.name : "Default-Material") + " (Instance)";
                    m_SharedMaterial = m_Instance;
                }
                return m_Instance;
            }
            set { m_SharedMaterial = value; m_Instance = value; }
        }

        public Material[] materials
        {
            get { return new[] { material }; }
            set { material = value != null && value.Length > 0 ? value[0] : null; }
        }

        /// <summary>
        /// The base bounds are a zero-size box at the transform's position, whereas Unity's cover
        /// the drawn geometry. ParticleSystemRenderer does not override this, so its bounds are
        /// always this box.
        /// </summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        // Visible when enabled on an active object and inside some enabled camera's view.
        public bool isVisible
        {
            get
            {
                // Unity sets isVisible from whether any camera actually drew the renderer. Here it
                // is only a test of the bounds against each frustum in Camera.allCameras.
                if (!m_Enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (var cam in Camera.allCameras)
                    if (GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(cam), b)) return true;
                return false;
            }
        }
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = sprite.bounds;
                Vector3 c = local.center;
                if (flipX) c.x = -c.x;
                if (flipY) c.y = -c.y;
                Vector3 e = local.extents;
                var result = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int sx = -1; sx <= 1; sx += 2)
                    for (int sy = -1; sy <= 1; sy += 2)
                        result.Encapsulate(transform.TransformPoint(new Vector3(c.x + sx * e.x, c.y + sy * e.y, c.z)));
                return result;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Vector3 c = local.center, e = local.extents;
                var result = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    result.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return result;
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_PositionsField = new Vector3[2];
        int m_OwnerId;

        public LineRenderer() { m_OwnerId = GetInstanceID(); }

        // A copy made by Instantiate gets its own positions on first use.
        Vector3[] m_Positions
        {
            get
            {
                if (m_OwnerId != GetInstanceID()) { m_PositionsField = (Vector3[])m_PositionsField.Clone(); m_OwnerId = GetInstanceID(); }
                return m_PositionsField;
            }
        }

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { var p = m_Positions; Array.Resize(ref p, Math.Max(0, value)); m_PositionsField = p; }
        }

        [Obsolete("Use positionCount instead.")]
        public int numPositions { get { return positionCount; } set { positionCount = value; } }

        [Obsolete("Use positionCount instead.")]
        public void SetVertexCount(int count) { positionCount = count; }

        [Obsolete("Use startWidth, endWidth or widthCurve instead.")]
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

        [Obsolete("Use startColor, endColor or colorGradient instead.")]
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException("index", "Index out of bounds.");
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException("index", "Index out of bounds.");
            return m_Positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }

        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Func<Vector3, Vector3> world = p => useWorldSpace ? p : transform.TransformPoint(p);
                var b = new Bounds(world(m_Positions[0]), Vector3.zero);
                foreach (var p in m_Positions) b.Encapsulate(world(p));
                return b;
            }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        /// <summary>
        /// Here no trail points are recorded, so positionCount is always 0 and Clear does nothing.
        /// In Unity the trail collects points as the object moves.
        /// </summary>
        public int positionCount { get { return 0; } }

        public void Clear() { }
    }
}
