using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Sprites for the Max Elephant, in a resting pose and a spraying pose.
    ///
    /// The pivot sits at the FEET (bottom-centre of the body), not at the
    /// middle of the canvas. This makes transform.position the elephant's
    /// foot level.
    /// </summary>
    public static class ElephantSprites
    {
        // Peak width of the shadow on the ground, in world units.
        public const float Width = 7f;
        // Sprite scale, and the feet's height as a fraction of the texture (the pivot).
        private const float PixelsPerUnit = 91.42857f;
        private const float FeetY = 0.031111112f;

        public const int Idle = 0;   // resting
        public const int Spray = 1;  // spraying

        private static readonly string[] Files = { "elephant.png", "elephant_spray.png" };
        private static readonly Sprite[] cached = new Sprite[Files.Length];
        private static Sprite disc;

        public static Sprite Get(int frame)
        {
            // Frame must be Idle or Spray; any other value is outside the array and throws.
            if (cached[frame] != null)
            {
                return cached[frame];
            }

            Texture2D tex = WolfSprite.LoadTexture(Files[frame]);
            if (tex == null)
            {
                // A missing texture is cached as a fallback so the file is not reloaded every
                // call. Spray falls back to the Idle sprite, and Idle falls back to the wolf's
                // first frame.
                return cached[frame] = (frame == Idle ? WolfSprite.Get(0) : Get(Idle));
            }

            return cached[frame] = Sprite.Create(tex,
                new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, FeetY), PixelsPerUnit);
        }

        /// <summary>Body height in world units, used for the hitbox and the health bar.</summary>
        public static readonly float BodyHeight = 3.4781249f;

        /// <summary>
        /// Soft white disc for the shadow, the shockwave ring, the water and
        /// the droplets. It is kept at 32px, so scaled-up copies stay soft
        /// and do not look pixelated.
        /// </summary>
        public static Sprite Disc()
        {
            if (disc != null)
            {
                return disc;
            }

            const int size = 32;
            Texture2D t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            float radius = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // d is the distance from the pixel centre to the disc centre, as a fraction of
                    // the radius.
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(radius, radius)) / radius;
                    // Fully opaque up to two thirds of the radius, then fading to zero at the rim.
                    // For example, d = 0.8 gives alpha 0.6, and the corners (d > 1) clamp to 0.
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01((1f - d) * 3f)));
                }
            }
            t.Apply();
            // Pixels per unit equals the size, so the disc is one world unit across before
            // scaling.
            return disc = Sprite.Create(t, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), size);
        }
    }
}
