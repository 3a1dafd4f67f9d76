using UnityEngine;

namespace MyFirstMod
{
    // The Great Serpent: lurks under the ground, then bursts up beneath an
    // enemy, coils around them, holds them, and vanishes.
    //
    //   Lurk  - dark, mostly hidden, drifts under its owner
    //   Mark  - slides to the nearest enemy's ground, then strikes
    //   Burst - the body shoots up out of the ground
    //   Coil  - coils around the prey and holds it
    //   Sink  - shrinks away and is gone
    public class SerpentBehavior : ShadowMinion
    {
        /// <summary>
        /// Only the authority steps through every phase in Think. Copies take Lurk and Mark from
        /// the network and time Burst, Coil and Sink themselves.
        /// </summary>
        private enum Phase { Lurk, Mark, Burst, Coil, Sink }
        private Phase phase = Phase.Lurk;
        private float phaseStart;
        private float phaseEnd;
        // When this serpent appeared; the wider search right after the summon
        // measures from here.
        private float summonedAt;

        // --- targeting ------------------------------------------------------
        private Transform target;
        private Player targetPlayer;
        private DummyTarget targetDummy;
        private Vector2 strikeSpot;

        public const float SummonCooldown = 14f;
        public const float MaxHealth = 300f;

        public const float StrikeDamage = 18f;

        // The strike never takes the prey below this share of their health.
        public const float MinHealthLeft = 0.15f;

        // How long it holds before letting go, scaled by the prey's size.
        public const float BaseHold = 1.5f;
        public const float MaxHold = 2.5f;

        // How close an enemy has to be before the serpent goes for them.
        public const float AmbushRange = 12f;
        private const float SummonSearchRange = 25f;
        private const float SummonSearchTime = 1f;

        private const float LurkTime = 12f;
        private const float MarkTime = 0.7f;

        // How long it may spend getting under an enemy before giving up and
        // lurking again.
        private const float MarkTimeout = 2.5f;
        // Enough time to shoot up clear of the ground.
        private const float BurstTime = 0.2f;
        private const float SinkTime = 0.45f;

        // How far above the ground under it the prey may be and still be struck.
        private const float MaxReach = 7f;

        // How far above the strike spot a dummy is held.
        private const float CoilHeight = 3.4f;
        private const float StateInterval = 0.1f;
        private const float CopyTimeout = 3f;

        // --- visuals ----------------------------------------------------------
        private SpriteRenderer bodySr;
        private SpriteRenderer coilSr;
        private SpriteRenderer puddleSr;
        private BoxCollider2D box;
        private WolfHealth hp;

        // --- multiplayer ------------------------------------------------------
        private float nextStateSend;
        private float lastNetUpdate;
        private Vector2 netPos;
        private float phaseEndCoil;   // when the coiling is scheduled to end
        private bool netEmerged;      // copies follow the authority's phase
        private bool netMarking;

        private void Start()
        {
            box = GetComponent<BoxCollider2D>();
            hp = GetComponent<WolfHealth>();
            summonedAt = Time.time;
            phaseStart = Time.time;
            // The first Lurk is set here directly rather than through Enter, so the box and bar
            // keep the factory's disabled, hidden state.
            phaseEnd = Time.time + LurkTime;
            lastNetUpdate = Time.time;
            netPos = transform.position;

            // The puddle is what marks where it's hidden - the body is invisible
            // until it strikes.
            puddleSr = NewPart("Shadow", SerpentSprites.Puddle(), 9);
            puddleSr.color = new Color(0.06f, 0.04f, 0.1f, 0.9f);

            bodySr = NewPart("Body", SerpentSprites.Body(), 10);
            coilSr = NewPart("Coils", SerpentSprites.Coil(), 14);

            // The coils follow the prey, not the serpent, so they're unparented.
            coilSr.transform.SetParent(null, true);

            bodySr.enabled = false;
            coilSr.enabled = false;

            // The hitbox is only enabled while the body is out (see Enter).

            if (box != null)
            {
                // Keeps the hitbox from colliding with any player collider present when this
                // starts.
                foreach (Player p in PlayerManager.instance.players)
                {
                    Collider2D[] cols = p.GetComponentsInChildren<Collider2D>();
                    foreach (Collider2D c in cols)
                        Physics2D.IgnoreCollision(box, c);
                }
            }
        }

        private SpriteRenderer NewPart(string name, Sprite sprite, int order)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = order;
            return sr;
        }

