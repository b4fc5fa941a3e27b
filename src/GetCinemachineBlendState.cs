/*
 * Sits beside a CinemachineBrain and raises onCameraBlendFinished on the frame the brain stops
 * blending between virtual cameras.
 */
using Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineBrain))]
public class GetCinemachineBlendState : MonoBehaviour
{
    public static event System.Action onCameraBlendFinished;

    private CinemachineBrain brain;
    private bool wasBlending;

    void Awake()
    {
        brain = GetComponent<CinemachineBrain>();
    }

    void LateUpdate()
    {
        bool isBlending = brain.IsBlending;
        if (wasBlending && !isBlending)
        {
            onCameraBlendFinished?.Invoke();
        }
        wasBlending = isBlending;
    }
}
