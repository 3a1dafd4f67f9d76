using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Sprite for the round deer, loaded from `deer.png`, with the wolf sprite as a
    /// fallback when the texture is missing.
    /// </summary>
    public static class DeerSprites
    {
        public const float Width = 4.6f;
        public static readonly float BodyHeight = 3.4609523f;

        private static Sprite cached;

        const float PixelsPerUnit = 91.30435f;

        public static Sprite Get()
        {
            if (cached != null) return cached;
            Texture2D tex = WolfSprite.LoadTexture("deer.png");
            // The fallback is cached too, so a missing file is looked up only once.
            if (tex == null) return cached = WolfSprite.Get(1);
            // At 91.30435 pixels per unit, a 420-pixel-wide texture spans Width 4.6.
            return cached = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 1f / 30f), PixelsPerUnit);
        }
    }
}
