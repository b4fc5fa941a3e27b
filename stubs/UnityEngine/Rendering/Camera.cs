// Stand-in for the Unity engine: Camera. Camera.main is the enabled camera on the active object tagged
// "MainCamera"; WorldToScreenPoint projects through the camera's perspective (or orthographic) matrix onto
// the 1920x1080 screen. Nothing is drawn, but each frame every enabled camera runs the built-in pipeline's
// camera messages on its object (OnPreCull, OnPreRender, OnRenderImage, OnPostRender).
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        static Camera()
        {
            StandIn.Host.FrameEnded += RenderAll;
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }

        float? customAspect;
        /// Screen width over height unless a script sets it (ResetAspect goes back to the screen's).
        public float aspect
        {
            get => customAspect ?? (float)Screen.width / Screen.height;
            set => customAspect = value;
        }
        public void ResetAspect() => customAspect = null;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                    foreach (Camera c in go.GetComponents<Camera>())
                        if (c.enabled) return c;
                return null;
            }
        }

        /// The enabled cameras on active objects.
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

        /// World to camera space: the camera's position and rotation (not its scale), looking down -z.
        public Matrix4x4 worldToCameraMatrix
            => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                    return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        Matrix4x4? customCullingMatrix;
        public Matrix4x4 cullingMatrix
        {
            get => customCullingMatrix ?? projectionMatrix * worldToCameraMatrix;
            set => customCullingMatrix = value;
        }
        public void ResetCullingMatrix() => customCullingMatrix = null;

        /// Screen pixels from the bottom left; z is the distance in front of the camera in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cam = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
            float w = clip.w == 0f ? 1e-6f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
            => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        public static float VerticalToHorizontalFieldOfView(float verticalFieldOfView, float aspectRatio)
            => 2f * Mathf.Atan(Mathf.Tan(verticalFieldOfView * Mathf.Deg2Rad * 0.5f) * aspectRatio) * Mathf.Rad2Deg;
        public static float HorizontalToVerticalFieldOfView(float horizontalFieldOfView, float aspectRatio)
            => 2f * Mathf.Atan(Mathf.Tan(horizontalFieldOfView * Mathf.Deg2Rad * 0.5f) / aspectRatio) * Mathf.Rad2Deg;

        RenderTexture frame;

        /// One frame of the built-in pipeline for every enabled camera, in depth order: the camera
        /// messages run on the scripts of its object; image effects chain into the screen (null).
        static void RenderAll()
        {
            foreach (Camera cam in allCameras.OrderBy(c => c.depth))
            {
                if (cam.destroyed || !cam.isActiveAndEnabled) continue;
                MonoBehaviour[] scripts = cam.GetComponents<MonoBehaviour>();
                foreach (MonoBehaviour mb in Enabled(scripts)) Messages.Call(mb, "OnPreCull");
                foreach (MonoBehaviour mb in Enabled(scripts)) Messages.Call(mb, "OnPreRender");
                MonoBehaviour[] effects = Enabled(scripts).Where(mb => Messages.Find(mb.GetType(), "OnRenderImage", 2) != null).ToArray();
                cam.frame ??= new RenderTexture(cam.pixelWidth, cam.pixelHeight, 24);
                RenderTexture source = cam.frame;
                for (int i = 0; i < effects.Length; i++)
                {
                    RenderTexture destination = i == effects.Length - 1 ? null : new RenderTexture(cam.pixelWidth, cam.pixelHeight, 0);
                    try { Messages.Find(effects[i].GetType(), "OnRenderImage", 2).Invoke(effects[i], new object[] { source, destination }); }
                    catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                    source = destination;
                }
                foreach (MonoBehaviour mb in Enabled(scripts)) Messages.Call(mb, "OnPostRender");
            }
        }

        static MonoBehaviour[] Enabled(MonoBehaviour[] scripts)
            => scripts.Where(mb => mb != null && mb.isActiveAndEnabled).ToArray();
    }
}
