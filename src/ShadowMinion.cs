using System.Collections.Generic;
using UnityEngine;
using UnboundLib.Cards;

namespace MyFirstMod
{
    // Shared by all the shadow behaviours.
    public abstract class ShadowMinion : MonoBehaviour
    {
        public Player owner;
        public int netId;
        public int variant;
        public bool isAuthority;

        /// <summary>One snapshot of what the authority's simulation produced.</summary>
        public abstract void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio,
                                               bool flagA, bool flagB);

        // Releases this shadow: off the netId table it was summoned into,
        // then (for the authority) the announce that has every other client
        // clear its copy.
        protected void UnregisterAndAnnounce()
        {
            // Remove only if the entry is still this instance, so a newer shadow holding the same
            // netId stays registered.
            if (WolfNet.Wolves.ContainsKey(netId) && WolfNet.Wolves[netId] == this)
            {
                WolfNet.Wolves.Remove(netId);
            }
            // Only the authority sends the despawn; other clients only clear their own table.
            if (isAuthority)
            {
                WolfNet.SendDespawn(netId);
            }
        }
    }
}
