// Stand-in for Cinemachine: CameraState, the result of a virtual camera's pipeline.
using UnityEngine;

namespace Cinemachine
{
    /// <summary>
    /// Cinemachine's CameraState also carries a reference up, a look-at point, blend hints and
    /// custom blendables, which this stub lacks.
    /// </summary>
    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 PositionCorrection;
        public Quaternion OrientationCorrection;

        public static CameraState Default => new CameraState
        {
            Lens = LensSettings.Default,
            RawPosition = Vector3.zero,
            RawOrientation = Quaternion.identity,
            PositionCorrection = Vector3.zero,
            OrientationCorrection = Quaternion.identity
        };

        public Vector3 CorrectedPosition => RawPosition + PositionCorrection;
        public Quaternion CorrectedOrientation => RawOrientation * OrientationCorrection;
        public Vector3 FinalPosition => CorrectedPosition;
        public Quaternion FinalOrientation => Mathf.Abs(Lens.Dutch) > 0.0001f
            ? CorrectedOrientation * Quaternion.AngleAxis(Lens.Dutch, Vector3.forward)
            : CorrectedOrientation;

        public static CameraState Lerp(CameraState a, CameraState b, float t)
        {
            return new CameraState
            {
                Lens = LensSettings.Lerp(a.Lens, b.Lens, t),
                RawPosition = Vector3.Lerp(a.CorrectedPosition, b.CorrectedPosition, t),
                RawOrientation = Quaternion.Slerp(a.CorrectedOrientation, b.CorrectedOrientation, t),
                PositionCorrection = Vector3.zero,
                OrientationCorrection = Quaternion.identity
            };
        }
    }
}