        private void Update()
        {
            // This runs on copies too, so every client removes the serpent once its owner dies.
            if (owner == null || owner.data.dead)
            {
                Destroy(gameObject);
                return;
            }

            if (isAuthority) Think();
            else UpdateCopy();

            Animate();

            // -------------------------------
            // MULTIPLAYER: send state
            // -------------------------------
            if (isAuthority && Time.time >= nextStateSend)
            {
                nextStateSend = Time.time + StateInterval;

                // Copies read this flag to end their Coil once the authority has started sinking.
                bool emerged = phase == Phase.Burst || phase == Phase.Coil;

                WolfNet.SendState(this,
                    bodySr != null && bodySr.flipX,
                    hp != null ? hp.Ratio : 1f,
                    emerged,
                    phase == Phase.Mark);
            }
        }

        // ------------------------------------------------------------------
        private void Think()
        {
            switch (phase)
            {
                case Phase.Lurk:
                    // Stays just behind its owner.
                    MoveShadowTo(ToadFactory.GroundBelow((Vector2)owner.transform.position + new Vector2(-2f, 0f)));

                    if (Time.time >= phaseEnd)
                    {
                        Enter(Phase.Sink, SinkTime);
                        break;
                    }

                    float ambushRange = TigerBuffs.Active(owner) ? TigerBuffs.SerpentAmbushRange : AmbushRange;

                    // For the first SummonSearchTime seconds the search reaches at least 25 units,
                    // so a fresh summon can pick prey farther off than the ambush range.
                    float searchFor = Time.time - summonedAt < SummonSearchTime
                        ? Mathf.Max(SummonSearchRange, ambushRange)
                        : ambushRange;
                    if (FindPrey(searchFor))
                    {
                        Enter(Phase.Mark, MarkTimeout);
                    }
                    break;

                // It slides to its spot while the enemy can still see the
                // shadow, then strikes once in range.
                case Phase.Mark:
                    // Prey is dropped only beyond 30 units of the owner, well past the ambush
                    // range, so prey found at the edge isn't lost at once.
                    if (!PreyValid(30f))
                    {
                        // Lurk's deadline counts from the summon, not from now: 5 s after
                        // summoning it lurks 7 s more. Past 12 s this is negative, and Lurk turns
                        // to Sink on the next update.
                        Enter(Phase.Lurk, LurkTime - (Time.time - summonedAt));
                        break;
                    }

                    Vector2 ahead = ToadFactory.GroundBelow(target.position);
                    MoveShadowTo(ahead);

                    // Strikes no sooner than MarkTime into Mark, and only with the prey at most
                    // MaxReach above the ground under it.
                    bool marked = Time.time - phaseStart >= MarkTime;
                    bool sameGround = target.position.y - ahead.y <= MaxReach;
                    if (marked && sameGround)
                    {
                        Strike(ahead);
                        break;
                    }
                    if (Time.time >= phaseEnd)
                    {
                        // The same deadline as on losing prey, but with at least one more second
                        // of Lurk.
                        Enter(Phase.Lurk, Mathf.Max(1f, LurkTime - (Time.time - summonedAt)));
                    }
                    break;

                case Phase.Burst:
                    if (Time.time >= phaseEnd)
                    {
                        // Coil gets whatever remains of BurstTime + hold from the strike, so the
                        // two together last exactly that long.
                        Enter(Phase.Coil, phaseEndCoil - Time.time);
                    }
                    break;

                case Phase.Coil:
                    // A dummy is dragged up into the coils.
                    if (targetDummy != null)
                    {
                        // A frame-rate independent ease: each frame closes 1 - e^(-12·dt) of the
                        // gap, about 18% at 60 fps.
                        targetDummy.transform.position = Vector2.Lerp(targetDummy.transform.position, CoilPoint(),
                            1f - Mathf.Exp(-12f * Time.deltaTime));
                    }

                    // Lets go when the hold runs out or the prey dies.
                    if (Time.time >= phaseEnd || (targetPlayer != null && targetPlayer.data.dead))
                    {
                        Enter(Phase.Sink, SinkTime);
                    }
                    break;

                case Phase.Sink:
                    if (Time.time >= phaseEnd)
                    {
                        // OnDestroy announces the despawn.
                        Destroy(gameObject);
                    }
                    break;
            }
        }

