/*
 * Defines the card that unlocks the shadow ability. Picking it applies health, movement speed and
 * gun damage multipliers and attaches a ShadowCaster to the player. That caster then uses this
 * card's title to grant the Divine Dogs and to decide when to remove itself. The percentages in
 * the card's stat lines come from the same multiplier constants.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace MyFirstMod
{
    public class UnlockTenShadowsCard : CustomCard
    {
        public const string CardTitle = "Unlock Ten Shadows";
        /// <summary>
        /// These values are multipliers: 1.15 is shown on the card as +15%.
        /// </summary>
        private const float HealthBonus = 1.15f;
        private const float SpeedBonus = 1.15f;
        private const float DamageBonus = 1.10f;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
                                       CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy of this card can be taken, so duplicates never stack these
            // multipliers.
            cardInfo.allowMultiple = false;
            statModifiers.health = HealthBonus;
            statModifiers.movementSpeed = SpeedBonus;
            gun.damage = DamageBonus;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
                                        HealthHandler health, Gravity gravity, Block block,
                                        CharacterStatModifiers characterStats)
        {
            // An existing ShadowCaster is reused, so the player never ends up with a second caster
            // from this card.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
            {
                player.gameObject.AddComponent<ShadowCaster>();
            }
        }

        protected override string GetTitle() => CardTitle;

        protected override string GetDescription() =>
            "Gain the Divine Dogs and unlock shadow cards. Hold J (controller: D-pad Up) to choose a " +
            "shadow, K (controller: Y) to summon it.";

        protected override GameObject GetCardArt() => CardArt.Get("unlock_cardart.png");

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats() => new[]
        {
            CardArt.Stat(true, "Health", Percent(HealthBonus)),
            CardArt.Stat(true, "Movement speed", Percent(SpeedBonus)),
            CardArt.Stat(true, "Damage", Percent(DamageBonus)),
            CardArt.Stat(true, "Divine Dogs", "x2"),
            CardArt.Stat(true, "Cursed energy", "100 (+7/s)")
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        public override string GetModName() => "JJK Ten Shadows";

        /// <summary>
        /// Turns a multiplier into percent text: 1.15 gives about 15 after rounding, shown as
        /// "+15%", and 1.10 gives "+10%".
        /// </summary>
        private static string Percent(float multiplier) =>
            "+" + Mathf.RoundToInt((multiplier - 1f) * 100f) + "%";
    }
}
