/*
 * Makes itself the inherited Instance when the scene starts.
 */
using UnityEngine;

public class BattingCageAnimMaster : SceneAnimMaster
{
    void Start()
    {
        Instance = this;
    }
}
