// The dialogue scenes: talking to characters in speech bubbles, the text log, the quest journal, the
// poster quest and the visual components, each composed with the field values a scene would hold.
// Prefabs sit under an inactive "Prefabs" object, so they never wake but their copies do.
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

public static partial class Scenes
{
    /// <summary>
    /// Implements one of the partial hooks that Register calls, so these scenes exist only after
    /// Scenes.Register has run.
    /// </summary>
    static partial void RegisterDialogue()
    {
        // Each name is paired with the method that composes that scene, as in the Logo scene
        // registered in Register.
        Host.RegisterScene("Dialogue", Dialogue);
        Host.RegisterScene("TextLog", TextLog);
        Host.RegisterScene("PosterQuest", PosterQuest);
        Host.RegisterScene("Visuals", Visuals);
    }

    /// Beat stands by Quaver: Interact starts the greeting (markup, timed options, variables), and once it is
    /// visited its chained follow-up. After a second the radio talks on its own (a side dialogue that advances
    /// by itself, on a runner of its own).
    static void Dialogue()
    {
        // Stage makes the camera, the tagged overlay canvas and the boot object; the inactive
        // holder it returns receives every prefab built below.
        Transform prefabs = Stage();
        // Beat is the only speaker here given a DialoguePlayer.
        Speaker("Beat", Vector3.zero).gameObject.AddComponent<DialoguePlayer>();
        // Quaver stands half a unit to Beat's right, so Beat starts inside the 2×2×2 talk areas
        // that Trigger puts under Quaver.
        Transform quaver = Speaker("Quaver", new Vector3(0.5f, 0f, 0f)).transform;
        Speaker("Treble", new Vector3(-1f, 0f, 0f));
        // The radio sits at (0, 2, 3). No trigger is parented to it, so it has no talk area.
        Speaker("Radio", new Vector3(0f, 2f, 3f));

        // One icon prefab is shared by every trigger in the scene.
        InteractIcon icon = InteractIconPrefab(prefabs);
        // Each SpeechBubbles call builds its own runner and bubble prefab, so the greeting and the
        // radio run on separate runners.
        DialogueSpeechBubbleView view = SpeechBubbles("Dialogue", prefabs);
        // The follow-up is built before the greeting so the greeting can point to it. Its object
        // is then switched off.
        DialogueTrigger after = Trigger("Quaver_After", quaver, view, icon);
        after.gameObject.SetActive(false);
        // Greeting and follow-up both hang under Quaver, so their talk areas overlap.
        DialogueTrigger greeting = Trigger("Quaver_Greeting", quaver, view, icon);
        greeting.setVisitedAutomatically = true;
        greeting.nextTriggerInChain = after;

        DialogueSpeechBubbleView radioView = SpeechBubbles("Radio", prefabs);
        // A null speaker means the trigger gets no collider, sits at the scene root and has no
        // dialogueSpeaker.
        DialogueTrigger radio = Trigger("Radio_Side", null, radioView, icon);
        // GeneralTrigger with a countdown of 1 fires OnCountdown, and the radio's side dialogue is
        // wired as its listener.
        var countdown = Add<GeneralTrigger>("Radio Countdown");
        countdown.countdown = 1f;
        countdown.OnCountdown.AddListener(radio.StartSideDialogue);

        Journal(prefabs);
    }

    /// A text log that starts by itself: it clears, sets its crawl speed, types two lines, and on Interact
    /// loads the shack.
    static void TextLog()
    {
        // The prefab holder that Stage returns is not needed here.
        Stage();
        // The loading screen goes under the overlay canvas that Stage tagged "OverlayUI" just
        // before, so FindWithTag finds it.
        LoadingScreen(GameObject.FindWithTag("OverlayUI").transform);
        var runner = Runner("TextLog Runner");
        // The text log view shares the runner's object. It is the runner's only view, so every
        // line goes to it.
        var log = runner.gameObject.AddComponent<DialogueTextLogView>();
        log.textLog = Add<TextMeshProUGUI>("Text Log", GameObject.FindWithTag("OverlayUI").transform);
        // The panel is created with its RectTransform and left at the scene root, with no parent.
        log.textPanel = new GameObject("Text Panel", typeof(RectTransform)).GetComponent<RectTransform>();
        runner.dialogueViews = new DialogueViewBase[] { log };
        // The trigger gets no collider and no speaker. It runs the wake node on this runner
        // because startAutomatically is set.
        var trigger = Add<DialogueTrigger>("Wake");
        trigger.startNode = "TextLog_Wake";
        trigger.startAutomatically = true;
        trigger.dialogueRunner = runner;
    }

