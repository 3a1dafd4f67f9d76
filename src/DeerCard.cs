/*
 * Lets a player add Round Deer to their Ten Shadows through an Unbound custom card. Taking the
 * card makes sure the player has a ShadowCaster. The stat lines on the card face are built from
 * DeerBehavior's constants, so they stay in step with the values the deer uses.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Adds round deer to the Ten Shadows. Unlike the wolf pair, deer don't hunt —
    /// the deer pours healing out around it.
    /// </summary>
    public class DeerCard : CustomCard
    {
        public const string CardTitle = "Round Deer";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            // The card can be taken only once per player.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The check avoids stacking a second ShadowCaster when the player already has one from
            // another shadow card.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
            {
                player.gameObject.AddComponent<ShadowCaster>();
            }
        }

        protected override string GetTitle() => CardTitle;

        protected override string GetDescription() =>
            "Adds Round Deer to your Ten Shadows. It pours out Reverse Cursed Energy, healing you and your " +
            "shadows while you stay in its glow.";

        protected override GameObject GetCardArt() => CardArt.Get("deer_cardart.png");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Each amount is rounded with "F0", so a fractional constant such as 2.5 shows as a whole
        /// number.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            CardArt.Stat(isPositive: true,
                name: "Healing",
                amount: DeerBehavior.HealPerSecond.ToString("F0") + " HP/s"),
            CardArt.Stat(isPositive: true, name: "Glow radius", amount: DeerBehavior.AuraRadius.ToString("F0")),
            CardArt.Stat(isPositive: true, name: "Deer lasts", amount: DeerBehavior.Lifetime.ToString("F0") + "s"),
            CardArt.Stat(isPositive: false, name: "Cooldown", amount: DeerBehavior.SummonCooldown.ToString("F0") + "s")
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        public override string GetModName() => "JJK Ten Shadows";
    }
}
