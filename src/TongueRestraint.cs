using HarmonyLib;
using UnityEngine;

namespace MyFirstMod
{
    // Holds the player in place while they're tied up: overrides the movement velocity
    // every fixed frame, pulling them toward the toad, for the duration of one grab.
    public class TongueRestraint : MonoBehaviour
    {
        private static readonly AccessTools.FieldRef<PlayerVelocity, Vector2> PlayerVelocityRef = AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity");

        private Player player;
        private ToadBehavior toad;
        private float until;
        private float pullUntil;

        public static void Apply(Player target, ToadBehavior toad, float duration)
        {
            // A repeat grab reuses the existing component and restarts its timers instead of
            // stacking a second one.
            TongueRestraint restraint = target.GetComponent<TongueRestraint>();
            if (restraint == null)
            {
                restraint = target.gameObject.AddComponent<TongueRestraint>();
            }
            restraint.player = target;
            restraint.toad = toad;
            restraint.until = Time.time + duration;
            // A stronger pull right after catching, so the player visibly lands on the body.
            restraint.pullUntil = Time.time + 0.35f;
        }

        private void FixedUpdate()
        {
            if (this.player == null || this.toad == null || Time.time >= this.until || this.player.data.dead)
            {
                Destroy(this);
                return;
            }
            // Only the owning client writes velocity. Others still run the expiry check above, so
            // every copy removes itself.
            if (!this.player.data.view.IsMine)
            {
                return;
            }

            Vector2 playerPos = this.player.transform.position;
            Vector2 target = this.toad.HoldPoint();
            float speed = Time.time < this.pullUntil ? 14f : 10f;
            // Speed is proportional to distance, so the pull eases off near the hold point. For
            // example, 5 units away during the strong pull gives 70, clamped to 45.
            Vector2 velocity = Vector2.ClampMagnitude((target - playerPos) * speed, 45f);
            TongueRestraint.PlayerVelocityRef(this.player.data.playerVel) = velocity;
        }
    }
}
