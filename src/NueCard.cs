/*
 * A Ten Shadows card that gives the player a ShadowCaster component when they take it. Its
 * description and stat lines read their numbers from NueBehavior's constants, so the card text
 * follows any change to them.
 */
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Adds Nue to the Ten Shadows. Gives the player a shadow caster if they have none yet.
    /// </summary>
    public class NueCard : CustomCard
    {
        public const string CardTitle = "Nue";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The card can be drawn only once per player.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Adds a ShadowCaster only if none exists, so the player doesn't end up with a second
            // one.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
                player.gameObject.AddComponent<ShadowCaster>();
        }

        protected override string GetTitle() => CardTitle;

        protected override string GetDescription() =>
            "Adds Nue to your Ten Shadows. Hold jump in the air to ride it; its electric wings shock and stun enemies.";

        protected override GameObject GetCardArt() => CardArt.Get("nue_cardart.png");

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        /// <summary>
        /// F0 prints whole numbers and "0.##" prints up to two decimals, so a stun of 0.75 shows as
        /// "0.75s"; the cooldown entry passes false, unlike the others.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            CardArt.Stat(true,  "Shock damage", NueBehavior.ShockDamage.ToString("F0")),
            CardArt.Stat(true,  "Stun", NueBehavior.StunTime.ToString("0.##") + "s"),
            CardArt.Stat(true,  "Flight", NueBehavior.FlightTime.ToString("F0") + "s"),
            CardArt.Stat(true,  "Nue health", NueBehavior.MaxHealth.ToString("F0")),
            CardArt.Stat(true,  "Nue lasts", NueBehavior.Lifetime.ToString("F0") + "s"),
            CardArt.Stat(false, "Cooldown", NueBehavior.SummonCooldown.ToString("F0") + "s"),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        public override string GetModName() => "JJK Ten Shadows";
    }
}
