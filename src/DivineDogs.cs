/*
 * Tracks, per player id, whether Totality has formed and whether it was destroyed, in two static
 * sets that persist until Reset clears both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;

namespace MyFirstMod
{
    // The Divine Dogs' variants and Totality bookkeeping: which players have formed Totality
    // this game, and which have lost it.
    public static class DivineDogs
    {
        /// <summary>
        /// Variant codes; these integers are sent in spawn messages, so every client must agree on
        /// them.
        /// </summary>
        public const int Black = 0, White = 1, Totality = 2, Tiger = 3;
        public const float TotalityHealth = 450f;
        public const float TotalityBiteDamage = 45f;
        public const float TotalitySize = 1.4f;

        public static bool HasTotality (Player p)
        {
            // A null player never counts as having Totality.
            return p != null && totalityPlayers.Contains (p.playerID);
        }

        public static bool TotalityDestroyed (Player p)
        {
            return p != null && totalityDestroyed.Contains (p.playerID);
        }

        public static void MarkTotalityDestroyed (int playerId)
        {
            if (totalityDestroyed.Add (playerId))
                Debug.Log ("[Wolf] Divine Dog: Totality was destroyed; player " + playerId + " can't summon it again this game");
        }

        public static bool MarkTotality (int playerId)
        {
            // HashSet.Add returns false for a repeat id, so only the first call logs and returns
            // true; a repeated form message changes nothing.
            if (!totalityPlayers.Add (playerId)) return false;
            Debug.Log ("[Wolf] the White Divine Dog fell; its power merges: Divine Dog: Totality for player " + playerId);
            return true;
        }

        public static void Reset ()
        {
            totalityPlayers.Clear ();
            totalityDestroyed.Clear ();
        }

        private static readonly HashSet<int> totalityPlayers = new HashSet<int>();
        private static readonly HashSet<int> totalityDestroyed = new HashSet<int>();
    }
}
