// The overworld levels: the shack the story starts in (the saved scene "C2_Shack") and the night train
// station it leads to. Each holds ground colliders, the player character on the motor, the party, spawn
// points, level triggers, the camera brain with its virtual cameras, the music and the level's props.
using System.Collections.Generic;
using Audio;
using Cinemachine;
using FMODUnity;
using InGameCutsceneStuff.Runtime;
using InGameCutsceneStuff.Runtime.Components;
using KinematicCharacterController;
using Overworld;
using Platformer;
using Platformer.Components;
using TMPro;
using StandIn;
using UnityEngine;
using Yarn.Unity;

public static partial class Scenes
{
    static partial void RegisterOverworld()
    {
        Host.RegisterScene("C2_Shack", OverworldScene.Shack);
        Host.RegisterScene("C2_TrainStationNight", OverworldScene.TrainStationNight);
        Host.RegisterScene("C2_WakeUp", OverworldScene.WakeUp);
    }
}

public static class OverworldScene
{
    /// The shack and its yard: Beat wakes by the bed; a pond, a wall to jump off, a bounce pad, a moving cart,
    /// a bird, a camera zone by the porch, and the road north to the train station.
    public static void Shack()
    {
        Scenes.Boot();
        var cam = Level("event:/music/overworld", out CinemachineVirtualCamera gameplayCam);
        Box("Ground", new Vector3(0f, -0.5f, 10f), new Vector3(60f, 1f, 80f));
        Box("Wall", new Vector3(8f, 5f, 10f), new Vector3(1f, 10f, 10f));
        Box("Pond", new Vector3(-12f, 1f, 0f), new Vector3(8f, 3f, 8f), true).gameObject.layer = LayerMask.NameToLayer("Water");

        BaseCharacterController3D beat = Character("Beat", new Vector3(0f, 0f, 0f), true);
        gameplayCam.Follow = beat.transform;

        // The party: Quaver follows Beat, Clef walks the path by the porch, Treble is away.
        var party = Scenes.Add<PlayerPartyController>("Party");
        party.beat = beat.gameObject;
        party.quaverNotFollower = FollowerMode.Follow;
        party.clefNotFollower = FollowerMode.FollowWaypoint;
        party.clefWaypointRef = "ClefPath";
        party.clefLoopType = CharacterControllerWaypointLoopTypes.PingPong;
        party.trebleNotFollower = FollowerMode.StayHidden;
        Character("Quaver", new Vector3(-2f, 0f, -2f), false).transform.SetParent(party.transform, true);
        Character("Clef", new Vector3(4f, 0f, -4f), false).transform.SetParent(party.transform, true);
        Character("Treble", new Vector3(-4f, 0f, -4f), false).transform.SetParent(party.transform, true);
        Scenes.Add<EnablePartyPrefab>("PartyPrefabs").partyPrefabs = new[] { new EnablePartyPrefab.PartyPrefab { prefab = party.gameObject, conditions = new EnablePartyPrefab.YarnVariable[0] } };

        var references = Scenes.Add<CutsceneReferencesGO>("CutsceneReferences");
        Scenes.Add<CharacterWalkPath>("ClefPath", references.transform).waypoints = new[]
        {
            new CharacterControllerWaypoint { position = new Vector3(4f, 0f, -4f), speed = 0.5f },
            new CharacterControllerWaypoint { position = new Vector3(4f, 0f, 2f), speed = 0.5f, waitTime = 1f },
        };
        // The radio on the porch plays only once the laundry quest is done.
        var radio = new GameObject("Radio");
        references.objectVariableAssociations.entries.Add(new YarnVariableSceneObjectLinks.Entry
        {
            name = "Radio",
            variables = { new YarnVariableSceneObjectLinks.Variable { name = "q_laundry_status", type = YarnVariableSceneObjectLinks.VariableType.String, stringValue = "completed" } },
            attachedGameobjects = { radio },
        });

        Scenes.Add<LevelSpawnPoints>("SpawnPoints").spawnpoints = new[]
        {
            new SpawnPoint { name = "Bed", position = new Vector3(0f, 0f, 0f), direction = 0f, virtualCamera = gameplayCam },
            new SpawnPoint { name = "Road", position = new Vector3(0f, 0f, 20f), direction = 180f, virtualCamera = gameplayCam },
        };

        var road = Box("RoadNorth", new Vector3(0f, 1f, 26f), new Vector3(6f, 3f, 2f), true).gameObject.AddComponent<LoadLevelTrigger>();
        road.level = "C2_TrainStationNight";

        // Standing on the porch hands the shot to the porch camera and back on leaving.
        var porchCam = VirtualCamera("CM Porch", new Vector3(-6f, 3f, 6f), Quaternion.Euler(10f, 90f, 0f), 5);
        var porch = Box("PorchZone", new Vector3(-6f, 1f, 12f), new Vector3(4f, 3f, 4f), true).gameObject.AddComponent<OverrideCameraTrigger>();
        porch.vCam = porchCam;
        porch.vCamOnExit = gameplayCam;
        porch.blendOnEnter = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 1f);
        porch.blendOnExit = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 1f);

        var bounce = Box("BouncePad", new Vector3(0f, 0.25f, -8f), new Vector3(2f, 0.5f, 2f), true).gameObject.AddComponent<BounceTrigger>();
        bounce.boingSFX = new EventReference { Path = "event:/sfx/boing" };

        var mailbox = Box("MailboxTrigger", new Vector3(4f, 1f, 0f), new Vector3(2f, 3f, 2f), true).gameObject.AddComponent<GeneralTrigger>();
        GameObject mailboxNote = Sign("MailboxNote", "CHECK THE MAILBOX");
        mailbox.OnEnter.AddListener(() => mailboxNote.SetActive(true));
        mailbox.OnExit.AddListener(() => mailboxNote.SetActive(false));

        // A cart on a loop carries the platform across the yard.
        var track = Scenes.Add<CinemachineSmoothPath>("CartTrack");
        track.m_Looped = true;
        track.m_Waypoints = new[]
        {
            new CinemachineSmoothPath.Waypoint { position = new Vector3(12f, 0.5f, -10f) },
            new CinemachineSmoothPath.Waypoint { position = new Vector3(20f, 0.5f, -10f) },
        };
        var cart = Scenes.Add<CinemachineDollyCart>("Cart");
        cart.m_Path = track;
        cart.m_Speed = 2f;
        cart.m_UpdateMethod = CinemachineDollyCart.UpdateMethod.FixedUpdate;
        var platform = Box("Platform", new Vector3(12f, 0.5f, -10f), new Vector3(3f, 0.2f, 3f));
        var mover = platform.gameObject.AddComponent<PhysicsMover>();
        var platformCart = platform.gameObject.AddComponent<MovingPlatformCart>();
        platformCart.mover = mover;
        platformCart.cart = cart;

        var bird = Box("Bird", new Vector3(-4f, 0.5f, 8f), new Vector3(3f, 2f, 3f), true).gameObject.AddComponent<WildlifeBehaviorBird>();
        bird.gameObject.AddComponent<Animator>();
        Scenes.Add<SpriteRenderer>("Sprite", bird.transform);
        bird.idleAnim = "BirdIdle";
        bird.flyingAnim = "BirdFly";
        bird.flapSFX = new EventReference { Path = "event:/sfx/flap" };

        // The beat pulses the porch light up on every downbeat and down on the upbeat; the verse marker lights the sign.
        var lamp = Scenes.Add<Light>("PorchLamp");
        var pulse = Scenes.Add<FMODEventTrigger>("DownbeatPulse");
        SetField(pulse, "triggerOn", 1);   // OnDownbeat
        SetField(pulse, "unityEvent", Event(() => lamp.intensity = 2f));
        var dim = Scenes.Add<FMODEventTrigger>("UpbeatDim");
        SetField(dim, "triggerOn", 2);     // OnUpbeat
        SetField(dim, "unityEvent", Event(() => lamp.intensity = 1f));
        GameObject radioSign = Sign("RadioSign", "ON AIR");
        var chorus = Scenes.Add<FMODEventTrigger>("VerseSign");
        SetField(chorus, "triggerOn", 4);  // OnMarker
        SetField(chorus, "markerName", "Verse");
        SetField(chorus, "unityEvent", Event(() => radioSign.SetActive(true)));

        var sun = Scenes.Add<DayNightSystem>("Sun");
        sun.weather = new List<Weather>
        {
            new Weather { name = "Clear", color = Color.white, intensity = 1f, orientation = new Vector3(50f, 30f, 0f), fogDensity = 0.01f },
            new Weather { name = "Dusk", color = new Color(1f, 0.6f, 0.4f), intensity = 0.6f, orientation = new Vector3(10f, 30f, 0f), fogDensity = 0.02f },
            new Weather { name = "Night", color = new Color(0.3f, 0.3f, 0.6f), intensity = 0.2f, orientation = new Vector3(-30f, 30f, 0f), fogDensity = 0.03f },
        };
        var day = new Day();
        foreach (string w in new[] { "Clear", "Clear", "Clear", "Dusk", "Night", "Night" }) day.timeSlots.Add(new TimeSlots { weather = w });
        day.timeSlots[4].dependentObjects.Add(Scenes.Add<Light>("Fireflies").gameObject);
        sun.days = new List<Day> { day, day, day };
        sun.previewDay = -1;   // no preview: the first update applies the saved day and time
        Scenes.Add<TimeOfDayDisplay>("Clock").text = Scenes.Add<TextMeshPro>("ClockText");
    }

    /// The night train station: a platform, the road back to the shack, and the station master's scene groups.
    public static void TrainStationNight()
    {
        Scenes.Boot();
        Level("event:/music/menu", out CinemachineVirtualCamera gameplayCam);
        Box("Platform", new Vector3(0f, -0.5f, -3f), new Vector3(30f, 1f, 40f));
        BaseCharacterController3D beat = Character("Beat", new Vector3(0f, 0f, 0f), true);
        gameplayCam.Follow = beat.transform;
        Scenes.Add<LevelSpawnPoints>("SpawnPoints").spawnpoints = new[]
        {
            new SpawnPoint { name = "Road", position = new Vector3(0f, 0f, -8f), direction = 0f, virtualCamera = gameplayCam },
        };
        Scenes.Add<CutsceneReferencesGO>("CutsceneReferences");

        var back = Box("RoadSouth", new Vector3(0f, 1f, -13f), new Vector3(6f, 3f, 2f), true).gameObject.AddComponent<LoadLevelTrigger>();
        back.level = "C2_Shack";
        back.spawnpoint = 1;
        back.requiresInteraction = true;
        back.iconAsset = Scenes.Add<InteractIcon>("InteractIconAsset");
        back.iconAsset.gameObject.SetActive(false);

        // The station master's groups: the arrival shot with the train, a shot meant to take over from the spawn's cut.
        var master = Scenes.Add<BackstageAnimMaster>("StationAnimMaster");
        master.sceneStartGroup = new GameObject("WaitingCrowd");
        Character("Commuter", new Vector3(3f, 0f, 6f), false).transform.SetParent(master.sceneStartGroup.transform, true);
        var arrivalCam = VirtualCamera("CM TrainArrival", new Vector3(10f, 4f, 0f), Quaternion.Euler(10f, -90f, 0f), 20);
        arrivalCam.gameObject.SetActive(false);
        var train = new GameObject("Train");
        train.SetActive(false);
        var arrival = new SceneAnimMaster.AnimGroup { vcam = arrivalCam.gameObject, OnVCamEnable = new UnityEngine.Events.UnityEvent(), OnVCamDisable = new UnityEngine.Events.UnityEvent(), enableObjects = { train } };
        master.animGroups.Add(arrival);
        // The arrival is a dialogue of the station's: walking onto the platform edge starts it (once); it hands on to
        // the departure, which walking back onto the platform starts.
        var runner = Scenes.Add<DialogueRunner>("StationRunner");
        runner.yarnProject = ScriptableObject.CreateInstance<YarnProject>();
        runner.yarnProject.sourceScripts = new[] { Resources.Load<TextAsset>("Dialogue/Station") };
        runner.variableStorage = Scenes.Boot().GetComponent<DialogueVariableStorageController>();
        DialogueTrigger Cutscene(string node, float z)
        {
            var trigger = Box(node, new Vector3(0f, 1f, z), new Vector3(10f, 3f, 2f), true).gameObject.AddComponent<DialogueTrigger>();
            trigger.startNode = node;
            trigger.startOnEnter = trigger.setVisitedAutomatically = true;
            trigger.dialogueRunner = runner;
            return trigger;
        }
        var departure = Cutscene("Station_Departure", 0f);
        departure.gameObject.SetActive(false);
        Cutscene("Station_Arrival", 8f).nextTriggerInChain = departure;

        // The station announcement: the train is called at 2 s into it.
        var announcer = Scenes.Add<StudioEventEmitter>("Announcer");
        announcer.EventReference = new EventReference { Path = "event:/music/menu_train" };
        announcer.PlayEvent = EmitterGameEvent.ObjectStart;
        var call = Scenes.Add<TriggerEventAtAudioPosition>("TrainCall");
        call.emitter = announcer;
        call.timelinePos = 2000f;
        call.canTriggerEvent = true;
        GameObject board = Sign("ArrivalsBoard", "NOW ARRIVING: THE NIGHT TRAIN");
        call.unityEvent.AddListener(() => board.SetActive(true));
    }

    /// The wake-up card between days (a dialogue loads it by name): the old and new day, then back to the shack.
    public static void WakeUp()
    {
        Scenes.Boot();
        var canvas = Scenes.Add<Canvas>("LevelLoadManager");
        Scenes.Add<LevelManager>("LevelManager", canvas.transform).gameObject.AddComponent<Animator>();
        var wake = Scenes.Add<WakeUpController>("WakeUp");
        wake.sceneToLoad = "C2_Shack";
        wake.useTransition = true;
        wake.sound = new EventReference { Path = "event:/sfx/wake_up" };
        wake.prevDay = Scenes.Add<TextMeshPro>("PrevDay", wake.transform);
        wake.nextDay = Scenes.Add<TextMeshPro>("NextDay", wake.transform);
        // The card holds for three seconds, then the animation's end loads the next scene.
        var hold = Scenes.Add<GeneralTrigger>("CardTimer");
        hold.countdown = 3f;
        hold.OnCountdown.AddListener(wake.LoadNextScene);
    }

    // ---- the parts every level has ----

    /// The level's persistent parts: the camera with the brain, the gameplay virtual camera, the level manager
    /// (its transition canvas) and the music.
    internal static Camera Level(string music, out CinemachineVirtualCamera gameplayCam)
    {
        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        var camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<CinemachineBrain>();
        cameraObject.AddComponent<CameraOperator>();
        cameraObject.AddComponent<GetCinemachineBlendState>();
        cameraObject.AddComponent<CinemachineImpulseSource>();
        gameplayCam = VirtualCamera("CM Gameplay", new Vector3(0f, 5f, -10f), Quaternion.Euler(20f, 0f, 0f), 10);

        var canvas = Scenes.Add<Canvas>("LevelLoadManager");
        var levelManager = Scenes.Add<LevelManager>("LevelManager", canvas.transform);
        levelManager.gameObject.AddComponent<Animator>();

        Scenes.Add<FMODEventController>("FMODEventController");
        Scenes.Add<BackgroundMusicController>("BackgroundMusic").music = new EventReference { Path = music };
        return camera;
    }

    static CinemachineVirtualCamera VirtualCamera(string name, Vector3 position, Quaternion rotation, int priority)
    {
        var vcam = Scenes.Add<CinemachineVirtualCamera>(name);
        vcam.transform.SetPositionAndRotation(position, rotation);
        vcam.Priority = priority;
        vcam.gameObject.AddComponent<CinemachineImpulseListener>();
        return vcam;
    }

    /// A character on the motor: the player (tag "Player", read from the input) or a party member (led by
    /// its navigation).
    internal static BaseCharacterController3D Character(string name, Vector3 position, bool player)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<KinematicCharacterMotor>();
        var controller = go.AddComponent<BaseCharacterController3D>();
        controller.gravityDirection = Vector3.up;   // the controller pulls against this direction
        controller.root = new GameObject("Root").transform;
        controller.root.SetParent(go.transform, false);
        controller.submergedReferencePoint = new GameObject("Head").transform;
        controller.submergedReferencePoint.SetParent(go.transform, false);
        controller.submergedReferencePoint.localPosition = new Vector3(0f, 1.5f, 0f);
        controller.waterLayer = LayerMask.GetMask("Water");
        controller.coyoteTime = 0.1f;
        controller.reverseCoyoteTime = 0.1f;
        go.AddComponent<DialogueSpeaker>();
        go.AddComponent<CharacterStatePrinter>();
        if (player)
        {
            go.tag = "Player";
            controller.allowWallJump = true;
            var input = go.AddComponent<CharacterControllerPlayerInput>();
            input.controller = controller;
            input.canCrouch = true;
            go.AddComponent<DialoguePlayer>();
        }
        else
        {
            // The party controller picks each member's navigation; the target only wakes its input.
            var input = go.AddComponent<CharacterControllerFollowInput>();
            input.controller = controller;
            input.isFollowingTarget = false;
            input.target = GameObject.FindWithTag("Player");
            controller.maxGroundMoveSpeed = 6f;
        }
        return controller;
    }

    internal static BoxCollider Box(string name, Vector3 center, Vector3 size, bool trigger = false)
    {
        var box = Scenes.Add<BoxCollider>(name);
        box.transform.position = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// A sign in the level, switched off: a text that shows while its object is active.
    static GameObject Sign(string name, string text)
    {
        var sign = Scenes.Add<TextMeshPro>(name);
        sign.text = text;
        sign.gameObject.SetActive(false);
        return sign.gameObject;
    }

    static UnityEngine.Events.UnityEvent Event(UnityEngine.Events.UnityAction action)
    {
        var e = new UnityEngine.Events.UnityEvent();
        e.AddListener(action);
        return e;
    }

    /// Sets a serialized field the component keeps protected (as the inspector would).
    static void SetField(object component, string field, object value)
    {
        var f = component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
        f.SetValue(component, f.FieldType.IsEnum ? System.Enum.ToObject(f.FieldType, value) : value);
    }
}

/// The host's view of a character (not part of the game): prints where the character is whenever its
/// movement state changes (walking, sprinting, crouching, in the air, swimming), as a player would see it.
public sealed class CharacterStatePrinter : MonoBehaviour
{
    string last = "";
    float started;

    void Start() => started = Time.time;

    void LateUpdate()
    {
        if (Time.time - started < Time.fixedDeltaTime) return;   // not yet through a physics step
        var c = GetComponent<BaseCharacterController3D>();
        string now = c.GetCharacterState() == CharacterState.Swimming ? "swimming"
            : !c.isOnStableGround ? (c.isInWallSlide ? "wall sliding" : "in the air")
            : c.GetGroundMovementState() != GroundMovementState.Default ? c.GetGroundMovementState().ToString().ToLowerInvariant()
            : c.playerInputVector.sqrMagnitude > 0f ? "walking" : "standing";
        if (now == last) return;
        last = now;
        System.Console.WriteLine(System.FormattableString.Invariant($"[{Time.unscaledTime:0.00}] {name}: {now} at {ScreenPrinter.V(transform.position)}"));
    }
}
