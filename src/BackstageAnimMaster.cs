/*
 * Assigns itself to the inherited Instance, and on the "sceneStarted" command hides the
 * scene-start group.
 */
using UnityEngine;

public class BackstageAnimMaster : SceneAnimMaster
{
    public GameObject sceneStartGroup;

    void Start()
    {
        Instance = this;
    }

    void Update()
    {

    }

    protected override void HandleCommand(int i, string command)
    {
        switch (command)
        {
            case "sceneStarted":
                sceneStartGroup.SetActive(false);
                break;
        }
    }
}
