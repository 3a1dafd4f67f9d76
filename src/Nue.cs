/*
 * Runs a summoned flying minion tied to its owner. The instance where isAuthority is true
 * simulates it: each frame UpdateCarry decides whether the owner is being carried; if so the nue
 * snaps above the owner, otherwise UpdateTarget picks the enemy nearest the owner and Fight or
 * Hover sets desiredVel, which velocity chases at a fixed acceleration. While carrying,
 * FixedUpdate steers the owner's own velocity. Every 0.1 seconds the authority sends its state
 * through WolfNet.SendState. Other instances receive it in ApplyNetworkState and only smooth
 * toward the received position, mirror the carrying flag and shock flash, and destroy themselves
 * after 3 seconds without an update.
 */
using HarmonyLib;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// The nue: a thunderbird. It hovers near the owner, swoops at the nearest enemy in
    /// range to shock it (damage plus a stun) on a cooldown, and while the owner holds jump
    /// in mid-air it carries them for as long as its flight gauge lasts. The gauge is a bar
    /// above it that refills while the owner stands on the ground.
    /// Short lifetime (20 seconds).
    /// </summary>
    public class NueBehavior : ShadowMinion
    {
        public const float SummonCooldown = 12f;
        public const float Lifetime = 20f;
        public const float MaxHealth = 150f;
        public const float ShockDamage = 20f;
        /// <summary>
        /// Used only when TigerBuffs.Active is false for the owner; otherwise TigerBuffs.NueStun is
        /// sent.
        /// </summary>
        public const float StunTime = 0.75f;
        /// <summary>Seconds of carrying on a full flight gauge.</summary>
        public const float FlightTime = 3f;

        /// <summary>
        /// Also the height at which the nue reappears after a teleport.
        /// </summary>
        private const float HoverHeight = 4.2f;
        private const float SwayAmount = 1.2f;
        /// <summary>
        /// Hover and circling both aim desiredVel at offset × 5, clamped to FollowMaxSpeed: 2 units
        /// away gives 10 u/s, and from 3.6 units out the 18 u/s cap applies.
        /// </summary>
        private const float FollowStiffness = 5f;
        private const float FollowMaxSpeed = 18f;
        /// <summary>
        /// Velocity moves at most 80 × deltaTime toward desiredVel per frame, so reversing from +18
        /// to −18 takes 36 / 80 = 0.45 s.
        /// </summary>
        private const float Acceleration = 80f;
        private const float TeleportDistance = 50f;
        /// <summary>
        /// Measured from the owner, not the nue; a held target is only dropped beyond 17 units.
        /// </summary>
        private const float AttackRange = 14f;
        private const float SwoopSpeed = 21f;
        /// <summary>
        /// Distance from the nue to the target at which a swoop lands its shock.
        /// </summary>
        private const float ShockRange = 2.6f;
        private const float ShockCooldown = 3f;
        private const float CircleHeight = 4.5f;
        /// <summary>The carried flight speed: the owner's move axis times this.</summary>
        private const float FlySpeed = 13f;
        /// <summary>
        /// Where the nue holds itself relative to the owner while carrying.
        /// </summary>
        private static readonly Vector2 CarryOffset = new Vector2(0f, 1.9f);
        /// <summary>Upward speed injected into the owner while flying.</summary>
        private const float Lift = 2f;
        /// <summary>Flight seconds restored per second on the ground.</summary>
        private const float FlightRefill = 1.5f;
        /// <summary>The gauge needed to start carrying.</summary>
        private const float MinFlightToStart = 0.25f;

        /// <summary>
        /// A by-ref accessor to PlayerVelocity's private "velocity" field, so FixedUpdate can read
        /// and overwrite the owner's velocity directly.
        /// </summary>
        private static readonly AccessTools.FieldRef<PlayerVelocity, Vector2> PlayerVelocityRef =
            AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity");

        private SpriteRenderer sr;
        private WolfHealth hp;
        private float dieAt;
        private float nextStateSend;
        /// <summary>
        /// Last position received by a copy; UpdateCopy eases toward it.
        /// </summary>
        private Vector2 netPos;
        private float lastNetUpdate;
        private Vector2 velocity;
        /// <summary>
        /// Set each non-carrying frame by Fight or Hover; velocity approaches it at Acceleration.
        /// </summary>
        private Vector2 desiredVel;
        private float flapPhase;
        private bool carrying;
        /// <summary>
        /// Besides gating the swoop, this also drives the circling and the cooldown flicker in
        /// Animate.
        /// </summary>
        private float nextShock;
        private float shockFlashUntil;
        private Transform flightFill;
        private Transform target;
        private Player targetPlayer;
        private DummyTarget targetDummy;
        /// <summary>
        /// Carrying flag from the last received state, copied into carrying each copy frame so
        /// Animate flaps faster.
        /// </summary>
        private bool netCarrying;
        /// <summary>The flight gauge, in seconds of carrying.</summary>
        private float flight = FlightTime;

        private const float StateInterval = 0.1f;
        private const float CopySmoothing = 15f;
        /// <summary>
        /// A copy with no state for this many seconds removes itself.
        /// </summary>
        private const float CopyTimeout = 3f;
        private const float FlapRate = 5f;

        private void Start()
        {
            // Requires a child named "Visual" carrying a SpriteRenderer.
            sr = transform.Find("Visual").GetComponent<SpriteRenderer>();
            hp = GetComponent<WolfHealth>();
            dieAt = Time.time + Lifetime;
            netPos = transform.position;
            lastNetUpdate = Time.time;
            var col = GetComponent<BoxCollider2D>();
            if (col != null)
            {
                // Turns off collision between the nue's box and every collider under each player
                // in the list at this moment, the owner included.
                foreach (var p in PlayerManager.instance.players)
                    foreach (var c in p.GetComponentsInChildren<Collider2D>())
                        Physics2D.IgnoreCollision(col, c);
            }

            // Only the authority gets a gauge; UpdateFlightBar returns early while flightFill is
            // null, so copies show none.
            if (isAuthority)
                BuildFlightBar();
        }

        private void Update()
        {
            // Runs on every instance, before the authority split.
            if (owner == null || owner.data.dead)
            {
                Destroy(gameObject);
                return;
            }

            // Also runs on copies, using the mirrored carrying flag and shock flash.
            Animate();
            if (!isAuthority)
            {
                UpdateCopy();
                return;
            }

            // Only the authority ends the nue after Lifetime; copies go when the owner dies or
            // updates stop.
            if (Time.time >= dieAt)
            {
                Destroy(gameObject);
                return;
            }

            var myPos = (Vector2)transform.position;
            Vector2 ownerPos = owner.transform.position;
            // Past 50 units the nue jumps to HoverHeight above the owner with zero velocity and no
            // target, and the rest of the frame, state send included, is skipped.
            if (Vector2.Distance(myPos, ownerPos) > TeleportDistance)
            {
                transform.position = ownerPos + Vector2.up * HoverHeight;
                velocity = Vector2.zero;
                ClearTarget();
                return;
            }

            // Runs before movement so this frame's branch already uses the updated carrying flag.
            UpdateCarry();

            if (carrying)
            {
                // the owner rides the nue: it holds above them and they are flung along at its pace
                Vector2 rest = ownerPos + CarryOffset;
                // Frame-rate independent easing: at 60 fps the factor is 1 − e^(−25/60) ≈ 0.34 of
                // the remaining gap per frame.
                transform.position = Vector2.Lerp(myPos, rest, 1f - Mathf.Exp(-25f * Time.deltaTime));
                // Zeroed so that when carrying ends the follow movement starts from rest.
                velocity = Vector2.zero;
                ClearTarget();
            }
            else
            {
                UpdateTarget(ownerPos);
                if (target != null)
                    Fight(myPos);
                else
                    Hover(myPos, ownerPos);

                velocity = Vector2.MoveTowards(velocity, desiredVel, Acceleration * Time.deltaTime);
                transform.position += (Vector3)(velocity * Time.deltaTime);
            }

            UpdateFlightBar();
            if (Time.time >= nextStateSend)
            {
                nextStateSend = Time.time + StateInterval;
                // Health ratio falls back to 1 without a WolfHealth; the shocking flag stays true
                // for 0.45 s after each shock.
                WolfNet.SendState(this, false, hp != null ? hp.Ratio : 1f, carrying, Time.time < shockFlashUntil);
            }
        }

        /// <summary>
        /// While carrying, the owner's velocity is pulled towards their input at flying speed
        /// plus the lift; once the gauge runs out gravity takes over again.
        /// </summary>
        private void FixedUpdate()
        {
            // carrying is only switched in Update, so the owner's velocity is touched only on the
            // authority.
            if (!isAuthority || !carrying || owner == null)
                return;

            Vector2 move = Vector2.zero;
            var actions = owner.data.playerActions;
            if (actions != null)
                move = actions.Move.Value;
            // Full right input (1, 0) gives a target of (13, 2); with no input the owner drifts up
            // at Lift.
            Vector2 flyTarget = move * FlySpeed + Vector2.up * Lift;
            var vel = owner.data.playerVel;
            // Closes 35% of the gap per physics step: from (0, −10) toward (13, 2) one step gives
            // (4.55, −5.8).
            PlayerVelocityRef(vel) = Vector2.Lerp(PlayerVelocityRef(vel), flyTarget, 0.35f);
        }

        /// <summary>The flight gauge: refills on the ground, burns while carrying; carrying starts on a jump in the air.</summary>
        private void UpdateCarry()
        {
            var od = owner.data;
            // Refill is 1.5 s of gauge per second, capped at FlightTime, so an empty gauge is full
            // after 2 s on the ground.
            if (od.isGrounded)
                flight = Mathf.Min(FlightTime, flight + FlightRefill * Time.deltaTime);

            // Needs jump held, airborne, not stunned and over 0.15 s since the last jump.
            bool wantCarry = od.playerActions != null && od.playerActions.Jump.IsPressed &&
                             !od.isGrounded && !od.isStunned && od.sinceJump > 0.15f;
            if (carrying)
            {
                // Burns one gauge second per second; releasing jump, landing or being stunned also
                // ends carrying, and the gauge is clamped at 0.
                flight -= Time.deltaTime;
                if (!wantCarry || flight <= 0f)
                {
                    flight = Mathf.Max(flight, 0f);
                    carrying = false;
                }
            }
            else if (wantCarry && flight >= MinFlightToStart)
            {
                // Starting needs 0.25 s of gauge: after running dry, about 0.17 s on the ground
                // (0.25 / 1.5) is enough.
                carrying = true;
            }
        }

        /// <summary>Dive at the target for a shock, then circle it and wait for the cooldown.</summary>
        private void Fight(Vector2 myPos)
        {
            Vector2 targetPos = target.position;
            // During cooldown the nue circles: the ring point swings ±2 units sideways at 1.5
            // rad/s, CircleHeight above the target.
            if (Time.time < nextShock)
            {
                float phase = Time.time * 1.5f;
                Vector2 ring = targetPos + new Vector2(Mathf.Sin(phase) * 2f, CircleHeight);
                desiredVel = Vector2.ClampMagnitude((ring - myPos) * FollowStiffness, FollowMaxSpeed);
                return;
            }

            Vector2 toTarget = targetPos - myPos;
            // A straight dive at constant SwoopSpeed; when the nue is exactly on the target,
            // normalized gives zero.
            desiredVel = toTarget.normalized * SwoopSpeed;
            // Shock sets nextShock, so the next frame returns to circling and one approach shocks
            // only once.
            if (toTarget.magnitude < ShockRange)
                Shock();
        }

        private void Shock()
        {
            // The cooldown comes from TigerBuffs.NueShockCooldown while TigerBuffs.Active is true
            // for the owner.
            nextShock = Time.time + (TigerBuffs.Active(owner) ? TigerBuffs.NueShockCooldown : ShockCooldown);
            // Sent as the shocking flag for 0.45 s and used by Animate for the flash.
            shockFlashUntil = Time.time + 0.45f;
            if (targetPlayer != null)
            {
                ShadowDamage.Hit(this, targetPlayer, ShockDamage, Vector2.up);
                WolfNet.SendStun(targetPlayer, TigerBuffs.Active(owner) ? TigerBuffs.NueStun : StunTime);
            }
            else if (targetDummy != null)
            {
                ShadowDamage.HitDummy(this, targetDummy, ShockDamage);
            }
            Debug.Log("[Nue] shock!");
        }

        private void Hover(Vector2 myPos, Vector2 ownerPos)
        {
            float t = Time.time;
            // Sways ±1.2 sideways at 0.8 rad/s and bobs ±0.3 at 2.1 rad/s around HoverHeight.
            Vector2 wanted = ownerPos + new Vector2(Mathf.Sin(t * 0.8f) * SwayAmount,
                HoverHeight + Mathf.Sin(t * 2.1f) * 0.3f);
            desiredVel = Vector2.ClampMagnitude((wanted - myPos) * FollowStiffness, FollowMaxSpeed);
        }

        private void UpdateTarget(Vector2 ownerPos)
        {
            // Drops a dead player target or any target more than 17 units from the owner, then
            // searches again in the same call.
            if (target != null &&
                ((targetPlayer != null && targetPlayer.data.dead) ||
                 Vector2.Distance(target.position, ownerPos) > AttackRange + 3f))
            {
                ClearTarget();
            }
            if (target != null)
                return;

            // best starts at AttackRange, so only candidates within 14 units of the owner count.
            // Dummies are compared after players, so a strictly closer dummy replaces a player,
            // and on a tie the player is kept.
            float best = AttackRange;
            foreach (var p in PlayerManager.instance.players)
            {
                if (p.teamID == owner.teamID || p.data.dead) continue;
                float dist = Vector2.Distance(p.transform.position, ownerPos);
                if (dist < best)
                {
                    best = dist;
                    target = p.transform;
                    targetPlayer = p;
                    targetDummy = null;
                }
            }
            foreach (var dummy in DummyTarget.All)
            {
                float dist = Vector2.Distance(dummy.transform.position, ownerPos);
                if (dist < best)
                {
                    best = dist;
                    target = dummy.transform;
                    targetDummy = dummy;
                    targetPlayer = null;
                }
            }
        }

        private void ClearTarget()
        {
            target = null;
            targetPlayer = null;
            targetDummy = null;
        }

        private void Animate()
        {
            if (sr == null) return;
            // Five flap cycles per second, 11 while carrying.
            flapPhase += Time.deltaTime * FlapRate * (carrying ? 2.2f : 1f);
            bool wingDown = flapPhase % 1f < 0.5f;
            // Flashes during the shock flash, and during cooldown flickers for 12% of each 1/7 s
            // period; copies never set nextShock, so they show only the received flash.
            bool flash = Time.time < shockFlashUntil ||
                         (Time.time < nextShock && Mathf.Repeat(Time.time * 7f, 1f) < 0.12f);
            sr.sprite = NueSprites.Get(flash ? (wingDown ? NueSprites.UpShock : NueSprites.DownShock) : (wingDown ? NueSprites.Up : NueSprites.Down));
        }

        private void BuildFlightBar()
        {
            var tex = Texture2D.whiteTexture;
            var rect = new Rect(0f, 0f, tex.width, tex.height);
            // Pivot on the left-middle edge with pixelsPerUnit equal to the width, so the sprite
            // is one unit wide and scaling x grows it rightward.
            var sprite = Sprite.Create(tex, rect, new Vector2(0f, 0.5f), tex.width);
            var go = new GameObject("FlightFill");
            go.transform.SetParent(transform, false);
            // The left edge at −1.2 centres a full 2.4-wide bar over the nue.
            go.transform.localPosition = new Vector3(-1.2f, 1.72f, 0f);
            var fill = go.AddComponent<SpriteRenderer>();
            fill.sprite = sprite;
            fill.color = new Color(0.45f, 0.85f, 1f);
            fill.sortingOrder = 21;
            flightFill = go.transform;
        }

        private void UpdateFlightBar()
        {
            if (flightFill == null) return;
            // Width is 2.4 × gauge fraction: 1.5 s of flight gives 1.2.
            flightFill.localScale = new Vector3(2.4f * Mathf.Clamp01(flight / FlightTime), 0.12f, 1f);
        }

        private void UpdateCopy()
        {
            if (Time.time - lastNetUpdate > CopyTimeout)
            {
                Destroy(gameObject);
                return;
            }
            carrying = netCarrying;
            // At 60 fps, 1 − e^(−15/60) ≈ 0.22 of the gap per frame.
            float k = 1f - Mathf.Exp(-CopySmoothing * Time.deltaTime);
            Vector2 pos = Vector2.Lerp(transform.position, netPos, k);
            // Keeps the copy's own z.
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        }

        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool isCarrying, bool shocking)
        {
            netPos = pos;
            lastNetUpdate = Time.time;
            netCarrying = isCarrying;
            // Each state still reporting shocking renews a 0.15 s flash, so on copies the flash
            // lasts until about 0.15 s after the last such state.
            if (shocking) shockFlashUntil = Time.time + 0.15f;
            // Fetched here as well, covering a state that arrives before Start has run.
            if (hp == null) hp = GetComponent<WolfHealth>();
            if (hp != null) hp.SetFromNetwork(hpRatio, false);
        }

        private void OnDestroy()
        {
            UnregisterAndAnnounce();
        }
    }
}
