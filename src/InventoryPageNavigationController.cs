/*
 * Moves the journal's item selection for player 0 only while the game is paused in the journal
 * view. On Interact over an unlocked item, it queues a journal notification for that item on the
 * Items tab. A positive Vertical press lowers the row, and a frame with any navigation ignores
 * Interact.
 */
using Rewired;
using UnityEngine;

[DefaultExecutionOrder(-1)] // Before QuestJournalController: the Interact that dismisses a notification must not queue it again
public class InventoryPageNavigationController : UINavigator
{
    public QuestJournalController questJournalController;

    void Update()
    {
        if (!ReInput.isReady
            || QuaroRaController.pausedState != PausedState.InJournal)
        {
            return;
        }

        Player player = ReInput.players.GetPlayer(0);
        bool navigated = false;
        if (player.GetButtonDown("Horizontal"))
        {
            IncrCol();
            navigated = true;
        }
        else if (player.GetNegativeButtonDown("Horizontal"))
        {
            DecrCol();
            navigated = true;
        }

        if (player.GetButtonDown("Vertical"))
        {
            DecrRow();
            navigated = true;
        }
        else if (player.GetNegativeButtonDown("Vertical"))
        {
            IncrRow();
            navigated = true;
        }

        Selected();

        if (navigated)
        {
            return;
        }

        if (player.GetButtonDown("Interact"))
        {
            int index = Column + Row * columns.Count;
            if (FileStorage.progress.itemStates[index].isUnlocked)
            {
                questJournalController.QueueNotification("", JournalTab.Items, FileStorage.progress.itemStates[index].name, false);
            }
        }
    }
}
