/// <summary>
/// A pair of journal page prefabs chosen by name with the &lt;&lt;pagetype&gt;&gt; command of a quest node.
/// </summary>
[System.Serializable]
public class NamedJournalPagePrefab
{
    public string name;
    public QuestPageController leftPrefab;
    public QuestPageController rightPrefab;
}
