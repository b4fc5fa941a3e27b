/*
 * Builds and shows quest journal pages by running a Yarn dialogue node named after each tracked
 * quest's title and acting as that dialogue's view. "Title" lines set the page heading, "Journal"
 * lines collect in a text builder that is flushed into numbered textboxes, and custom commands
 * pick page prefabs, toggle doodads and move to the next textbox or the right page. Each quest
 * change first finishes any pending page flip, then renders the next quest into freshly spawned
 * upcoming pages, which the flip steps then swap into the left and right roots. Notifications are
 * queued and shown one at a time, pausing the player until dismissed, and may then jump to a tab
 * and quest page. Update uses unscaled time each frame to drive opening and closing, notification
 * input, tab switching and page shading.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using FMODUnity;
using Rewired;
using TMPro;
using UnityEngine;
using Yarn;
using Yarn.Unity;

public class QuestJournalController : DialogueViewBase
{
    #region Inspector Variables
    /// <summary>
    /// When set and storage holds no quests, Start creates three debug quests in both storage and
    /// the local list.
    /// </summary>
    public bool useDebugQuests = true;

    // Pages
    public QuestPageController leftPage;
    public QuestPageController rightPage;
    public Transform leftPageRoot;
    public Transform rightPageRoot;

    /// <summary>
    /// Parent for a page while it is mid-turn; newPageRoot holds upcoming pages while they are
    /// built, before they are moved into the left or right root.
    /// </summary>
    public Transform flipPageRoot;
    public Transform newPageRoot;

    public Transform journalPanel;
    public Transform pagePanel;

    public Animator animator;

    // Prefabs
    public QuestPageController defaultLeftPagePrefab;
    public QuestPageController defaultRightPagePrefab;

    // Tabs
    public Transform[] tabs;
    /// <summary>
    /// Content roots matched by index to tabs; only the one at the current tab index is kept
    /// active.
    /// </summary>
    public Transform[] tabRoots;

    // Named page prefabs
    public NamedJournalPagePrefab[] namedJournalPagePrefabs;

    // Notification UI
    [Header("Notification")]
    public Animator notificationAnimator;
    public TextMeshPro notificationText;

    // Item notification UI
    [Header("Item Notification")]
    public Animator itemNotifAnimator;
    public TextMeshPro itemNotifLabel;
    public TextMeshPro itemNotifMessage;
    public Transform itemNotifRoot;

    [Header("Sounds")]
    public EventReference openEvent;
    public EventReference pageTurnEvent;
    public EventReference pageTurn2Event;
    public EventReference tabChangeEvent;
    public EventReference ideaEvent;

    // Animation
    [Header("Animation Stuff")]
    public float shade;

    /// <summary>
    /// Enabled when the journal opens and disabled when it closes; skipped when null.
    /// </summary>
    public GameObject postProcess;
    #endregion

    #region Variable Declarations
    // Input
    private Rewired.Player rewired;

    /// <summary>
    /// Tracked quests only, rebuilt from storage by RefreshQuests; the order of this list is the
    /// page order.
    /// </summary>
    private List<Quest> quests = new List<Quest>();

    private DialogueRunner runner;

    private WrapCounter currentTabIndex;
    private WrapCounter currentQuestIndex;
    /// <summary>
    /// Throws on an empty quests list, so it is only safe to read once RefreshQuests has found at
    /// least one tracked quest.
    /// </summary>
    private Quest currentQuest => quests[(int)currentQuestIndex];

    /// <summary>
    /// Chooses which upcoming page receives Yarn output; this flag and textboxIndex are reset to
    /// false and 0 before each quest's dialogue starts.
    /// </summary>
    private bool writingRightPage;
    private int textboxIndex;

    // Page text builder
    private StringBuilder pageTextBuilder = new StringBuilder();

    // Named page prefabs
    private Dictionary<string, QuestPageController> namedLeftPagePrefabs = new Dictionary<string, QuestPageController>();
    private Dictionary<string, QuestPageController> namedRightPagePrefabs = new Dictionary<string, QuestPageController>();

    /// <summary>
    /// Pages being built for the next quest; null when no build is pending, which is how RunLine
    /// knows it must create default pages.
    /// </summary>
    private QuestPageController upcomingLeftPage;
    private QuestPageController upcomingRightPage;
    /// <summary>
    /// Progress of the current flip: a Halfway step becomes Complete through HalfwayTurnPrev/Next,
    /// then None through CompleteTurnPrev/Next, which promote the upcoming pages to leftPage and
    /// rightPage.
    /// </summary>
    private JournalFlipStep upcomingStep;

    /// <summary>
    /// Rest positions captured in Start; the selected tab eases towards its rest position plus 24
    /// units up, and tabVelocities carries each tab's SmoothDamp speed between frames.
    /// </summary>
    private Vector3[] tabLocalPositions;
    private Vector3[] tabVelocities;

    /// <summary>
    /// Notifications waiting behind currentNotification; created in Start.
    /// </summary>
    private Queue<Notification> notificationQueue;
    private Notification currentNotification;
    private bool inNotification => currentNotification != null;

    // We need to keep track of these manually,
    // since Input.GetAxis needs a game clock, but we know that this script needs to use unscaled time
    private Quaternion itemNotifRotation;
    private float itemNotifHAngle;
    private float itemNotifVAngle;

    /// <summary>
    /// Seconds left before a shown notification accepts input; set to 0.5 for each notification and
    /// counted down with unscaled time.
    /// </summary>
    private float notificationInputReset;

    /// <summary>
    /// Last seen open state, so the open and close work in Update runs only on a transition rather
    /// than every frame.
    /// </summary>
    private bool opened;

    /// <summary>
    /// One queued message; page is the quest key for the Quests tab and the item key for item
    /// notifications, and only text[0] is ever displayed.
    /// </summary>
    public class Notification
    {
        public string[] text;
        public JournalTab tab;
        public string page;
        /// <summary>
        /// When true, dismissing the last queued notification unpauses the player; otherwise the
        /// journal stays open and switches to tab.
        /// </summary>
        public bool closeJournal;

        public bool itemNotif => tab == JournalTab.Items;

        public Notification(string[] text, JournalTab tab, string page, bool closeJournal)
        {
            this.text = text;
            this.tab = tab;
            this.page = page;
            this.closeJournal = closeJournal;
        }
    }

    // Not the rewired defaults, but the controls we're actually using
    private bool tabPrev => rewired.GetButtonDown("Interact Left");
    private bool tabNext => rewired.GetButtonDown("Interact Right");

    private bool questPrev => rewired.GetNegativeButtonDown("Horizontal");
    private bool questNext => rewired.GetButtonDown("Horizontal");

    /// <summary>
    /// Reads currentNotification, so it is valid only while a notification is set; item
    /// notifications use their own animator and panel.
    /// </summary>
    private Animator currentNotifAnimator => currentNotification.itemNotif ? itemNotifAnimator : notificationAnimator;
    #endregion

    #region Variable Accessors
    public DialogueVariables storage => FileStorage.variables;

    /// <summary>
    /// Target of Title lines, textbox writes and OnDialogueComplete; it becomes the right page
    /// after write_next_page.
    /// </summary>
    public QuestPageController currentPage => writingRightPage ? upcomingRightPage : upcomingLeftPage;
    #endregion

    /// <summary>
    /// Wires the runner's completion event and the commands that quest scripts use, then fills the
    /// prefab lookups, all before the first RefreshQuests, which starts dialogue and so depends on
    /// them.
    /// </summary>
    private void Start()
    {
        notificationQueue = new Queue<Notification>();

        rewired = ReInput.players.GetPlayer(0);

        runner = GetComponent<DialogueRunner>();
        runner.onDialogueComplete.AddListener(OnDialogueComplete);

        // Register custom commands
        runner.AddCommandHandler<string>("reveal_doodad", Yarn_RevealDoodad);
        runner.AddCommandHandler<string>("hide_doodad", Yarn_HideDoodad);
        runner.AddCommandHandler("reset_doodads", Yarn_ResetDoodads);
        runner.AddCommandHandler<string>("pagetype", Yarn_Pagetype);
        runner.AddCommandHandler("write_next_textbox", Yarn_WriteNextTextbox);
        runner.AddCommandHandler("write_next_page", Yarn_WriteNextPage);

        // Create debug test quests if requested
        if (useDebugQuests && storage.quests.Count == 0)
        {
            var quest1 = new Quest("db_quest_1");
            var quest2 = new Quest("db_quest_2");
            var quest3 = new Quest("db_quest_3");

            quests.Add(quest1);
            quests.Add(quest2);
            quests.Add(quest3);

            storage.quests.Add("Debug Quest 1", quest1);
            storage.quests.Add("Debug Quest 2", quest2);
            storage.quests.Add("Debug Quest 3", quest3);
        }

        // Add named page prefabs to dictionary
        foreach (NamedJournalPagePrefab pagePrefab in namedJournalPagePrefabs)
        {
            namedLeftPagePrefabs.Add(pagePrefab.name, pagePrefab.leftPrefab);
            namedRightPagePrefabs.Add(pagePrefab.name, pagePrefab.rightPrefab);
        }

        // JournalTab values are used directly as indices into this counter and into tabRoots.
        currentTabIndex = new WrapCounter(tabs.Length);

        tabLocalPositions = new Vector3[tabs.Length];
        tabVelocities = new Vector3[tabs.Length];
        for (int i = 0; i < tabs.Length; i++)
        {
            tabLocalPositions[i] = tabs[i].localPosition;
        }

        RefreshQuests();
        // Base rotation of the item model root; the notification spin is applied on top of it and
        // reset to it for each item.
        itemNotifRotation = itemNotifRoot.localRotation;
    }

    /// <summary>
    /// Rebuilds the tracked list from storage, keeps the current page index where possible, and
    /// renders the current quest straight into the left and right roots with no flip animation;
    /// with no tracked quests it only hides both pages. Called when the journal opens and before
    /// each notification.
    /// </summary>
    public void RefreshQuests()
    {
        quests.Clear();

        // Add non-untracked quests to quests list
        foreach (KeyValuePair<string, Quest> keyValuePair in storage.quests)
        {
            if (!keyValuePair.Value.untracked)
            {
                quests.Add(keyValuePair.Value);
            }
        }

        if (quests.Count > 0)
        {
            // Clamp index if currentpage exceeds amount of quests available
            int nextIndex = currentQuestIndex.value;
            currentQuestIndex = new WrapCounter(quests.Count, nextIndex);
        }
        else
        {
            currentQuestIndex = new WrapCounter(quests.Count);
        }

        if (quests.Count > 0)
        {
            writingRightPage = false;
            textboxIndex = 0;
            // The dialogue writes into upcoming pages created by the pagetype command or by the
            // first line in RunLine; the reparenting below expects them to exist once
            // StartDialogue returns.
            runner.StartDialogue(currentQuest.title);

            // Reorganize stuff
            Destroy(leftPage.gameObject);
            Destroy(rightPage.gameObject);
            upcomingLeftPage.GetComponent<Transform>().SetParent(leftPageRoot, false);
            upcomingRightPage.GetComponent<Transform>().SetParent(rightPageRoot, false);

            leftPage = upcomingLeftPage;
            rightPage = upcomingRightPage;

            upcomingLeftPage = null;
            upcomingRightPage = null;
        }
        else
        {
            // Pages are only hidden here; they stay assigned, so a later refresh that finds quests
            // destroys and replaces them.
            leftPage.gameObject.SetActive(false);
            rightPage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Steps one quest at a time towards page, waiting a frame between steps; each step triggers a
    /// flip, and the next step's DrawUpcomingPages finishes the previous flip at once. For example,
    /// from index 1 to 3 it flips to 2, waits a frame, then flips to 3.
    /// </summary>
    private IEnumerator TurnToPageCoroutine(int page)
    {
        while (currentQuestIndex.value < page)
        {
            if (ChangeResultMethods.Changed(currentQuestIndex.Incr()))
            {
                DrawUpcomingPages();
                upcomingStep = JournalFlipStep.NextHalfway;

                rightPage.GetComponent<Transform>().SetParent(flipPageRoot, false);
                upcomingRightPage.GetComponent<Transform>().SetParent(rightPageRoot, false);

                RuntimeManager.PlayOneShot(pageTurn2Event);
                animator.SetTrigger("QuestTurnNext");
            }
            yield return null;
        }

        while (currentQuestIndex.value > page)
        {
            if (ChangeResultMethods.Changed(currentQuestIndex.Decr()))
            {
                DrawUpcomingPages();
                upcomingStep = JournalFlipStep.PrevHalfway;

                leftPage.GetComponent<Transform>().SetParent(flipPageRoot, false);
                upcomingLeftPage.GetComponent<Transform>().SetParent(leftPageRoot, false);

                RuntimeManager.PlayOneShot(pageTurnEvent);
                animator.SetTrigger("QuestTurnPrev");
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same stepping as TurnToPageCoroutine but all within one call, so only the last flip is left
    /// pending for later steps; every intermediate quest is still rendered through its dialogue.
    /// </summary>
    private void TurnToPage(int page)
    {
        while (currentQuestIndex.value < page)
        {
            if (ChangeResultMethods.Changed(currentQuestIndex.Incr()))
            {
                DrawUpcomingPages();
                upcomingStep = JournalFlipStep.NextHalfway;

                rightPage.GetComponent<Transform>().SetParent(flipPageRoot, false);
                upcomingRightPage.GetComponent<Transform>().SetParent(rightPageRoot, false);

                RuntimeManager.PlayOneShot(pageTurn2Event);
                animator.SetTrigger("QuestTurnNext");
            }
        }

        while (currentQuestIndex.value > page)
        {
            if (ChangeResultMethods.Changed(currentQuestIndex.Decr()))
            {
                DrawUpcomingPages();
                upcomingStep = JournalFlipStep.PrevHalfway;

                leftPage.GetComponent<Transform>().SetParent(flipPageRoot, false);
                upcomingLeftPage.GetComponent<Transform>().SetParent(leftPageRoot, false);

                RuntimeManager.PlayOneShot(pageTurnEvent);
                animator.SetTrigger("QuestTurnPrev");
            }
        }
    }


    #region Notification
    public void PlayOpenSound()
    {
        RuntimeManager.PlayOneShot(openEvent);
    }

    /// <summary>
    ///   Checks if a notification is in any way currently playing or queued
    /// </summary>
    public bool IsInNotification() => inNotification;

    /// <summary>
    /// Wraps the message as a one-line Notification and shows it at once if nothing is showing;
    /// otherwise DismissNotification plays it when the current one is dismissed.
    /// </summary>
    public void QueueNotification(string message, JournalTab tab, string page, bool closeJournal)
    {
        Notification notif = new Notification(new[] { message }, tab, page, closeJournal);

        notificationQueue.Enqueue(notif);
        Debug.Log($"Notification queued: {message}", this);

        // Only play notification if there isn't one already
        if (!inNotification)
        {
            PlayNotification();
        }
    }

    /// <summary>
    ///   DO NOT call this to play notifications, use QueueNotification()
    ///   This is only called when there are queued notifications
    /// </summary>
    private void PlayNotification()
    {
        // Refreshing first puts a newly tracked quest into quests, so DismissNotification can find
        // its index when it turns to that page.
        RefreshQuests();
        notificationInputReset = 0.5f;

        // Dont dismiss queued notifications this time around
        currentNotification = notificationQueue.Dequeue();
        // Pauses the player in notification mode; DismissNotification later sets None or InJournal
        // depending on closeJournal.
        QuaroRaController.pausedState = PausedState.InJournalNotification;
        RuntimeManager.PlayOneShot(ideaEvent);

        // An unknown item key still shows the notification, with an empty label and no model.
        if (currentNotification.itemNotif)
        {
            string itemName = "";
            GameObject itemModel = null;
            if (QuaroRaController.itemIndex.TryGetItem(currentNotification.page,
                    out ItemDescription itemDescription))
            {
                itemName = itemDescription.label;
                itemModel = itemDescription.prefab;
            }
            else
                Debug.LogWarning("Tried to show an item that doesn't exist: " + currentNotification.page, this);

            // Reset rotation
            itemNotifHAngle = 0;
            itemNotifVAngle = 0;
            itemNotifRoot.localRotation = itemNotifRotation;

            // Set text
            itemNotifLabel.text = itemName;
            itemNotifMessage.text = currentNotification.text[0];

            // Destroy any previous item models first
            foreach (Transform child in itemNotifRoot.transform)
            {
                // Destroy is deferred to the end of the frame, so removing children inside this
                // loop does not disturb the iteration.
                Destroy(child.gameObject);
            }

            // Spawn new item model
            if (itemModel != null)
            {
                Instantiate(itemModel, itemNotifRoot, false);
            }

            itemNotifAnimator.Play("NotificationUp");
        }
        else
        {
            notificationText.text = currentNotification.text[0];
            notificationAnimator.Play("NotificationUp");
        }
    }

    /// <summary>
    ///   If there are any notifications queued, the next one will play.
    /// </summary>
    private void DismissNotification()
    {
        if (currentNotification == null)
        {
            // Don't run this function if there's no notification to dismiss, just ignore & return
            return;
        }
        
        Debug.Log("Notification dismissed", this);
     
        // There are notifications queued
        if (notificationQueue.Count != 0)
        {
            // Make the notification stay instead of playing down and up animation
            currentNotifAnimator.Play("NotificationDownIdle");
            // currentNotifAnimator was read before this call, so it is the old notification's
            // panel that drops to idle; PlayNotification then replaces currentNotification and
            // raises the next one.
            PlayNotification();
        }
        // No notifications are queued
        else
        {
            currentNotifAnimator.Play("NotificationDown");
            if (currentNotification.closeJournal)
            {
                // Resume movement, close camera
                QuaroRaController.pausedState = PausedState.None;
            }
            else
            {
                // Any tab not listed here, including Items, just leaves the journal open on its
                // current tab.
                switch (currentNotification.tab)
                {
                    case JournalTab.Quests:
                        currentTabIndex.value = (int)JournalTab.Quests;

                        // Turn to page
                        if (quests.Count > 0)
                        {
                            // A quest unknown to storage or untracked is not in quests, so the
                            // page stays put while the tab still switches.
                            storage.TryGetQuest(currentNotification.page, out Quest quest);
                            if (quest != null)
                            {
                                int index = quests.IndexOf(quest);
                                if (index != -1)
                                {
                                    // Turns within one call; only the final flip is left pending
                                    // when the journal shows again.
                                    TurnToPage(index);
                                }
                            }
                        }

                        RedrawCurrentTab();
                        break;

                    case JournalTab.Songs:
                        currentTabIndex.value = (int)JournalTab.Songs;
                        RedrawCurrentTab();
                        break;

                    case JournalTab.Map:
                        currentTabIndex.value = (int)JournalTab.Map;
                        RedrawCurrentTab();
                        break;

                    default:
                        break;
                }

                // Returns the player to the open journal instead of unpausing.
                QuaroRaController.pausedState = PausedState.InJournal;
            }

            // Cleared last, because currentNotifAnimator and the branch above still read it.
            currentNotification = null;
        }
    }

    #endregion

    /// <summary>
    /// Runs open and close work when the QuaroRaController flags change, then, while the journal is
    /// open, either feeds input to the showing notification or runs tab easing, tab and quest
    /// switching and flip shading; all timing uses unscaled delta time.
    /// </summary>
    private void Update()
    {
        if (QuaroRaController.inJournal && QuaroRaController.canPause)
        {
            if (!opened)
            {
                // Workaround for a bug
                if (postProcess != null)
                    postProcess.SetActive(true);

                opened = true;

                // Refreshing on open makes the pages reflect quests added while the journal was
                // closed.
                RefreshQuests();

                animator.SetBool("JournalOpen", true);

                // With no notification pending, both notification panels snap straight to their
                // hidden idle state.
                if (!QuaroRaController.inJournalNotification)
                {
                    notificationAnimator.Play("NotificationDownIdle");
                    itemNotifAnimator.Play("NotificationDownIdle");
                }
            }
        }
        else if (!QuaroRaController.inJournal || !QuaroRaController.canPause)
        {
            if (opened)
            {
                // Workaround for a bug
                if (postProcess != null)
                    postProcess.SetActive(false);

                opened = false;

                animator.SetBool("JournalOpen", false);
            }
        }

        if (!QuaroRaController.inJournal)
        {
            return;
        }

        // Handle notifications here if we have any. If not, handle all the journal stuff
        if (inNotification)
        {
            // Input is ignored for the first 0.5 seconds of each notification, so an Interact
            // press in that window does not dismiss it.
            if (notificationInputReset <= 0)
            {
                if (rewired.GetButtonDown("Interact"))
                {
                    DismissNotification();
                }

                // At full stick deflection the model turns 135 degrees per second; at 60 frames
                // per second that is 2.25 degrees a frame. Pitch is clamped to ±80 degrees while
                // yaw is unbounded.
                itemNotifHAngle -= rewired.GetAxis("Horizontal") * 135f * Time.unscaledDeltaTime;
                itemNotifVAngle += rewired.GetAxis("Vertical") * 135f * Time.unscaledDeltaTime;
                itemNotifVAngle = Mathf.Clamp(itemNotifVAngle, -80f, 80f);

                // The spin is rebuilt from the stored base rotation each frame, never accumulated
                // onto the current rotation.
                itemNotifRoot.localRotation =
                    itemNotifRotation *
                    Quaternion.Euler(itemNotifVAngle, itemNotifHAngle, 0);
            }
            else
            {
                notificationInputReset -= Time.unscaledDeltaTime;
            }
        }
        else
        {
            //Tab tweening
            for (int i = 0; i < tabs.Length; i++)
            {
                Transform tab = tabs[i];

                // SmoothDamp with a 0.15 second smoothing time eases each tab towards its target,
                // which sits 24 units higher for the selected tab.
                tab.localPosition = Vector3.SmoothDamp(tab.localPosition,
                    tabLocalPositions[i] +
                    ((currentTabIndex.value == i) ? new Vector3(0, 24f, 0f) : Vector3.zero),
                    ref tabVelocities[i],
                    0.15f,
                    Mathf.Infinity,
                    Time.unscaledDeltaTime);
            }

            // Tab switching
            if (tabPrev && ChangeResultMethods.Changed(currentTabIndex.Decr()))
            {
                // Reached only when the button went down this frame and the counter reports a
                // change; the swap animation below restarts from time 0 on the Quest Layer.
                RuntimeManager.PlayOneShot(tabChangeEvent);
                RedrawCurrentTab();
                animator.Play("JournalTabSwap", animator.GetLayerIndex("Quest Layer"), 0f);
            }

            if (tabNext && ChangeResultMethods.Changed(currentTabIndex.Incr()))
            {
                RuntimeManager.PlayOneShot(tabChangeEvent);
                RedrawCurrentTab();
                animator.Play("JournalTabSwap", animator.GetLayerIndex("Quest Layer"), 0f);
            }

            // Songs and Map have no per-frame handling here.
            switch ((int)currentTabIndex)
            {
                case (int)JournalTab.Quests:
                    Update_Quest();
                    break;

                case (int)JournalTab.Songs:
                    break;

                case (int)JournalTab.Map:
                    break;
            }


            // Shades whichever page is mid-turn every frame: during a Halfway step the incoming
            // page is shaded; once Complete, it is unshaded and the old page on the other side is
            // shaded instead.
            switch (upcomingStep)
            {
                case JournalFlipStep.PrevHalfway:
                    upcomingLeftPage.Shade = shade;
                    break;

                case JournalFlipStep.PrevComplete:
                    upcomingLeftPage.Shade = 0;
                    rightPage.Shade = shade;
                    break;

                case JournalFlipStep.NextHalfway:
                    upcomingRightPage.Shade = shade;
                    break;

                case JournalFlipStep.NextComplete:
                    upcomingRightPage.Shade = 0;
                    leftPage.Shade = shade;
                    break;
            }
        }
    }

    /// <summary>
    /// Previous wins when both directions are pressed, and each press starts at most one flip.
    /// DrawUpcomingPages runs before the reparenting, so any unfinished flip is completed first and
    /// the new pages exist.
    /// </summary>
    private void Update_Quest()
    {
        if (questPrev)
        {
            if (ChangeResultMethods.Changed(currentQuestIndex.Decr()))
            {
                DrawUpcomingPages();
                upcomingStep = JournalFlipStep.PrevHalfway;

                // For a backward turn the old left page moves to the flip root and the new left
                // page takes its place beneath; HalfwayTurnPrev later lifts the new right page
                // onto the flip root.
                leftPage.GetComponent<Transform>().SetParent(flipPageRoot, false);
                upcomingLeftPage.GetComponent<Transform>().SetParent(leftPageRoot, false);

                RuntimeManager.PlayOneShot(pageTurnEvent);
                animator.SetTrigger("QuestTurnPrev");
            }
        }
        else if (questNext)
        {
            if (ChangeResultMethods.Changed(currentQuestIndex.Incr()))
            {
                DrawUpcomingPages();
                upcomingStep = JournalFlipStep.NextHalfway;

                // Mirror of the backward turn: the old right page flips and the new right page
                // takes its place; HalfwayTurnNext later lifts the new left page.
                rightPage.GetComponent<Transform>().SetParent(flipPageRoot, false);
                upcomingRightPage.GetComponent<Transform>().SetParent(rightPageRoot, false);

                RuntimeManager.PlayOneShot(pageTurn2Event);
                animator.SetTrigger("QuestTurnNext");
            }
        }
    }

    private void RedrawCurrentTab()
    {
        for (int i = 0; i < tabRoots.Length; i++)
        {
            tabRoots[i].gameObject.SetActive(i == (int)currentTabIndex);
        }
    }

    /// <summary>
    /// Forces any pending flip through its remaining steps, because a new quest's dialogue would
    /// replace the upcoming pages; then renders the now-current quest into new ones. For example,
    /// NextHalfway runs HalfwayTurnNext, becoming NextComplete, then CompleteTurnNext, leaving
    /// None.
    /// </summary>
    private void DrawUpcomingPages()
    {
        switch (upcomingStep)
        {
            case JournalFlipStep.PrevHalfway:
                HalfwayTurnPrev();
                CompleteTurnPrev();
                break;

            case JournalFlipStep.PrevComplete:
                CompleteTurnPrev();
                break;

            case JournalFlipStep.NextHalfway:
                HalfwayTurnNext();
                CompleteTurnNext();
                break;

            case JournalFlipStep.NextComplete:
                CompleteTurnNext();
                break;
        }

        writingRightPage = false;
        textboxIndex = 0;

        runner.StartDialogue(currentQuest.title);
    }

    /// <summary>
    /// Replaces any upcoming pages with fresh instances of the named prefabs, falling back to the
    /// default prefab for each side; only a missing left prefab logs a warning. If called after
    /// lines were written, the title and flushed textboxes on the destroyed pages are lost, while
    /// text still in pageTextBuilder survives.
    /// </summary>
    private void SetPageType(string pageType)
    {
        // Only the left page is checked, since both upcoming pages are created and cleared
        // together.
        if (upcomingLeftPage != null)
        {
            Destroy(upcomingLeftPage.gameObject);
            Destroy(upcomingRightPage.gameObject);
        }

        if (namedLeftPagePrefabs.TryGetValue(pageType, out QuestPageController leftPrefab))
        {
            // Spawned unparented, then SetParent with worldPositionStays false makes the 150
            // offset and the 180 degree turn local to newPageRoot; the right page uses -150.
            upcomingLeftPage = Instantiate(leftPrefab, Vector3.zero, Quaternion.identity, null);
            Transform upcomingLeftPageTransform = upcomingLeftPage.GetComponent<Transform>();
            upcomingLeftPageTransform.localPosition = new Vector3(150, 0, 0);
            upcomingLeftPageTransform.localEulerAngles = new Vector3(0, 180, 0);
            upcomingLeftPageTransform.SetParent(newPageRoot, false);
        }
        else
        {
            Debug.LogWarning("Page type " + pageType + " not found; using default");

            upcomingLeftPage = Instantiate(defaultLeftPagePrefab, Vector3.zero, Quaternion.identity, null);
            Transform upcomingLeftPageTransform = upcomingLeftPage.GetComponent<Transform>();
            upcomingLeftPageTransform.localPosition = new Vector3(150, 0, 0);
            upcomingLeftPageTransform.localEulerAngles = new Vector3(0, 180, 0);
            upcomingLeftPageTransform.SetParent(newPageRoot, false);
        }

        if (namedRightPagePrefabs.TryGetValue(pageType, out QuestPageController rightPrefab))
        {
            upcomingRightPage = Instantiate(rightPrefab, Vector3.zero, Quaternion.identity, null);
            Transform upcomingRightPageTransform = upcomingRightPage.GetComponent<Transform>();
            upcomingRightPageTransform.localPosition = new Vector3(-150, 0, 0);
            upcomingRightPageTransform.localEulerAngles = new Vector3(0, 180, 0);
            upcomingRightPageTransform.SetParent(newPageRoot, false);
        }
        else
        {
            upcomingRightPage = Instantiate(defaultRightPagePrefab, Vector3.zero, Quaternion.identity, null);
            Transform upcomingRightPageTransform = upcomingRightPage.GetComponent<Transform>();
            upcomingRightPageTransform.localPosition = new Vector3(-150, 0, 0);
            upcomingRightPageTransform.localEulerAngles = new Vector3(0, 180, 0);
            upcomingRightPageTransform.SetParent(newPageRoot, false);
        }

        // Empties every content textbox, so leftover prefab text does not show in boxes the quest
        // never writes.
        upcomingLeftPage.ClearContents();
        upcomingRightPage.ClearContents();
    }

    #region Yarn
    /// <summary>
    /// Only the "Title" and "Journal" speakers affect the page; other names are ignored. The line
    /// is finished and the runner signalled immediately, so lines are never held for display.
    /// </summary>
    public override void RunLine(LocalizedLine line, System.Action onFinished)
    {
        // A quest whose node issues no pagetype command before its first line gets the Default
        // page type here.
        if (upcomingLeftPage == null)
        {
            SetPageType("Default");
        }

        switch (line.CharacterName)
        {
            case "Title":
                currentPage.titleText.text = line.TextWithoutCharacterName.Text;
                break;

            case "Journal":
                pageTextBuilder.AppendLine(line.TextWithoutCharacterName.Text);
                break;
        }

        onFinished();
        base.ReadyForNextLine();
    }

    public override void RunOptions(DialogueOption[] options, System.Action<int> onSelected)
    {
        Debug.LogError($"Options inside quest pages are not supported");
        // Choosing the first option keeps the dialogue moving instead of stalling.
        onSelected(0);
    }

    public override void OnLineStatusChanged(LocalizedLine line)
    {
    }

    public override void DismissLine(System.Action onDismissalComplete)
    {
        onDismissalComplete();
    }

    /// <summary>
    /// Flushes whatever Journal text remains into the current textbox when the node ends; for
    /// quests that use no write commands this is the only flush.
    /// </summary>
    public void OnDialogueComplete()
    {
        currentPage.contentText[textboxIndex].text = pageTextBuilder.ToString();
        pageTextBuilder.Clear();
    }
    #endregion

    /// <summary>
    /// Does nothing unless the flip is at PrevHalfway, so repeated or out-of-order calls are
    /// harmless. Removes the old left page that was flipping and lifts the new right page onto the
    /// flip root.
    /// </summary>
    public void HalfwayTurnPrev()
    {
        if (upcomingStep == JournalFlipStep.PrevHalfway)
        {
            Destroy(leftPage.gameObject);
            upcomingRightPage.GetComponent<Transform>().SetParent(flipPageRoot, false);
            upcomingStep = JournalFlipStep.PrevComplete;
        }
    }

    /// <summary>
    /// Forward counterpart: removes the old right page and lifts the new left page onto the flip
    /// root.
    /// </summary>
    public void HalfwayTurnNext()
    {
        if (upcomingStep == JournalFlipStep.NextHalfway)
        {
            Destroy(rightPage.gameObject);
            upcomingLeftPage.GetComponent<Transform>().SetParent(flipPageRoot, false);
            upcomingStep = JournalFlipStep.NextComplete;
        }
    }

    /// <summary>
    /// Final backward step: the old right page is destroyed, the new right page settles into its
    /// root, and the upcoming pair becomes the current pair, leaving the upcoming fields null for
    /// the next build.
    /// </summary>
    public void CompleteTurnPrev()
    {
        if (upcomingStep == JournalFlipStep.PrevComplete)
        {
            Destroy(rightPage.gameObject);
            upcomingRightPage.GetComponent<Transform>().SetParent(rightPageRoot, false);

            upcomingStep = JournalFlipStep.None;
            leftPage = upcomingLeftPage;
            rightPage = upcomingRightPage;
            upcomingLeftPage = null;
            upcomingRightPage = null;
        }
    }

    /// <summary>
    /// Final forward step: the old left page is destroyed, the new left page settles, and the
    /// upcoming pair becomes current.
    /// </summary>
    public void CompleteTurnNext()
    {
        if (upcomingStep == JournalFlipStep.NextComplete)
        {
            Destroy(leftPage.gameObject);
            upcomingLeftPage.GetComponent<Transform>().SetParent(leftPageRoot, false);

            upcomingStep = JournalFlipStep.None;
            leftPage = upcomingLeftPage;
            rightPage = upcomingRightPage;
            upcomingLeftPage = null;
            upcomingRightPage = null;
        }
    }

    #region Yarn Functions
    public void Yarn_Pagetype(string pageType)
    {
        SetPageType(pageType);
    }

    /// <summary>
    /// Applied to both upcoming pages, and each page warns when it lacks the doodad, so a doodad on
    /// only one side logs one warning per command.
    /// </summary>
    public void Yarn_RevealDoodad(string doodadName)
    {
        upcomingLeftPage.RevealDoodad(doodadName);
        upcomingRightPage.RevealDoodad(doodadName);
    }

    public void Yarn_HideDoodad(string doodadName)
    {
        upcomingLeftPage.HideDoodad(doodadName);
        upcomingRightPage.HideDoodad(doodadName);
    }

    public void Yarn_ResetDoodads()
    {
        upcomingLeftPage.ResetAllDoodads();
        upcomingRightPage.ResetAllDoodads();
    }

    /// <summary>
    /// With three textboxes, calls move the index 0→1→2 and then keep it at 2, so further text
    /// replaces the last box's content rather than adding to it.
    /// </summary>
    public void Yarn_WriteNextTextbox()
    {
        // Finalize current textbox
        currentPage.contentText[textboxIndex].text = pageTextBuilder.ToString();
        pageTextBuilder.Clear();
        // Limit the index in case we overrun the sizes
        textboxIndex = Mathf.Min(textboxIndex + 1, currentPage.contentText.Length - 1);
    }

    /// <summary>
    /// Only the first call does anything; later calls leave the index alone, and the builder keeps
    /// collecting into the right page's current textbox.
    /// </summary>
    public void Yarn_WriteNextPage()
    {
        if (!writingRightPage)
        {
            // Finalize current textbox
            currentPage.contentText[textboxIndex].text = pageTextBuilder.ToString();
            pageTextBuilder.Clear();
            // Switch to the right page & reset textbox index
            writingRightPage = true;
            textboxIndex = 0;
        }
    }
    #endregion
}
