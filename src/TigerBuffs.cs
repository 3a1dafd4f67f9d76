/*
 * Holds the stronger numbers the owner's other shadows switch to while the tiger is alive; Active
 * just asks ShadowDamage whether that tiger is out.
 */
using UnityEngine;

namespace MyFirstMod
{
    // What the owner's other shadows get while the tiger is out.
    public static class TigerBuffs
    {
        // --- per-shadow numbers ---------------------------------------
        public const float DogSpeed = 1.2f;

        // Nue's shock.
        public const float NueStun = 1.25f;
        public const float NueShockCooldown = 2f;

        public const float ToadRange = 50f;
        public const float ToadHold = 3f;
        /// <summary>
        /// SerpentBehavior searches this far instead of AmbushRange while Active, and adds
        /// SerpentExtraHold on top of its size-scaled hold.
        /// </summary>
        public const float SerpentAmbushRange = 20f;
        public const float SerpentExtraHold = 1f;

        // Elephant's tidal wave.
        public const float ElephantWaterTime = 8f;
        public const float ElephantWaterHalfWidth = 9f;
        public const float ElephantSlow = 0.8f;

        public const float RabbitChaseRange = 30f;
        public const float RabbitChaseSpeed = 14f;

        public const float OxHomingRange = 40f;

        public const float DeerRadius = 9f;
        public const float DeerHeal = 20f;

        public static bool Active(Player owner) => ShadowDamage.TigerOut(owner);
    }
}