    /// Beat by a wall to put posters up on, the overworld music running (100 bpm, a downbeat every 1.2 s): Interact
    /// starts Quaver's line; when it ends the poster quest takes the camera and Beat stands before the wall, and Top or
    /// Low on each downbeat smacks the next poster up and tears a copaganda sheet down; after the last the camera and
    /// Beat return and Quaver remarks.
    static void PosterQuest()
    {
        Transform prefabs = Stage();
        // Camera.main returns the camera that Stage tagged "MainCamera".
        Camera camera = Camera.main;
        camera.gameObject.AddComponent<CameraOperator>();
        camera.gameObject.AddComponent<GetCinemachineBlendState>();
        // The gameplay virtual camera sits at the main camera's own position, (0, 1, -10).
        Add<Cinemachine.CinemachineVirtualCamera>("CM Gameplay").transform.position = new Vector3(0f, 1f, -10f);
        var music = Add<Audio.FMODEventController>("Music");
        music.gameObject.AddComponent<Audio.BackgroundMusicController>().music = new FMODUnity.EventReference { Path = "event:/music/overworld" };

        // The ground is 20×1×20 and centred half a unit down, so its top face is at y = 0, where
        // the speakers stand.
        var ground = Add<BoxCollider>("Ground");
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(20f, 1f, 20f);
        var beat = Speaker("Beat", Vector3.zero);
        // Beat is tagged "Player" so code that looks up the player by tag finds it.
        beat.tag = "Player";
        Child("Root", beat.transform);
        // The input component drives whatever BaseCharacterController3D Beat carries. GetComponent
        // gives null if Beat has none.
        var input = beat.gameObject.AddComponent<Platformer.Components.CharacterControllerPlayerInput>();
        input.controller = beat.GetComponent<Platformer.Components.BaseCharacterController3D>();
        beat.gameObject.AddComponent<DialoguePlayer>();
        Transform quaver = Speaker("Quaver", new Vector3(0.5f, 0f, 0f)).transform;

        InteractIcon icon = InteractIconPrefab(prefabs);
        DialogueSpeechBubbleView view = SpeechBubbles("Dialogue", prefabs);
        // The closing line's trigger starts inactive. The quest refers to it below as its success
        // follow-up.
        DialogueTrigger done = Trigger("Poster_Done", quaver, view, icon);
        done.gameObject.SetActive(false);
        // The quest's opening line runs on a runner of its own, whose completion is hooked up at
        // the end of this method.
        DialogueSpeechBubbleView posterView = SpeechBubbles("Poster", prefabs);
        DialogueTrigger start = Trigger("Poster_Start", quaver, posterView, icon);
        start.setVisitedAutomatically = true;

        var quest = Add<Minigames.PosterQuest.PosterQuestController>("PosterQuest");
        // The quest is placed at (0, 1, 3), in front of the speakers.
        quest.transform.position = new Vector3(0f, 1f, 3f);
        quest.useSpeakerFollowOverride = false;
        // The stand point is local (0, -1, -1.5) under the quest at (0, 1, 3), so with no rotation
        // or scale it lands at world (0, 0, 1.5), on the ground before the wall.
        quest.repositionTargetTransforms.Add(Child("Stand", quest.transform));
        quest.repositionTargetTransforms[0].localPosition = new Vector3(0f, -1f, -1.5f);
        quest.dialogueTrigger = start;
        quest.nextTriggerSuccess = done;
        quest.cameraOverride = Add<Interactables.InteractCameraOverride>("CameraOverride", quest.transform);
        quest.cameraOverride.vCam = Add<Cinemachine.CinemachineVirtualCamera>("CM Posters", quest.transform);
        // Both quest virtual cameras start at priority 0.
        quest.cameraOverride.vCam.Priority = 0;
        // The poster camera sits 4 units in front of the quest, at world (0, 1, -1).
        quest.cameraOverride.vCam.transform.localPosition = new Vector3(0f, 0f, -4f);
        quest.finishVCam = Add<Cinemachine.CinemachineVirtualCamera>("CM Finish", quest.transform);
        quest.finishVCam.Priority = 0;
        quest.finishBurstEffect = Add<SmokeRingController>("FinishBurst", quest.transform);
        quest.tweenedTrailTarget = Child("TrailTarget", quest.transform);
        quest.trails = new List<TrailRenderer> { Add<TrailRenderer>("Trail", quest.transform) };
        // The smack sound array holds one default EventReference.
        quest.smackEvent = new FMODUnity.EventReference[1];
        // Three posters go at local x = i - 1, so -1, 0 and 1, each paired with one copaganda
        // sheet added to the quest's node.
        for (int i = 0; i < 3; i++)
        {
            var poster = Add<Minigames.PosterQuest.PosterQuestPoster>("Poster " + (i + 1), quest.transform);
            poster.transform.localPosition = new Vector3(i - 1f, 0f, 0f);
            // The private "mesh" field receives the GameObject of a new MeshRenderer child.
            SetField(poster, "mesh", Add<MeshRenderer>("Mesh", poster.transform).gameObject);
            // Fill gives the poster child objects for its unset serialized references. The
            // approach circle is then looked up among its children, inactive ones included, and
            // filled the same way. If none is found, the outer Fill is called with null.
            Fill(Fill(poster).GetComponentInChildren<Minigames.MinigameApproachCircle>(true));
            quest.node.posters.Add(poster);
            quest.node.copaganda.Add(Add<Minigames.PosterQuest.PosterQuestCopaganda>("Copaganda " + (i + 1), quest.transform));
        }
        // The trigger and the quest refer to each other: the quest holds start as its
        // dialogueTrigger, and start holds the quest as its interactable.
        start.interactable = quest;
        // The runner lives on the same object as posterView, since SpeechBubbles adds the view to
        // the runner's object. So when the opening line completes, StartInteractable is called.
        posterView.GetComponent<DialogueRunner>().onDialogueComplete.AddListener(start.StartInteractable);
    }

