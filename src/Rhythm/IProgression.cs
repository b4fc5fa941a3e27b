/*
 * Contract for rhythm progression. It supplies the beatmap path, song name and difficulty,
 * finishes with a scene index, and handles retry and back.
 */
namespace Rhythm
{
	public interface IProgression
    {
		string GetBeatmapPath();
		string GetSongName();
		string GetDifficulty();
		void Finish(string sceneIndex);
		void Retry();
		void Back();
	}
}
