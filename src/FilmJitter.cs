/*
 * Flickers the bloom strength of the post-process volume on the same object. Start reads the
 * profile's bloom setting and keeps its intensity as the base value. Update then sets bloom to
 * that base plus a random 0 to 2, re-rolled every 0.042 to 0.12 seconds. While the journal flag is
 * set, bloom is held at the base value instead.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class FilmJitter : MonoBehaviour
{
    public float intensity;

    PostProcessVolume post;
    Bloom bloom;
     float timer = 0;
    float offsetIntensity = 0;

    bool useEffect;

    void Start()
    {
        post = GetComponent<PostProcessVolume>();
        // If the profile has no bloom, the field stays null and Update does nothing.
        if (post.profile.TryGetSettings<Bloom>(out bloom)) {
            intensity = bloom.intensity.value;
        }
        
    }

    private void Update()
    {
        if (bloom != null)
        {

            if (QuaroRaController.inJournal)
            {
                useEffect = false;
            }
            else
            {
                useEffect = true;
            }

            if (useEffect)
            {
                if (timer <= 0)
                {
                    offsetIntensity = Random.Range(0f, 2f);
                    timer = Random.Range(0.042f, 0.12f);
                    bloom.intensity.value = intensity + offsetIntensity;
                }
                else
                {
                    // Unscaled time keeps the flicker running while Time.timeScale is zero or
                    // slowed.
                    timer -= Time.unscaledDeltaTime;
                }
            }
            else {
               bloom.intensity.value = intensity;
            }
        }
    }


}
