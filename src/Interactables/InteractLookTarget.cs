/*
 * Exposes its serialized Cinemachine smooth path read-only, for callers to sample positions along
 * it.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;

namespace Interactables
{
    public class InteractLookTarget : MonoBehaviour
    {
        [SerializeField] private CinemachineSmoothPath path;
        public CinemachineSmoothPath Path
        {
            get { return path; }
        }
    }
}
