/*
 * Keeps each player's adaptation level per type, keyed by playerID, and turns those levels into
 * the multipliers that the damage and status patches apply. Levels change only inside
 * RPCA_Adapted, which runs when SendAdapted broadcasts it through NetworkingManager.RPC. Feed, the
 * toggle RPC and the wheel-state RPC each find the player's MahoragaWheel component and pass the
 * call on to it. ResetAll clears every stored level and every wheel's progress.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// The order matters: Multiplier treats every value up to Burn as a damage type, and each
    /// value's int indexes Names, Colors and the level arrays.
    /// </summary>
    public enum AdaptType
    {
        Bullets,     // 0
        Poison,      // 1
        Burn,        // 2
        Stun,        // 3
        Freeze,      // 4
        Dazzle,      // 5
    }

    /// <summary>
    /// Per-player adaptation levels for each damage and status type, shared with every machine.
    /// Damage types drop by 20% per level and status types by 25% per level.
    /// </summary>
    public static class Adaptation
    {
        /// <summary>
        /// Must equal the enum's member count and the lengths of Names and Colors, because the RPC
        /// handlers bound their indexes with it.
        /// </summary>
        public const int TypeCount = 6;
        /// <summary>
        /// At this level a damage type keeps 1 - 0.2 * 4 = 20% of its damage, while a status type
        /// reaches 1 - 0.25 * 4 = 0.
        /// </summary>
        public const int MaxLevel = 4;
        public const float DamageStep = 0.2f;
        public const float StatusStep = 0.25f;

        public static readonly string[] Names =
        {
            "Bullets", "Poison", "Burn", "Stun", "Freeze", "Dazzle"
        };

        public static readonly Color[] Colors =
        {
            new Color(1f, 0.92f, 0.6f),
            new Color(0.45f, 1f, 0.35f),
            new Color(1f, 0.5f, 0.15f),
            new Color(1f, 1f, 0.3f),
            new Color(0.45f, 0.9f, 1f),
            new Color(1f, 0.5f, 0.9f)
        };

        /// <summary>
        /// Each array holds TypeCount levels and is created on the player's first adaptation, so a
        /// player with no entry reads as level 0 for every type.
        /// </summary>
        private static readonly Dictionary<int, int[]> levels = new Dictionary<int, int[]>();

        public static bool Has(Player p) => MahoragaWheel.IsOn(p);

        public static int Level(Player p, AdaptType t)
        {
            if (p == null || !levels.TryGetValue(p.playerID, out var l)) return 0;
            return l[(int)t];
        }

        public static float Multiplier(Player p, AdaptType t)
        {
            // For example, Poison at level 3 gives 1 - 0.2 * 3 = 0.4 and Stun at level 4 gives 0;
            // the Max keeps the result from going below zero.
            float step = t <= AdaptType.Burn ? DamageStep : StatusStep;
            return Mathf.Max(0f, 1f - step * Level(p, t));
        }

        public static void Feed(Player p, AdaptType t, float amount)
        {
            // Amounts of zero or less are dropped, and so is the call if the player has no wheel
            // component.
            if (p == null || amount <= 0f) return;
            var w = p.GetComponent<MahoragaWheel>();
            if (w != null) w.Feed(t, amount);
        }

        public static void ResetAll()
        {
            levels.Clear();
            foreach (var w in Object.FindObjectsOfType<MahoragaWheel>())
                w.ResetProgress();
        }

        public static void SendAdapted(Player p, AdaptType t, int level)
        {
            NetworkingManager.RPC(typeof(Adaptation), "RPCA_Adapted", new object[] { p.playerID, (int)t, level });
        }

        public static void SendToggle(Player p, bool on)
        {
            NetworkingManager.RPC(typeof(Adaptation), "RPCA_Toggle", new object[] { p.playerID, on });
        }

        [UnboundRPC]
        public static void RPCA_Toggle(int playerId, bool on)
        {
            var p = PlayerManager.instance.players.Find(x => x.playerID == playerId);
            var w = p != null ? p.GetComponent<MahoragaWheel>() : null;
            if (w != null) w.SetOn(on);
        }

        public static void SendState(Player p, int active, float progress, float rate)
        {
            // Sent unreliably and only to the other machines, so the owner's wheel is never
            // overwritten by its own state.
            NetworkingManager.RPC_Others_Unreliable(typeof(Adaptation), "RPCA_WheelState",
                new object[] { p.playerID, active, progress, rate });
        }

        [UnboundRPC]
        public static void RPCA_Adapted(int playerId, int type, int level)
        {
            // Values outside the enum or outside 1..MaxLevel are rejected before they can index
            // the arrays.
            if (type < 0 || type >= TypeCount || level < 1 || level > MaxLevel) return;
            if (!levels.TryGetValue(playerId, out var l))
                levels[playerId] = l = new int[TypeCount];
            // Levels only go up, so a repeated or older message is ignored and OnAdapted runs at
            // most once per level.
            if (level <= l[type]) return;
            l[type] = level;

            // The level is stored even when the player can't be found; only the log line and the
            // wheel update depend on the lookup.
            var p = PlayerManager.instance.players.Find(x => x.playerID == playerId);
            Debug.Log("[Mahoraga] player " + playerId + " adapted to " + Names[type] + " (level " + level + ")");
            var w = p != null ? p.GetComponent<MahoragaWheel>() : null;
            if (w != null) w.OnAdapted((AdaptType)type);
        }

        [UnboundRPC]
        public static void RPCA_WheelState(int playerId, int active, float progress, float rate)
        {
            // -1 means no type is filling; anything lower, or TypeCount and above, is dropped.
            if (active < -1 || active >= TypeCount) return;
            var p = PlayerManager.instance.players.Find(x => x.playerID == playerId);
            var w = p != null ? p.GetComponent<MahoragaWheel>() : null;
            if (w != null) w.ApplyNetworkState(active, progress, rate);
        }
    }
}
