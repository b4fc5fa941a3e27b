/*
 * Flickers this object's Light: every 1/frequency seconds it resets to maxIntensity and, with
 * chance 1 - litRatio, drops to minIntensity for that step. With litRatio 0.8 and frequency 30,
 * roughly one step in five, each about 33 ms, is dim.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightFlickerEffect : MonoBehaviour
{
    [HideInInspector]
    public Light l;
    public float maxIntensity=1f;
    public float minIntensity;
    [Range(0,1)]
    public float litRatio=1;
    public float frequency=30;
    // Start is called before the first frame update
    void Start()
    {
        l=GetComponent<Light>();
        StopAllCoroutines();
        StartCoroutine(Flicker());
    }

    IEnumerator Flicker()
    {
        while(true){
            l.intensity=maxIntensity;
            // With litRatio 1 the light never dims, since the random value cannot exceed 1.
            if(Random.Range(0f,1f)> litRatio){
                l.intensity = minIntensity;
            }

            yield return new WaitForSeconds(1/frequency);
        }
    }
}
