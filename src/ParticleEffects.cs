/*
 * Places a spawned particle effect once, optionally mirrored and slightly jittered, then destroys
 * its object as soon as none of its layers is still playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleEffects : MonoBehaviour
{
    public List<ParticleSystem> layers;
    public bool flip;
    public Vector3 offset;

    public Vector3 randomizePositionRange = new Vector3(0.05f, 0.05f, 0);

    void Start()
    {
        if (flip)
        {
            transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y * 1, transform.localScale.z * 1);
            // Only the x offset is mirrored, because subtracting the negated y and z adds them:
            // offset (1,2,0) moves the effect by (-1,2,0).
            transform.position -= new Vector3(offset.x, -offset.y, -offset.z);
        }
        else
        {
            transform.position += offset;
        }
        transform.position += new Vector3(Random.Range(-randomizePositionRange.x, randomizePositionRange.x), Random.Range(-randomizePositionRange.y, randomizePositionRange.y), 0);
    }

    void Update()
    {
        // An empty layers list counts as not alive, so the object is destroyed on its first
        // Update.
        if (!CheckAlive()) Destroy(gameObject);
    }

    bool CheckAlive()
    {
        foreach (var l in layers)
        {
            if (l.isPlaying) return l.isPlaying;
        }
        return false;
    }

}
