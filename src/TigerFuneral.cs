using UnityEngine;

namespace MyFirstMod
{
    // Tiger Funeral: a ghost tiger with 500 health. Its burn is 12 ticks of 0.05 damage,
    // one every half second. It lives for 20s.
    public static class TigerFuneral
    {
        /// <summary>
        /// Equal to Lifetime, so cooldown and lifetime both run 20s.
        /// </summary>
        public const float SummonCooldown = 20f;
        public const float Lifetime = 20f;
        public const float MaxHealth = 500f;
        public const float ClawDamage = 60f;
        /// <summary>
        /// Total burn is 12 × 0.05 = 0.6 damage, spread over 12 × 0.5s = 6s.
        /// </summary>
        public const float BurnPerTick = 0.05f;   // 12 ticks at 0.5s
        public const float BurnInterval = 0.5f;
        public const int BurnTicks = 12;
        public const float ClawCooldown = 0.7f;
        public const float PounceCooldown = 1.2f;
        public const float SpeedBonus = 1.25f;
        public const float Size = 1.5f;
        public const float HuntRange = 12f;
        public const float LeashRange = 18f;
    }
}
