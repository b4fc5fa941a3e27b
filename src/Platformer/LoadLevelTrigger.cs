/*
 * Loads another level when the player walks into this trigger, or presses Interact inside it if
 * requiresInteraction is set. The base class supplies the area tracking and the prompt icon. The
 * `loading` latch allows only one LoadLevelStory call per trigger. Nothing happens while a
 * dialogue view exists.
 */
using UnityEngine;
using Rewired;
using UnityEngine.Events;
using Audio;

namespace Platformer {
    public class LoadLevelTrigger : BaseInteractionTrigger
    {
        private bool dialogueActive => QuaroRaController.mainDialogueView != null;
        private bool interact => rewired.GetButtonDown("Interact");

        [Header("Level Info")]
        [Tooltip("Which level should be loaded next?")]
        public string level;
        [Tooltip("Which spawnpoint in the next level should be used?")]
        public int spawnpoint;

        [Tooltip("Does the player need to press a button to move to the next level?")]
        public bool requiresInteraction;
        public bool shouldIncreaseAreasVisited = true;
        [Tooltip("If the background music should be paused, set it here")]
        public BackgroundMusicController backgroundMusicToPause;

        [Header("Callbacks")]
        [Tooltip("Called whenever the level load trigger is interacted with")]
        public UnityEvent onLevelExit;

        Player rewired;
        /// <summary>
        /// Set after the first load request and never cleared here, so each trigger starts a load
        /// only once.
        /// </summary>
        bool loading = false;

        private void Start() {
            rewired = ReInput.players.GetPlayer(0);
        }

        void Update()
        {
            if (dialogueActive)
            {
                return;
            }

            if (requiresInteraction)
            {
                if (playerInArea && !loading &&  interact) {
                    // Only this path passes shouldIncreaseAreasVisited; the walk-in path always
                    // passes false.
                    LevelManager.LoadLevelStory(level, spawnpoint, -1, true, shouldIncreaseAreasVisited);
                    loading = true;
                    onLevelExit.Invoke();
                }

                // The prompt icon is created lazily, on the first Update where interaction is
                // required.
                if (icon == null) {
                    icon = Instantiate(iconAsset, iconLocation, Quaternion.identity);
                    icon.Init(this, iconOffset);
                }
            }
        }

        public override void PlayerEnterArea() {
            // While a minigame runs, entry is ignored entirely unless enableInInteractable is set,
            // so the base class never records it.
            if(!enableInInteractable && QuaroRaController.inMinigame) {
                return;
            }

            base.PlayerEnterArea();

            if (!requiresInteraction)
            {
                // Entering during dialogue does nothing and is not retried, because entry is only
                // handled once per visit.
                if (!loading && !dialogueActive)
                {
                    LevelManager.LoadLevelStory(level, spawnpoint, -1, true, false);
                    loading = true;
                }
            }
        }

        public override void PlayerLeaveArea()
        {
            base.PlayerLeaveArea();
        }

        void OnDrawGizmos()
        {
            Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
            // The local-to-world matrix makes the unit cube show the trigger's scaled, rotated
            // volume.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.zero, Vector3.one);
        }
    }
}
