/*
 * How the camera operator handles the live virtual camera's follow target: DEFAULT adds the look
 * input as an offset, THIRDPERSONFOLLOW (a camera with a third-person follow body) orbits the
 * target with it.
 */
public enum CameraFollowType
{
    DEFAULT,
    THIRDPERSONFOLLOW
}
