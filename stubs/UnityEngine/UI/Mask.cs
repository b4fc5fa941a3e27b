// Stand-in for the Unity engine's UI (UnityEngine.UI): Mask, which clips its children to its
// graphic when drawn (only its enabled state is kept here).
namespace UnityEngine.UI
{
    public class Mask : MonoBehaviour
    {
    }
}
