/*
 * Defines a card that gives the player the Rabbit Escape ability and, on being added, makes sure
 * the player's object carries a ShadowCaster component. Its title, description, art, rarity, theme
 * and stat lines fill in the card's face, and the stat values are read from RabbitSwarm's
 * constants, so changing those constants changes the card text too.
 */
using UnboundLib.Cards;

namespace MyFirstMod
{
    /// <summary>
    /// Card that adds Rabbit Escape to the Ten Shadows; makes sure the player
    /// has a ShadowCaster.
    /// </summary>
    public class RabbitCard : CustomCard
    {
        public const string CardTitle = "Rabbit Escape";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Allows only one copy of this card.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Checks first so a player who already has a ShadowCaster keeps that single component
            // instead of gaining a second one.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
                player.gameObject.AddComponent<ShadowCaster>();
        }

        protected override string GetTitle() { return CardTitle; }

        protected override string GetDescription()
        {
            return "Adds Rabbit Escape to your Ten Shadows. A swarm of rabbits hides you like a smoke screen and shoves back any enemy that runs into it.";
        }

        protected override UnityEngine.GameObject GetCardArt()
            => CardArt.Get("rabbit_cardart.png");

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats()
        {
            // For example, Duration 6 formatted with "F0" shows as "6s" and SummonCooldown 14 as
            // "14s".
            return new CardInfoStat[]
            {
                CardArt.Stat(true, "Rabbits", RabbitSwarm.RabbitCount.ToString()),
                CardArt.Stat(true, "Swarm lasts", RabbitSwarm.Duration.ToString("F0") + "s"),
                CardArt.Stat(true, "Contact", RabbitSwarm.ContactDamage.ToString("F0") + " dmg + push"),
                CardArt.Stat(false, "Cooldown", RabbitSwarm.SummonCooldown.ToString("F0") + "s")
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
            => CardThemeColor.CardThemeColorType.EvilPurple;

        public override string GetModName() { return "JJK Ten Shadows"; }
    }
}
