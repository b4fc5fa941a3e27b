/*
 * Wraps a CinemachineBrain in static state so any code can switch, tween and override the active
 * virtual camera. The managed camera's LookAt and Follow are redirected to two proxy transforms
 * created in Awake. LateUpdate moves the follow proxy and a rotation-offset extension from look
 * input. The camera's real targets and lens are cached so overrides can be reset, and they are
 * written back onto the camera when a later tween replaces it. CameraTween queues a one-shot blend
 * that the global blend-override delegate uses at the next switch, and sets priorities on a fixed
 * scale: 30 for cutscene cameras, 15 for the gameplay camera and 5 for inactive ones.
 */
using Cinemachine;
using UnityEngine;
using Rewired;
using System;
using System.Collections;
using Audio;

[RequireComponent(typeof(CinemachineBrain))]
public class CameraOperator : MonoBehaviour
{
    public static bool brainHasActiveVirtualCamera => brain.ActiveVirtualCamera != null;
    public static ICinemachineCamera ActiveVirtualCamera => brain.ActiveVirtualCamera;

    /// <summary>
    /// Set in Awake; every static member relies on these two, so a second CameraOperator would
    /// overwrite them.
    /// </summary>
    private static CinemachineBrain brain;
    private static CameraOperator instance;

    // overrides for camera
    private static CinemachineVirtualCamera vCam, vCamGameplay;
    /// <summary>
    /// Real lens and targets of vCam, kept while vCam itself points at the proxies, and written
    /// back onto it before it is replaced.
    /// </summary>
    private static LensSettings _lensSettings;
    private static Transform _lookat, _offsetLookat;
    private static CameraLookatType _lookatType;
    private static Transform _follow, _offsetFollow;
    private static CameraFollowType _followType;
    private static CinemachineCameraOffsetRotate _offsetExtension;

    // offset related things
    private static Vector3 _offsetTweened, _offsetVel;
    /// <summary>
    /// Seconds of idle look input left before auto-align starts; reset to 1 whenever look input
    /// arrives.
    /// </summary>
    private static float _cameraAutoAlignDelay = 1;

    // other things
    private static CinemachineBlendDefinition? nextBlend = null;
    private static bool _inBlend = false;
    private static bool _shakeOnFinish = false;
    private Rewired.Player rewired;

    private void Awake()
    {
        brain = GetComponent<CinemachineBrain>();
        instance = brain.GetComponent<CameraOperator>();

        rewired = ReInput.players.GetPlayer(0);
        // These proxies are what the managed camera actually follows and looks at, so their pose
        // can be offset without moving the real targets.
        _offsetLookat = new GameObject("_CameraOperatorOffsetLookatTarget").transform;
        _offsetFollow = new GameObject("_CameraOperatorOffsetFollowTarget").transform;
        _inBlend = false;
    }

    private void OnEnable()
    {
        // Blend-finished events are handled only while this component is enabled.
        GetCinemachineBlendState.onCameraBlendFinished += CameraBlendFinished;
    }

    private void OnDisable()
    {
        GetCinemachineBlendState.onCameraBlendFinished -= CameraBlendFinished;
    }

