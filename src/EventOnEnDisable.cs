/*
 * Fires UnityEvents on enable and disable. With requireInit, enable is skipped until one disable
 * has happened, so an object that starts the scene active does not fire on load. onAppPlayOnly
 * stops edit-mode enables from firing and keeps edit-mode disables from marking the object as
 * initialised.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventOnEnDisable : MonoBehaviour
{
    [Tooltip("requireInit should be true if this obj starts the scene active")]
    public bool requireInit = true;
    public bool onAppPlayOnly;

    public UnityEvent enable;
    public UnityEvent disable;

    bool isInit = false;
    private void OnEnable()
    {

        if (!requireInit)
        {
            isInit = true;
        }
        if (!isInit)
            return;

        if (onAppPlayOnly && !Application.isPlaying)
            return;

        enable.Invoke();
    }

    private void OnDisable()
    {
        // disable fires before the play-mode check, so it can also fire in edit mode once the
        // object is initialised.
        if (isInit)
        {
            disable.Invoke();//boss obj starts off so its not in set. it still gets this method called
        }
        if (onAppPlayOnly && !Application.isPlaying)
            return;

        isInit = true;
    }
}
