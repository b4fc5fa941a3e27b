/*
 * How the camera operator handles the live virtual camera's look-at target.
 */
public enum CameraLookatType
{
    DEFAULT
}
