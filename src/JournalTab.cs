/// <summary>
/// The quest journal's tabs, in the order of QuestJournalController's tab index.
/// </summary>
public enum JournalTab
{
    Quests,
    Songs,
    Map,
    Items
}
