/*
 * Defines the Mahoraga card through CustomCard hooks. Taking it adds a MahoragaWheel and a
 * ShadowCaster to the player, each only if missing, so the caster stays shared with the other Ten
 * Shadows cards. The rarity comes from RarityLib at runtime. The stat lines are built from
 * Adaptation's constants, so they follow any retuning of the wheel.
 */
using RarityLib.Utils;
using UnboundLib.Cards;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// The Divine General Mahoraga card. A player can take it only once. It
    /// gives the player Mahoraga's adaptation wheel (see
    /// <see cref="MahoragaWheel"/>) and the Ten Shadows caster.
    /// </summary>
    public class MahoragaCard : CustomCard
    {
        public const string CardTitle = "Divine General Mahoraga";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The guard keeps one wheel per player, even if the component was added some other
            // way.
            if (player.gameObject.GetComponent<MahoragaWheel>() == null)
            {
                player.gameObject.AddComponent<MahoragaWheel>();
            }
            // ShadowCaster is shared with ElephantCard, so it is added only when neither card has
            // added it yet.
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
            return "Eight-Handled Sword Divergent Sila Divine General Mahoraga's wheel turns above your head. Whatever hurts or hinders you, it adapts to: the more you take, the faster it turns. Adaptations stack until the round ends.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("mahoraga_cardart.png");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            // RarityLib's 'Epic' when it is registered, otherwise Rare.
            CardInfo.Rarity epic = RarityUtils.GetRarity("Epic");
            // A lookup result of 0 is read as "not registered", and the card falls back to Rare.
            return epic != 0 ? epic : CardInfo.Rarity.Rare;
        }

        protected override CardInfoStat[] GetStats()
        {
            // The percentages are the step constants × 100. A step of 0.1 would show as "-10%".
            return new CardInfoStat[]
            {
                CardArt.Stat(true, "Adapts to", "bullets, poison, burn, stun, freeze, dazzle"),
                CardArt.Stat(true, "Per adaptation", "-" + (Adaptation.DamageStep * 100f).ToString("F0") + "% damage / -" + (Adaptation.StatusStep * 100f).ToString("F0") + "% duration"),
                CardArt.Stat(true, "Stacks", "up to " + Adaptation.MaxLevel + "x each, until the round ends")
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }

        public override string GetModName()
        {
            return "JJK Ten Shadows";
        }
    }
}
