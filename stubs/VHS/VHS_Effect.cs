// Stand-in for the VHS camera effect: a component on the camera whose vertical offset the game drives. Nothing is
// drawn; the offset is stored.
using UnityEngine;

public class VHS_Effect : MonoBehaviour
{
    public float _verticalOffset;
}
