/*
 * One item of the item index: the name saves refer to it by, its full and short labels, its
 * inventory icon and the model shown when it is looked at.
 */
using UnityEngine;

[System.Serializable]
public class ItemDescription
{
    public string itemName;
    public string label;
    public string shortHandLabel;
    public Sprite icon;
    public GameObject prefab;
}