        // ------------------------------------------------------------------
        // Emerges under the prey. A player's strike is sent to every client;
        // a dummy is struck here.
        private void Strike(Vector2 ground)
        {
            // For example, prey at scale 1.4 is held 2.1 s, plus the extra hold while the owner
            // has TigerBuffs active.
            float hold = HoldTimeFor(targetPlayer) + (TigerBuffs.Active(owner) ? TigerBuffs.SerpentExtraHold : 0f);
            phaseEndCoil = Time.time + BurstTime + hold;

            if (targetPlayer != null)
            {
                WolfNet.SendSerpentStrike(this, targetPlayer, ground, hold);
                // Damage is dealt here on the authority, with MinHealthLeft as the floor.
                ShadowDamage.HitNonLethal(this, targetPlayer, StrikeDamage, Vector2.up, MinHealthLeft);
            }
            else
            {
                BeginStrike(target, ground, hold);
                ShadowDamage.HitDummy(this, targetDummy, StrikeDamage);
            }

            Debug.Log("[Serpent] bursts out of the ground! holding for " + hold.ToString("0.0") + "s");
        }

        /// <summary>
        /// How long the serpent holds its prey, given how big the prey is.
        /// Public so the card can quote it.
        /// </summary>
        public static float HoldTimeFor(Player p)
        {
            // A dummy has no Player, so it is held for BaseHold.
            if (p == null) return BaseHold;

            float size = Mathf.Abs(p.transform.localScale.x);
            // Scale 0.8 gives 1.2, raised to 1.5; scale 2 gives 3, cut to 2.5.
            return Mathf.Clamp(BaseHold * size, BaseHold, MaxHold);
        }

        /// <summary>
        /// Starts the burst at the given ground spot, holding the prey for
        /// the given time once it's out.
        /// </summary>
        public void BeginStrike(Transform prey, Vector2 ground, float hold)
        {
            target = prey;
            strikeSpot = ground;
            // Jumps to the strike spot, keeping z.
            transform.position = new Vector3(ground.x, ground.y, transform.position.z);
            phaseEndCoil = Time.time + BurstTime + hold;
            Enter(Phase.Burst, BurstTime);

            // Facing reads off which side the body came up on.
            if (bodySr != null)
                bodySr.flipX = prey.position.x < ground.x;
        }

        /// <summary>Where the coils hold a dummy: above the strike spot.</summary>
        public Vector2 CoilPoint()
        {
            return strikeSpot + Vector2.up * CoilHeight;
        }

        /// <summary>
        /// The hitbox and bar are on only in Burst and Coil. Entering Lurk forgets the prey, so the
        /// next search starts empty.
        /// </summary>
        private void Enter(Phase p, float duration)
        {
            phase = p;
            phaseStart = Time.time;
            phaseEnd = Time.time + duration;

            bool emerged = p == Phase.Burst || p == Phase.Coil;
            if (box != null) box.enabled = emerged;
            // The bar only shows while it's out of the ground.
            if (hp != null) hp.SetBarVisible(emerged);

            if (p == Phase.Lurk)
                ClearPrey();
        }

        // ------------------------------------------------------------------
        private void MoveShadowTo(Vector2 ground)
        {
            // A frame-rate independent ease that closes about 15% of the gap per frame at 60 fps.
            Vector2 p = Vector2.Lerp(transform.position, ground,
                1f - Mathf.Exp(-10f * Time.deltaTime));
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }

