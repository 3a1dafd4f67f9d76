/*
 * Defines a rare card that attaches a single WolfSummoner component to the player who picks it;
 * the summoner then handles summoning and removes itself once the card is gone. The card's stat
 * lines are read from constants on WolfHealth, WolfBehavior and WolfSummoner, so the text follows
 * those values.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace MyFirstMod
{
    public class WolfCard : CustomCard
    {
        /// <summary>
        /// The summoner's ownership check compares each owned card's cardName with this constant,
        /// so it has to stay equal to the title returned below.
        /// </summary>
        public const string CardTitle = "Shadow Wolf";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // the card is the way to get the ability; removing it removes the ability
            if (player.gameObject.GetComponent<WolfSummoner>() == null)
            {
                // The null check means a second copy of the card reuses the existing summoner
                // instead of adding another that would also answer the same key press.
                player.gameObject.AddComponent<WolfSummoner>();
            }
        }

        protected override string GetTitle()
        {
            return CardTitle;
        }

        protected override string GetDescription()
        {
            return "Press H (controller: Y) to summon a shadow wolf that hunts your enemies.";
        }

        protected override GameObject GetCardArt()
        {
            // the wolf sprite is the card art
            return WolfCardArt.Get();
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Each value is formatted with "F0", so it shows as a whole number: a cooldown of 8f
            // reads "8s".
            return new CardInfoStat[]
            {
                Stat(true, "Wolf health", WolfHealth.MaxHealth.ToString("F0")),
                Stat(true, "Bite damage", WolfBehavior.BiteDamage.ToString("F0")),
                Stat(true, "Wolf lasts", WolfBehavior.Lifetime.ToString("F0") + "s"),
                Stat(false, "Cooldown", WolfSummoner.Cooldown.ToString("F0") + "s"),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }

        public override string GetModName()
        {
            return "JJK Ten Shadows";
        }

        /// <summary>
        /// Only the amount string carries the value, and the simple-amount field is left
        /// unassigned.
        /// </summary>
        private static CardInfoStat Stat(bool positive, string stat, string amount)
        {
            return new CardInfoStat
            {
                positive = positive,
                stat = stat,
                amount = amount,
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            };
        }
    }
}
