// Setlist and circuit modes. The setlist builder ("DOTD_Shack", where a show's Back returns): a timeline of
// five rows, the story's song list, a block's move / remove options and the start prompt, in front of the
// camera. A show plays each song on its venue ("SetlistVenue"): the rhythm stage (composed in Rhythm.cs) with
// the audience and the hype meter. Between songs the intermission ("SetlistIntermission": take a break /
// continue the show, health, scores), after the last song the final score screen ("SetlistScoreScreen"). The
// circuit: the intermission between its stages ("CircuitIntermission") and its final score with the tournament
// scores file ("ScoreScreenCircuitFinal").
using System.Collections.Generic;
using FMODUnity;
using Rhythm;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void RegisterSetlist()
    {
        Host.RegisterScene("DOTD_Shack", Shows.Builder);
        Host.RegisterScene(Shows.IntermissionScene, Shows.Intermission);
        Host.RegisterScene(Shows.ScoreScene, Shows.ScoreScreen);
        Host.RegisterScene("CircuitIntermission", Shows.CircuitIntermission);
        Host.RegisterScene("ScoreScreenCircuitFinal", Shows.CircuitFinal);
        Host.RegisterScene(Shows.Venue, Shows.VenueStage);
    }

    public static class Shows
    {
        public const string Venue = "SetlistVenue";
        public const string IntermissionScene = "SetlistIntermission";
        public const string ScoreScene = "SetlistScoreScreen";

        static readonly Color White = Color.white, Pink = new Color(1f, 0.4f, 0.7f), Grey = new Color(0.2f, 0.2f, 0.2f);

        /// The setlist builder, open on its timeline.
        public static void Builder()
        {
            Boot();
            LoadingScreen();
            Add<Camera>("Main Camera").gameObject.tag = "MainCamera";

            var setlist = Add<Setlist>("Setlist");
            setlist.venueSceneName = Venue;
            setlist.intermissionSceneName = IntermissionScene;
            setlist.endScoreSceneName = ScoreScene;
            setlist.currentSongList = QuaroRaController.GetFullStorySongList();
            var root = setlist.gameObject;
            root.AddComponent<SetlistController>().setlist = setlist;
            root.AddComponent<SetlistShowStartController>().setlist = setlist;

            // The menu: the timeline's panel, the start button's panel (the context and confirm options open on
            // it) and the song list's panel.
            var ui = Add<SetlistUIController>("SetlistUI", root.transform);
            ui.setlist = setlist;
            ui.fontSize = 3f;
            (ui.textColor, ui.selectedTextColor, ui.blockBackgroundColor, ui.selectedBlockBackgroundColor) = (White, Grey, Grey, Pink);
            ui.backgroundProperties = new[]
            {
                new UIQuadProperties { color = Grey, offset = new Vector3(-1.25f, 0f, 0.05f), scale = new Vector3(2.75f, 3.4f, 1f) },
                new UIQuadProperties { color = Grey, offset = new Vector3(1.5f, 0f, 0.05f), scale = new Vector3(2.5f, 1.2f, 1f), angle = 3f },
                new UIQuadProperties { color = Grey, offset = new Vector3(4.5f, 0f, 0.05f), scale = new Vector3(2.75f, 3.4f, 1f) },
            };
            ui.contextUI = Attachment("ContextOptions", ui.transform, 1);
            ui.confirmUI = Attachment("ConfirmOptions", ui.transform, 1);
            ui.blockSelectionUI = Attachment("SongListOptions", ui.transform, 2);
            ui.confirmQuestionText = Add<TextMeshPro>("ConfirmQuestion", ui.confirmUI.transform);

            // The navigators of the later steps come first: a press that opens a step is not taken by it too.
            var reposition = root.AddComponent<SetlistBlockRepositionController>();
            reposition.setlist = setlist;
            (reposition.menuAcceptEvent, _, reposition.menuSelectEvent) = MenuSounds();
            var confirm = root.AddComponent<SetlistConfirmUINavigationController>();
            confirm.setlist = setlist;
            (confirm.menuAcceptEvent, confirm.menuBackEvent, confirm.menuSelectEvent) = MenuSounds();
            confirm.columns = Columns(Option("No", ui.confirmUI.transform, "NO"), Option("Yes", ui.confirmUI.transform, "YES"));
            var context = root.AddComponent<SetlistContextUINavigationController>();
            context.setlist = setlist;
            (context.menuAcceptEvent, context.menuBackEvent, context.menuSelectEvent) = MenuSounds();
            context.columns = Columns(Option("Move", ui.contextUI.transform, "MOVE"), Option("Remove", ui.contextUI.transform, "REMOVE"));
            var timeline = root.AddComponent<SetlistTimelineNavigationController>();
            timeline.setlist = setlist;
            (timeline.menuAcceptEvent, timeline.menuBackEvent, timeline.menuSelectEvent) = MenuSounds();

            // The song list, on its panel: a template selection the list copies for each visible row, and the way back.
            var songList = Add<SetlistBlockSelectionUINavigationController>("SongList", ui.blockSelectionUI.transform);
            songList.setlist = setlist;
            songList.blockSelection = songList.gameObject.AddComponent<SetlistBlockSelection>();
            (songList.menuAcceptEvent, songList.menuBackEvent, songList.menuSelectEvent) = MenuSounds();
            songList.selectionPrefab = Option("Song", songList.transform, "");
            songList.selectionPrefab.descriptionText = Add<TextMeshPro>("Description", songList.selectionPrefab.transform);
            songList.backSelection = Option("Back", songList.transform, "BACK");
        }

        /// Between two songs of a show: the audience, the options (take a break below 70 health, continue while
        /// any is left), the health and the scores so far.
        public static void Intermission()
        {
            Boot();
            Show();
            LoadingScreen();
            var rig = Add<RhythmCamera>("RhythmCamera");
            rig.transform.localPosition = rig.cameraPositionTarget = new Vector3(0f, 2f, -6f);
            var camera = Add<Camera>("Main Camera", rig.transform);
            camera.gameObject.tag = "MainCamera";
            camera.gameObject.AddComponent<VHS_Effect>();
            Add<PostProcessVolume>("PostProcessVolume").profile.AddSettings<ChromaticAberration>();

            var intermission = Add<SetlistIntermission>("Intermission");
            var controller = intermission.gameObject.AddComponent<SetlistIntermissionController>();
            controller.intermission = intermission;
            controller.audience = Audience(null);
            controller.rhythmCamera = rig;
            controller.rhythmCameraPositionTargetDuringBreak = new Vector3(0f, 1f, -3f);
            (controller.menuAcceptEvent, controller.menuBackEvent, controller.menuSelectEvent) = MenuSounds();

            var options = Add<SetlistIntermissionUIController>("Options", intermission.transform);
            options.intermission = intermission;
            options.fontSize = 3f;
            (options.textColor, options.selectedTextColor, options.blockBackgroundColor, options.selectedBlockBackgroundColor) = (White, Grey, Grey, Pink);
            options.eventTypeStrings = new[]   // by SetlistIntermissionEventType
            {
                new TitleAndDescription { title = "Continue the show", description = "Straight on to the next song" },
                new TitleAndDescription { title = "Take a break", description = "Get your health back; the hype cools down" },
            };

            var scores = Add<SetlistIntermissionScoreUIController>("Scores", intermission.transform);
            scores.intermission = intermission;
            Fill(scores);
            var pulse = scores.scoreTextMesh.gameObject.AddComponent<ScalePulse>();
            pulse.scaleX = pulse.scaleY = 0.1f;
            pulse.bothBeat = true;
            intermission.gameObject.AddComponent<SetlistIntermissionScalePulseController>().pulses = new[] { pulse };

            var canvas = Add<Canvas>("Canvas");
            var health = Add<SetlistIntermissionHealthDisplayController>("Health", canvas.transform);
            health.intermission = intermission;
            health.lowHealthString = "LOW HEALTH";
            Fill(health);
        }

        /// After the last song: each song's title, artist and score, then the audience bonus, counted into the
        /// total; Interact then goes to the main menu.
        public static void ScoreScreen()
        {
            Boot();
            Show();
            LoadingScreen();
            var canvas = Add<Canvas>("Canvas");
            var screen = Fill(Add<SetlistScoreScreenController>("ScoreScreen", canvas.transform));
            screen.continueText.text = "PRESS ENTER";
            screen.continueText.enabled = false;
        }

        /// The venue: the rhythm stage playing a show's song, with the audience, which jumps on the beat, and the
        /// hype meter: accurate hits fill it, when full the audience is hyped up (no damage, audience points).
        public static void VenueStage()
        {
            Boot();
            Show();
            RhythmController rhythm = TrainStationRhythm();
            var venue = new GameObject("Venue");
            venue.SetActive(false);
            var audience = Audience(venue.transform);
            audience.hypeGainedFromAccurateHit = 25f;
            var hype = venue.AddComponent<SetlistHypeController>();
            hype.audience = audience;
            hype.rhythmController = rhythm;
            rhythm.onHitExtendEvent.AddListener(hype.OnHit);
            rhythm.onMissExtendEvent.AddListener(hype.OnMiss);

            var meter = Add<SetlistHypeUIController>("HypeMeter", Add<Canvas>("VenueCanvas", venue.transform).transform);
            meter.audience = audience;
            (meter.hypeBarColor, meter.hypeBackgroundBarColor) = (Pink, White);
            Fill(meter);
            venue.SetActive(true);
        }

        /// The circuit between two stages: the stage's score, the total so far, the next song.
        public static void CircuitIntermission()
        {
            Boot();
            Circuit();
            LoadingScreen();
            Fill(Add<CircuitIntermissionController>("CircuitIntermission", Add<Canvas>("Canvas").transform));
        }

        /// The circuit's end: its total counted up, an e-mail field and submit; Interact saves the total to the
        /// tournament scores file under the circuit's id and goes to the main menu.
        public static void CircuitFinal()
        {
            Boot();
            Circuit();
            LoadingScreen();
            var score = Add<CircuitHighScoreController>("CircuitHighScore", Add<Canvas>("Canvas").transform);
            score.selectColor = Pink;
            Fill(score);
        }

        /// A show started on its own scene (not from the builder): the first two story songs.
        static void Show()
        {
            if (QuaroRaController.rhythmProgression is SetlistProgression) return;
            SongDefinition[] songs = QuaroRaController.GetFullStorySongList().definitions;
            var meta = new SetlistSongMetadata[2];
            for (int i = 0; i < meta.Length; i++)
                meta[i] = new SetlistSongMetadata
                {
                    beatmapSongName = BeatmapIndex.defaultIndex.GetSong(songs[i].beatmapIndex).name,
                    beatmapDifficulty = "Easy",
                    displayName = songs[i].title,
                    displayArtistName = songs[i].description,
                };
            QuaroRaController.rhythmProgression = new SetlistProgression(meta, Venue, IntermissionScene, ScoreScene);
        }

        /// A circuit started on its own scene (not from the main menu): the main menu's two stages.
        static void Circuit()
        {
            if (!(QuaroRaController.rhythmProgression is CircuitProgression))
                QuaroRaController.rhythmProgression = new CircuitProgression(new[] { "PROPERRHYTHM/Easy", "EMPTY DIARY/Easy" },
                    new[] { RhythmStage, RhythmStage }, "CircuitIntermission", "ScoreScreenCircuitFinal");
        }

        static SetlistAudience Audience(Transform parent)
        {
            var audience = Add<SetlistAudience>("Audience", parent);
            audience.attendees = new Transform[4];
            for (int i = 0; i < audience.attendees.Length; i++)
            {
                audience.attendees[i] = new GameObject("Attendee" + i).transform;
                audience.attendees[i].SetParent(audience.transform, false);
                audience.attendees[i].localPosition = new Vector3(i * 1.5f - 2.25f, 0f, 4f);
            }
            audience.gameObject.AddComponent<SetlistAudienceController>().audience = audience;
            return audience;
        }

        static SetlistAttachmentUI Attachment(string name, Transform parent, int parentIndex)
        {
            var panel = new GameObject(name).transform;
            panel.SetParent(parent, false);
            return new SetlistAttachmentUI { transform = panel, parentIndex = parentIndex, speed = 4f, parentNewOffset = new Vector3(1.5f, -1f, 0.05f) };
        }

        static SetlistUISelection Option(string name, Transform parent, string text)
        {
            var option = Add<SetlistUISelection>(name, parent);
            option.selectSize = Vector3.one * 1.1f;
            (option.textColor, option.selectedTextColor, option.unselectableTextColor) = (White, Pink, Grey);
            option.text = Add<TextMeshPro>("Text", option.transform);
            option.text.text = text;
            return option;
        }

        static List<UIColumn> Columns(params UISelectionBase[] options)
        {
            var columns = new List<UIColumn>();
            foreach (UISelectionBase option in options) columns.Add(new UIColumn { rows = new List<UISelectionBase> { option } });
            return columns;
        }

        static (EventReference, EventReference, EventReference) MenuSounds() =>
            (new EventReference { Path = "event:/ui/menu_accept" }, new EventReference { Path = "event:/ui/menu_back" },
             new EventReference { Path = "event:/ui/menu_select" });
    }
}
