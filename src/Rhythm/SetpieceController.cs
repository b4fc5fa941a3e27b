/*
 * Switches between the setpiece's scenes as the song plays. Start finds each scene's root among
 * objects tagged SetpieceObject by name, deactivates it and keeps it by scene index, also
 * publishing the array statically for CutsceneOn. Update compares the song position with each
 * scene's start time and moves forward one scene at a time, deactivating the previous root, then
 * enabling the rhythm camera for an in-combat scene or disabling it for a cutscene, optionally
 * moving a root to the scene's rootPosition.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rhythm
{
    public class SetpieceController : MonoBehaviour
    {
        public Setpiece setpiece;
        public RhythmController rhythmController;
        public Camera rhythmCamera;
        
        private Transform[] rootSetpieceTransforms;

        private static Transform[] staticSetpieceTransforms;
        /// <summary>
        /// Returns the first stored root that exists and is active in the hierarchy, whatever that
        /// scene's mode, or null before Start or when none is active; the array is the one set by
        /// the most recent Start.
        /// </summary>
        public static Transform CutsceneOn
        {
            get
            {
                if (staticSetpieceTransforms == null)
                    return null;
                if (staticSetpieceTransforms.Length < 1)
                    return null;
                
                foreach (var t in staticSetpieceTransforms)
                {
                    if (t == null)
                        continue;
                    if (!t.gameObject.activeInHierarchy)
                        continue;
                    return t;
                }
                
                return null;
            }
        }

        void Start()
        {
            // -1 means no scene yet, so scene 0 can pass the sceneIndex < i test in Update.
            setpiece.sceneIndex = -1;

            GameObject[] allSetpieceObjects = GameObject.FindGameObjectsWithTag("SetpieceObject");
            rootSetpieceTransforms = new Transform[setpiece.scenes.Length];
            for (int i = 0; i < setpiece.scenes.Length; ++i)
            {
                for (int s = 0; s < allSetpieceObjects.Length; ++s)
                {
                    // Every object with a matching name is deactivated, but the last one found is
                    // kept; a scene with no match keeps a null root.
                    if (allSetpieceObjects[s].name == setpiece.scenes[i].rootSetpieceObjectName)
                    {
                        allSetpieceObjects[s].SetActive(false);
                        rootSetpieceTransforms[i] = allSetpieceObjects[s].transform;
                    }
                }
            }
            staticSetpieceTransforms = rootSetpieceTransforms;
        }

        void Update()
        {
            for (int i = 0; i < setpiece.scenes.Length; ++i)
            {
                // Song position is in milliseconds, hence the scaling. The breaks below allow one
                // scene change per frame: at 5 s with scenes at 0, 2 and 4 s and no scene yet,
                // three frames pass through scenes 0, 1 and 2.
                if (rhythmController.songTracker.Position >= setpiece.scenes[i].startTimeInSeconds * 1000 && setpiece.sceneIndex < i)
                {
                    if (setpiece.sceneIndex >= 0 && rootSetpieceTransforms[setpiece.sceneIndex] != null)
                    {
                        rootSetpieceTransforms[setpiece.sceneIndex].gameObject.SetActive(false);
                    }
                    // Rhythm Mode
                    setpiece.sceneIndex = i;
                    if (setpiece.scenes[i].mode == SetpieceMode.InCombat)
                    {
                        rhythmCamera.enabled = true;
                        if (rootSetpieceTransforms[i] != null)
                            rootSetpieceTransforms[i].gameObject.SetActive(true);
                        // An in-combat scene moves the shared combat root, while a cutscene moves
                        // its own scene root.
                        if (setpiece.scenes[i].rootPositionType == RootPositionType.UseNewRootPosition)
                            setpiece.combatRootTransform.position = setpiece.scenes[i].rootPosition.position;
                        break;
                    }
                    // Cutscene Mode
                    else
                    {
                        if (rootSetpieceTransforms[i] != null)
                        {
                            rootSetpieceTransforms[i].gameObject.SetActive(true);
                            if (setpiece.scenes[i].rootPositionType == RootPositionType.UseNewRootPosition)
                                rootSetpieceTransforms[i].position = setpiece.scenes[i].rootPosition.position; 
                        }

                        rhythmCamera.enabled = false;
                        break;
                    }
                }
            }
        }
    }
}