        // Picks the nearest enemy player or dummy within range of the owner.
        private bool FindPrey(float range)
        {
            // Starting at range means only targets strictly nearer than that count. Dummies
            // compete on the same distance, so a nearer dummy beats a player.
            float best = range;
            Vector2 from = owner.transform.position;

            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.teamID != owner.teamID && !p.data.dead)
                {
                    float d = Vector2.Distance(p.transform.position, from);
                    if (d < best)
                    {
                        best = d;
                        target = p.transform;
                        targetPlayer = p;
                        targetDummy = null;
                    }
                }
            }

            foreach (DummyTarget d in DummyTarget.All)
            {
                float dd = Vector2.Distance(d.transform.position, from);
                if (dd < best)
                {
                    best = dd;
                    target = d.transform;
                    targetDummy = d;
                    targetPlayer = null;
                }
            }

            // Relies on target being null on entry, which both the starting state and Enter(Lurk)
            // provide.
            return target != null;
        }

        private bool PreyValid(float range)
        {
            if (target == null) return false;
            if (targetPlayer != null && targetPlayer.data.dead) return false;
            // Distance is measured from the owner, not from the serpent.
            return Vector2.Distance(target.position,
                owner.transform.position) <= range;
        }

        private void ClearPrey()
        {
            target = null;
            targetPlayer = null;
            targetDummy = null;
        }

        // ------------------------------------------------------------------
        private void Animate()
        {
            if (bodySr == null) return;

            float t = Time.time;

            // The puddle is what betrays it while it's hidden, so it's the
            // thing that grows as it prepares to strike.
            float rise = 3f;
            float puddleA = 0.85f;

            if (phase == Phase.Mark)
            {
                rise = 4.5f + Mathf.Sin(t * 14f) * 0.4f;  // shivering
                puddleA = 0.95f;
            }
            else if (phase == Phase.Burst || phase == Phase.Coil)
            {
                rise = 3.6f;
            }
            else if (phase == Phase.Sink)
            {
                // Fades the puddle linearly to nothing over SinkTime.
                puddleA *= Mathf.Clamp01((phaseEnd - t) / SinkTime);
            }

            puddleSr.transform.localScale = new Vector3(rise, rise * 0.3f, 1f);
            puddleSr.color = new Color(phase == Phase.Mark ? 0.18f : 0.06f,
                                       0.04f, 0.12f, puddleA);

            // Out of the ground: 0 hidden, 1 above it. Scaling the sprite
            // down from its top edge makes it look like it's being pulled in.
            float show = 0f;
            if (phase == Phase.Burst) show = Mathf.Clamp01((t - phaseStart) / BurstTime);
            else if (phase == Phase.Coil) show = 1f;
            else if (phase == Phase.Sink && bodySr.enabled) show = Mathf.Clamp01((phaseEnd - t) / SinkTime);

            bodySr.enabled = show > 0.01f;
            bodySr.transform.localScale = new Vector3(1f, show, 1f);
            bodySr.transform.localRotation = Quaternion.Euler(0f, 0f,
                phase == Phase.Coil ? Mathf.Sin(t * 3f) * 3f : 0f);

            // The coils sit at the prey rather than at the strike point.
            bool rearing = phase == Phase.Coil && target != null;
            coilSr.enabled = rearing;
            if (rearing)
            {
                // For small prey the coils never shrink below the sprite's own size.
                float size = Mathf.Max(1f, Mathf.Abs(target.localScale.x));
                coilSr.transform.position = new Vector3(
                    target.position.x, target.position.y - 0.2f,
                    transform.position.z);
                coilSr.transform.localScale = Vector3.one * size
                    * (1f + Mathf.Sin(t * 10f) * 0.03f);
            }
        }

        // ------------------------------------------------------------------
        private void UpdateCopy()
        {
            // A copy that hears nothing for CopyTimeout seconds removes itself.
            if (Time.time - lastNetUpdate > CopyTimeout)
            {
                Destroy(gameObject);
                return;
            }

            // While lurking or marking, follow the authority's position. Once
            // it's up out of the ground the copy times the strike itself, so the
            // hole shows at roughly the same moment on every screen.
            if (phase == Phase.Lurk || phase == Phase.Mark)
            {
                Vector2 p = Vector2.Lerp(transform.position, netPos,
                    1f - Mathf.Exp(-15f * Time.deltaTime));
                transform.position = new Vector3(p.x, p.y, transform.position.z);

                // Only the phase and its start change here. Copies don't time Lurk or Mark, so
                // phaseEnd is left as it was.
                Phase want = netMarking ? Phase.Mark : Phase.Lurk;
                if (want != phase)
                {
                    phase = want;
                    phaseStart = Time.time;
                }
                return;
            }

            // Once out, the copy times the burst itself, and sinks when its
            // hold runs out or the authority says it has gone back under.
            if (phase == Phase.Burst)
            {
                if (Time.time >= phaseEnd)
                    Enter(Phase.Coil, phaseEndCoil - Time.time);
            }
            else if (phase == Phase.Coil)
            {
                if (Time.time >= phaseEnd)
                    Enter(Phase.Sink, SinkTime);
                else if (!netEmerged)
                    Enter(Phase.Sink, SinkTime);
            }
        }

        /// <summary>
        /// Applies replicated state from the authority.
        /// </summary>
        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool emerged, bool marking)
        {
            netPos = pos;
            lastNetUpdate = Time.time;
            netEmerged = emerged;
            netMarking = marking;

            // State can arrive before Start has fetched hp, so it is looked up here too.
            if (hp == null) hp = GetComponent<WolfHealth>();
            if (hp != null) hp.SetFromNetwork(hpRatio, false);
        }

        private void OnDestroy()
        {
            // The coils were unparented, so they aren't destroyed with this object and must be
            // removed here.
            if (coilSr != null) Destroy(coilSr.gameObject);
            UnregisterAndAnnounce();
        }
    }
}
