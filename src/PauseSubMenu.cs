/*
 * The pause menu's open page; None is the main page with Resume, Options and Quit.
 */
public enum PauseSubMenu
{
    None = 0,
    Options,
    Quit
}
