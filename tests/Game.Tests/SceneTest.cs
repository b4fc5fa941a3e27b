using System;
using System.IO;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts from an empty engine, the game's scenes registered and a fresh save folder.
public abstract class SceneTest : IDisposable
{
    protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saveFolder);
        Host.Reset();
        Scenes.Register();
    }

    public void Dispose()
    {
        Host.Reset();
        if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
    }
}
