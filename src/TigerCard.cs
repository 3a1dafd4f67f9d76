/*
 * Defines the Tiger Funeral card: it can be taken once, gives its player a ShadowCaster if they
 * lack one, and builds its stat lines from TigerFuneral and ShadowDamage constants, so the card
 * text follows any change to them.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace MyFirstMod
{
    // Tiger Funeral, a sweeping close-range tiger that burns. While it's out,
    // every *other* shadow hits harder and every shadow ignores block - so
    // pairing it with the rest of your Ten Shadows is the whole point.
    public class TigerCard : CustomCard
    {
        public const string CardTitle = "Tiger Funeral";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Stops the card from being picked more than once.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The Serpent and Toad cards add this same component, so this check keeps a player
            // holding several Ten Shadows cards down to one ShadowCaster.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
            {
                player.gameObject.AddComponent<ShadowCaster>();
            }
        }

        protected override string GetTitle() { return CardTitle; }

        protected override string GetDescription()
        {
            return "Adds Tiger Funeral to your Ten Shadows. A savage close-range tiger whose claws burn. While it's out, your shadows ignore block, the others deal 50% more damage and each gets its own upgrade.";
        }

        protected override GameObject GetCardArt() { return CardArt.Get("tiger_cardart.png"); }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Rare; }
        protected override CardInfoStat[] GetStats()
        {
            // The Other shadows line turns the 1.5 boost into +50%: (1.5 - 1) * 100 = 50; the burn
            // line shows BurnPerTick as a percentage and its length as BurnTicks times
            // BurnInterval, rounded to whole seconds.
            return new CardInfoStat[]
            {
                CardArt.Stat(true, "Claw damage", TigerFuneral.ClawDamage.ToString("F0")),
                CardArt.Stat(true, "Burn", (TigerFuneral.BurnPerTick * 100f).ToString("F0") + "%/tick for " + (TigerFuneral.BurnTicks * TigerFuneral.BurnInterval).ToString("F0") + "s"),
                CardArt.Stat(true, "Other shadows", "+" + ((ShadowDamage.TigerBoost - 1f) * 100f).ToString("F0") + "% damage"),
                CardArt.Stat(true, "Shadows", "ignore block"),
                CardArt.Stat(false, "Cooldown", TigerFuneral.SummonCooldown.ToString("F0") + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
        public override string GetModName() { return "JJK Ten Shadows"; }
    }
}
