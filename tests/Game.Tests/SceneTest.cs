using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rewired;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts from an empty engine, the game's scenes registered and a fresh save folder.
public abstract class SceneTest : IDisposable
{
    protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    /// Exceptions the game logged (Debug.LogException); any fails the test. One uncaught in a frame fails it at once.
    protected readonly List<Exception> logged = new List<Exception>();

    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saveFolder);
        Host.Reset();
        ResetGameState();
        Scenes.Register();
        Host.ExceptionLogged += logged.Add;
    }

    public void Dispose()
    {
        Host.Reset();
        Host.ExceptionLogged -= logged.Add;
        ResetGameState();
        if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
        Assert.Empty(logged);
    }

    /// The game keeps its flow in statics that outlive a scene: a load left half done, a pause, a song's
    /// progression or slow motion would carry into the next test.
    static void ResetGameState()
    {
        foreach (var (field, value) in new (string, object)[] { ("anim", LevelManager.LoadState.None), ("preload", LevelManager.LoadState.None),
                     ("canLoad", false), ("useTransition", true), ("loadLevelIndex", ""), ("unloadLevelIndex", ""), ("increaseAreasVisited", false) })
            typeof(LevelManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        QuaroRaController.rhythmProgression = null;
        QuaroRaController.isPlayingBeatmap = false;
        QuaroRaController.returnFromArcade = false;
        QuaroRaController.prevFail = false;
        QuaroRaController.pausedState = PausedState.None;
        QuaroRaController.canPause = true;
        QuaroRaController.inTransition = false;
        QuaroRaController.inMinigame = false;
        QuaroRaController.playerCanMove = true;
        QuaroRaController.mainDialogueView = null;
        QuaroRaController.currentSpeakers.Clear();
        QuaroRaController.currentControllerType = ControllerType.Keyboard;
        QuaroRaController.updateKeybindText = false;
        QuaroRaController.SetTimeScale(1f, 0f);
        typeof(Minigames.MinigameTeleportMaster).GetField("minigameActive", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        SetpieceBeatballFXTracker.FXTracks.Clear();
        Platformer.PlayerPartyController.cache = null;
        CircuitHighScoreController.circuitId = "";
    }
}
