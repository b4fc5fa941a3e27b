namespace Rewired.Integration.UnityUI
{
    /// <summary>
    /// The pointer event types.
    /// </summary>
    public enum PointerEventType {
        Mouse = 0,
        Touch = 1,
    }
}
