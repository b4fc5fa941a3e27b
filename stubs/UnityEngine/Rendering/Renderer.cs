// Stand-in for the Unity engine: Renderer and the renderers the game uses (SpriteRenderer, MeshRenderer,
// TrailRenderer). They store what is set; nothing is drawn. Reading .material gives the renderer its own
// copy of its shared material (a blank one when it has none), which then is its shared material too.
using System;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        Material[] shared = new Material[0];
        Material instance;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set
            {
                if (shared.Length == 0) shared = new Material[1];
                shared[0] = value;
            }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material material
        {
            get
            {
                Material current = sharedMaterial;
                if (current != null && current == instance && current.owner == this) return current;
                instance = current != null ? new Material(current) : Material.Blank();
                instance.owner = this;
                sharedMaterial = instance;
                return instance;
            }
            set
            {
                sharedMaterial = value;
                instance = null;
            }
        }
    }

    public partial class SpriteRenderer : Renderer
    {
        Sprite currentSprite;
        public Sprite sprite
        {
            get => currentSprite;
            set
            {
                currentSprite = value;
                // In simple draw mode the size follows the sprite.
                if (value != null) size = value.rect.size / value.pixelsPerUnit;
            }
        }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class TrailRenderer : Renderer
    {
        /// Whether new points are added as the object moves.
        public bool emitting { get; set; } = true;
        /// How long a point stays in the trail, in seconds.
        public float time { get; set; } = 5f;

        /// Drops the points laid so far (none are kept here).
        public void Clear() { }
    }
}
