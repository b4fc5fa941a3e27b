/*
 * Shows or hides companion objects according to stored story variables. Each entry is first
 * activated, then deactivated as soon as one of its conditions fails, so all of an entry's
 * conditions must hold. Each stored value comes from FileStorage.variables and is compared with
 * the condition text parsed as the declared type. Awake refreshes PlayerPartyController.cache with
 * every instance, inactive ones included, and then runs the check; EnablePrefabs can be run again
 * later.
 */
using UnityEngine;

namespace Platformer
{
    public class EnablePartyPrefab : MonoBehaviour
    {
        [System.Serializable]
        public struct PartyPrefab
        {
            public GameObject prefab;
            /// <summary>
            /// An empty array leaves the prefab active.
            /// </summary>
            public YarnVariable[] conditions;
        }

        [System.Serializable]
        public struct YarnVariable
        {
            public string variableName;
            public Yarn.Type variableType;
            /// <summary>
            /// Parsed as a float for Number and a bool for Bool, and compared as plain text for
            /// String.
            /// </summary>
            public string condition;
        }

        public PartyPrefab[] partyPrefabs;

        void Awake()
        {
            //Start is not called fast enough sometimes, causing prefabs to be enabled BEFORE they are disabled
            PlayerPartyController.cache = Resources.FindObjectsOfTypeAll<PlayerPartyController>();
            EnablePrefabs();
        }

        //This is called by the Party button in LevelLoadManager
        public void EnablePrefabs()
        {
            foreach (PartyPrefab party in partyPrefabs)
            {
                // Activating first lets activeSelf serve as the "all conditions passed so far"
                // flag.
                party.prefab.SetActive(true);

                foreach (YarnVariable variable in party.conditions)
                {
                    if (!party.prefab.activeSelf)
                    {
                        break; //Already determined that the party isn't active
                    }

                    // Any type other than these three leaves the prefab's state unchanged.
                    switch (variable.variableType)
                    {
                        case Yarn.Type.Number:
                            // A missing variable counts as 0, so a condition of "0" matches an
                            // unset variable.
                            if (!FileStorage.variables.TryGetValue(variable.variableName, out float resultN))
                            {
                                resultN = 0f;
                            }

                            // Exact float equality: a stored 2 matches "2". Text that doesn't
                            // parse as a number throws here.
                            if (resultN != float.Parse(variable.condition))
                            {
                                party.prefab.SetActive(false);
                            }
                            break;
                        case Yarn.Type.Bool:
                            if (!FileStorage.variables.TryGetValue(variable.variableName, out bool resultB))
                            {
                                resultB = false;
                            }

                            if (resultB != bool.Parse(variable.condition))
                            {
                                party.prefab.SetActive(false);
                            }
                            break;
                        case Yarn.Type.String:
                            if (!FileStorage.variables.TryGetValue(variable.variableName, out string resultS))
                            {
                                // A missing string counts as empty, so an empty condition matches
                                // an unset variable.
                                resultS = "";
                            }

                            if (resultS != variable.condition)
                            {
                                party.prefab.SetActive(false);
                            }
                            break;
                    }
                }
            }
        }
    }
}
