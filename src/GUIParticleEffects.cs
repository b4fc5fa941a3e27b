/*
 * Plays GUI particle bursts on request: every fixed burst, plus one extra picked at random, after
 * giving chosen systems a shared seed.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIParticleEffects : MonoBehaviour
{
    public List<ParticleSystem> bursts = new List<ParticleSystem>();
    public List<ParticleSystem> manualSeed = new List<ParticleSystem>();
    public List<ParticleSystem> randomBursts = new List<ParticleSystem>();
    private int lastRandomBurst = -1;

    public void PlayEffects()
    {
        if (!gameObject.activeInHierarchy) return;

        SetSeed();

        foreach (var burst in bursts)
            burst.Play();

        if (randomBursts.Count < 1) return;


        // Rerolls until the index differs from the previous pick, so the same random burst is not
        // played twice running (a single burst plays every time).
        var rndm = Random.Range(0, randomBursts.Count);
        while (rndm == lastRandomBurst && randomBursts.Count > 1)
        {
            rndm = Random.Range(0, randomBursts.Count);
        }
        lastRandomBurst = rndm;
        
        randomBursts[rndm].Play();
    }
    
    void SetSeed()
    {
        PartFX.PartUtil.RandomizeSeed();
        // Every listed system gets the same value, read from PartFX.PartUtil.PartSeed after
        // RandomizeSeed is called.
        foreach(var p in manualSeed)
        {
            p.randomSeed = PartFX.PartUtil.PartSeed;
        }
    }
}
