// Stand-in for the Unity engine: Light and Projector; they store what is set, nothing is lit or projected.
namespace UnityEngine
{
    public partial class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public partial class Projector : Behaviour
    {
        /// The material projected (its colour tints the projection).
        public Material material { get; set; }
    }
}
