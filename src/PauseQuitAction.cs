/*
 * The answers of the pause menu's quit page, in cursor order.
 */
public enum PauseQuitAction
{
    Yes,
    No
}
