/*
 * Continuously rotates the hue shift of this object's post-process colour grading.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class lsd : MonoBehaviour
{
    private PostProcessVolume post;
    private ColorGrading colorgrade;

    void Start()
    {
        post = GetComponent<PostProcessVolume>();
        post.profile.TryGetSettings(out colorgrade);
    }

    void Update()
    {
        // At 100 per second, one sweep from -180 up to 180 takes 3.6 seconds.
        colorgrade.hueShift.value += 100.0f * Time.deltaTime;
        if(colorgrade.hueShift.value >= 180.0f)
        {
            colorgrade.hueShift.value = -180.0f; 
        }
    }
}
