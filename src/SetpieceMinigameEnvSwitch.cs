/*
 * Activates the environment at the given index and deactivates all others. An index outside the
 * list, such as -1, turns every environment off.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetpieceMinigameEnvSwitch : MonoBehaviour
{
    public List<GameObject> environments = new List<GameObject>();

    public void SwitchTo(int index)
    {
        for (int i = 0; i < environments.Count; i++)
        {
            if (index == i)
            {
                environments[i].SetActive(true);
            }
            else
            {
                environments[i].SetActive(false);
            }
        }
    }
}
