/*
 * Every jitterInterval seconds, snaps the object's local rotation to its start rotation plus one
 * of four offsets, indexed 0 to 3: -jitterRange, -jitterRange/2, +jitterRange/2 or +jitterRange.
 * timer starts at 0, so the first snap happens on the first frame. Unscaled time keeps it
 * jittering while timeScale is 0.
 */
using UnityEngine;

public class RotationJitter : MonoBehaviour
{
    Vector3 defaultRotation;
    public Vector3 jitterRange;
    public float jitterInterval;
    float timer;
    /// <summary>
    /// Starting at 3 rules out +jitterRange for the first pick.
    /// </summary>
    int prevRand = 3;
    bool prevHalfstep;

    // Start is called before the first frame update
    void Start()
    {
        defaultRotation = transform.localRotation.eulerAngles;
    }

    // Update is called once per frame
    void Update()
    {
        if (timer <= 0) {
            timer = jitterInterval;
            int rand = Random.Range(0, 4);
            // After a step between neighbouring indices, the next index is forced two ahead with
            // wrap, e.g. 2 then 0, or 3 then 1.
            if(prevHalfstep) {
                rand = prevRand + 2;
                if(rand == 4)
                    rand = 0;
                else if(rand == 5)
                    rand = 1;
                prevHalfstep = false;
            } else {
                // A repeat is moved one lower, with 0 wrapping to 3, so the index always changes.
                if(rand == prevRand) {
                    if(rand <= 0) {
                        rand = 3;
                    } else {
                        rand--;
                    }
                }

                // Only a plain difference of 1 counts, so 0 and 3 are not neighbours here.
                if(Mathf.Abs(rand - prevRand) == 1) {
                    prevHalfstep = true;
                }
            }

            prevRand = rand;

            Vector3 randomRotation = rand == 0 ? -jitterRange : (rand == 1 ? -jitterRange/2f : (rand == 2 ? jitterRange/2f : jitterRange));

            transform.localEulerAngles = defaultRotation + randomRotation;
        }else{
            timer -= Time.unscaledDeltaTime;
        }
    }
}
