using System;
using HarmonyLib;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Keeps a player near a point while they cannot move themselves, such as
    /// while a toad's tongue is around them.
    ///
    /// Per-player controllers, not one per toad: several toads can hold different
    /// people at once.
    /// </summary>
    public class ShadowRestraint : MonoBehaviour
    {
        private static readonly AccessTools.FieldRef<PlayerVelocity, Vector2> PlayerVelocityRef
            = AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity");

        private Player player;
        private Component holder;
        private Func<Vector2> holdPoint;
        private float until;

        // A stronger pull while being dragged in, a gentler one to hold.
        private float pullUntil;

        public static void Apply(Player target, Component holder, Func<Vector2> holdPoint, float duration, float pullTime)
        {
            // A second hold on the same player takes over the holder, point and both timers.
            var r = target.GetComponent<ShadowRestraint>();
            if (r == null)
            {
                r = target.gameObject.AddComponent<ShadowRestraint>();
            }
            r.player = target;
            r.holder = holder;
            r.holdPoint = holdPoint;
            r.until = Time.time + duration;
            r.pullUntil = Time.time + pullTime;
        }

        private void FixedUpdate()
        {
            // A destroyed holder compares equal to null here, so the hold ends with it.
            if (player == null || holder == null || Time.time >= until || player.data.dead)
            {
                Destroy(this);
                return;
            }

            // Only the player's own client sets their velocity; it moves them
            // for everyone after that.
            if (!player.data.view.IsMine)
            {
                return;
            }

            Vector2 from = player.transform.position;
            // Read every step so the point can follow a moving holder.
            Vector2 to = holdPoint();
            float speed = Time.time < pullUntil ? 14f : 10f;

            // Pull grows with distance: 2 units away gives 28 while pulling and 20 while holding;
            // 5 units gives 70, capped at 45.
            Vector2 push = Vector2.ClampMagnitude((to - from) * speed, 45f);

            // Set rather than added.
            PlayerVelocityRef(player.data.playerVel) = push;
        }
    }
}
