using UnityEngine;


/**
 * One logo of the logo screen: the image and how long it shows
 */
[System.Serializable]
public class Logo {
    public Sprite sprite;      // the logo's image
    public float  displayTime; // time in seconds the logo fades in and out over
}
