// Stand-in for Unity's Camera (UnityEngine): projection maths over Screen.width x Screen.height, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();

        private float m_FieldOfView = 60f;
        private float m_NearClipPlane = 0.3f;
        private float m_FarClipPlane = 1000f;
        private bool m_Orthographic;
        private float m_OrthographicSize = 5f;
        private float m_Depth;
        private int m_CullingMask = -1;
        private Color m_BackgroundColor = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0.0196078438f);
        private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

        // Vertical field of view in degrees.
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        // Half the view's height in world units, for orthographic cameras.
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
        /// <summary>
        /// The viewport rect is fixed to the full screen and has no setter, so pixelRect,
        /// pixelWidth and pixelHeight always match the whole screen. In Unity a camera can render
        /// into a settable part of the screen instead.
        /// </summary>
        public Rect rect { get { return new Rect(0f, 0f, 1f, 1f); } }

        /// <summary>
        /// This is read-only and always the screen's width over its height, or 1 when the height is
        /// 0. Unity also lets a script set the aspect and derives it from the camera's own rect.
        /// </summary>
        public float aspect
        {
            get
            {
                int h = Screen.height;
                return h > 0 ? (float)Screen.width / h : 1f;
            }
        }

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                for (int i = 0; i < all.Count; i++)
                {
                    Camera c = all[i];
                    if (c.IsLive && c.gameObject.tag == "MainCamera")
                        return c;
                }
                return null;
            }
        }

        // The camera being rendered: none, as nothing is rendered.
        public static Camera current { get { return null; } }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> result = new List<Camera>();
                foreach (Camera c in all)
                    if (c.IsLive)
                        result.Add(c);
                return result.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // A ray from the near plane through the viewport point (0..1 on both axes).
        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform t = transform;
            Quaternion rot = t.rotation;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            if (m_Orthographic)
            {
                Vector3 local = new Vector3(nx * m_OrthographicSize * aspect, ny * m_OrthographicSize, m_NearClipPlane);
                return new Ray(t.position + rot * local, rot * Vector3.forward);
            }
            float tanHalf = (float)Math.Tan(m_FieldOfView * Math.PI / 360.0);
            Vector3 dir = new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
            return new Ray(t.position + rot * (dir * m_NearClipPlane), rot * dir);
        }

        // Screen pixels (origin bottom left) and, as z, the distance in world units in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float nx, ny;
            if (m_Orthographic)
            {
                nx = local.x / (m_OrthographicSize * aspect);
                ny = local.y / m_OrthographicSize;
            }
            else
            {
                float tanHalf = (float)Math.Tan(m_FieldOfView * Math.PI / 360.0);
                nx = local.x / (local.z * tanHalf * aspect);
                ny = local.y / (local.z * tanHalf);
            }
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 local;
            if (m_Orthographic)
            {
                local = new Vector3(nx * m_OrthographicSize * aspect, ny * m_OrthographicSize, z);
            }
            else
            {
                float tanHalf = (float)Math.Tan(m_FieldOfView * Math.PI / 360.0);
                local = new Vector3(nx * tanHalf * aspect * z, ny * tanHalf * z, z);
            }
            return t.position + t.rotation * local;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        // GL.wireframe while this camera rendered last (between its scripts' OnPreRender and OnPostRender).
        internal bool renderedWireframe;

        // Each frame after LateUpdate: the live cameras by depth render; nothing is drawn, but the scripts on a
        // camera's object get OnPreRender before and OnPostRender after.
        internal static void InternalRender()
        {
            foreach (Camera cam in allCameras.OrderBy(c => c.depth))
            {
                // Only these two messages are sent. Unity also sends OnPreCull before culling and
                // OnRenderObject and OnRenderImage while rendering, and none of these reach a
                // script here.
                SendRender(cam, "OnPreRender");
                cam.renderedWireframe = GL.wireframe;
                SendRender(cam, "OnPostRender");
            }
        }

        private static void SendRender(Camera cam, string message)
        {
            foreach (MonoBehaviour mb in cam.GetComponents<MonoBehaviour>())
                if (mb.enableState && !mb.destroyed)
                    Messages.Call(mb, Messages.Find(mb.GetType(), message));
        }

        internal bool IsLive
        {
            get { return enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal override void OnCreated()
        {
            base.OnCreated();
            if (!all.Contains(this))
                all.Add(this);
        }

        internal override void OnRemoved()
        {
            all.Remove(this);
            base.OnRemoved();
        }
    }
}
