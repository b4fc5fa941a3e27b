// Stand-in for Cinemachine: CinemachineCore, the pipeline stages and the global blend override hook.
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }

        public delegate CinemachineBlendDefinition GetBlendOverrideDelegate(
            ICinemachineCamera fromVcam, ICinemachineCamera toVcam, CinemachineBlendDefinition defaultBlend, MonoBehaviour owner);

        public static GetBlendOverrideDelegate GetBlendOverride;

        static CinemachineCore()
        {
            StandIn.Host.Resetting += () => GetBlendOverride = null;
        }
    }
}
