/*
 * Harmony prefixes feed the wearer's wheel and scale incoming direct damage, damage over time,
 * stun, silence and slow by the adapted multiplier. Each patch acts only when Adaptation.Has is
 * true for that player. The coroutine patch holds DotTick.Active while each damage-over-time step
 * runs, so the direct damage patch skips those ticks and they count once, as Poison or Burn. The
 * status prefixes return false, skipping the original call, once the scaled value is negligible.
 */
using HarmonyLib;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Damage the wearer takes fills their own wheel
    /// and is cut by the adapted level.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class AdaptDoDamagePatch
    {
        private static void Prefix(HealthHandler __instance, ref Vector2 damage)
        {
            // Without this check every damage-over-time tick would also feed Bullets and be cut a
            // second time.
            if (DotTick.Active) return;

            var p = __instance.GetComponent<Player>();
            if (ShadowSwim.IsSwimming(p)) return;
            if (!Adaptation.Has(p)) return;

            float raw = damage.magnitude;
            if (raw <= 0) return;

            // Progress is the hit's share of max health times 150, so 25 damage on 100 max health
            // adds 37.5; Max(1) guards against a zero max health.
            Adaptation.Feed(p, AdaptType.Bullets, raw / Mathf.Max(1f, p.data.maxHealth) * 150f);
            damage *= Adaptation.Multiplier(p, AdaptType.Bullets);
        }
    }

    /// <summary>
    /// Where burn and poison both land, told apart by the particle colour.
    /// </summary>
    [HarmonyPatch(typeof(DamageOverTime), "TakeDamageOverTime")]
    internal static class AdaptDotPatch
    {
        private static void Prefix(DamageOverTime __instance, ref Vector2 damage, Color color)
        {
            var p = __instance.GetComponentInParent<Player>();
            if (!Adaptation.Has(p)) return;

            // Any colour that fails IsBurn counts as Poison.
            AdaptType t = IsBurn(color) ? AdaptType.Burn : AdaptType.Poison;
            Adaptation.Feed(p, t, damage.magnitude / Mathf.Max(1f, p.data.maxHealth) * 150f);
            damage *= Adaptation.Multiplier(p, t);
        }

        /// <summary>
        /// For example, (1, 0.5, 0.1) passes every test and counts as burn, while (0.3, 1, 0.3)
        /// fails the red test and counts as poison.
        /// </summary>
        private static bool IsBurn(Color c)
        {
            // burn is orange; poison is green, where G dominates R
            return c.r > 0.8f && c.g > 0.2f && c.g < 0.65f && c.b < 0.3f;
        }
    }

    /// <summary>
    /// Marks damage dealt from inside the damage-over-time coroutine, so the direct
    /// damage patch leaves it alone.
    /// </summary>
    [HarmonyPatch]
    internal static class AdaptDotTickPatch
    {
        /// <summary>
        /// Targets MoveNext on the first nested type of DamageOverTime whose name contains
        /// DoDamageOverTime, the iterator behind that coroutine, so each of its steps is wrapped.
        /// </summary>
        private static System.Reflection.MethodBase TargetMethod() =>
            AccessTools.Method(AccessTools.FirstInner(typeof(DamageOverTime),
                t => t.Name.Contains("DoDamageOverTime")), "MoveNext");

        private static void Prefix() => DotTick.Active = true;
        /// <summary>
        /// The finalizer clears the flag even when MoveNext throws, so the flag can't stay set and
        /// block Bullets feeding.
        /// </summary>
        private static void Finalizer() => DotTick.Active = false;
    }

    [HarmonyPatch(typeof(StunHandler), "AddStun")]
    internal static class AdaptStunPatch
    {
        private static bool Prefix(StunHandler __instance, ref float f)
        {
            var p = __instance.GetComponentInParent<Player>();
            if (!Adaptation.Has(p)) return true;

            // Stun feeds 50 progress per second of stun, so a 0.4 s stun adds 20.
            Adaptation.Feed(p, AdaptType.Stun, f * 50f);
            f *= Adaptation.Multiplier(p, AdaptType.Stun);
            // At level 4 the multiplier is 0, so the stun drops below 0.01 and AddStun is skipped
            // entirely.
            return f > 0.01f;
        }
    }

    [HarmonyPatch(typeof(SilenceHandler), "RPCA_AddSilence")]
    internal static class AdaptDazzlePatch
    {
        private static bool Prefix(SilenceHandler __instance, ref float f)
        {
            var p = __instance.GetComponentInParent<Player>();
            if (!Adaptation.Has(p)) return true;

            Adaptation.Feed(p, AdaptType.Dazzle, f * 50f);
            f *= Adaptation.Multiplier(p, AdaptType.Dazzle);
            return f > 0.01f;
        }
    }

    [HarmonyPatch(typeof(CharacterStatModifiers), "RPCA_AddSlow")]
    internal static class AdaptSlowPatch
    {
        private static bool Prefix(CharacterStatModifiers __instance, ref float slowToAdd)
        {
            var p = __instance.GetComponentInParent<Player>();
            if (!Adaptation.Has(p)) return true;

            // Slow feeds at 30 times its amount; the same rule is repeated in the additive slow
            // patch below.
            Adaptation.Feed(p, AdaptType.Freeze, slowToAdd * 30f);
            slowToAdd *= Adaptation.Multiplier(p, AdaptType.Freeze);
            // Returning false skips the original slow once the scaled amount is 0.001 or less.
            return slowToAdd > 0.001f;
        }
    }

    [HarmonyPatch(typeof(CharacterStatModifiers), "AddSlowAddative")]
    internal static class AdaptSlowAddPatch
    {
        private static bool Prefix(CharacterStatModifiers __instance, ref float slowToAdd)
        {
            var p = __instance.GetComponentInParent<Player>();
            if (!Adaptation.Has(p)) return true;

            Adaptation.Feed(p, AdaptType.Freeze, slowToAdd * 30f);
            slowToAdd *= Adaptation.Multiplier(p, AdaptType.Freeze);
            return slowToAdd > 0.001f;
        }
    }
}
