// Stand-in for UnityEngine.Camera and GeometryUtility (Unity engine): real orthographic/perspective projection from the camera's transform, nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        float m_Aspect = -1f;

        public Camera() { Register(this); }

        static void Register(Camera c)
        {
            lock (s_All)
                if (!s_All.Exists(x => ReferenceEquals(x, c))) s_All.Add(c);
        }

        private void Awake() { Register(this); }
        private void OnEnable() { Register(this); }

        // The 2D game's cameras are orthographic.
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public bool useOcclusionCulling { get; set; } = true;

        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = -1f; }

        public int pixelWidth { get { return (int)Math.Round(Screen.width * Mathf.Clamp01(rect.width)); } }
        public int pixelHeight { get { return (int)Math.Round(Screen.height * Mathf.Clamp01(rect.height)); } }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set
            {
                float w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        // Enabled cameras on active objects, in creation order.
        public static Camera[] allCameras
        {
            get
            {
                var r = new List<Camera>();
                lock (s_All)
                {
                    s_All.RemoveAll(c => c == null);
                    foreach (var c in s_All)
                        if (c.isActiveAndEnabled) r.Add(c);
                }
                return r.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        // The first enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera[] all = allCameras;
                foreach (var c in all)
                    if (c.gameObject.CompareTag("MainCamera")) return c;
                // With no camera tagged "MainCamera", this falls back to the first enabled camera,
                // whereas Unity's Camera.main returns null in that case.
                return all.Length > 0 ? all[0] : null;
            }
        }

        /// <summary>
        /// This is always null in this stub, since nothing is rendered; in Unity it is the camera
        /// doing the rendering while render callbacks run.
        /// </summary>
        public static Camera current { get { return null; } }

        // Half width and half height of the view at distance z in front of the camera.
        Vector2 HalfSize(float z)
        {
            float halfH = orthographic ? orthographicSize : Math.Abs(z) * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfH * aspect, halfH);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfSize(position.z);
            var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfSize(local.z);
            float vx = half.x != 0f ? local.x / half.x * 0.5f + 0.5f : 0.5f;
            float vy = half.y != 0f ? local.y / half.y * 0.5f + 0.5f : 0.5f;
            return new Vector3(vx, vy, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.width != 0f ? (position.x - pr.x) / pr.width : 0f, pr.height != 0f ? (position.y - pr.y) / pr.height : 0f, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        // The six planes (left, right, bottom, top, near, far), normals pointing inwards.
        internal Plane[] FrustumPlanes()
        {
            Vector3 pos = transform.position;
            Quaternion rot = transform.rotation;
            Vector3 fwd = rot * Vector3.forward, right = rot * Vector3.right, up = rot * Vector3.up;
            var planes = new Plane[6];
            if (orthographic)
            {
                Vector2 half = HalfSize(0f);
                planes[0] = new Plane(right, pos - right * half.x);
                planes[1] = new Plane(-right, pos + right * half.x);
                planes[2] = new Plane(up, pos - up * half.y);
                planes[3] = new Plane(-up, pos + up * half.y);
            }
            else
            {
                Vector2 half = HalfSize(1f);
                Vector3 l = (fwd - right * half.x), r = (fwd + right * half.x), b = (fwd - up * half.y), t = (fwd + up * half.y);
                planes[0] = new Plane(Vector3.Cross(up, l).normalized, pos);
                planes[1] = new Plane(Vector3.Cross(r, up).normalized, pos);
                planes[2] = new Plane(Vector3.Cross(b, right).normalized, pos);
                planes[3] = new Plane(Vector3.Cross(right, t).normalized, pos);
            }
            planes[4] = new Plane(fwd, pos + fwd * nearClipPlane);
            planes[5] = new Plane(-fwd, pos + fwd * farClipPlane);
            return planes;
        }
    }

    public sealed class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            if (camera == null) throw new ArgumentNullException("camera");
            return camera.FrustumPlanes();
        }

        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            if (planes == null) throw new ArgumentNullException("planes");
            if (planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.", "planes");
            Array.Copy(CalculateFrustumPlanes(camera), planes, 6);
        }

        // The box is outside when it lies wholly behind any one plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            if (planes == null) throw new ArgumentNullException("planes");
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (var p in planes)
            {
                Vector3 n = p.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }
}
