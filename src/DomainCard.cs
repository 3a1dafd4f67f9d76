/*
 * Defines the domain expansion card. Buying it adds a ShadowCaster component to the player if one
 * is missing. Its description and stat lines are built from ChimeraDomain's constants, so the card
 * text shows the ability's current values.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace MyFirstMod
{
    // The domain expansion card. Casting is not through this card — the per-player ShadowCaster
    // handles it from the wheel.
    public class DomainCard : CustomCard
    {
        public const string CardTitle = "Chimera Shadow Garden";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
                                       CharacterStatModifiers statModifiers, Block block)
        {
            // A player can hold only one copy of this card.
            cardInfo.allowMultiple = false; // one technique
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
                                       HealthHandler health, Gravity gravity, Block block,
                                       CharacterStatModifiers characterStats)
        {
            // The guard avoids a second ShadowCaster, since the sword card adds the same
            // component.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
                player.gameObject.AddComponent<ShadowCaster>();
        }

        protected override string GetTitle() => CardTitle;

        protected override string GetDescription() =>
            "Domain Expansion (abilities page of the Ten Shadows wheel). Floods the area with shadow: your summons are "
            + "cheaper and faster inside, shadow beasts lunge at enemies in it, and shadow decoys of you confuse their aim.";

        /// <summary>
        /// The same art file is loaded by ChimeraDomain.Icon for the wheel.
        /// </summary>
        protected override GameObject GetCardArt() => CardArt.Get("domain_cardart.png");

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        /// <summary>
        /// "F0" prints whole numbers, e.g. Duration 12 gives "12s". "0.#" keeps at most one
        /// decimal, so AmbushInterval 2.2 prints "2.2".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            CardArt.Stat(true,  "Lasts",           ChimeraDomain.Duration.ToString("F0") + "s"),
            CardArt.Stat(true,  "Summons inside",  "half CE, 2x cooldown speed"),
            CardArt.Stat(true,  "Shadow ambush",   ChimeraDomain.AmbushDamage.ToString("F0") + " dmg every "
                                                   + ChimeraDomain.AmbushInterval.ToString("0.#") + "s"),
            CardArt.Stat(false, "Cursed energy",   ChimeraDomain.CostCE.ToString("F0")),
            CardArt.Stat(false, "Cooldown",        ChimeraDomain.Cooldown.ToString("F0") + "s"),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.EvilPurple;

        public override string GetModName() => "JJK Ten Shadows";
    }
}
