using Platformer;
using Audio;
using Cinemachine;
using Platformer.Components;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OverworldTests : SceneTest
{

    static GameObject Find(string name) => GameObject.Find(name);
    static BaseCharacterController3D Beat => Find("Beat").GetComponent<BaseCharacterController3D>();
    static void Hold(string key, float seconds) => Keys(seconds, $"0 {key} down", System.FormattableString.Invariant($"{seconds - 0.05f} {key} up"));

    /// Runs the seconds with the input script's lines, their times counted from now.
    static void Keys(float seconds, params string[] lines) => Keys(seconds, null, lines);

    static void Keys(float seconds, System.Action afterFrame, params string[] lines)
    {
        var script = InputScript.Parse(lines);
        foreach (var e in script) e.time += Time.unscaledTime;
        Player.Run(seconds, script, afterFrame);
    }

    [Fact]
    public void PlayerWalksSprintsCrouchesJumpsAndSwims()
    {
        Host.Load("C2_Shack");
        Player.Run(0.2f);
        Assert.True(Beat.isOnStableGround);

        Hold("W", 0.5f);
        float walked = Beat.transform.position.z;
        Assert.InRange(walked, 2.5f, 5f);   // 10 units a second once up to speed

        Keys(0.5f, "0 W down", "0 LeftShift down", "0.48 W up", "0.48 LeftShift up");
        Assert.True(Beat.transform.position.z - walked > walked);   // sprinting covers more ground

        Keys(0.3f, "0 LeftControl down");
        Assert.Equal(GroundMovementState.Crouching, Beat.GetGroundMovementState());
        Assert.Equal(1f, Beat.GetComponent<CapsuleCollider>().height);
        Keys(0.3f, "0 LeftControl up");
        Assert.Equal(GroundMovementState.Default, Beat.GetGroundMovementState());

        float top = 0f;
        Keys(1.5f, () => top = Mathf.Max(top, Beat.transform.position.y), "0 Space down", "0.5 Space up");
        Assert.True(top > 1f, "jumped to " + top);
        Assert.True(Beat.isOnStableGround);

        // Facing east, then turning round to walk west, Beat stays upright and on his line.
        float line = Beat.transform.position.z;
        Hold("D", 1.5f);
        Hold("A", 0.6f);
        Assert.True(Vector3.Angle(Beat.transform.up, Vector3.up) < 1f, "tilted to " + Beat.transform.up);
        Assert.InRange(Beat.transform.position.z, line - 0.1f, line + 0.1f);

        // West into the pond: the head goes under and Beat swims.
        Beat.SetPosition(new Vector3(-6f, 0f, 0f));
        Hold("A", 1f);
        Assert.Equal(CharacterState.Swimming, Beat.GetCharacterState());
    }

    [Fact]
    public void JumpIsFullOnlyOnTheDownbeatAndTheWallGivesASecondJump()
    {
        Host.Load("C2_Shack");
        Player.Run(1f);
        Assert.True(FMODEventController.hasValidEvent);

        float Jump()
        {
            float start = Beat.transform.position.y, top = start;
            Keys(1.6f, () => top = Mathf.Max(top, Beat.transform.position.y), "0 Space down", "0.6 Space up");
            return top - start;
        }
        // At 100 bpm in 4/4 a downbeat falls every half bar (1.2 s): jump on one, then halfway between two.
        while (FMODEventController.downbeatProgress < 0.9f) Player.Run(0.02f);
        float onBeat = Jump();
        while (Mathf.Abs(FMODEventController.downbeatProgress - 0.4f) > 0.05f) Player.Run(0.02f);
        float offBeat = Jump();
        Assert.InRange(onBeat, 3.5f, 4.5f);   // maxJumpHeight
        Assert.InRange(offBeat / onBeat, 0.5f, 0.6f);   // three quarters of the speed: 9/16 of the height

        // Jumping into the wall, a second press kicks off it, away from the wall.
        Beat.SetPosition(new Vector3(6f, 0f, 10f));
        float nearest = 0f;
        Keys(0.5f, () => nearest = Mathf.Max(nearest, Beat.transform.position.x), "0 D down", "0 Space down", "0.3 Space up");
        Assert.True(nearest > 6.9f && !Beat.isOnStableGround);   // against the wall
        Keys(0.3f, "0 Space down");
        Assert.True(Beat.transform.position.x < nearest - 0.5f, "kicked off to " + Beat.transform.position.x);
    }

    [Fact]
    public void AShortHopStopsAtTheMinimumHeightAlongTheCharactersUpAndLettingGoOfCrouchUnderSprintStandsUp()
    {
        Host.Load("C2_Shack");
        Player.Run(1f);
        Keys(0.5f, "0 LeftControl down", "0.1 LeftShift down", "0.3 LeftControl up");
        Assert.Equal(2f, Beat.GetComponent<CapsuleCollider>().height);
        Assert.Equal(GroundMovementState.Sprinting, Beat.GetGroundMovementState());
        Keys(0.1f, "0 LeftShift up");

        // A tap on the downbeat (full speed) is cut to the minimum height, set by the field or by SetJumpHeight.
        float Hop()
        {
            while (FMODEventController.downbeatProgress < 0.9f) Player.Run(0.02f);
            float start = Beat.transform.position.y, top = start;
            Keys(1.6f, () => top = Mathf.Max(top, Beat.transform.position.y), "0 Space down", "0.05 Space up");
            return top - start;
        }
        Beat.minJumpHeight = 2f;
        Beat.ResetJumpHeight();
        Assert.InRange(Hop(), 1.8f, 3f);   // maxJumpHeight is 4
        Beat.minJumpHeight = 1f;
        Beat.SetJumpHeight(Beat.maxJumpHeight, 2f, Beat.timeToTop);
        Assert.InRange(Hop(), 1.8f, 3f);

        // With gravity sideways the cut works along Beat's up (+x): thrown that way fast, letting go of jump stops him short.
        Beat.SetPosition(new Vector3(0f, 30f, 40f));
        Beat.SetGravityDirection(Vector3.right);
        Keys(0.3f, "0 Space down");
        float from = Beat.transform.position.x, furthest = from;
        Beat.SetVelocity(Vector3.right * 40f);
        Keys(1f, () => furthest = Mathf.Max(furthest, Beat.transform.position.x), "0.05 Space up");
        Assert.InRange(furthest - from, 0f, 5f);
    }

    [Fact]
    public void TheCameraStaysWholeWhilePausedAndEachCameraKeepsItsOwnTargetsUnderACutsceneCamera()
    {
        Host.Load("C2_Shack");
        var gameplay = Find("CM Gameplay").GetComponent<CinemachineVirtualCamera>();
        gameplay.gameObject.AddComponent<Cinemachine3rdPersonFollow>();
        Player.Run(0.2f);
        Time.timeScale = 0f;
        Player.Run(0.1f);
        Time.timeScale = 1f;
        Quaternion follow = Find("_CameraOperatorOffsetFollowTarget").transform.rotation;
        Assert.False(float.IsNaN(follow.x + follow.y + follow.z + follow.w), "follow target turned to " + follow);

        // Under a live cutscene camera the porch camera is set up; once the cutscene ends, going back restores its own targets.
        var porch = Find("CM Porch").GetComponent<CinemachineVirtualCamera>();
        var cutscene = new GameObject("CM Cutscene").AddComponent<CinemachineVirtualCamera>();
        cutscene.Priority = 20;
        Player.Run(0.1f);
        CameraOperator.CameraTween(porch);
        cutscene.gameObject.SetActive(false);
        Player.Run(0.1f);
        CameraOperator.CameraTween(gameplay);
        Player.Run(0.1f);
        Assert.Null(porch.Follow);
    }

    [Fact]
    public void WalkingOntoTheRoadLoadsTheStationAndInteractingBringsBeatBackAtTheRoadSpawn()
    {
        Host.Load("C2_Shack");
        Player.Run(0.1f);
        Beat.SetPosition(new Vector3(0f, 0f, 22f));
        Keys(3f, "0 W down", "0.4 W up");
        Assert.Equal("C2_TrainStationNight", SceneManager.GetActiveScene().name);
        Assert.Equal("C2_TrainStationNight", FileStorage.variables.currentScene);
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, -8f), Beat.transform.position) < 0.05f);
        Assert.Equal(0, FileStorage.variables.areasVisited);

        // The road back needs Interact; it counts as a visited area.
        Hold("S", 0.5f);
        Keys(3f, "0 Return");
        Assert.Equal("C2_Shack", SceneManager.GetActiveScene().name);
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, 20f), Beat.transform.position) < 0.05f);
        Assert.Equal(1, FileStorage.variables.currentSpawn);
        Assert.Equal(1, FileStorage.variables.areasVisited);

        // The GoTo buttons and restart go through the same loader.
        LevelManager.RestartLevel(0);
        Player.Run(2f);
        Assert.True(Beat.transform.position.magnitude < 0.05f);
        LevelManager.RestartLevel(1);   // the reloaded scene places Beat, not the one it replaces
        Player.Run(2f);
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, 20f), Beat.transform.position) < 0.05f);
        new GameObject("Button").AddComponent<GoToMainMenu>().GoBaby();
        Player.Run(2f);
        Assert.Equal(QuaroRaController.mainMenuScene, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheCameraZoneBlendsToThePorchCameraAndLookInputTurnsTheShot()
    {
        Host.Load("C2_Shack");
        var brain = Object.FindObjectOfType<CinemachineBrain>();
        int finished = 0;
        System.Action count = () => finished++;
        GetCinemachineBlendState.onCameraBlendFinished += count;
        try
        {
            Player.Run(0.2f);
            Assert.Equal("CM Gameplay", brain.ActiveVirtualCamera.VirtualCameraGameObject.name);

            Beat.SetPosition(new Vector3(-6f, 0f, 9.5f));
            Keys(0.5f, "0 W down", "0.3 W up");
            Assert.Equal("CM Porch", brain.ActiveVirtualCamera.VirtualCameraGameObject.name);
            Assert.True(brain.IsBlending);
            Player.Run(1f);
            Assert.False(brain.IsBlending);
            Assert.Equal(1, finished);

            Keys(1f, "0 S down", "0.6 S up");
            Assert.Equal("CM Gameplay", brain.ActiveVirtualCamera.VirtualCameraGameObject.name);

            Host.SetAxis("Mouse X", 1f);
            Player.Run(1f);
            Host.SetAxis("Mouse X", 0f);
            Assert.True(Find("CM Gameplay").GetComponent<CinemachineCameraOffsetRotate>().m_Offset.y > 3f);

            CameraOperator.CameraShake(1.5f);
            Player.Run(0.1f);
            Assert.NotEqual(Find("CM Gameplay").transform.position, brain.transform.position);
        }
        finally
        {
            GetCinemachineBlendState.onCameraBlendFinished -= count;
        }
    }

    [Fact]
    public void TheMusicKeepsTheBeatClockAndFiresBeatAndMarkerTriggers()
    {
        Host.Load("C2_Shack");
        var lamp = Find("PorchLamp").GetComponent<Light>();
        int pulses = 0;
        float last = lamp.intensity;
        Player.Run(9.5f, null, () => { if (lamp.intensity != last && lamp.intensity == 2f) pulses++; last = lamp.intensity; });
        Assert.Equal(0.6f, FMODEventController.secondsPerBeat, 3);
        Assert.Equal(1.2f, FMODEventController.secondsPerDownbeat, 3);
        Assert.Equal(4, FMODEventController.currentBar);
        Assert.InRange(pulses, 7, 8);   // a downbeat every 1.2 s
        Assert.Equal("Intro", FMODEventController.lastMarker);
        Player.Run(0.2f);
        Assert.Equal("Verse", FMODEventController.lastMarker);

        // The station's announcement calls the train 2 s into its own event.
        Host.Load("C2_TrainStationNight");
        var call = Object.FindObjectOfType<TriggerEventAtAudioPosition>();
        int calls = 0;
        call.unityEvent.AddListener(() => calls++);
        Player.Run(1.9f);
        Assert.Equal(0, calls);
        Player.Run(0.3f);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void MusicPlayedBeforeTheControllerStartsOrAfterAStopIsTrackedAndAStopHolds()
    {
        var music = new FMODUnity.EventReference { Path = "event:/music/overworld" };
        Host.Load("Empty");
        FMODEventController.Play(music);   // another script's, before the scene's controller starts
        Scenes.Add<FMODEventController>("FMODEventController");
        Player.Run(2f);
        Assert.Equal(0.6f, FMODEventController.secondsPerBeat, 3);

        BackgroundMusicController.Stop(false);   // at once, with no fade
        Player.Run(0.5f);
        Assert.False(FMODEventController.hasValidEvent);

        FMODEventController.Play(music);
        BackgroundMusicController.Pause();   // as a level without music of its own does
        Player.Run(2.5f);
        BackgroundMusicController.Stop(true);
        FMODEventController.Play(music);   // the next music
        int beats = 0;
        Player.Run(3f, null, () => { if (FMODEventController.updateBeat != BeatType.NONE) beats++; });
        Assert.InRange(FMODEventController.totalTimeElapsed, 2.5f, 3.5f);
        Assert.True(beats > 0);
    }

    [Fact]
    public void QuaverFollowsClefWalksHisPathAndTheSpawnPointPlacesTheFollowerBehindBeat()
    {
        Host.Load("C2_Shack");
        Player.Run(0.1f);
        GameObject quaver = Find("Quaver"), clef = Find("Clef");
        Assert.Null(Find("Treble"));   // away: hidden

        float clefFurthest = -4f;
        Keys(1.5f, "0 W down", "1.45 W up");
        Player.Run(4f, null, () => clefFurthest = Mathf.Max(clefFurthest, clef.transform.position.z));
        Assert.True(Vector3.Distance(quaver.transform.position, Beat.transform.position) < 2f, $"Quaver at {quaver.transform.position}, Beat at {Beat.transform.position}");
        Assert.True(clefFurthest > 1.5f && clef.transform.position.z < clefFurthest, "Clef at " + clef.transform.position);   // to the porch and back

        // Beat's follower arrives with Beat, half a step behind the spawn point.
        FileStorage.variables.follower = "Quaver";
        Host.Load("C2_TrainStationNight");
        Player.Run(0.1f);
        Assert.False(PlayerPartyController.TryRefreshFollowers());   // the shack's party is gone
        LevelManager.LoadLevel("C2_Shack", 1);
        Player.Run(2f);
        // (the two capsules touch, so they settle a little apart)
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, 20f), Beat.transform.position) < 0.7f, "Beat at " + Beat.transform.position);
        Assert.True(Find("Quaver").transform.position.z > Beat.transform.position.z + 0.4f, "Quaver at " + Find("Quaver").transform.position);
    }

    [Fact]
    public void TheTimeOfDaySetsTheSunAndClockAndWakingUpStartsTheNextDay()
    {
        Host.Load("C2_Shack");
        Player.Run(0.1f);
        var sun = Find("Sun").GetComponent<Light>();
        var clock = Find("ClockText").GetComponent<TMPro.TextMeshPro>();
        Assert.Equal("MORNING", clock.text);
        Assert.Equal(1f, sun.intensity);
        Assert.Null(Find("Fireflies"));

        FileStorage.variables.currentTime = 4;
        Player.Run(0.1f);
        Assert.Equal("EVENING", clock.text);
        Assert.Equal(0.2f, sun.intensity);
        Assert.Equal(0.03f, RenderSettings.fogDensity);
        Assert.NotNull(Find("Fireflies"));

        Host.Load("C2_WakeUp");
        Player.Run(0.1f);
        Assert.Equal("DAY ONE\n<size=40%>EVENING", Find("PrevDay").GetComponent<TMPro.TextMeshPro>().text);
        Assert.Equal("DAY TWO\n<size=40%>MORNING", Find("NextDay").GetComponent<TMPro.TextMeshPro>().text);
        Player.Run(5f);
        Assert.Equal("C2_Shack", SceneManager.GetActiveScene().name);
        Assert.Equal(1, FileStorage.variables.currentDay);
        Assert.Equal("MORNING", Find("ClockText").GetComponent<TMPro.TextMeshPro>().text);
    }

    [Fact]
    public void TriggersFireOnTheCharacterAndPropsRespondToIt()
    {
        Host.Load("C2_Shack");
        Player.Run(0.1f);
        int entered = 0;
        Find("MailboxTrigger").GetComponent<GeneralTrigger>().OnEnter.AddListener(() => entered++);
        Keys(1f, "0 D down", "0.3 D up");
        Keys(1f, "0 A down", "0.5 A up");
        Keys(1f, "0 D down", "0.5 D up");
        Assert.Equal(1, entered);   // once only

        // Falling onto the bounce pad throws Beat back up.
        Beat.SetPosition(new Vector3(0f, 3f, -8f));
        float lowest = 3f, after = 0f;
        Player.Run(1.2f, null, () =>
        {
            float y = Beat.transform.position.y;
            if (y < lowest && after == 0f) lowest = y;
            else if (y > lowest + 0.01f) after = Mathf.Max(after, y);
        });
        Assert.True(lowest < 0.6f && after > 1.5f, $"lowest {lowest}, then {after}");

        // The bird by the porch takes off when Beat comes near.
        var bird = Find("Bird");
        Beat.SetPosition(new Vector3(-4f, 0f, 5f));
        Keys(1f, "0 W down", "0.5 W up");
        Assert.True(bird.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("BirdFly"));
        Assert.True(bird.transform.position.y > 1f);

        // The cart carries its platform along the track.
        Assert.True(Find("Platform").transform.position.x > 13f);
    }

    [Fact]
    public void SceneGroupsAndStoryLinkedObjectsFollowTheStory()
    {
        Host.Load("C2_Shack");
        Player.Run(0.1f);
        Assert.Null(Find("Radio"));
        FileStorage.variables.SetValue("$q_laundry_status", "completed");
        LevelManager.LoadLevel("C2_Shack");
        Player.Run(2f);
        Assert.NotNull(Find("Radio"));

        // By the road to the station and onto the platform edge: the arrival dialogue switches the group on and its
        // sceneStarted command hides the crowd; walking back, the departure switches it off.
        Beat.SetPosition(new Vector3(0f, 0f, 22f));
        Keys(3f, "0 W down", "0.4 W up");
        Beat.SetPosition(new Vector3(0f, 0f, 5f));
        Keys(0.5f, "0 W down", "0.3 W up");
        Assert.NotNull(Find("Train"));
        Assert.Null(Find("WaitingCrowd"));
        var brain = Object.FindObjectOfType<CinemachineBrain>();
        Assert.Equal("CM TrainArrival", brain.ActiveVirtualCamera.VirtualCameraGameObject.name);
        Beat.SetPosition(new Vector3(0f, 0f, 0f));
        Player.Run(0.5f);
        Assert.Null(Find("Train"));
        Assert.Equal("CM Gameplay", brain.ActiveVirtualCamera.VirtualCameraGameObject.name);
    }
}
