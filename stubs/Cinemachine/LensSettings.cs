// Stand-in for Cinemachine: LensSettings, the lens a virtual camera gives the Unity camera.
using System;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public static LensSettings Default => new LensSettings(40f, 10f, 0.1f, 5000f, 0f);

        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;

        public LensSettings(float verticalFOV, float orthographicSize, float nearClip, float farClip, float dutch)
        {
            FieldOfView = verticalFOV;
            OrthographicSize = orthographicSize;
            NearClipPlane = nearClip;
            FarClipPlane = farClip;
            Dutch = dutch;
        }

        /// <summary>
        /// t is not clamped here, unlike Cinemachine, which uses Mathf.Lerp and so keeps t within 0
        /// to 1.
        /// </summary>
        public static LensSettings Lerp(LensSettings a, LensSettings b, float t)
        {
            return new LensSettings(
                a.FieldOfView + (b.FieldOfView - a.FieldOfView) * t,
                a.OrthographicSize + (b.OrthographicSize - a.OrthographicSize) * t,
                a.NearClipPlane + (b.NearClipPlane - a.NearClipPlane) * t,
                a.FarClipPlane + (b.FarClipPlane - a.FarClipPlane) * t,
                a.Dutch + (b.Dutch - a.Dutch) * t);
        }
    }
}
