using UnityEngine;

namespace MyFirstMod
{
    // How shadow hits are dealt. While the owner's tiger is out, hits are sent
    // as unblockable hits and every shadow but the tiger hits harder;
    // otherwise they go through the target's health handler like any other
    // damage.
    public static class ShadowDamage
    {
        // The others hit 50% harder while the tiger is alive.
        public const float TigerBoost = 1.5f;

        // Is the owner's tiger out?
        public static bool TigerOut(Player owner)
        {
            // No owner means no tiger, so Scale leaves the hit as it is.
            if (owner == null) return false;
            foreach (ShadowMinion ally in WolfNet.Wolves.Values)
            {
                // Only a WolfBehavior of the Tiger variant with this same owner counts, and each
                // call scans every wolf.
                if (ally is WolfBehavior && ally.owner == owner && ally.variant == DivineDogs.Tiger) return true;
            }
            return false;
        }

        private static bool IsTiger(ShadowMinion source)
            => source is WolfBehavior && source.variant == DivineDogs.Tiger;

        // Scales a hit by the tiger boost, unless the source *is* the tiger.
        public static float Scale(ShadowMinion source, float amount)
        {
            // A null source or the tiger itself gets no boost. For example, a hit of 20 becomes 30
            // while the tiger is out.
            if (source == null || IsTiger(source) || !TigerOut(source.owner)) return amount;
            return amount * TigerBoost;
        }

        // Deals a scaled hit to a player and returns the damage dealt.
        public static float Hit(ShadowMinion source, Player target, float amount, Vector2 dir)
        {
            float scaled = Scale(source, amount);
            // A direction shorter than 0.01 falls back to straight up, so the hit keeps its full
            // size.
            Vector2 damage = (dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up) * scaled;
            // This is checked apart from Scale, so while the tiger is out even its own hits go
            // unblockable. The source must be non-null, because its owner is read here.
            if (TigerOut(source.owner))
            {
                WolfNet.SendUnblockableHit(target, damage, source.owner);
            }
            else
            {
                target.data.healthHandler.CallTakeDamage(damage, target.transform.position, null, source.owner, true);
            }
            return scaled;
        }

        // Like Hit, but never takes the target below the given share of their
        // max health. Returns the damage dealt, 0 if there was nothing to take.
        public static float HitNonLethal(ShadowMinion source, Player target, float amount, Vector2 dir, float minHealthShare)
        {
            // Example: max health 100 and share 0.25 with health 40 give a floor of 25 and room of
            // 15, so a scaled 30 deals 15. At or below the floor, or with 0.5 or less to deal,
            // nothing is sent.
            float floor = target.data.maxHealth * minHealthShare;
            float room = target.data.health - floor;
            float dealt = Mathf.Min(Scale(source, amount), room);
            if (dealt <= 0.5f) return 0f;

            Vector2 damage = (dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up) * dealt;
            if (TigerOut(source.owner))
            {
                WolfNet.SendUnblockableHit(target, damage, source.owner);
            }
            else
            {
                target.data.healthHandler.CallTakeDamage(damage, target.transform.position, null, source.owner, false);
            }
            // This is the clamped amount, which can be less than the scaled hit.
            return dealt;
        }

        /// <summary>
        /// Dummies take only the scaled amount, with no direction and no unblockable path.
        /// </summary>
        public static void HitDummy(ShadowMinion source, DummyTarget dummy, float amount)
        {
            dummy.TakeHit(Scale(source, amount));
        }
    }
}
