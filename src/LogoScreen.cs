using UnityEngine;


/**
 * Holds the logos to display
 */
public class LogoScreen : MonoBehaviour {
    public Logo[] logos; // List of logos to display
    public string goToScene; // The name of the scene to go to

    // These are the variables we keep track of for early updating...
    [HideInInspector]
    public byte	   currentLogo;      // current logo
    [HideInInspector]
    public float   timeOnCurrentLogo; // time in seconds we've spent on the current logo
    [HideInInspector]
    public bool    isDone;            // are we done displaying logos?

    public float minimumReferenceHeight = 1080.0f;
    public float maximumLogoWidth 	= 1920.0f;
    public float maximumLogoHeight  = 1080.0f;
}
