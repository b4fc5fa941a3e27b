/*
 * Asset listing every item of the story, loaded from Resources/ItemIndex. Story progress keeps one
 * saved state per item, in this order.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemIndex : ScriptableObject
{
    public List<ItemDescription> items = new List<ItemDescription>();

    public bool TryGetItem(string itemName, out ItemDescription description)
    {
        foreach (ItemDescription item in items)
        {
            if (item.itemName == itemName)
            {
                description = item;
                return true;
            }
        }

        description = null;
        return false;
    }
}
