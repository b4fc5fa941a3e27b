/*
 * When the controller rumbles: always, only while a joystick is in use, or never.
 */
public enum RumbleMode
{
    Always,
    Auto,
    Off
}
