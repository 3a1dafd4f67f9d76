using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MyFirstMod
{
    /// <summary>
    /// Custom card art: a static picture loaded from a PNG and shown on the card.
    /// Each file becomes one template GameObject. Templates are cached and kept
    /// under an inactive holder, so they are never seen on their own.
    /// </summary>
    public static class CardArt
    {
        // Parked, inactive holder for the templates.
        private static GameObject holder;

        private static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();

        /// <summary>
        /// The art GameObject for a file. It stretches over the whole parent
        /// rect and uses an Image that keeps the picture's aspect ratio.
        /// Returns null when the texture can't be loaded.
        /// </summary>
        public static GameObject Get(string fileName)
        {
            // A template destroyed by Unity compares equal to null, so it is rebuilt rather than
            // returned.
            if (templates.TryGetValue(fileName, out GameObject template) && template != null)
            {
                // Every call for the same file returns this same object.
                return template;
            }

            Texture2D texture = WolfSprite.LoadTexture(fileName);
            if (texture == null)
            {
                // A failed load is not cached, so the next call tries to load it again.
                return null;
            }

            if (holder == null)
            {
                holder = new GameObject("TenShadowsCardArtHolder");
                // Inactive, so templates parented here never render. DontDestroyOnLoad keeps the
                // cache alive across scene loads.
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
            }

            template = new GameObject("CardArt_" + fileName, typeof(RectTransform));
            template.transform.SetParent(holder.transform, false);

            RectTransform rt = (RectTransform)template.transform;
            // Anchors from 0 to 1 with zero offsets stretch the art over the parent rect.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            Image img = template.AddComponent<Image>();
            // Uses the whole texture, pivoted at its centre.
            img.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            img.preserveAspect = true;
            // Not a raycast target, so the art never blocks clicks on the card.
            img.raycastTarget = false;

            templates[fileName] = template;
            return template;
        }

        /// <summary>Helper for the stat lines.</summary>
        public static CardInfoStat Stat(bool isPositive, string name, string amount)
        {
            return new CardInfoStat
            {
                positive = isPositive,
                stat = name,
                amount = amount,
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            };
        }
    }
}
