/*
 * Saved story progress of one item, by its name in the item index.
 */
public struct ItemState
{
    public string name;
    public bool isUnlocked;
}
