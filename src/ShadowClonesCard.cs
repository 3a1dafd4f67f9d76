/*
 * Defines the Shadow Clones card. Picking it only makes sure the player has a ShadowCaster
 * component; the remaining overrides supply the card's title, description, art, rarity, stat
 * lines, theme and mod name. The stat lines are fixed text, not values read from constants.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;

namespace MyFirstMod
{
    /// <summary>
    /// Shadow Clones is an ability on the abilities page.
    ///
    /// Shadow copies of you rush the nearest enemies with your current weapon, strike once
    /// and vanish.
    /// </summary>
    public class ShadowClonesCard : CustomCard
    {
        public const string CardTitle = "Shadow Clones";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The card can be picked only once per player.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Guarded so a player with several of these ability cards ends up with one
            // ShadowCaster; Shadow Swim adds the same component.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
                player.gameObject.AddComponent<ShadowCaster>();
        }

        protected override string GetTitle() => CardTitle;
        protected override string GetDescription() => "An ability (abilities page of the Ten Shadows wheel). Shadow copies of you rush the nearest enemies with your current weapon, strike once and vanish.";
        protected override GameObject GetCardArt() => CardArt.Get("clones_cardart.png");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[]
        {
            CardArt.Stat(true, "Clones", "3"),
            CardArt.Stat(true, "Each strikes", "once, with your sword or gun"),
            CardArt.Stat(false, "Cursed energy", "30"),
            CardArt.Stat(false, "Cooldown", "10s")
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "JJK Ten Shadows";
    }
}
