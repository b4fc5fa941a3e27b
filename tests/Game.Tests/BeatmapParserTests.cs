/*
 * Checks BeatmapParser and Beatmap against the PROPERRHYTHM tutorial chart. One test parses that
 * chart through the default index and compares the resulting notes, camera flips and commands with
 * fixed expected values. The other checks how a chart path splits at its slash into song and
 * difficulty.
 */
using System.Linq;
using Rhythm;
using Xunit;

public class BeatmapParserTests : SceneTest
{
    [Fact]
    public void TheTutorialChartBecomesNotesFlipsAndCommands()
    {
        // The path is the song, a slash, then the difficulty, and the song name comes back through
        // the last out parameter.
        BeatmapParser.ParseBeatmap(BeatmapIndex.defaultIndex, "PROPERRHYTHM/Tutorial", out _, out Beatmap beatmap, out string song);

        Assert.Equal("PROPERRHYTHM", song);
        Assert.Equal("PROPERRHYTHM", beatmap.metadata.title);
        var notes = beatmap.notes.ToList();
        Assert.Equal(21, notes.Count);
        // Reducing each note to a tuple lets every expected note be matched on time, type, height
        // and side at once, wherever it sits in the list.
        var kinds = notes.Select(n => (n.time, n.type, n.height, n.side)).ToList();
        Assert.Contains((2000f, NoteType.Default, Height.Low, Side.Right), kinds);
        Assert.Contains((5000f, NoteType.Dodge, Height.Low, Side.Right), kinds);
        Assert.Contains((8000f, NoteType.Hold, Height.Low, Side.Left), kinds);
        Assert.Contains((10000f, NoteType.Double, Height.Top, Side.Left), kinds);
        Assert.Contains((14000f, NoteType.Spam, Height.Mid, Side.Right), kinds);
        Assert.Contains((17000f, NoteType.Setpiece, Height.Mid, Side.Right), kinds);
        Assert.Equal(4, notes.Count(n => n.type == NoteType.Freestyle));
        // The hold note starting at 8000 ends at 9000, so its length comes out as 1000 in the same
        // units as the note times.
        Assert.Equal(9000f, notes.First(n => n.time == 8000f).GetEndTime());
        Assert.True(notes.First(n => n.time == 18000f).hiding);
        Assert.True(notes.First(n => n.time == 19000f).spawnMid);

        var flips = beatmap.flips.ToList();
        Assert.Equal(new[] { 7000f, 11500f, 16500f, 20000f, 23000f }, flips.Select(f => f.time));
        Assert.Equal(CameraSwapMode.ZoomOut, flips[0].swapMode);
        Assert.Equal(8000f, flips[0].nextNote.time);
        Assert.True(flips[2].toggleCenter);
        Assert.Equal(21000f, flips[3].twinNote.time);

        Assert.Equal(new[] { 2000, 5000 }, beatmap.commands.Select(c => c.start));
        Assert.Equal(18, beatmap.GetSignificantNoteCount());   // the freestyle chain counts once
    }

    [Fact]
    public void APathSplitsIntoSongAndDifficulty()
    {
        Assert.True(Beatmap.TrySplitPath("PROPERRHYTHM/Tutorial", out string song, out string difficulty));
        Assert.Equal(("PROPERRHYTHM", "Tutorial"), (song, difficulty));
        // A path with no slash has no difficulty part, so the split reports false.
        Assert.False(Beatmap.TrySplitPath("PROPERRHYTHM", out _, out _));
    }
}
