/*
 * Shows this object's sprite only once episodePointEightComplete is set, rechecking every frame so
 * the sprite reacts as soon as the flag changes.
 */
using UnityEngine;

public class HideBeatOnMenu : MonoBehaviour
{
    SpriteRenderer render;
    void Start()
    {
        render = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if(!FileStorage.variables.episodePointEightComplete){
            render.enabled = false;
        } else {
            render.enabled = true;
        }
    }
}
