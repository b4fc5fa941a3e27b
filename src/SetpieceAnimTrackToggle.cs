/*
 * Shows either the success objects or the failure objects. The choice comes from one static flag
 * shared by every instance and is applied in each LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetpieceAnimTrackToggle : MonoBehaviour
{
    [SerializeField] static bool isSuccess = true;
    public List<GameObject> successTrack = new List<GameObject>();
    public List<GameObject> failureTrack = new List<GameObject>();

    public static bool IsSuccess { get => isSuccess; set {
            // Every assignment logs a warning, even when the value does not change.
            Debug.LogWarning("isSuccess switched to: " + value);
                isSuccess = value; }
    }

    void LateUpdate()
    {
        SetTrack(IsSuccess);
    }

    //Toggle objects based on winning song variable
    void SetTrack(bool isWinningSong)
    {
        // The first success object's active state stands for the whole set. successTrack therefore
        // needs an entry, and both lists are rewritten only when that object disagrees with the
        // flag.
        if (successTrack[0].activeSelf == isWinningSong)
        {
            return;
        }

        foreach (GameObject obj in successTrack)
        {
            obj.SetActive(isWinningSong);
        }
        
        foreach (GameObject obj in failureTrack)
        {
            obj.SetActive(!isWinningSong);
        }
    }
}
