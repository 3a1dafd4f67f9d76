/*
 * Loads and caches one sprite per listed image file, read from the folder that holds the mod's
 * assembly and scaled so each image is WolfWidth units wide. Get clamps bad indices to 0 and
 * serves from the cache, or else loads through LoadTexture. A failed non-zero entry caches the
 * base sprite instead, and a failed base becomes a white placeholder, while LoadTexture logs and
 * returns null on any failure.
 */
using System.Reflection;
using System.IO;
using UnityEngine;

namespace MyFirstMod
{
    public static class WolfSprite
    {
        /// <summary>
        /// The position in this array is the variant number Get takes, and cached holds the
        /// matching sprite at the same index.
        /// </summary>
        private static readonly string[] Files = { "wolf.png", "wolf_white.png", "wolf_totality.png", "tiger.png" };
        private static readonly Sprite[] cached = new Sprite[Files.Length];
        public const float WolfWidth = 4.8f;

        public static Sprite Get()
        {
            return Get(0);
        }

        public static Sprite Get(int variant)
        {
            // Any index outside the list, such as -1 or 7, uses the first file.
            if (variant < 0 || variant >= Files.Length)
            {
                variant = 0;
            }
            if (cached[variant] != null)
            {
                return cached[variant];
            }
            Texture2D tex = LoadTexture(Files[variant]);
            if (tex != null)
            {
                // A 960-pixel-wide image gets 200 pixels per unit, so it is 4.8 units wide
                // whatever its resolution, and its height scales in proportion.
                float ppu = tex.width / WolfWidth;
                cached[variant] = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), ppu);
                return cached[variant];
            }
            // Caching the fallback means the missing file is not retried later.
            if (variant != 0)
            {
                // A missing/corrupt file falls back to the base wolf rather than nothing.
                return cached[variant] = Get(0);
            }
            Texture2D pixel = Texture2D.whiteTexture;
            // The placeholder is width / (width / 4.8 * 0.5) = 9.6 units wide and is cached, so
            // the load is not retried.
            cached[0] = Sprite.Create(pixel, new Rect(0f, 0f, pixel.width, pixel.height), new Vector2(0.5f, 0.5f), pixel.width / WolfWidth * 0.5f);
            return cached[0];
        }

        public static Texture2D LoadTexture(string fileName)
        {
            try
            {
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string path = Path.Combine(dir, fileName);
                if (File.Exists(path))
                {
                    // The 2x2 size is only a starting point; LoadImage resizes the texture to
                    // match the image.
                    Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    tex.filterMode = FilterMode.Bilinear;
                    if (ImageConversion.LoadImage(tex, File.ReadAllBytes(path)))
                    {
                        return tex;
                    }
                }
                // Reached when the file is absent or LoadImage returns false.
                Debug.LogWarning("[Wolf] " + fileName + " not found or unreadable at: " + path);
            }
            catch (System.Exception err)
            {
                // Exceptions such as IO errors are logged and the method returns null.
                Debug.LogWarning("[Wolf] failed to load " + fileName + ": " + err.Message);
            }
            return null;
        }
    }
}
