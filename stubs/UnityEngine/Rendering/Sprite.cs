// Stand-in for the Unity engine: the rendering side of Sprite (texture, pivot, pixels per unit, Sprite.Create).
// A sprite without a texture of its own (a blank placeholder) gets a blank one the size of its rect.
namespace UnityEngine
{
    public partial class Sprite
    {
        Texture2D spriteTexture;
        Vector2? spritePivot;

        public Texture2D texture
        {
            get => spriteTexture ??= new Texture2D((int)rect.width, (int)rect.height);
        }
        /// In pixels from the rect's bottom left corner; the centre unless created otherwise.
        public Vector2 pivot => spritePivot ?? rect.size * 0.5f;
        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds
            => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
                          new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        /// rect in the texture's pixels; pivot relative to the rect (0..1).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            return new Sprite
            {
                spriteTexture = texture,
                rect = rect,
                spritePivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture.name,
            };
        }
    }
}
