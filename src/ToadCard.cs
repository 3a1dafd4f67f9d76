using UnityEngine;
using UnboundLib.Cards;

namespace MyFirstMod
{
    // Toad, the Ten Shadows' ambusher. Where the dog chases and the wolf and
    // tiger press an attack, the toad ensnares: it tongues the closest enemy,
    // drags them in, holds them, and vanishes.
    public class ToadCard : CustomCard
    {
        public const string CardTitle = "Toad";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy per player. The caster component below is added just once.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // A single ShadowCaster serves all the shadow cards; the check avoids a second one.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
            {
                player.gameObject.AddComponent<ShadowCaster>();
            }
        }

        protected override string GetTitle() { return CardTitle; }

        protected override string GetDescription()
        {
            return "Adds Toad to your Ten Shadows. It appears, ensnares the closest enemy with its long tongue, drags them in and holds them, then vanishes.";
        }

        protected override GameObject GetCardArt() { return CardArt.Get("toad_cardart.png"); }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        protected override CardInfoStat[] GetStats()
        {
            // These show the base values; the tiger's longer range and hold are not reflected
            // here. "0.#" prints 2 as "2" and 2.5 as "2.5".
            return new CardInfoStat[]
            {
                CardArt.Stat(true, "Tongue range", ToadBehavior.TongueRange.ToString("F0")),
                CardArt.Stat(true, "Hold", ToadBehavior.HoldTime.ToString("0.#") + "s"),
                CardArt.Stat(true, "Tongue damage", ToadBehavior.TongueDamage.ToString("F0")),
                CardArt.Stat(true, "Toad health", ToadBehavior.MaxHealth.ToString("F0")),
                CardArt.Stat(false, "Cooldown", ToadBehavior.SummonCooldown.ToString("F0") + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
        public override string GetModName() { return "JJK Ten Shadows"; }
    }

    // The toad has two looks, one image each: standing, and with its mouth
    // open. Both share the feet line and the 5-unit width, so swapping them
    // needs no offset.
    public static class ToadSprites
    {
        public const float ToadWidth = 5f;
        private const float FeetY = 0.036458332f;

        private static readonly string[] Files = { "toad.png", "toad_open.png" };
        /// <summary>
        /// Indexed by frame, so Closed and Open must stay valid indices into Files.
        /// </summary>
        private static readonly Sprite[] cached = new Sprite[Files.Length];

        public static Sprite Get(int frame)
        {
            if (cached[frame] != null) return cached[frame];

            Texture2D tex = WolfSprite.LoadTexture(Files[frame]);
            // A missing Open image falls back to Closed, and a missing Closed image to the wolf's
            // first frame. The fallback is cached, so the load is not retried.
            if (tex == null) return cached[frame] = frame == Closed ? WolfSprite.Get(0) : Get(Closed);

            cached[frame] = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, FeetY), tex.width / ToadWidth);
            return cached[frame];
        }

        public const int Closed = 0;
        public const int Open = 1;

        // Where a tongue leaves the toad's mouth.
        public static readonly Vector2 Mouth = new Vector2(2.109375f, 1.1914062f);
    }
}
