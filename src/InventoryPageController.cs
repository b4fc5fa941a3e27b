/*
 * Builds the journal's item grid once profile progress exists, cloning a template slot for each
 * saved item state and filling in its icon and short label from the item index. It then creates a
 * navigator object whose columns list the slots' UISelectionBase components. Whenever the paused
 * state changes, it lays the slots out again and shows locked items as black icons labelled "???".
 * Every frame it lifts the slot the navigator points at along z.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class InventoryPageController : MonoBehaviour
{
    public Transform itemTransform;
    public Vector3 itemTopLeftOrigin;
    public Vector3 itemOffset;
    public int columnCount;
    public int rowCount;

    InventoryItem[] items;

    PausedState lastPausedState;

    InventoryPageNavigationController uiNavigator;

    public QuestJournalController questJournalController;

    void Update()
    {
        // Runs once: items stays null until progress is available and is not cleared afterwards.
        if (FileStorage.progress != null
            && items == null)
        {
            // The template is hidden so only clones show; each clone is switched on only after its
            // icon and text are set.
            itemTransform.gameObject.SetActive(false);

            items = new InventoryItem[FileStorage.progress.itemStates.Length];

            for (int i = 0; i < items.Length; ++i)
            {
                GameObject go = Instantiate(itemTransform.gameObject);

                items[i] = new InventoryItem();

                items[i].transform = go.transform;
                items[i].transform.SetParent(transform, false);
                items[i].icon = go.GetComponentInChildren<SpriteRenderer>();
                items[i].text = go.GetComponentInChildren<TextMeshPro>();

                ItemDescription description;
                if (QuaroRaController.itemIndex.TryGetItem(FileStorage.progress.itemStates[i].name, out description))
                {
                    items[i].icon.sprite = description.icon;
                    items[i].text.text = description.shortHandLabel;
                }

                go.SetActive(true);
            }

            // Ui surface
            GameObject uiGo = new GameObject("Inventory navigator");

            uiGo.transform.SetParent(transform);
            // The object is inactive while the navigator is added, so the component's Awake and
            // OnEnable wait until the columns below are filled.
            uiGo.SetActive(false);

            uiNavigator = uiGo.AddComponent<InventoryPageNavigationController>();
            uiNavigator.questJournalController = questJournalController;

            uiNavigator.columns = new List<UIColumn>();
            for (int column = 0; column < columnCount; ++column)
            {
                // With fewer items than columns, no column is created past the last item.
                if (column >= items.Length)
                {
                    break;
                }

                uiNavigator.columns.Add(new UIColumn());
                uiNavigator.columns[column].rows = new List<UISelectionBase>();

                for (int row = 0; row < rowCount; ++row)
                {
                    // Slots are numbered row by row, e.g. with 4 columns index 6 is column 2, row
                    // 1.
                    int index = columnCount * row + column;
                    if (index < items.Length)
                    {
                        uiNavigator.columns[column].rows.Add(items[index].transform.GetComponent<UISelectionBase>());
                    }
                }
            }

            uiGo.SetActive(true);
        }

        // Layout and lock state are refreshed only on a change of paused state, for example when
        // the journal opens.
        if (items != null
            && lastPausedState != QuaroRaController.pausedState)
        {
            Quaternion otherRot = Quaternion.Euler(0.0f, 0.0f, 3.5f);
            for (int i = 0; i < items.Length; ++i)
            {
                Vector3 p = itemTopLeftOrigin;
                p.x += itemOffset.x * (i % columnCount);
                p.y += Mathf.FloorToInt(i / columnCount) * itemOffset.y;

                // Odd columns stay upright and sit higher, by 0.108, or by 0.054 when column % 4
                // is 3 (column 1 gets 0.108, column 3 gets 0.054). Even columns are tilted 3.5
                // degrees.
                if (i % columnCount % 2 == 1)
                {
                    p.y += i % columnCount % 4 == 3 ? 0.054f : 0.108f;
                    items[i].transform.localRotation = Quaternion.identity;

                }
                else
                {
                    items[i].transform.localRotation = otherRot;
                }

                items[i].transform.localPosition = p;

                if (FileStorage.progress.itemStates[i].isUnlocked)
                {
                    items[i].icon.color = Color.white;

                    ItemDescription description;
                    if (QuaroRaController.itemIndex.TryGetItem(FileStorage.progress.itemStates[i].name, out description))
                    {
                        items[i].text.text = description.shortHandLabel;
                    }
                }
                else
                {
                    items[i].icon.color = Color.black;
                    items[i].text.text = "???";
                }
            }
        }

        if (items != null)
        {
            for (int i = 0; i < items.Length; ++i)
            {
                Vector3 p = items[i].transform.localPosition;
                // z is reset every frame so only the current selection stays raised, and no slot
                // is raised while a journal notification is showing.
                p.z = itemTopLeftOrigin.z;

                if (uiNavigator.Column + uiNavigator.Row * columnCount == i
                    && QuaroRaController.pausedState != PausedState.InJournalNotification)
                {
                    p.z += 0.075f;
                }

                items[i].transform.localPosition = p;
            }
        }

        lastPausedState = QuaroRaController.pausedState;
    }
}

public class InventoryItem
{
    public Transform transform;
    public SpriteRenderer icon;
    public TextMeshPro text;
}
