using UnityEngine;
using UnityEngine.UI;

namespace MyFirstMod
{
    public static class WolfCardArt
    {
        private static GameObject template;

        // The card art template is built once from the wolf sprite and
        // reused afterwards.
        public static GameObject Get()
        {
            // Every caller gets the one shared template.
            if (template != null) return template;

            Texture2D tex = WolfSprite.LoadTexture("cardart.png");
            // A failed load isn't cached, so the next call tries again.
            if (tex == null) return null;

            // inactive parking object so the template never shows up by itself
            GameObject holder = new GameObject("WolfCardArtHolder");
            holder.SetActive(false);
            // Keeps the holder and the cached template alive across scene loads.
            Object.DontDestroyOnLoad(holder);

            template = new GameObject("WolfCardArt", typeof(RectTransform));
            template.transform.SetParent(holder.transform, false);

            // anchors stretched to cover the whole card art area
            RectTransform rect = (RectTransform)template.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            Image img = template.AddComponent<Image>();
            // Uses the whole texture with a centered pivot.
            img.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            img.preserveAspect = true;
            // The art never intercepts clicks meant for the card.
            img.raycastTarget = false;

            return template;
        }
    }
}
