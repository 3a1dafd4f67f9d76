using HarmonyLib;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Shoves a player for a short time by blending their velocity towards a
    /// push. Only the player's own client moves them.
    /// </summary>
    public class ShadowPush : MonoBehaviour
    {
        /// <summary>
        /// Looked up once by field name and shared by every instance.
        /// </summary>
        private static readonly AccessTools.FieldRef<PlayerVelocity, Vector2> PlayerVelocityRef
            = AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity");

        private Player player;
        private Vector2 push;
        private float until;

        public static void Apply(Player target, Vector2 velocity, float duration)
        {
            // Reuses an existing push, so a new call replaces the old velocity and end time
            // instead of stacking.
            var p = target.GetComponent<ShadowPush>();
            if (p == null)
            {
                p = target.gameObject.AddComponent<ShadowPush>();
            }
            p.player = target;
            p.push = velocity;
            p.until = Time.time + duration;
        }

        private void FixedUpdate()
        {
            if (player == null || Time.time >= until || player.data.dead)
            {
                Destroy(this);
                return;
            }

            if (!player.data.view.IsMine)
            {
                return;
            }

            // Blended in rather than assigned, so it reads as a shove the player
            // can keep fighting.
            PlayerVelocity pv = player.data.playerVel;
            // Halves the gap each step: velocity 0 towards a push of 20 gives 10, then 15, then
            // 17.5.
            PlayerVelocityRef(pv) = Vector2.Lerp(PlayerVelocityRef(pv), push, 0.5f);
        }
    }
}