    private void LateUpdate()
    {
        // this won't work if another brain exists and has different virtual camera targets
        // is it possible to do active brain checking? would probably need to do the hierarchy transform thing again?
        if (!brainHasActiveVirtualCamera)
            return;

        // On the first frame with an active camera and none cached, the active camera is adopted,
        // its real settings are cached and it is redirected to the proxies; the cast expects a
        // CinemachineVirtualCamera.
        if (vCam == null)
        {
            vCam = (CinemachineVirtualCamera)brain.ActiveVirtualCamera;
            _lensSettings = vCam.m_Lens;
            _lookat = vCam.m_LookAt;
            _follow = vCam.m_Follow;
            SetOffsetLookatTarget(_lookat);
            SetOffsetFollowTarget(_follow);
            CheckCinemachineExtensions();
        }

        // With no follow target, look input only tilts the view through the rotation extension,
        // and the proxy is not moved.
        if (_follow == null)
        {
            // this needs to know the hand position becauuuusee stuffff uuugh
             var newOffset = new Vector3(
                 Mathf.Clamp(-rewired.GetAxis("Vertical Look"), -1f, 1f),
                 Mathf.Clamp(rewired.GetAxis("Horizontal Look"), -1f, 1f)
                 );

             // Vertical look becomes pitch (x) and horizontal look becomes yaw (y); each is
             // clamped to ±1, scaled to at most 10 degrees, then smoothed over about 0.5 s.
             _offsetTweened = Vector3.SmoothDamp(_offsetTweened, newOffset * 10f, ref _offsetVel, 0.5f);
            _offsetExtension.m_Offset = _offsetTweened;
            return;
        }

        switch (_followType)
        {
            case CameraFollowType.DEFAULT:
                // The proxy copies the real follow pose each frame, and the same smoothed look
                // offset is applied on top.
                _offsetFollow.SetPositionAndRotation(_follow.position, _follow.rotation);
                var newOffset = new Vector3(
                    Mathf.Clamp(-rewired.GetAxis("Vertical Look"), -1f, 1f),
                    Mathf.Clamp(rewired.GetAxis("Horizontal Look"), -1f, 1f)
                    );

                _offsetTweened = Vector3.SmoothDamp(_offsetTweened, newOffset * 10f, ref _offsetVel, 0.5f);
                _offsetExtension.m_Offset = _offsetTweened;
                break;

            case CameraFollowType.THIRDPERSONFOLLOW:
                Vector3 offset;
                // Joystick input is a rate, so it is scaled by frame time: full stick at
                // sensitivity 1 turns 25 degrees per second. Mouse input is already a per-frame
                // delta and is used as is.
                if (QuaroRaController.currentControllerType == ControllerType.Joystick)
                {
                    offset = new Vector3(
                        25f * FileStorage.options.GetJoystickLookSensitivity().x * rewired.GetAxis("Horizontal Look"),
                        -25f * FileStorage.options.GetJoystickLookSensitivity().y * rewired.GetAxis("Vertical Look"),
                        0
                        ) * Time.unscaledDeltaTime;
                }
                else
                {
                    offset = new Vector3(
                        0.05f * FileStorage.options.GetMouseLookSensitivity().x * rewired.GetAxis("Horizontal Look"),
                        -0.05f * FileStorage.options.GetMouseLookSensitivity().y * rewired.GetAxis("Vertical Look"),
                        0
                        );
                }
                // Auto-align yaws toward the horizontal direction of movement only after look
                // input has been idle. The delay falls from 1 s, then the weight 1 - delay ramps
                // from 0 to 1 over the next second, times 70 degrees per second.
                float autoAlign = 0;
                if (offset.magnitude == 0)
                {
                    _cameraAutoAlignDelay -= Time.unscaledDeltaTime;
                    autoAlign = Mathf.Clamp01(1 - _cameraAutoAlignDelay) * Vector3.Normalize(new Vector2(rewired.GetAxis("Horizontal"), rewired.GetAxis("Vertical"))).x * 70 * Time.unscaledDeltaTime;
                    // Scaled by how far the target moved since the proxy was last snapped to it,
                    // divided by deltaTime * 10. For example, 0.5 units in 0.05 s gives 0.5 / 0.5
                    // = 1; while time is paused the factor is 0.
                    autoAlign *= Time.deltaTime > 0 ? Vector3.Distance(_offsetFollow.position, _follow.position) / (Time.deltaTime * 10f) : 0;
                }
                else
                {
                    _cameraAutoAlignDelay = 1;
                }
                // Yaw and then pitch are applied in the proxy's own local space.
                _offsetFollow.rotation *= Quaternion.AngleAxis(offset.x + autoAlign, Vector3.up);
                _offsetFollow.rotation *= Quaternion.AngleAxis(offset.y, Vector3.right);

                // Roll is dropped and pitch is limited to 20 degrees either side of level. Because
                // localEulerAngles runs from 0 to 360, 30 becomes 20 and 300 becomes 340, while 10
                // or 350 stay as they are.
                Vector3 newEulerAngles = _offsetFollow.localEulerAngles;
                newEulerAngles.z = 0;

                if (newEulerAngles.x > 180 && newEulerAngles.x < 340)
                    newEulerAngles.x = 340;
                else if (newEulerAngles.x < 180 && newEulerAngles.x > 20)
                    newEulerAngles.x = 20;

                _offsetFollow.localEulerAngles = newEulerAngles;

                // Re-snapping the position last also makes the next frame's auto-align distance
                // equal to one frame of target movement.
                _offsetFollow.position = _follow.position;

                break;

            default:
                break;
        }
    }

