/*
 * Each frame, moves the VHS effect's vertical offset toward 0.0015. It steps by unscaled time
 * while the static isPaused flag is set and inTransition is not, and by scaled time otherwise.
 */
using UnityEngine;

public class GateJitter : MonoBehaviour
{
    VHS_Effect vhs;
    void Start()
    {
        vhs = GetComponent<VHS_Effect>();
    }

    void Update()
    {
        if(QuaroRaController.isPaused && !QuaroRaController.inTransition)
        {
            vhs._verticalOffset = Mathf.MoveTowards(vhs._verticalOffset, 0.0015f, Time.unscaledDeltaTime);
        }
        else vhs._verticalOffset = Mathf.MoveTowards(vhs._verticalOffset, 0.0015f, Time.deltaTime);
    }
}
