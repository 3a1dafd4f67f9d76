/*
 * Drives a summoned wolf companion each frame. On the authoritative instance it follows, hunts,
 * retreats or travels through the ground. It moves itself with its own gravity and with raycasts
 * against level layers, and it broadcasts its state through WolfNet every StateInterval. Other
 * instances only ease toward the last received position and animate. Update picks between shadow
 * travel, starting travel, and Think followed by Move, then runs Animate and UpdateMarker. Seek
 * and Hunt write the shared velocity field, Move consumes it and sets grounded, and stalled
 * progress in Seek starts shadow travel.
 */
using BepInEx;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Moves by writing transform.position directly from its own velocity and raycasts; the pivot
    /// sits Foot units above the feet.
    /// </summary>
    public class WolfBehavior : ShadowMinion
    {
        // Shadow wolf that follows its owner, hunts nearby enemies, jumps gaps and walls,
        // and travels through the ground when stuck; remote copies follow the sent state.
        const float StateInterval = 0.1f;
        /// <summary>
        /// Copies close 1 - e^(-15·dt) of the gap each frame, about 22% at 60 fps (dt ≈ 0.0167),
        /// whatever the frame rate.
        /// </summary>
        const float CopySmoothing = 15f;
        /// <summary>
        /// A copy that receives no state for this many seconds destroys itself in UpdateCopy.
        /// </summary>
        const float CopyTimeout = 3f;
        /// <summary>
        /// Beyond this distance, scaled by SizeMult, a copy jumps straight to the received position
        /// instead of smoothing.
        /// </summary>
        const float CopySnapDistance = 6f;
        float nextStateSend;
        Vector2 netPos;
        float lastNetUpdate;

        // ground running - single scale, feet at its bottom
        const float FootDepth = 1.7472f;
        /// <summary>
        /// Half the body length at scale 1; sideways casts start at the centre, so they reach this
        /// far plus the step.
        /// </summary>
        const float HalfLength = 1.3f;
        const float BodyHeight = 2.6f;
        /// <summary>
        /// With MaxJumpHeight this sets the strongest jump: sqrt(2·45·8.5) ≈ 27.7 units/s upward.
        /// </summary>
        const float Gravity = 45f;
        const float MaxFallSpeed = 35f;
        const float RunSpeed = 11f;
        const float GroundAccel = 60f;
        const float AirAccel = 25f;
        const float MaxJumpHeight = 8.5f;
        const float JumpCooldown = 0.35f;
        const float FollowDistance = 3.5f;
        const float FollowSlack = 1f;
        const float SideSwitchDelay = 0.3f;
        /// <summary>
        /// Seek starts shadow travel after this long without getting at least 1 unit closer to its
        /// goal.
        /// </summary>
        const float StuckTime = 1.6f;
        /// <summary>
        /// Update starts shadow travel when farther than this from the owner or more than FallLimit
        /// below them.
        /// </summary>
        const float TravelDistance = 45f;
        const float FallLimit = 30f;
        /// <summary>
        /// Sink and emerge durations also drive the squash in Animate.
        /// </summary>
        const float SinkTime = 0.25f;
        const float EmergeTime = 0.3f;

        public const float SummonCooldown = 8f;
        public const int MaxDogs = 2;
        public const float Lifetime = 30f;
        /// <summary>
        /// Hunt radius measured from the owner, not from the wolf.
        /// </summary>
        public const float TrackRange = 30f;
        /// <summary>
        /// Besides limiting hunting, this is also the downward reach of the cast in GroundNear.
        /// </summary>
        const float LeashRange = 40f;

        // Bite and pounce
        const float BiteRange = 3f;
        const float BiteCooldown = 1f;
        public const float BiteDamage = 25f;
        /// <summary>
        /// Pounces only fire between these distances, both scaled by SizeMult.
        /// </summary>
        const float PounceMin = 3f;
        const float PounceMax = 7f;
        const float PounceSpeed = 17f;
        const float PounceCooldown = 2f;

        const float TotalityBiteCooldown = 0.75f;
        const float TotalityPounceCooldown = 1.4f;
        const float TotalitySpeedBonus = 1.2f;

        /// <summary>
        /// Hysteresis: retreat starts below 30% health and ends only at 70%, so health in between
        /// keeps the current state.
        /// </summary>
        const float RetreatBelow = 0.3f;
        const float ResumeAbove = 0.7f;
        const float RegenPerSecond = 10f;
        const float RegenRange = 5f;
        /// <summary>
        /// Minimum seconds between sprite flips, to stop flicker when the horizontal direction
        /// hovers near zero.
        /// </summary>
        const float FlipLock = 0.3f;

        Transform visualT;
        SpriteRenderer visualSr;
        WolfHealth hp;
        BoxCollider2D box;
        /// <summary>
        /// Starts far in the past so the first flip is never blocked.
        /// </summary>
        float lastFlipTime = -10f;

        SpriteRenderer puddle;
        float dieAt;
        float nextBite;
        float lungeUntil;
        float nextPounce;
        float nextJump;
        float nextRetarget;
        bool retreating;
        Vector2 velocity;
        bool grounded;
        int mapMask;
        /// <summary>
        /// Closest distance to the current goal so far; Seek compares against it to detect being
        /// stuck.
        /// </summary>
        float bestGoalDistance = float.MaxValue;
        float lastProgress;
        /// <summary>
        /// 0 means normal movement, 1 sinking, 2 emerging.
        /// </summary>
        int travelPhase;
        float travelPhaseEnd;
        Vector2 travelDestination;
        float lastOwnerX;
        /// <summary>
        /// -1 places the wolf on the owner's left, +1 on the right.
        /// </summary>
        float behindSign = -1f;
        float lastSideSwitch = -10f;

        Transform currentTarget;
        Player currentPlayer;
        DummyTarget currentDummy;

        public bool IsTotality { get { return variant == DivineDogs.Totality; } }
        public bool IsTiger { get { return variant == DivineDogs.Tiger; } }
        /// <summary>
        /// Tiger values take precedence over Totality, which take precedence over the defaults.
        /// </summary>
        float BiteDmg { get { return IsTiger ? TigerFuneral.ClawDamage : (IsTotality ? DivineDogs.TotalityBiteDamage : BiteDamage); } }
        float BiteCd { get { return IsTiger ? TigerFuneral.ClawCooldown : (IsTotality ? TotalityBiteCooldown : BiteCooldown); } }
        float PounceCd { get { return IsTiger ? TigerFuneral.PounceCooldown : (IsTotality ? TotalityPounceCooldown : PounceCooldown); } }
        /// <summary>
        /// Tigers use their own bonus alone; other variants multiply the Totality bonus by the
        /// TigerBuffs dog speed when that is active for the owner.
        /// </summary>
        float SpeedMult { get { return IsTiger ? TigerFuneral.SpeedBonus : ((IsTotality ? TotalitySpeedBonus : 1f) * (TigerBuffs.Active(owner) ? TigerBuffs.DogSpeed : 1f)); } }
        float SizeMult { get { return IsTiger ? TigerFuneral.Size : (IsTotality ? DivineDogs.TotalitySize : 1f); } }
        float HuntRange { get { return IsTiger ? TigerFuneral.HuntRange : TrackRange; } }
        float Leash { get { return IsTiger ? TigerFuneral.LeashRange : LeashRange; } }
        float LifeSpan { get { return IsTiger ? TigerFuneral.Lifetime : Lifetime; } }
        /// <summary>
        /// 1 only for the White variant: it follows 2.5 units farther back and offsets its marker
        /// by 22.
        /// </summary>
        int WhiteOffset { get { return variant == DivineDogs.White ? 1 : 0; } }

        // feet on the ground, whatever the size
        float Foot { get { return FootDepth * SizeMult; } }
        /// <summary>
        /// World height of the feet; ground and wall probes measure from here.
        /// </summary>
        float FeetY { get { return transform.position.y - Foot; } }

        public void BecomeTotality()
        {
            variant = DivineDogs.Totality;
            gameObject.name = "DivineDog_Totality";
            // Runs before the scale changes, so it reads the old scale; going from scale 1 to a
            // size of 2 would lift the pivot by 1.7472.
            transform.position += Vector3.up * FootDepth * (DivineDogs.TotalitySize - transform.localScale.y); // keep feet on the ground as it grows
            transform.localScale = Vector3.one * DivineDogs.TotalitySize;
            // Expects a child named "Visual"; without it this line throws.
            transform.Find("Visual").GetComponent<SpriteRenderer>().sprite = WolfSprite.Get(DivineDogs.Totality);

            var h = GetComponent<WolfHealth>();
            if (h != null)
            {
                h.SetMaxHealth(DivineDogs.TotalityHealth);
                h.SetRetreating(false);
            }
            // the marker is rebuilt in the new colour
            if (marker != null)
            {
                Destroy(marker.gameObject);
                marker = null;
                markedTarget = null;
            }
            // Gives a full Lifetime from now, and a 0.4 s stretch as a visual cue.
            dieAt = Time.time + Lifetime;
            lungeUntil = Time.time + 0.4f;
            retreating = false;
        }
        /// <summary>
        /// Unlike BecomeTotality, leaves position, lifetime and marker as they are; only the scale,
        /// sprite and max health change.
        /// </summary>
        public void BecomeTiger()
        {
            variant = DivineDogs.Tiger;
            transform.localScale = Vector3.one * TigerFuneral.Size;
            transform.Find("Visual").GetComponent<SpriteRenderer>().sprite = WolfSprite.Get(DivineDogs.Tiger);
            var h = GetComponent<WolfHealth>();
            if (h != null) h.SetMaxHealth(TigerFuneral.MaxHealth);
        }

        void Start()
        {
            // Caches components once; Update and Animate assume visualT and visualSr were found.
            hp = GetComponent<WolfHealth>();
            box = GetComponent<BoxCollider2D>();
            visualT = transform.Find("Visual");
            visualSr = visualT.GetComponent<SpriteRenderer>();
            // LifeSpan is read here, so the variant must be set before Start for its lifetime to
            // apply.
            dieAt = Time.time + LifeSpan;
            lastOwnerX = owner != null ? owner.transform.position.x : 0f;
            netPos = transform.position;
            lastNetUpdate = Time.time;
            lastProgress = Time.time;
            lastAnimPos = transform.position;
            mapMask = MapMask(owner);
            BuildPuddle();

            // Only colliders of players listed at this moment are ignored.
            if (box != null)
            {
                foreach (var p in PlayerManager.instance.players)
                    foreach (var col in p.GetComponentsInChildren<Collider2D>())
                        Physics2D.IgnoreCollision(box, col);
            }

            // Move does not run until travelPhase returns to 0, so the spawn plays only the rising
            // animation in place.
            travelPhase = 2;                   // emerges from the ground
            travelPhaseEnd = Time.time + EmergeTime;
        }

        void Update()
        {
            // Runs on every instance, copies included.
            if (owner == null || owner.data.dead) { Destroy(gameObject); return; }

            // Copies skip lifetime, AI, physics and sending; they only follow received state.
            if (!isAuthority)
            {
                UpdateCopy();
                return;
            }

            if (Time.time >= dieAt) { Destroy(gameObject); return; }

            // Clamps a long frame so one step can't outrun the casts: a 0.2 s hitch is simulated
            // as 0.05 s.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            Vector2 ownerPos = owner.transform.position;
            // Runs before the branch so the follow side stays current even during travel.
            TrackOwnerSide(ownerPos);

            // An active travel blocks all thinking and movement until it ends.
            if (travelPhase != 0)
            {
                UpdateShadowTravel();
            }
            else if (transform.position.y < ownerPos.y - FallLimit ||
                     Vector2.Distance(transform.position, ownerPos) > TravelDistance)
            {
                // Destination is the ground below a point FollowDistance behind the owner.
                StartShadowTravel(GroundNear(ownerPos + new Vector2(behindSign * FollowDistance, 0f)));
            }
            else
            {
                Think(ownerPos, dt);
                Move(dt);
            }
            Animate();
            UpdateMarker();
            // Throttles sends to one per StateInterval.
            if (Time.time >= nextStateSend)
            {
                nextStateSend = Time.time + StateInterval;
                // Sends full health when there is no WolfHealth, plus whether a lunge stretch is
                // active.
                WolfNet.SendState(this, visualSr.flipX, hp != null ? hp.Ratio : 1f, retreating, Time.time < lungeUntil);
            }
        }

        void Think(Vector2 ownerPos, float dt)
        {
            // Runs first so a wolf that just dropped below the threshold stops hunting this frame.
            UpdateRetreatState();

            if (retreating)
            {
                // Retreats to 60% of the follow distance at 1.25× run speed, without SpeedMult.
                Vector2 home = ownerPos + new Vector2(behindSign * FollowDistance * 0.6f * SizeMult, 0f);
                // Climbs toward the owner only while the owner is grounded, so it doesn't jump
                // after an owner in mid-air.
                Seek(home, 1f, RunSpeed * 1.25f, owner.data.isGrounded, dt);

                // Heals 10 per second of unclamped frame time while within 5 units (scaled) of the
                // owner.
                if (Vector2.Distance(transform.position, ownerPos) < RegenRange * SizeMult && hp != null)
                    hp.Heal(RegenPerSecond * Time.deltaTime);
                return;
            }

            UpdateTarget(transform.position, ownerPos);

            if (currentTarget != null) Hunt(dt);
            else
            {
                // Example: the default follows 3.5 units behind, White 6.0, both times SizeMult.
                float follow = FollowDistance + WhiteOffset * 2.5f;
                Vector2 spot = ownerPos + new Vector2(behindSign * follow * SizeMult, 0f);
                Seek(spot, FollowSlack, RunSpeed, owner.data.isGrounded, dt);
            }
        }

        void Hunt(float dt)
        {
            Vector2 myPos = transform.position;
            Vector2 target = currentTarget.position;
            Vector2 to = target - myPos;
            float dist = to.magnitude;
            FaceDirection(to.x);

            // Needs ground, cooldown and mid-range; to.y > -2 rules out targets well below.
            if (grounded && Time.time >= nextPounce &&
                dist > PounceMin * SizeMult && dist < PounceMax * SizeMult && to.y > -2f)
            {
                nextPounce = Time.time + PounceCd;
                // Example: a target 3 units higher gives h = 4.5 and an upward speed of
                // sqrt(2·45·4.5) ≈ 20.1.
                float h = Mathf.Clamp(to.y + 1.5f, 1.5f, MaxJumpHeight);
                velocity = new Vector2(Mathf.Sign(to.x) * PounceSpeed * SpeedMult, Mathf.Sqrt(2f * Gravity * h));
                grounded = false;
                lungeUntil = Time.time + 0.2f;
            }
            else
            {
                // When not pouncing, chases with climbing enabled and a 1.5 slack, scaled.
                Seek(target, 1.5f * SizeMult, RunSpeed * SpeedMult, true, dt);
            }

            // Checked on every frame, including the frame a pounce starts.
            if (dist < BiteRange * SizeMult && Time.time >= nextBite)
            {
                nextBite = Time.time + BiteCd;
                lungeUntil = Time.time + 0.15f;
                if (currentPlayer != null)
                {
                    // The tiger burn scales with the damage Hit reports as dealt; for dummies it
                    // uses BiteDmg directly.
                    float dealt = ShadowDamage.Hit(this, currentPlayer, BiteDmg, Vector2.up);
                    if (IsTiger)
                        WolfNet.SendBurn(currentPlayer, dealt * TigerFuneral.BurnPerTick, TigerFuneral.BurnTicks, TigerFuneral.BurnInterval, owner);
                }
                else if (currentDummy != null)
                {
                    ShadowDamage.HitDummy(this, currentDummy, BiteDmg);
                    if (IsTiger) currentDummy.Burn(BiteDmg * TigerFuneral.BurnPerTick, TigerFuneral.BurnTicks, TigerFuneral.BurnInterval);
                }
            }
        }

        void Seek(Vector2 goal, float slack, float speed, bool climbToGoal, float dt)
        {
            float dx = goal.x - transform.position.x;
            float dir = Mathf.Sign(dx);
            // Inside the slack the wolf brakes to zero instead of turning back and forth.
            bool wantMove = Mathf.Abs(dx) > slack;
            float targetSpeed = wantMove ? dir * speed : 0f;
            // Example: on the ground, going from rest to 11 units/s takes 11/60 ≈ 0.18 s; in the
            // air, 0.44 s.
            velocity.x = Mathf.MoveTowards(velocity.x, targetSpeed, (grounded ? GroundAccel : AirAccel) * dt);

            if (wantMove && Mathf.Abs(velocity.x) > 1f) FaceDirection(velocity.x);

            // Jump choices run only on the ground and after JumpCooldown.
            if (grounded && Time.time >= nextJump)
            {
                // Rise is measured from the feet, not the pivot.
                float rise = goal.y - FeetY;
                bool climb = climbToGoal && rise > 1.5f * SizeMult && Mathf.Abs(dx) < 10f;
                bool blocked = wantMove && WallAhead(dir, HalfLength * SizeMult + 1.2f);
                bool gap = wantMove && !GroundAhead(dir);

                // Priority: a wall beats climbing, which beats a gap. A gap is jumped only when
                // the goal is no more than 1.5 below the feet; otherwise the wolf drops.
                if (blocked)
                {
                    float clearance = WallHeightAhead(dir);
                    // Clears the wall with one unit to spare.
                    Jump(clearance + 1f);
                }
                else if (climb) Jump(rise + 1.5f);
                else if (gap && goal.y > FeetY - 1.5f) Jump(3f);
            }

            // keep making progress or pick another route
            float goalDist = Vector2.Distance(transform.position, goal);
            // Progress means improving the best distance by over 1 unit, or being near enough to
            // the goal.
            if (goalDist < bestGoalDistance - 1f || goalDist < slack + 1.5f)
            {
                bestGoalDistance = goalDist;
                lastProgress = Time.time;
            }
            else if (Time.time - lastProgress > StuckTime)
            {
                // Lands 2 units (scaled) short of the goal, on the approach side, snapped to the
                // ground.
                StartShadowTravel(GroundNear(goal - new Vector2(dir * 2f * SizeMult, 0f)));
            }
        }

        void Jump(float height)
        {
            // Example: a height of 8.5 gives sqrt(765) ≈ 27.7; anything below 1.5 is raised to
            // 1.5.
            height = Mathf.Clamp(height, 1.5f, MaxJumpHeight);
            velocity.y = Mathf.Sqrt(2f * Gravity * height);    // height = v^2 / (2 * gravity)
            grounded = false;
            nextJump = Time.time + JumpCooldown;
        }

        void StartShadowTravel(Vector2 destination)
        {
            // Velocity is cleared so nothing carries over once Move resumes after travel.
            travelPhase = 1;
            travelPhaseEnd = Time.time + SinkTime;
            travelDestination = destination;
            velocity = Vector2.zero;
            Debug.Log("[Wolf] shadow travel to " + destination);
        }

        // Phase 1 sinks into the ground, 2 pops up at the goal; nothing physical
        void UpdateShadowTravel()
        {
            // Each phase waits for its timer before advancing.
            if (Time.time < travelPhaseEnd) return;

            if (travelPhase == 1)
            {
                // Teleports so the feet land at the destination, using the current Foot.
                transform.position = new Vector3(travelDestination.x, travelDestination.y + Foot, transform.position.z);
                velocity = Vector2.zero;
                // Cleared so the first Move after travel finds the floor again.
                grounded = false;
                travelPhase = 2;
                travelPhaseEnd = Time.time + EmergeTime;
            }
            else
            {
                travelPhase = 0;
                // Resets stall tracking so the new position gets a full StuckTime.
                bestGoalDistance = float.MaxValue;
                lastProgress = Time.time;
            }
        }

        Vector2 GroundNear(Vector2 point)
        {
            RaycastHit2D hit;
            // Casts from 3 units above the point down LeashRange; with no hit the point is
            // returned unchanged.
            if (CastMap(point + Vector2.up * 3f, Vector2.down, LeashRange, out hit)) return hit.point;
            return point;
        }

        // Sideways cast is offset from the feet so it can't hit the floor directly under us.
        void Move(float dt)
        {
            // Horizontal motion is resolved first, and the vertical probes use the updated x.
            Vector2 pos = transform.position;
            float halfLen = HalfLength * SizeMult;

            // Gravity, terminal speed
            velocity.y = Mathf.Max(velocity.y - Gravity * dt, -MaxFallSpeed);

            // Horizontal: casts ahead at three heights
            RaycastHit2D hit;
            float step = velocity.x * dt;
            if (Mathf.Abs(step) > 0.0001f)
            {
                float dir = Mathf.Sign(step);
                // a wall at any of these heights must stop us
                float[] heights = new[] { 0.35f, 1.2f, 2.2f };
                // Each hit can only shorten the step, and later casts reach only the shortened
                // step, so the smallest allowed step wins. Any hit also stops horizontal speed.
                foreach (float h in heights)
                {
                    Vector2 origin = new Vector2(pos.x, pos.y - Foot + h * SizeMult);
                    if (CastMap(origin, new Vector2(dir, 0f), halfLen + Mathf.Abs(step), out hit))
                    {
                        // Example: halfLen 1.3 and a hit at 1.5 allow a 0.2 step.
                        step = dir * Mathf.Max(0f, hit.distance - halfLen);
                        velocity.x = 0f;
                    }
                }
                pos.x += step;
            }

            // Vertical: feet stop just above a floor, heads stop below a ceiling
            float drop = velocity.y * dt;
            // Falling or resting: probe down for a floor.
            if (drop <= 0f)
            {
                float best = float.MaxValue;
                // Three probes, at the centre and 60% of the half length to either side, catch
                // ledges under the front or back.
                foreach (float dx in new[] { -halfLen * 0.6f, 0f, halfLen * 0.6f })
                {
                    // Starts 0.5 above the feet so a floor the feet already sank into is still
                    // found.
                    Vector2 origin = new Vector2(pos.x + dx, pos.y - Foot + 0.5f);
                    if (CastMap(origin, Vector2.down, 0.5f + Mathf.Abs(drop) + 0.05f, out hit))
                        if (hit.distance < best) best = hit.distance;
                }
                if (best < float.MaxValue)
                {
                    // Puts the feet at the hit point: the feet were 0.5 below the origin, so a hit
                    // at exactly 0.5 leaves the height unchanged, and a smaller one lifts the
                    // wolf.
                    pos.y = pos.y - (Foot - 0.5f) - best + Foot;
                    velocity.y = 0f;
                    grounded = true;
                }
                else
                {
                    pos.y += drop;
                    grounded = false;
                }
            }
            else
            {
                // The ceiling probe starts 0.3 below the top of the scaled body.
                float headY = pos.y - Foot + BodyHeight * SizeMult - 0.3f;      // just under the crown
                Vector2 origin = new Vector2(pos.x, headY);
                // Hitting a ceiling cancels upward speed without moving that frame.
                if (CastMap(origin, Vector2.up, drop + 0.3f, out hit))
                {
                    velocity.y = 0f;
                }
                else pos.y += drop;
                grounded = false;
            }

            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        }

        bool WallAhead(float dir, float reach)
        {
            RaycastHit2D hit;
            // One cast at half a unit (scaled) above the feet.
            Vector2 origin = new Vector2(transform.position.x, FeetY + 0.5f * SizeMult);
            return CastMap(origin, new Vector2(dir, 0f), reach, out hit);
        }

        // Probes upward until the way is clear, capped at what the dog can actually jump
        float WallHeightAhead(float dir)
        {
            // Probes 1, 2 … 8 units above the feet (not scaled); the first clear height is
            // returned, and 8.5 if none is clear.
            RaycastHit2D hit;
            float sideDistance = HalfLength * SizeMult + 1.5f;
            for (float h = 1f; h <= MaxJumpHeight; h += 1f)
            {
                Vector2 origin = new Vector2(transform.position.x, FeetY + h);
                if (!CastMap(origin, new Vector2(dir, 0f), sideDistance, out hit)) return h;
            }
            return MaxJumpHeight;
        }

        bool GroundAhead(float dir)
        {
            RaycastHit2D hit;
            // Starts 1 unit past the front, half a unit above the feet, and reaches FollowDistance
            // down, so floor up to 3 units below counts as ground.
            Vector2 origin = new Vector2(transform.position.x + dir * (HalfLength * SizeMult + 1f), FeetY + 0.5f);
            return CastMap(origin, Vector2.down, FollowDistance, out hit);
        }

        // Ignores anything that isn't level geometry
        bool CastMap(Vector2 origin, Vector2 dir, float distance, out RaycastHit2D result)
        {
            // Keeps the nearest hit that is neither a trigger nor part of a Player; returns false
            // when none is left.
            result = default(RaycastHit2D);
            float best = float.MaxValue;
            var hits = Physics2D.RaycastAll(origin, dir, distance, mapMask);
            foreach (var h in hits)
            {
                if (h.collider == null || h.collider.isTrigger) continue;
                if (h.collider.GetComponentInParent<Player>() != null) continue;        // shadows through people
                if (h.distance < best) { best = h.distance; result = h; }
            }
            return best < float.MaxValue;
        }

        // What the dog may run on: exact level layers
        internal static int MapMask(Player p) { return ShadowLayers.MapMask; }

        Vector2 lastAnimPos;
        float puddleUntil;

        void Animate()
        {
            Vector2 pos = transform.position;
            // Velocity from displacement, so it also works on copies that have no simulated
            // velocity.
            Vector2 velocity = (pos - lastAnimPos) / Mathf.Max(Time.deltaTime, 0.0001f);
            lastAnimPos = pos;

            float lungeStretch = Time.time < lungeUntil ? 1.12f : 1f;
            float sink = 1f;
            // Example: halfway through sinking gives 0.5; emerging runs the same ratio in reverse.
            if (travelPhase == 1) sink = Mathf.Clamp01((travelPhaseEnd - Time.time) / SinkTime);
            else if (travelPhase == 2) sink = 1f - Mathf.Clamp01((travelPhaseEnd - Time.time) / EmergeTime);
            // The 0.02 floor keeps the scale from reaching zero.
            visualT.localScale = new Vector3(lungeStretch, lungeStretch * Mathf.Max(sink, 0.02f), 1f);

            float bob = 0f;
            float lean = 0f;
            // Copies treat vertical speed under 1 as standing on the ground.
            bool onGround = isAuthority ? grounded : Mathf.Abs(velocity.y) < 1f;
            if (travelPhase == 0)
            {
                if (!onGround)
                    lean = Mathf.Clamp(velocity.y * 1.2f, -14f, 14f) * (visualSr.flipX ? -1f : 1f);      // companion leans into the jump
                else if (Mathf.Abs(velocity.x) > 1f)
                {
                    // Fourteen radians per second; the absolute value gives two bounces per sine
                    // cycle.
                    float step = Mathf.Sin(Time.time * 14f);
                    bob = Mathf.Abs(step) * 0.18f;                 // paws touching the ground
                    lean = step * 2.5f;
                }
            }
            // Lowers the sprite toward the feet as it squashes, so it appears to sink into or rise
            // from the ground.
            visualT.localPosition = new Vector3(0f, -FootDepth * (1f - Mathf.Max(sink, 0.02f)) + bob, 0f);
            visualT.localRotation = Quaternion.Euler(0f, 0f, lean);

            // Shown during travel and briefly after a copy snaps.
            puddle.enabled = travelPhase != 0 || puddleUntil > Time.time;
        }

        // Dark ellipse at the feet
        void BuildPuddle()
        {
            // Builds the texture per wolf; it is not shared between wolves.
            const int w = 64, h = 16;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Maps pixel centres to -1…1 on both axes, so the 64×16 texture becomes an
                    // ellipse.
                    float dx = (x + 0.5f) / (w / 2f) - 1f;
                    float dy = (y + 0.5f) / (h / 2f) - 1f;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // Full 0.9 alpha up to d = 0.75, fading to 0 at the edge; for example, d = 0.9
                    // gives 0.36.
                    float a = Mathf.Clamp01((1f - d) * 4f) * 0.9f;
                    tex.SetPixel(x, y, new Color(0.06f, 0.04f, 0.10f, a));
                }
            }
            tex.Apply();

            var go = new GameObject("ShadowPuddle");
            go.transform.SetParent(transform, false);
            // At the feet in local space; the parent's scale carries it along when the wolf grows.
            go.transform.localPosition = new Vector3(0f, -FootDepth, 0f);
            puddle = go.AddComponent<SpriteRenderer>();
            // At this pixels-per-unit the puddle is about 3.9 units wide before scaling.
            puddle.sprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 16.410257f);
            puddle.sortingOrder = 9;
            puddle.enabled = false;
        }

        // Remote view of the wolf
        void UpdateCopy()
        {
            // Copies die once updates stop.
            if (Time.time - lastNetUpdate > CopyTimeout) { Destroy(gameObject); return; }

            // Copies only ever end the spawn emergence here; their phase is not changed anywhere
            // else.
            if (travelPhase == 2 && Time.time >= travelPhaseEnd) travelPhase = 0;

            Vector2 current = transform.position;
            if (Vector2.Distance(current, netPos) > CopySnapDistance * SizeMult)
            {
                // A jump this large snaps the copy and shows the puddle for 0.4 s.
                transform.position = new Vector3(netPos.x, netPos.y, transform.position.z);
                puddleUntil = Time.time + 0.4f;
                lastAnimPos = netPos;                  // don't read the snap as a fast run
            }
            else
            {
                float followed = 1f - Mathf.Exp(-CopySmoothing * Time.deltaTime);
                Vector2 p = Vector2.Lerp(current, netPos, followed);
                transform.position = new Vector3(p.x, p.y, transform.position.z);
            }
            Animate();
        }

        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool isRetreating, bool lunging)
        {
            // Only stores the state; UpdateCopy does the moving.
            netPos = pos;
            lastNetUpdate = Time.time;
            if (visualSr != null) visualSr.flipX = flip;
            // Keeps the stretch for one send interval per lunging message.
            if (lunging) lungeUntil = Time.time + StateInterval;
            // State can arrive before Start has cached the health component.
            if (hp == null) hp = GetComponent<WolfHealth>();
            if (hp != null) hp.SetFromNetwork(hpRatio, isRetreating);
        }

        HuntMarker marker;
        Transform markedTarget;

        void UpdateMarker()
        {
            // A retreating wolf marks nothing.
            var want = retreating ? null : currentTarget;

            // Only rebuilds or retargets when the wanted target changed or the marker is gone.
            if (want == markedTarget && marker != null) return;

            if (marker == null)
            {
                Color col = variant == DivineDogs.White ? Color.white :
                    variant == DivineDogs.Totality ? new Color(0.8f, 0.95f, 1f) :
                    variant == DivineDogs.Tiger ? new Color(1f, 0.55f, 0.15f) :
                    new Color(0.75f, 0.55f, 1f);
                marker = HuntMarker.Create(col, WhiteOffset * 22f);
            }
            // Passes null when there is no target.
            marker.SetTarget(want);
            markedTarget = want;
        }

        void OnDestroy()
        {
            if (marker != null) Destroy(marker.gameObject);
            // Called after the marker cleanup on every destroy path.
            UnregisterAndAnnounce();
        }

        void TrackOwnerSide(Vector2 ownerPos)
        {
            // Example: the owner moves right, giving side -1, so the wolf trails on the left.
            float dx = ownerPos.x - lastOwnerX;
            lastOwnerX = ownerPos.x;
            // Ignores movement of 0.03 or less per frame, and switches within 0.3 s of the last
            // one.
            if (Mathf.Abs(dx) <= 0.03f || Time.time - lastSideSwitch <= SideSwitchDelay) return;

            float side = dx > 0f ? -1f : 1f;
            if (side != behindSign) { behindSign = side; lastSideSwitch = Time.time; }
        }

        void UpdateRetreatState()
        {
            if (hp == null) return;
            float ratio = hp.Ratio;

            if (!retreating && ratio < RetreatBelow)
            {
                retreating = true;
                // Dropping the target also resets the stall tracking in ClearTarget.
                ClearTarget();
                hp.SetRetreating(true);
                Debug.Log("[Wolf] low health, retreating to owner");
            }
            else if (retreating && ratio >= ResumeAbove)
            {
                retreating = false;
                hp.SetRetreating(false);
                Debug.Log("[Wolf] recovered, back to hunting");
            }
        }

        void UpdateTarget(Vector2 myPos, Vector2 ownerPos)
        {
            if (currentTarget != null)
            {
                // Drops a target that died or moved beyond HuntRange + 3 from the owner, or when
                // the wolf strayed past the leash. The extra 3 stops a target at the range edge
                // from flickering.
                if ((currentPlayer != null && currentPlayer.data.dead) ||
                    Vector2.Distance(currentTarget.position, ownerPos) > HuntRange + 3f ||
                    Vector2.Distance(myPos, ownerPos) > Leash) ClearTarget();
            }

            Player fp; DummyTarget fd;
            if (currentTarget == null)
            {
                // No new target while the wolf itself is beyond the leash.
                if (Vector2.Distance(myPos, ownerPos) > Leash) return;
                var found = FindTargetNearOwner(ownerPos, out fp, out fd);
                if (found != null) SetTarget(found, fp, fd);
                return;
            }

            // Re-evaluates every 0.5 s, and switches only to a target at least 3 units closer to
            // the owner.
            if (Time.time < nextRetarget) return;
            nextRetarget = Time.time + 0.5f;

            var alt = FindTargetNearOwner(ownerPos, out fp, out fd);
            if (alt != null && alt != currentTarget &&
                Vector2.Distance(alt.position, ownerPos) < Vector2.Distance(currentTarget.position, ownerPos) - 3f)
                SetTarget(alt, fp, fd);
        }

        void SetTarget(Transform t, Player p, DummyTarget d)
        {
            // Only a real change resets the stall timer, so reassigning the same target does not
            // hide being stuck.
            if (t != currentTarget) { bestGoalDistance = float.MaxValue; lastProgress = Time.time; }
            currentTarget = t;
            currentPlayer = p;
            currentDummy = d;
        }

        void ClearTarget()
        {
            if (currentTarget != null) { bestGoalDistance = float.MaxValue; lastProgress = Time.time; }
            currentTarget = null;
            currentPlayer = null;
            currentDummy = null;
        }

        Transform FindTargetNearOwner(Vector2 ownerPos, out Player foundPlayer, out DummyTarget foundDummy)
        {
            foundPlayer = null;
            foundDummy = null;
            Transform best = null;
            // Picks whatever is nearest the owner within HuntRange; dummies are checked after
            // players, and only a strictly closer one replaces a player.
            float bestDist = HuntRange;

            foreach (var p in PlayerManager.instance.players)
            {
                // Skips teammates and dead players.
                if (p.teamID == owner.teamID || p.data.dead) continue;
                float dist = Vector2.Distance(p.transform.position, ownerPos);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = p.transform;
                    foundPlayer = p;
                    foundDummy = null;
                }
            }

            foreach (var d in DummyTarget.All)
            {
                // Dummies are filtered only by distance.
                float dist = Vector2.Distance(d.transform.position, ownerPos);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = d.transform;
                    foundDummy = d;
                    foundPlayer = null;
                }
            }

            return best;
        }

        void FaceDirection(float dx)
        {
            bool faceLeft;
            // Differences within ±0.5 keep the current facing.
            if (dx > 0.5f) faceLeft = false;
            else if (dx < -0.5f) faceLeft = true;
            else return;
            if (faceLeft == visualSr.flipX) return;
            if (Time.time - lastFlipTime < FlipLock) return;

            visualSr.flipX = faceLeft;
            lastFlipTime = Time.time;
        }
    }
}
