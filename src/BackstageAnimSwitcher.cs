/*
 * Behaviour that defines empty Start and Update callbacks.
 */
using Platformer.Common;
using Platformer;
using UnityEngine;
using Naninovel;

public class BackstageAnimSwitcher : MonoBehaviour
{
    private void Start()
    {
    }

    void Update()
    {
    }
}
