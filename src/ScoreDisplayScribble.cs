/*
 * A MonoBehaviour whose Start and Update callbacks contain no code, so attaching it has no effect.
 */
using UnityEngine;

public class ScoreDisplayScribble : MonoBehaviour
{
    void Start()
    {


    }

    void Update()
    {
        
    }
}
