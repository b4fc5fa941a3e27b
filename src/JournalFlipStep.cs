/// <summary>
/// Where a page turn in the quest journal has got to: halfway is when the turning page passes the
/// spine, complete is when it lies flat again.
/// </summary>
public enum JournalFlipStep
{
    None = 0,
    PrevHalfway,
    PrevComplete,
    NextHalfway,
    NextComplete
}