    /// The visual components, each on an object of its own: camera bob, wobbles, jitters, billboards, look-at,
    /// rotate and its match, a flickering lamp, UI marquee, wiggle, slide-in, fade-out, mask, text match and
    /// vignette, a double-faced mesh, a reflection, an item shown; after a second a smoke ring, a shader burst,
    /// GUI particles, the slide-in and a looping flare; film and gate jitter, hue cycle, culling and aspect.
    static void Visuals()
    {
        Stage();
        // The camera is tilted 10° about X and turned 20° about Y.
        Camera.main.transform.rotation = Quaternion.Euler(10f, 20f, 0f);
        var bob = Add<CameraBob>("Bob");
        bob.transform.localPosition = new Vector3(0f, 1f, 0f);
        Add<Camera>("WobbleCam").gameObject.AddComponent<CameraWobble>();
        Add<DelayOffsetWobble>("Wobble");
        var jitter = Add<RotationJitter>("Jitter");
        // Only the Z axis gets a jitter range, of 10, with a new value every 0.1 s.
        jitter.jitterRange = new Vector3(0f, 0f, 10f);
        jitter.jitterInterval = 0.1f;
        Add<Billboard>("Billboard").PivotAxis = PivotAxis.Free;
        Add<UiBillboard>("UiBillboard");
        var lookAt = Add<LookAt>("LookAt");
        lookAt.transform.position = new Vector3(3f, 0f, 0f);
        lookAt.target = bob.transform;
        var rotate = Add<Rotate>("Rotate");
        // The private "target" field is set by reflection, so the match follows the Rotate object.
        SetField(Add<RotationMatch3D>("RotationMatch"), "target", rotate.transform);
        Add<ScoreDisplayScribble>("Scribble");
        var lamp = Add<Light>("Lamp").gameObject.AddComponent<LightFlickerEffect>();
        lamp.gameObject.AddComponent<RTPostProcessing.CustomShadowResolution>();
        lamp.minIntensity = 0.2f;
        lamp.litRatio = 0.5f;

        Transform canvas = GameObject.FindWithTag("OverlayUI").transform;
        var marquee = Add<UIMarquee>("Marquee", canvas);
        marquee.marqueeObject = Add<TextMeshProUGUI>("Marker", marquee.transform).gameObject;
        // The private "number" field is set by reflection, to 3.
        SetField(marquee, "number", 3);
        marquee.text = "NOW PLAYING";
        marquee.moveSpeed = 100f;
        marquee.xMin = -300f;
        Add<UITransformWiggle3D>("Wiggle", canvas);
        canvas.gameObject.AddComponent<CanvasScaler>();
        canvas.gameObject.AddComponent<UIPreserveHorizontalAspect>();
        Add<Mask>("Mask", canvas).gameObject.AddComponent<UIMaskUpdate>();
        var slide = Add<UISlideInBounce>("SlideIn", canvas);
        slide.startingOffset = new Vector2(0f, -300f);
        slide.duration = 1f;
        slide.easeType = DG.Tweening.Ease.OutBounce;
        Add<UIFadeOutOnInput>("Hint", canvas).direction = UIFadeOutOnInput.FadeInDirection.BOTTOM;
        Add<CutsceneVignette>("Vignette", canvas).disabledScale = 0.1f;
        var matching = Add<UITextMatching>("TextMatching", canvas);
        var title = Add<TextMeshProUGUI>("Title", canvas);
        title.text = "VISUALS";
        // The title and its shadow are one match-and-target pair: the title is the match and the
        // shadow is the target.
        matching.matchAndTargets.Add(new UITextMatching.MatchAndTarget { match = title, target = Add<TextMeshProUGUI>("TitleShadow", canvas) });

        var item = Add<ItemShowController>("ItemShow", canvas);
        item.itemTransform = Add<SpriteRenderer>("Item", item.transform).transform;
        item.length = 4f;
        var anim = Add<Animator>("Anim");
        anim.gameObject.SetActive(false);   // set up before it is enabled, as a scene loads it
        anim.gameObject.AddComponent<OnEnablePlayAnim>().clip = "Spin";
        anim.gameObject.SetActive(true);

        var flare = Add<MeshRenderer>("Flare").gameObject.AddComponent<FXFlareControl>();
        // The two flare values run from scale 1 in white to scale 2 in clear.
        flare.values = new List<FXShaderControl.Values>
        {
            new FXShaderControl.Values { relativeScale = 1f, color = Color.white, scale = Vector3.one },
            new FXShaderControl.Values { color = Color.clear, scale = Vector3.one * 2f },
        };
        flare.disabled = new FXShaderControl.Values();
        flare.loop = true;

        var quad = Add<MeshFilter>("DoubleFace");
        // The initializer sets vertices before triangles; Unity rejects triangle indices beyond
        // the vertex array. All four normals face back, the UVs are four zero vectors, and the
        // triangles are (0,2,1) and (1,2,3).
        quad.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one }, uv = new Vector2[4], normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back }, triangles = new[] { 0, 2, 1, 1, 2, 3 } };
        quad.gameObject.AddComponent<GenerateDoubleFaceOnStart>();
        var reflection = Add<MeshRenderer>("Reflection").gameObject.AddComponent<LaundromatReflectionSync>();
        // Shader.Find gives null when no shader of that name is found.
        reflection.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Reflection"));
        reflection.beatRenderer = Add<SpriteRenderer>("BeatSprite", reflection.transform);
        reflection.quaverRenderer = Add<SpriteRenderer>("QuaverSprite", reflection.transform);
        // The chained assignment gives both sprite renderers the same sprite.
        reflection.beatRenderer.sprite = reflection.quaverRenderer.sprite = Resources.Load<Sprite>("UI/InteractIcon");

        var smoke = Add<SmokeRingController>("SmokeRing");
        var ring = Add<SmokeRingShaderInstance>("Ring", smoke.transform);
        ring.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("SmokeRing"));
        ring.disabled = new SmokeRingShaderInstance.Values();
        // The two ring values go from scale 0.1 and outSize 0.1 to scale 3 and outSize 1. The
        // private "values" and "curve" fields are set by reflection.
        SetField(ring, "values", new List<SmokeRingShaderInstance.Values>
        {
            new SmokeRingShaderInstance.Values { scale = Vector3.one * 0.1f, outSize = 0.1f },
            new SmokeRingShaderInstance.Values { scale = Vector3.one * 3f, outSize = 1f },
        });
        // The linear curve runs from (0, 0) to (1, 1).
        SetField(ring, "curve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        // This one countdown drives everything on its OnCountdown list: the smoke ring, the burst
        // group, the particles, the slide-in and the flare. They are called in the order they were
        // added.
        var burst = Add<GeneralTrigger>("SmokeRing Countdown");
        burst.countdown = 1f;
        burst.OnCountdown.AddListener(smoke.Play);

        // The shader bursts: the manager readies its group, which plays on the countdown; so do the GUI particles.
        var bursts = Add<ShaderControl.ShaderBurstManager>("Bursts");
        // The burst group sits under the manager's object. Its effect mesh is nested under
        // BurstEffect, which is under Anchor.
        var group = Add<ShaderControl.BurstGroupController>("BurstGroup", bursts.transform);
        Transform anchor = Child("Anchor", group.transform);
        var effect = new ShaderControl.BurstGroupController.EffectInstance { renderer = Add<MeshRenderer>("BurstMesh", Child("BurstEffect", anchor)) };
        var curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // One options value is assigned to both the group's settings and the effect tracker's
        // settings. Its single group duration ends at 1 and every curve is the linear one.
        group.settings = effect.tracker.settings = new ShaderControl.BurstGroupController.AnimationOptions
        {
            groups = { new ShaderControl.BurstGroupController.AnimationOptions.GroupDuration { end = 1f } }, color = Color.yellow, progressMinMax = new Vector2(0f, 1f),
            scaleCurve = curve, yDriftCurve = curve, scaleDriftCurve = curve, disappearTimingCurve = curve, disappearDriftCurve = curve,
        };
        // The private anchor, effects and options fields are set by reflection. The options hold a
        // single entry with four default cutouts.
        SetField(group, "rotationAnchor", anchor);
        SetField(group, "effects", new List<ShaderControl.BurstGroupController.EffectInstance> { effect });
        SetField(group, "options", new List<ShaderControl.BurstOptions> { new ShaderControl.BurstOptions { cutouts = new[] { new ShaderControl.CutoutSettings(), new ShaderControl.CutoutSettings(), new ShaderControl.CutoutSettings(), new ShaderControl.CutoutSettings() } } });
        bursts.burstGroups.Add(group);
        burst.OnCountdown.AddListener(group.Play);
        var particles = Add<GUIParticleEffects>("GUIParticles");
        // Three systems are made. Index 0 goes to bursts and indices 1 and 2 go to randomBursts.
        for (int i = 0; i < 3; i++)
        {
            var system = Add<ParticleSystem>("Particles " + (i + 1), particles.transform);
            // The main module is a struct that wraps the system, so setting properties on this
            // local copy changes the particle system itself.
            var main = system.main;
            // Play-on-awake and looping are both off, so the systems play only when PlayEffects
            // runs them, each for 0.5 s.
            main.playOnAwake = main.loop = false;
            main.duration = 0.5f;
            main.startLifetime = 0.5f;
            (i == 0 ? particles.bursts : particles.randomBursts).Add(system);
        }
        // The first burst system is also listed for a manual seed.
        particles.manualSeed.Add(particles.bursts[0]);
        burst.OnCountdown.AddListener(particles.PlayEffects);
        burst.OnCountdown.AddListener(slide.BounceIn);
        burst.OnCountdown.AddListener(flare.Play);

        var post = Add<UnityEngine.Rendering.PostProcessing.PostProcessVolume>("PostFX");
        // Bloom intensity is set to 1 and colour grading is added with its defaults.
        post.profile.AddSettings<UnityEngine.Rendering.PostProcessing.Bloom>().intensity.value = 1f;
        post.profile.AddSettings<UnityEngine.Rendering.PostProcessing.ColorGrading>();
        post.gameObject.AddComponent<FilmJitter>();
        post.gameObject.AddComponent<lsd>();
        GameObject cam = Camera.main.gameObject;
        // These components all go on the main camera's object. The VHS vertical offset is 0.01.
        cam.AddComponent<VHS_Effect>()._verticalOffset = 0.01f;
        cam.AddComponent<GateJitter>();
        cam.AddComponent<Postprocessing>();
        cam.AddComponent<DisableFrustrumCulling>();
        cam.AddComponent<PreserveHorizontalAspect>();
    }

    /// <summary>
    /// GetField finds public fields and non-public instance fields on the object's runtime type,
    /// but not private fields declared in a base class. If no field is found it returns null and
    /// the call throws a NullReferenceException. A value of the wrong type makes SetValue throw
    /// instead.
    /// </summary>
    static void SetField(object target, string name, object value)
        => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    /// The quest journal (Quests opens it) on a runner of its own: a page pair drawn from each tracked quest's
    /// node, tabs (quests, songs, map, items) with the songs page and the inventory, and the notifications.
    static QuestJournalController Journal(Transform prefabs)
    {
        var runner = Runner("Journal");
        // The journal controller is its runner's only view.
        var journal = runner.gameObject.AddComponent<QuestJournalController>();
        runner.dialogueViews = new DialogueViewBase[] { journal };
        journal.useDebugQuests = false;
        Transform t = journal.transform;
        journal.animator = journal.gameObject.AddComponent<Animator>();
        // Both page prefabs sit under the inactive holder. The "Default" named entry reuses these
        // same two prefabs.
        journal.defaultLeftPagePrefab = JournalPage("LeftPage", prefabs);
        journal.defaultRightPagePrefab = JournalPage("RightPage", prefabs);
        journal.namedJournalPagePrefabs = new[] { new NamedJournalPagePrefab { name = "Default", leftPrefab = journal.defaultLeftPagePrefab, rightPrefab = journal.defaultRightPagePrefab } };

        string[] tabNames = { "Quests", "Songs", "Map", "Items" };
        journal.tabs = new Transform[tabNames.Length];
        journal.tabRoots = new Transform[tabNames.Length];
        // Each of the four names gets a tab object and a root object. Only index 0, Quests, has an
        // active root; for example, i = 2 gives "Map Tab" and an inactive "Map".
        for (int i = 0; i < tabNames.Length; i++)
        {
            journal.tabs[i] = Child(tabNames[i] + " Tab", t);
            journal.tabRoots[i] = Child(tabNames[i], t);
            journal.tabRoots[i].gameObject.SetActive(i == 0);
        }
        // The page roots go under the Quests root, the one active tab.
        Transform pages = journal.tabRoots[0];
        journal.leftPageRoot = Child("LeftPageRoot", pages);
        journal.rightPageRoot = Child("RightPageRoot", pages);
        journal.flipPageRoot = Child("FlipPageRoot", pages);
        journal.newPageRoot = Child("NewPageRoot", pages);
        journal.journalPanel = Child("JournalPanel", t);
        journal.pagePanel = Child("PagePanel", t);
        // The copies are made under active page roots, so they wake, while the prefabs under the
        // holder do not.
        journal.leftPage = Object.Instantiate(journal.defaultLeftPagePrefab, journal.leftPageRoot);
        journal.rightPage = Object.Instantiate(journal.defaultRightPagePrefab, journal.rightPageRoot);

        journal.notificationAnimator = Add<Animator>("Notification", t);
        journal.notificationText = Add<TextMeshPro>("NotificationText", journal.notificationAnimator.transform);
        journal.itemNotifAnimator = Add<Animator>("ItemNotification", t);
        journal.itemNotifLabel = Add<TextMeshPro>("ItemLabel", journal.itemNotifAnimator.transform);
        journal.itemNotifMessage = Add<TextMeshPro>("ItemMessage", journal.itemNotifAnimator.transform);
        journal.itemNotifRoot = Child("ItemModel", journal.itemNotifAnimator.transform);

        var songs = Add<SongsPageController>("SongsPage", journal.tabRoots[1]);
        // The songs page gets one text per definition in the full story song list, named "Song 1"
        // upward. It sits under the inactive Songs root.
        songs.songsUnlockedTexts = new TextMeshPro[QuaroRaController.GetFullStorySongList().definitions.Length];
        for (int i = 0; i < songs.songsUnlockedTexts.Length; i++)
            songs.songsUnlockedTexts[i] = Add<TextMeshPro>("Song " + (i + 1), songs.transform);

        // The inventory sits under the Items root, index 3. It has 4 columns by 2 rows, so 8
        // slots.
        var inventory = Add<InventoryPageController>("InventoryPage", journal.tabRoots[3]);
        inventory.questJournalController = journal;
        inventory.columnCount = 4;
        inventory.rowCount = 2;
        inventory.itemOffset = new Vector3(0.3f, -0.3f, 0f);
        // A single selectable item with an icon and a label serves as the inventory's item
        // template.
        var item = Add<UISelectionBase>("Item", inventory.transform);
        Add<SpriteRenderer>("Icon", item.transform);
        Add<TextMeshPro>("Label", item.transform);
        inventory.itemTransform = item.transform;
        return journal;
    }

    /// A journal page: its title, two text boxes and a drawing.
    static QuestPageController JournalPage(string name, Transform prefabs)
    {
        // The page is parented under the prefab holder, so it never wakes itself and serves only
        // as a prefab.
        var page = Add<QuestPageController>(name, prefabs);
        page.titleText = Add<TextMeshPro>("Title", page.transform);
        page.contentText = new[] { Add<TextMeshPro>("Text1", page.transform), Add<TextMeshPro>("Text2", page.transform) };
        page.sprites = new[] { Add<SpriteRenderer>("Paper", page.transform) };
        page.sprites[0].color = Color.white;
        // The chained assignment turns the title and both text boxes black, on white paper.
        page.titleText.color = page.contentText[0].color = page.contentText[1].color = Color.black;
        return page;
    }

    static Transform Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's local position, rotation and scale, so it sits at
        // its parent's origin.
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    /// The camera, the overlay canvas the bubbles and icons go on, the boot object, and the holder of prefabs.
    static Transform Stage()
    {
        // Boot returns the existing object tagged "QuaroRa" if there is one, so a scene loaded
        // after the boot scene reuses it.
        Boot();
        var camera = Add<Camera>("Main Camera");
        // The "MainCamera" tag is what lets Camera.main return this camera.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 1f, -10f);
        // The canvas is tagged "OverlayUI" for the scene builders that look it up by tag.
        Add<Canvas>("Overlay UI").tag = "OverlayUI";
        var prefabs = new GameObject("Prefabs");
        // The holder is switched off before anything is added under it.
        prefabs.SetActive(false);
        return prefabs.transform;
    }

    /// The LevelManager under the canvas with its transition animator, for scenes that load a level.
    static DialogueSpeaker Speaker(string name, Vector3 position)
    {
        var speaker = Add<DialogueSpeaker>(name);
        speaker.transform.position = position;
        speaker.nameColor = Color.white;
        // The speaker's BoxOffsetRelative is (0, 2).
        speaker.BoxOffsetRelative = new Vector2(0f, 2f);
        return speaker;
    }

    /// A runner over the game's dialogue files, its variables in the boot object's storage.
    static DialogueRunner Runner(string name)
    {
        var runner = Add<DialogueRunner>(name);
        // The Yarn project is created in memory, and its two source scripts are loaded from
        // Resources.
        runner.yarnProject = ScriptableObject.CreateInstance<YarnProject>();
        runner.yarnProject.sourceScripts = new[] { Resources.Load<TextAsset>("Dialogue/Shack"), Resources.Load<TextAsset>("Dialogue/Town") };
        // Boot finds the existing tagged object, so every runner shares one variable storage.
        runner.variableStorage = Boot().GetComponent<DialogueVariableStorageController>();
        return runner;
    }

    /// A runner whose lines and options show in speech bubbles.
    static DialogueSpeechBubbleView SpeechBubbles(string name, Transform prefabs)
    {
        var runner = Runner(name + " Runner");
        // The view shares the runner's object; Trigger and PosterQuest depend on this when they
        // look up the runner from the view.
        var view = runner.gameObject.AddComponent<DialogueSpeechBubbleView>();
        // Each call builds a fresh bubble prefab under the holder, so every runner has its own.
        view.speechBubblePrefab = SpeechBubblePrefab(prefabs);
        runner.dialogueViews = new DialogueViewBase[] { view };
        return view;
    }

    /// A talk area: a trigger collider under the speaker (none without one) starting a node on the view's runner.
    static DialogueTrigger Trigger(string startNode, Transform speaker, DialogueSpeechBubbleView view, InteractIcon icon)
    {
        // The trigger object is named after its start node and parented under the speaker, or left
        // at the root when the speaker is null.
        var trigger = Add<DialogueTrigger>(startNode, speaker);
        if (speaker != null)
        {
            var area = trigger.gameObject.AddComponent<BoxCollider>();
            area.isTrigger = true;
            // The 2×2×2 trigger box is centred on the speaker.
            area.size = new Vector3(2f, 2f, 2f);
        }
        trigger.startNode = startNode;
        trigger.dialogueView = view;
        trigger.dialogueRunner = view.GetComponent<DialogueRunner>();
        trigger.dialogueSpeaker = speaker != null ? speaker.GetComponent<DialogueSpeaker>() : null;
        trigger.iconAsset = icon;
        // The icon floats 2 units above the trigger.
        trigger.iconOffset = new Vector3(0f, 2f, 0f);
        return trigger;
    }

    /// A speech bubble: name, line, option arrows and time-limit bar.
    static QuaroRa.SpeechBubbleController SpeechBubblePrefab(Transform prefabs)
    {
        var bubble = Add<QuaroRa.SpeechBubbleController>("SpeechBubble", prefabs);
        Transform t = bubble.transform;
        bubble.displayName = Add<TextMeshProUGUI>("Name", t);
        bubble.nameShadow = Add<TextMeshProUGUI>("NameShadow", t);
        bubble.line = Add<TextMeshProUGUI>("Line", t);
        bubble.arrowPrevText = Add<TextMeshProUGUI>("ArrowPrev", t);
        bubble.arrowNextText = Add<TextMeshProUGUI>("ArrowNext", t);
        // The arrow animators go on the arrow text objects themselves.
        bubble.arrowPrevAnimator = bubble.arrowPrevText.gameObject.AddComponent<Animator>();
        bubble.arrowNextAnimator = bubble.arrowNextText.gameObject.AddComponent<Animator>();
        bubble.bubblePoint = Child("BubblePoint", t);
        bubble.bubbleColor = Add<Image>("Bubble", t);
        bubble.finishedArrow = Add<Animator>("FinishedArrow", t).transform;
        bubble.optionUi = Child("OptionUI", t);
        bubble.timeLimitUi = Child("TimeLimit", t);
        // The progress bar is a child of the time-limit object.
        bubble.timeLimitProgress = Child("TimeLimitProgress", bubble.timeLimitUi);
        return bubble;
    }

    /// The icon over a talk area: its image cycles through its frames, its texts show the speaker's name.
    static InteractIcon InteractIconPrefab(Transform prefabs)
    {
        var icon = Add<InteractIcon>("InteractIcon", prefabs);
        icon.gameObject.AddComponent<Image>();
        // The two texts are only children of the icon; no field refers to them.
        Add<TextMeshProUGUI>("Name", icon.transform);
        Add<TextMeshProUGUI>("NameShadow", icon.transform);
        // The frame list holds a single sprite.
        icon.frames = new List<Sprite> { Resources.Load<Sprite>("UI/InteractIcon") };
        return icon;
    }
}