    // on blend delegation
    private CameraOperator()
    {
        // Installs this instance's delegate as Cinemachine's global blend override, so every
        // camera switch passes through GetBlendOverrideDelegate.
        CinemachineCore.GetBlendOverride = GetBlendOverrideDelegate;
    }

    private static void ClearNextBlend()
    {
        nextBlend = null;
    }

    private static void SetNextBlend(CinemachineBlendDefinition blend)
    {
        nextBlend = blend;
    }

    private CinemachineBlendDefinition GetBlendOverrideDelegate(
        ICinemachineCamera fromVcam,
        ICinemachineCamera toVcam,
        CinemachineBlendDefinition defaultBlend,
        MonoBehaviour owner)
    {
        // Marks a blend as running; CameraBlendFinished clears the mark.
        _inBlend = true;
        // there was a blend defined before camera switch
        if (nextBlend != null)
        {
            // A queued blend is used once and then cleared, so later switches fall back to the
            // default blend.
            CinemachineBlendDefinition blend = nextBlend.Value;
            nextBlend = null;
            return blend;
        }

        return defaultBlend;
    }

    // overrides
    public static void CameraTween(CinemachineVirtualCamera camera, CinemachineBlendDefinition.Style blend = CinemachineBlendDefinition.Style.EaseInOut, float time = 2f, bool cutsceneOverride = false, bool shakeOnFinish = false, bool syncToBeat = false, bool downbeat = false)
    {
        // find time to start
        var beatOffset = Audio.FMODEventController.GetSyncOffset(time, downbeat);

        // this ensures the tweening waits until the beat to start
        instance.StopAllCoroutines();
        // Stopping every coroutine on the instance cancels any tween still waiting for its beat,
        // so only the latest request is applied; the beat-aligned start time was computed just
        // above from the blend time and the downbeat flag.
        instance.StartCoroutine(CameraTween(camera, blend, time, cutsceneOverride, shakeOnFinish, syncToBeat, beatOffset));
    }

    private static IEnumerator CameraTween(
        CinemachineVirtualCamera camera,
        CinemachineBlendDefinition.Style blend,
        float time,
        bool cutsceneOverride,
        bool shakeOnFinish,
        bool syncToBeat,
        float beatOffset
        )
    {
        // this ensures the tweening waits until the beat to start
        // original idea was to use a previous coroutine like above, but this didnt work for some reason? body was never getting hit
        while (syncToBeat && FMODEventController.totalTimeElapsed < beatOffset)
        {
            // Without syncToBeat the loop is skipped and the switch happens in the same frame.
            yield return null;
        }

        // restore old vcam before replacing it with a new one
        if (vCam != null)
        {
            // Puts back the real lens and targets that the previous camera had before it was
            // pointed at the proxies.
            vCam.m_Lens = _lensSettings;
            vCam.m_LookAt = _lookat;
            vCam.m_Follow = _follow;
        }
        
        vCam = camera;

        // the weirdest aspect about this? brain.vcam.Priority changes during the blend
        // not sure what kind of delay/interpolation is acceptable that isn't tied to deltaTime
        if (brainHasActiveVirtualCamera)
        {
            // A custom blend is queued only if this tween switches cameras now: either it is a
            // cutscene, or no cutscene camera above priority 15 is live.
            if (cutsceneOverride || brain.ActiveVirtualCamera.Priority <= 15)
            {
                SetNextBlend(new CinemachineBlendDefinition(blend, time));
            }
            // the new vCam is cached even under a live cutscene camera, so a later restore writes its own values back
            _lensSettings = vCam.m_Lens;
            _lookat = vCam.m_LookAt;
            _follow = vCam.m_Follow;
            SetOffsetLookatTarget(_lookat);
            SetOffsetFollowTarget(_follow);
            CheckCinemachineExtensions();
        }
        else
        {
            SetNextBlend(new CinemachineBlendDefinition(blend, time));
            _lensSettings = vCam.m_Lens;
            _lookat = vCam.m_LookAt;
            _follow = vCam.m_Follow;
            SetOffsetLookatTarget(_lookat);
            SetOffsetFollowTarget(_follow);
            CheckCinemachineExtensions();
        }

        // set priority last so we can cache the before values for overrides
        if (cutsceneOverride)
        {
            // A cutscene replaces any live cutscene camera and sits at 30. The gameplay camera
            // keeps 15, so it takes over when the cutscene is dropped.
            if (brainHasActiveVirtualCamera && brain.ActiveVirtualCamera.Priority > 15)
                brain.ActiveVirtualCamera.Priority = 5;

            vCam.Priority = 30;
        }
        else
        {
            // A gameplay tween demotes the active camera unless a cutscene is live, then demotes
            // the previous gameplay camera, so only the new one holds 15.
            if (brainHasActiveVirtualCamera && brain.ActiveVirtualCamera.Priority <= 15)
                brain.ActiveVirtualCamera.Priority = 5;

            vCam.Priority = 15;

            if (vCamGameplay != null && vCam != vCamGameplay)
                vCamGameplay.Priority = 5;
            
            vCamGameplay = vCam;
        }

        // Read by CameraBlendFinished when the next blend ends.
        _shakeOnFinish = shakeOnFinish;
    }

