/*
 * How the rhythm camera shows a side swap: ZoomOut zooms out ahead of every swap, All leaves it to
 * each flip of the chart, None never zooms. Stored in the options as its number.
 */
public enum CameraSwapMode
{
    ZoomOut,
    All,
    None
}
