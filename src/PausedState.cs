/*
 * What the game is paused for, kept in QuaroRaController.pausedState; None means running.
 */
public enum PausedState
{
    None = 0,
    InPauseMenu,
    InSubPauseMenu,
    InJournal,
    InJournalNotification,
    LoadingScene
}