    private void CameraBlendFinished()
    {
        if (_shakeOnFinish)
            CameraShake(1.5f);

        _inBlend = false;
    }

    private static void SetOffsetLookatTarget(Transform target)
    {
        // A null target leaves the camera's own target in place and the proxy untouched.
        if (target == null)
            return;

        vCam.m_LookAt = _offsetLookat;
        // The look-at proxy is placed at the target's pose only here; LateUpdate moves only the
        // follow proxy.
        _offsetLookat.SetPositionAndRotation(target.position, target.rotation);
        _lookatType = CameraLookatType.DEFAULT;
    }

    private static void SetOffsetFollowTarget(Transform target)
    {
        if (target == null)
            return;

        vCam.m_Follow = _offsetFollow;
        _offsetFollow.SetPositionAndRotation(target.position, target.rotation);
        
        // The follow type chosen here decides LateUpdate's branch: a 3rd-person follow component
        // gets orbit control, and anything else gets the smoothed offset.
        if (vCam.GetCinemachineComponent<Cinemachine3rdPersonFollow>())
        {
            _followType = CameraFollowType.THIRDPERSONFOLLOW;
        }
        else
        {
            _followType = CameraFollowType.DEFAULT;
        }
    }

    private static void CheckCinemachineExtensions()
    {
        if (vCam == null)
            return;

        // Each managed camera gets a rotation-offset extension, added if missing, which LateUpdate
        // writes into.
        if (!vCam.TryGetComponent(out _offsetExtension))
            _offsetExtension = vCam.gameObject.AddComponent<CinemachineCameraOffsetRotate>();
    }

    public static void DisableCutsceneOverride()
    {
        // Dropping the live cutscene camera to 5 lets the gameplay camera at 15 take over.
        if (brainHasActiveVirtualCamera && brain.ActiveVirtualCamera.Priority > 15)
            brain.ActiveVirtualCamera.Priority = 5;
    }

    public static void LookAtOverride(Transform target, bool setDefault = false)
    {
        // With setDefault the target also becomes the cached default, so LookAtReset and a later
        // restore use it.
        if (setDefault)
            _lookat = target;

        SetOffsetLookatTarget(target);
    }

    public static void LookAtReset()
    {
        SetOffsetLookatTarget(_lookat);
    }

    public static void FollowOverride(Transform target, bool setDefault = false)
    {
        if (setDefault)
            _follow = target;

        SetOffsetFollowTarget(target);
    }

    public static void FollowReset()
    {
        SetOffsetFollowTarget(_follow);
    }

    public static void LensOverride(LensSettings settings, bool setDefault = false)
    {
        // Needs vCam to be set already, by LateUpdate or by a tween; with setDefault, LensReset
        // and a later restore use these settings.
        if (setDefault)
            _lensSettings = settings;

        vCam.m_Lens = settings;
    }

    public static void LensReset()
    {
        vCam.m_Lens = _lensSettings;
    }

    public static void CameraShake(float amount)
    {
        // Does nothing unless the brain's object has an impulse source. The shake uses a 0.2 s
        // sustain at the given amplitude, plus a 0.1 s rumble at half strength on motor 0 of
        // player 0.
        if (brain.TryGetComponent(out CinemachineImpulseSource impulse))
        {
            impulse.m_ImpulseDefinition.m_TimeEnvelope.m_SustainTime = 0.2f;
            impulse.m_ImpulseDefinition.m_AmplitudeGain = amount;
            impulse.GenerateImpulse();
            ReInput.players.GetPlayer(0).SetVibration(0, 0.5f, 0.1f);
        }
    }
}
