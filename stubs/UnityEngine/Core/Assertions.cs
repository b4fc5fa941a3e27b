// Stand-in for the Unity engine: UnityEngine.Assertions; the scripts import it and call nothing from it.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
