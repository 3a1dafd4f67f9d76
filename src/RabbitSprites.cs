using UnityEngine;

namespace MyFirstMod
{
    /// <summary>One rabbit, side view, loaded from a PNG at runtime (see WolfSprite.LoadTexture).</summary>
    public static class RabbitSprites
    {
        private static Sprite cached;
        /// <summary>World width of one rabbit sprite.</summary>
        public const float Width = 1.1f;

        public static Sprite Get()
        {
            if (cached != null) return cached;
            Texture2D tex = WolfSprite.LoadTexture("rabbit.png");
            // A missing PNG falls back to a wolf sprite. Once set, the result is reused.
            if (tex == null) return cached = WolfSprite.Get(1);
            // Pivot near the feet. Pixels per unit make the sprite Width (1.1) units wide whatever
            // the texture size.
            return cached = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.05f), tex.width / Width);
        }
    }
}
