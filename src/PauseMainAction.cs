/*
 * The entries of the pause menu's main page, in cursor order 0..2.
 */
public enum PauseMainAction
{
    Resume,
    Options,
    Quit
}
