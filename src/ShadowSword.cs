/*
 * Defines the sword card. Buying it attaches a WeaponWielder and a ShadowCaster to the player,
 * each only if it is missing. Its stat lines read WeaponWielder's damage and reach constants, so
 * the card shows the values the weapon uses.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.Cards;

namespace MyFirstMod
{
    // ------------------------------------------------------------------ the card

    // Buy it once; it is equipped from the wheel.
    public class SwordCard : CustomCard
    {
        public const string CardTitle = "Black-Bladed Sword";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
                                       CharacterStatModifiers statModifiers, Block block)
        {
            // A player can hold only one copy of this card.
            cardInfo.allowMultiple = false; // one blade
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
                                       HealthHandler health, Gravity gravity, Block block,
                                       CharacterStatModifiers characterStats)
        {
            if (player.gameObject.GetComponent<WeaponWielder>() == null)
                player.gameObject.AddComponent<WeaponWielder>();
            // The guard matters because the domain card adds the same ShadowCaster component.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
                player.gameObject.AddComponent<ShadowCaster>();
        }

        protected override string GetTitle() => CardTitle;

        protected override string GetDescription() =>
            "Megumi's black blade, kept in your shadow. Equip it from the weapons page of the Ten Shadows wheel "
            + "(hold J, press K): your attack swings it instead of shooting.";

        protected override GameObject GetCardArt() => CardArt.Get("sword_cardart.png");

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        /// <summary>
        /// "F0" prints the damage factor as a whole number, while "0.#" keeps one decimal of reach,
        /// e.g. 2.5 prints "2.5" and 3 prints "3".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            CardArt.Stat(true,  "Slash damage",  WeaponWielder.SwordDamage.ToString("F0") + " x your damage"),
            CardArt.Stat(true,  "Reach",         WeaponWielder.SwordReach.ToString("0.#")),
            CardArt.Stat(true,  "Cuts shikigami", "yes"),
            CardArt.Stat(false, "While equipped", "no shooting"),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.TechWhite;

        public override string GetModName() => "JJK Ten Shadows";
    }
}
