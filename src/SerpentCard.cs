using UnityEngine;
using UnboundLib.Cards;

namespace MyFirstMod
{
    // Great Serpent, the same hidden-hunter pattern as Toad but with a snake:
    // it lurks in the shadows, then bursts out of the ground beneath an enemy,
    // holds them, and vanishes. No projectile - the body comes up from below.
    public class SerpentCard : CustomCard
    {
        public const string CardTitle = "Great Serpent";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The card can be taken only once.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Guard so a second Ten Shadows card reuses the existing ShadowCaster instead of
            // adding another.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
            {
                player.gameObject.AddComponent<ShadowCaster>();
            }
        }

        protected override string GetTitle() { return CardTitle; }

        protected override string GetDescription()
        {
            return "Adds the Great Serpent to your Ten Shadows. It lurks in the shadows, then bursts out of the ground beneath an enemy and coils around them. Bigger targets are held longer.";
        }

        protected override GameObject GetCardArt() { return CardArt.Get("serpent_cardart.png"); }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                CardArt.Stat(true, "Strike damage", SerpentBehavior.StrikeDamage.ToString("F0")),
                CardArt.Stat(false, "Can't kill", "leaves " + (SerpentBehavior.MinHealthLeft * 100f).ToString("F0") + "% HP"),
                CardArt.Stat(true, "Ensnare", SerpentBehavior.BaseHold.ToString("0.#") + "-" + SerpentBehavior.MaxHold.ToString("0.#") + "s"),
                CardArt.Stat(true, "Ambush range", SerpentBehavior.AmbushRange.ToString("F0")),
                CardArt.Stat(true, "Serpent health", SerpentBehavior.MaxHealth.ToString("F0")),
                CardArt.Stat(false, "Cooldown", SerpentBehavior.SummonCooldown.ToString("F0") + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
        public override string GetModName() { return "JJK Ten Shadows"; }
    }

    // The serpent's three looks: the body, the coils, and the shadow puddle
    // it hides in.
    public static class SerpentSprites
    {
        // The body is 7 units tall.
        public const float BodyHeight = 7f;

        private static Sprite body;
        private static Sprite coil;
        private static Sprite puddle;

        public static Sprite Body()
        {
            // Each sprite is built once and cached in its static field.
            if (body != null) return body;
            Texture2D tex = WolfSprite.LoadTexture("serpent.png");
            // A missing texture falls back to WolfSprite.Get(0). That sprite is cached too, so the
            // file is not looked up again.
            if (tex == null) return body = WolfSprite.Get(0);
            // The pivot sits at bottom centre so the body rises from the ground. Pixels per unit
            // of height/7 makes it 7 units tall at any image size: a 700px image gives 100.
            return body = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, 0f), tex.height / BodyHeight);
        }

        public static Sprite Coil()
        {
            if (coil != null) return coil;
            Texture2D tex = WolfSprite.LoadTexture("serpent_coil.png");
            // Without its own texture the coil reuses the body sprite.
            if (tex == null) return coil = Body();
            // Pixels per unit of width/3.2 makes the coil 3.2 units wide at any size.
            return coil = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), tex.width / 3.2f);
        }

        // A soft blob of shadow: solid in the middle, fading to nothing at
        // the edge, so the puddle has no hard rim to pop in and out.
        public static Sprite Puddle()
        {
            if (puddle != null) return puddle;
            int w = 64, h = 16;
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // This maps pixel centres to -1..1 on each axis, so the circle below becomes
                    // an ellipse four times wider than tall.
                    float dx = (x + 0.5f) / (w / 2f) - 1f;
                    float dy = (y + 0.5f) / (h / 2f) - 1f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    // Alpha is 1 up to r = 0.75 and 0 from r = 1; r = 0.875 gives 0.5.
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01((1f - r) * 4f)));
                }
            }
            // Without Apply the SetPixel writes never reach the GPU.
            tex.Apply();
            // Pixels per unit of w makes the puddle 1 unit wide and 0.25 tall.
            return puddle = Sprite.Create(tex, new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), w);
        }
    }
}
