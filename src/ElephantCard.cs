/*
 * Defines the Max Elephant card through UnboundLib's CustomCard hooks. Picking the card adds a
 * ShadowCaster to the player if one is not already there. The card's stat lines are built from
 * ElephantBehavior's constants, so changing the tuning there also changes what the card shows.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// The Max Elephant card. A player can take it only once. It adds Max
    /// Elephant to the player's Ten Shadows. The elephant drops from the sky,
    /// damages enemies around where it lands and floods the area with water
    /// that slows them (see <see cref="ElephantBehavior"/>).
    /// </summary>
    public class ElephantCard : CustomCard
    {
        public const string CardTitle = "Max Elephant";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The check keeps a player to one ShadowCaster, since MahoragaCard adds the same
            // component and either card can be taken first.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
            {
                player.gameObject.AddComponent<ShadowCaster>();
            }
        }

        protected override string GetTitle()
        {
            return CardTitle;
        }

        protected override string GetDescription()
        {
            return "Adds Max Elephant to your Ten Shadows. It drops from the sky above you: the higher the fall, the bigger the area damage. The impact floods the area with water that slows enemies.";
        }

        protected override GameObject GetCardArt()
        {
            // CardArt.Get returns null when this PNG cannot be loaded, and the card is then built
            // without art.
            return CardArt.Get("elephant_cardart.png");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardInfoStat[] GetStats()
        {
            // With the current constants these lines read "15-100 (fall height)", "4.5", "slows
            // for 5s" and "18s". The water line always shows the base WaterTime, even when the
            // tiger buff makes the pool last longer.
            return new CardInfoStat[]
            {
                CardArt.Stat(true, "Impact damage", ElephantBehavior.BaseDamage.ToString("F0") + "-" + ElephantBehavior.MaxDamage.ToString("F0") + " (fall height)"),
                CardArt.Stat(true, "Impact radius", ElephantBehavior.CrushRadius.ToString("0.#")),
                CardArt.Stat(true, "Water", "slows for " + ElephantBehavior.WaterTime.ToString("F0") + "s"),
                CardArt.Stat(false, "Cooldown", ElephantBehavior.SummonCooldown.ToString("F0") + "s")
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
    }
}
