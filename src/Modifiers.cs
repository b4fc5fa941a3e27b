/*
 * The beatmap options a score was played with, as a bit mask stored with each high score.
 */
[System.Flags]
public enum Modifiers
{
    None = 0,
    NoFail = 1,
    AssistMode = 2,
    DoubleTime = 4,
    HalfTime = 8
}
