/// <summary>
/// The axis a Billboard turns about to face the camera; Free turns about both X and Y.
/// </summary>
public enum PivotAxis
{
    X,
    Y,
    Free,
}
