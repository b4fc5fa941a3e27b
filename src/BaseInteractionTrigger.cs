/*
 * Base behaviour for player-interaction areas: it holds icon settings and a playerInArea flag that
 * derived triggers can act on by overriding the virtual enter and leave methods.
 */
using UnityEngine;

public class BaseInteractionTrigger : MonoBehaviour
{
    public InteractIcon iconAsset;
    public Vector3 iconOffset;
    [Tooltip("If set, this trigger will be enabled even if you are currently inside an interactable.")]
    public bool enableInInteractable;
    
    [Tooltip("Not used if a speaker is attached!")]
    public string triggerNameOverride = "";

    //track if the player is in the area, for you know, interact
    [HideInInspector]
    public bool playerInArea = false;

    protected InteractIcon icon;

    protected Vector3 iconLocation {
        get { return transform.position + iconOffset; }
    }

    public virtual void PlayerEnterArea() {
        // While QuaroRaController.inMinigame is set, entry is ignored and playerInArea stays
        // false, unless enableInInteractable is on.
        if (!enableInInteractable && QuaroRaController.inMinigame) {
            return;
        }
        playerInArea = true;
    }

    public virtual void PlayerLeaveArea()
    {
        playerInArea = false;
    }
}
