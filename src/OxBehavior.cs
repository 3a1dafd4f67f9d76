using System.Collections.Generic;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// The Ox: charges in the direction it was cast (ray-cast against the
    /// map every frame — no wall, floor or ceiling can be passed through), gaining
    /// speed, and stops dead when it crashes. Damage and the push it gives out
    /// scale with how far it has run, as does its dust trail.
    /// </summary>
    public class OxBehavior : ShadowMinion
    {
        public const float SummonCooldown = 12f;
        public const float MaxHealth = 300f;
        public const float MinDamage = 15f;
        public const float MaxDamage = 70f;
        /// <summary>distance at which the charge counts as fully powered up</summary>
        public const float FullPowerDistance = 30f;

        private const float WindUpTime = 0.45f;
        /// <summary>
        /// Speed starts at 9 and gains 10 per second, reaching 34 after 2.5 s. Distance run is 9t +
        /// 5t², so FullPowerDistance (30) is reached about 1.7 s into the charge.
        /// </summary>
        private const float StartSpeed = 9f;
        private const float TopSpeed = 34f;
        private const float Acceleration = 10f;
        /// <summary>safety cap; at top speed this is well over FullPowerDistance</summary>
        private const float MaxChargeTime = 4.5f;
        private const float Gravity = 45f;
        /// <summary>tallest ledge the Ox steps up without slowing (steeper = cliffs)</summary>
        private const float StepHeight = 1.2f;
        private const float FallLimit = 30f;
        /// <summary>how far ahead of the horns the collision box reaches</summary>
        private const float HitReach = 1.2f;
        private const float EndTime = 0.45f;
        private const float StateInterval = 0.1f;
        private const float CopyTimeout = 3f;
        private const int Afterimages = 4;

        /// <summary>
        /// Phases only move forward, WindUp to Charge to End, after which the object is destroyed.
        /// </summary>
        private enum Phase { WindUp, Charge, End }
        private Phase phase;
        private float phaseStart;

        private SpriteRenderer bodySr;
        private SpriteRenderer dustSr;
        private readonly SpriteRenderer[] ghosts = new SpriteRenderer[Afterimages];
        private readonly Vector2[] trail = new Vector2[12];
        /// <summary>
        /// Players and dummies already gored this charge. Each is hit at most once, and homing
        /// skips them.
        /// </summary>
        private readonly HashSet<int> hitPlayers = new HashSet<int>();
        private readonly HashSet<DummyTarget> hitDummies = new HashSet<DummyTarget>();
        private WolfHealth hp;
        private int mapMask;

        private float speed;
        /// <summary>absolute horizontal distance covered so far this charge</summary>
        private float distance;
        /// <summary>
        /// Exactly 0 while standing on ground, which Home requires before it allows a hop.
        /// </summary>
        private float vy;
        /// <summary>
        /// Height at spawn. Falling FallLimit below it ends the charge.
        /// </summary>
        private float startY;
        private bool crashed;

        /// <summary>
        /// Starts at 0, so the authority sends its first state on its first frame.
        /// </summary>
        private float nextStateSend;
        /// <summary>
        /// A charging copy with no state packet for CopyTimeout seconds removes itself.
        /// </summary>
        private float lastNetUpdate;
        private Vector2 netPos;

        /// <summary>-1 = running left, 1 = running right</summary>
        private int Dir { get { return variant >= 0 ? 1 : -1; } }

        /// <summary>0..1 scaling of every effect by the distance run so far</summary>
        public float Power { get { return Mathf.Clamp01(distance / FullPowerDistance); } }

        private void Start()
        {
            hp = GetComponent<WolfHealth>();
            // Every map ray-cast of this charge uses this mask.
            mapMask = WolfBehavior.MapMask(owner);
            startY = transform.position.y;
            netPos = transform.position;
            lastNetUpdate = Time.time;
            phaseStart = Time.time;
            speed = StartSpeed;
            // Afterimages draw at order 9, under the body at 10. The dust disc at 11 draws over
            // the body.
            for (int i = 0; i < Afterimages; i++)
                ghosts[i] = Part("Afterimage", OxSprites.Get(OxSprites.Run), 9, new Color(0.6f, 0.45f, 1f, 0f));
            dustSr = Part("Dust", ElephantSprites.Disc(), 11, new Color(0.6f, 0.5f, 0.8f, 0f));
            bodySr = Part("Body", OxSprites.Get(OxSprites.Stand), 10, Color.white);
            // The trail starts filled with the spawn point, so early afterimages don't appear at
            // the world origin.
            for (int i = 0; i < trail.Length; i++)
                trail[i] = transform.position;

            // pass straight through the owner and everyone else
            // (per-collider, so the platform the owner is standing on never
            // becomes an invisible wall at head height)
            BoxCollider2D box = GetComponent<BoxCollider2D>();
            // Collisions are ignored only against players present now. Without a BoxCollider2D
            // nothing is ignored.
            if (box != null)
                foreach (Player p in PlayerManager.instance.players)
                    foreach (Collider2D col in p.GetComponentsInChildren<Collider2D>())
                        Physics2D.IgnoreCollision(box, col);
        }

        private SpriteRenderer Part(string name, Sprite sprite, int order, Color color)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(transform, false);
            SpriteRenderer sr = part.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = order;
            sr.color = color;
            // Facing is set here at creation. Animate re-applies it to the body and afterimages
            // each frame, because homing can turn the Ox around.
            sr.flipX = Dir < 0;
            return sr;
        }

        private void Update()
        {
            // In any phase, the Ox goes away with its owner.
            if (owner == null || owner.data.dead) { Destroy(gameObject); return; }

            // Time spent in the current phase. Enter resets phaseStart.
            float t = Time.time - phaseStart;
            switch (phase)
            {
                case Phase.WindUp:
                    if (t >= WindUpTime) Enter(Phase.Charge);
                    break;

                case Phase.Charge:
                    // Only the authority moves, hits and times out the charge. A copy ends through
                    // ApplyNetworkState or the timeout below.
                    if (isAuthority)
                    {
                        Run();
                        HitEnemies();
                        if (t >= MaxChargeTime) Enter(Phase.End);
                    }
                    else FollowNetwork();
                    break;

                case Phase.End:
                    if (t >= EndTime) { Destroy(gameObject); return; }
                    break;
            }

            // Only a charging copy is removed this way. End removes itself after EndTime.
            if (!isAuthority && Time.time - lastNetUpdate > CopyTimeout && phase == Phase.Charge)
            { Destroy(gameObject); return; }

            Animate();

            // At most one packet per StateInterval (ten a second), carrying facing, health ratio
            // and phase flags. Without a WolfHealth the ratio is sent as 1.
            if (isAuthority && Time.time >= nextStateSend)
            {
                nextStateSend = Time.time + StateInterval;
                WolfNet.SendState(this, Dir < 0, hp != null ? hp.Ratio : 1f,
                    phase == Phase.Charge, phase == Phase.End);
            }
        }

        private void Enter(Phase p)
        {
            phase = p;
            phaseStart = Time.time;
            if (p == Phase.End)
                Debug.Log("[Ox] charge over after " + distance.ToString("F1") + " units"
                    + (crashed ? " (slammed into a wall)" : ""));
        }

        /// <summary>One authority-frame of running: acceleration, wall and ground collision.</summary>
        private void Run()
        {
            speed = Mathf.Min(TopSpeed, speed + Acceleration * Time.deltaTime);

            Vector2 pos = transform.position;
            // With Tiger's Domain active the charge curves toward the nearest
            // enemy.
            if (TigerBuffs.Active(owner))
                Home(pos);

            // Computed after Home, which may flip Dir and cut speed, so this frame's step and
            // casts use the new values.
            float step = speed * Time.deltaTime;
            // Two forward casts, at 0.55 of the body height and at 1.4 above the feet, so both a
            // low wall and an overhang at horn height stop the charge. Each reaches edge (2.2)
            // plus this frame's step.
            float half = OxSprites.BodyHeight * 0.55f;
            float edge = 2.2f;
            RaycastHit2D hit;
            Vector2 chestStart = pos + Vector2.up * half;
            Vector2 hornStart = pos + Vector2.up * (2f - 0.6f);
            if (MapCast.Cast(mapMask, chestStart, new Vector2(Dir, 0f), edge + step, out hit)
                || MapCast.Cast(mapMask, hornStart, new Vector2(Dir, 0f), edge + step, out hit))
            {
                // Moves up to where the wall is exactly edge ahead, never backward. With a hit at
                // 2.4 the Ox moves 0.2 and stops.
                pos.x += Dir * Mathf.Max(0f, hit.distance - edge);
                transform.position = pos;
                crashed = true;
                Enter(Phase.End);
                return;
            }

            // Only horizontal travel counts. A wall hit returns before this frame's step is added.
            pos.x += Dir * step;
            distance += step;

            RaycastHit2D ground;
            // The cast starts StepHeight above the feet and reaches this frame's fall plus a
            // margin below them. Ledges up to 1.2 high are stepped onto, and ground passed in a
            // fast fall is still caught. While rising (vy > 0) no snapping happens, so a hop isn't
            // pulled back down.
            if (MapCast.Cast(mapMask, pos + Vector2.up * StepHeight,
                    Vector2.down, StepHeight
                        + Mathf.Max(0.1f, -vy * Time.deltaTime) + 0.05f, out ground)
                && vy <= 0f)
            {
                pos.y = ground.point.y;
                vy = 0f;
            }
            else
            {
                vy -= Gravity * Time.deltaTime;
                pos.y += vy * Time.deltaTime;
            }

            transform.position = pos;
            // A fall of 30 below the spawn height ends the charge.
            if (pos.y < startY - FallLimit) Enter(Phase.End); // fell into a pit
        }

        /// <summary>
        /// Ox's Tiger's Domain: the charge turns toward the nearest enemy not yet
        /// hit, losing some speed when it has to turn around, and hops up toward
        /// a target standing on a platform.
        /// </summary>
        private void Home(Vector2 pos)
        {
            Transform target = null;
            // Starting best at the homing range ignores anything farther away.
            float best = TigerBuffs.OxHomingRange;
            foreach (Player p in PlayerManager.instance.players)
                if (p.teamID != owner.teamID && !p.data.dead && !hitPlayers.Contains(p.playerID))
                {
                    float d = Vector2.Distance(p.transform.position, pos);
                    if (d < best) { best = d; target = p.transform; }
                }
            foreach (DummyTarget dummy in DummyTarget.All)
                if (!hitDummies.Contains(dummy))
                {
                    float d = Vector2.Distance(dummy.transform.position, pos);
                    if (d < best) { best = d; target = dummy.transform; }
                }
            if (target == null) return;

            float dx = target.position.x - pos.x;
            // Turns only for a target more than 1.5 units behind, so one straight above or below
            // doesn't flip the Ox every frame. Turning costs 30% speed, never below StartSpeed: 34
            // drops to 23.8.
            if (Mathf.Abs(dx) > 1.5f && Mathf.Sign(dx) != Dir)
            {
                variant = -Dir;
                speed = Mathf.Max(StartSpeed, speed * 0.7f);
            }

            float dy = target.position.y - pos.y;
            // hop toward a target on a platform (only while still on the ground)
            if (vy == 0f && dy > 2f && Mathf.Abs(dx) < 10f)
                vy = Mathf.Sqrt(2f * Gravity * Mathf.Min(dy + 1f, 9f));
        }

        /// <summary>
        /// Gore contact: every enemy inside the box ahead of the horns is hit
        /// once per charge and flung along the run.
        /// </summary>
        private void HitEnemies()
        {
            // The box is centred on the chest with half-width 3.4, so it reaches as far behind as
            // ahead.
            Vector2 chest = (Vector2)transform.position + Vector2.up * (OxSprites.BodyHeight * 0.5f);
            Vector2 reach = new Vector2(3.4f,
                OxSprites.BodyHeight * 0.5f + 1.2f);
            float power = Power;
            // At half power (15 units run) damage is 42.5 and push is (±23, 11).
            float damage = Mathf.Lerp(MinDamage, MaxDamage, power);
            // pushed along the direction of the run
            Vector2 push = new Vector2(Dir * Mathf.Lerp(12f, 34f, power),
                Mathf.Lerp(7f, 15f, power));

            foreach (Player p in PlayerManager.instance.players)
            {
                // Teammates, the dead and players already gored are skipped. Dummies below have no
                // team check.
                if (p.teamID == owner.teamID || p.data.dead || hitPlayers.Contains(p.playerID)) continue;
                Vector2 off = (Vector2)p.transform.position - chest;
                if (Mathf.Abs(off.x) > reach.x || Mathf.Abs(off.y) > reach.y) continue;

                // Recorded before damage, so a player still in the box next frame isn't hit again.
                hitPlayers.Add(p.playerID);
                float dealt = ShadowDamage.Hit(this, p, damage,
                    new Vector2(Dir, 0.3f));

                WolfNet.SendPush(p, push, 0.2f);

                Debug.Log("[Ox] gored player " + p.playerID + " for " + dealt.ToString("F0")
                    + " (power " + (power * 100f).ToString("F0") + "%)");
            }

            foreach (DummyTarget dummy in DummyTarget.All)
            {
                if (hitDummies.Contains(dummy)) continue;
                Vector2 off = (Vector2)dummy.transform.position - chest;
                if (Mathf.Abs(off.x) > reach.x || Mathf.Abs(off.y) > reach.y) continue;
                hitDummies.Add(dummy);
                ShadowDamage.HitDummy(this, dummy, damage);
                // Dummies are moved directly: 1 unit at no power up to 4 at full, plus 0.5 up.
                dummy.transform.position += new Vector3(Dir * Mathf.Lerp(1f, 4f, power), 0.5f, 0f);
            }
        }

        /// <summary>
        /// Remote copy: no collision or damage of its own — just follows the
        /// networked position and lets Update draw it.
        /// </summary>
        private void FollowNetwork()
        {
            Vector2 pos = transform.position;
            float prevX = pos.x;
            // Keep gaining speed and pushing the mirrored target forward the
            // same way the authority does, so the copy's power keeps
            // scaling and the two visibly line up instead of racing.
            speed = Mathf.Min(TopSpeed, speed + Acceleration * Time.deltaTime);
            // netPos is extrapolated at the copy's own speed between packets. Each packet resets
            // it to the authority's position.
            netPos.x += Dir * speed * Time.deltaTime;
            // 1 - exp(-12·dt) keeps catch-up frame-rate independent. At 60 fps it closes about 18%
            // of the gap per frame.
            pos = Vector2.Lerp(pos, netPos, 1f - Mathf.Exp(-12f * Time.deltaTime));
            // an extrapolated target into a wall must never let a copy tunnel
            // through it (Vector2.Lerp alone only ever *approaches* the target)
            if (Vector2.Distance(pos, netPos) > 6f) pos = netPos;
            // The copy counts distance from its own drawn motion, so Power and the visuals rise on
            // its side too.
            distance += Mathf.Abs(pos.x - prevX);
            transform.position = pos;
        }

        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool charging, bool ended)
        {
            // Any packet keeps the copy alive past CopyTimeout.
            lastNetUpdate = Time.time;
            netPos = pos;
            variant = flip ? -1 : 1;
            // The phase only advances here. A charging flag never pulls a copy back from End.
            if (phase == Phase.WindUp && charging) Enter(Phase.Charge);
            // On the end flag the copy snaps to the authority's final position.
            if (ended && phase != Phase.End) { transform.position = pos; Enter(Phase.End); }
            // A packet may arrive before Start has looked up the health component.
            if (hp == null) hp = GetComponent<WolfHealth>();
            if (hp != null) hp.SetFromNetwork(hpRatio, false);
        }

        /// <summary>
        /// Wind-up: silhouette quivers. Charge: galloping body, afterimages and
        /// ground dust trailing behind. End: the body settles, shuddering and
        /// throwing up a dust cloud ahead of it after a crash.
        /// </summary>
        private void Animate()
        {
            float now = Time.time;
            float t = now - phaseStart;
            float power = Power;

            bodySr.flipX = Dir < 0;
            foreach (SpriteRenderer ghost in ghosts) ghost.flipX = Dir < 0;

            // One entry per frame, so afterimages sit closer together at higher frame rates.
            for (int i = trail.Length - 1; i > 0; i--) trail[i] = trail[i - 1];
            trail[0] = transform.position;

            Vector3 bodyOffset = Vector3.zero;
            Vector3 bodyScale = Vector3.one;
            switch (phase)
            {
                case Phase.WindUp:
                    bodySr.sprite = OxSprites.Get(OxSprites.Stand);
                    bodyOffset = new Vector3(Mathf.Sin(t * 40f) * 0.06f, 0f, 0f);
                    bodyScale = new Vector3(1f, 1f - 0.05f * Mathf.Abs(Mathf.Sin(t * 20f)), 1f);
                    break;

                case Phase.Charge:
                    float gait = Mathf.Lerp(6f, 14f, power);
                    // gait (6 to 14 cycles a second) swaps the Run and Stand sprites every half
                    // cycle.
                    bool stride = Mathf.Repeat(now * gait, 1f) < 0.5f;
                    bodySr.sprite = OxSprites.Get(stride ? OxSprites.Run : OxSprites.Stand);
                    bodyOffset = new Vector3(0f,
                        Mathf.Abs(Mathf.Sin(now * gait * Mathf.PI)) * 0.15f, 0f);
                    bodyScale = new Vector3(1f + power * 0.08f, 1f - power * 0.04f, 1f);
                    break;

                case Phase.End:
                    float settle = Mathf.Clamp01(t / EndTime);
                    float shudder = crashed ? Mathf.Sin(t * 60f) * 0.15f * (1f - settle) : 0f;
                    bodySr.sprite = OxSprites.Get(OxSprites.Stand);
                    bodyOffset = new Vector3(shudder, 0f, 0f);
                    // Height shrinks to 0 over EndTime, the same time after which Update destroys
                    // the Ox.
                    bodyScale = new Vector3(1f, 1f - settle, 1f);
                    break;
            }

            bodySr.transform.localPosition = bodyOffset;
            bodySr.transform.localScale = bodyScale;

            float colorPower = phase == Phase.Charge ? power : 0f;
            bodySr.color = Color.Lerp(Color.white, new Color(1f, 0.82f, 1f), colorPower);

            // Afterimages, freshest first; only drawn while actually charging.
            for (int i = 0; i < Afterimages; i++)
            {
                // Samples trail[2], [5], [8] and [11]. Min keeps the index inside the 12 entries.
                Vector2 sample = trail[Mathf.Min(trail.Length - 1, (i + 1) * 3 - 1)];
                ghosts[i].transform.position = new Vector3(sample.x, sample.y, transform.position.z);
                // At full power opacity runs 0.45, 0.34, 0.23, 0.11 from freshest to oldest.
                float alpha = phase == Phase.Charge ? power * 0.45f * (1f - i / (float)Afterimages) : 0f;
                ghosts[i].color = new Color(0.6f, 0.45f, 1f, alpha);
            }

            // Dust: streams behind a powering charge or hangs as the crash cloud.
            float dustAlpha = phase == Phase.Charge ? 0.25f + 0.35f * power
                : (phase == Phase.End && crashed ? 0.7f * (1f - t / EndTime) : 0f);
            // The crash cloud widens from 4 at 8 units a second. Otherwise the dust flickers
            // around 2.2 wide. An end without a crash shows no dust.
            float dustWidth = phase == Phase.End && crashed
                ? 4f + t * 8f
                : 2.2f + Mathf.Sin(now * 30f) * 0.3f;
            // Dust trails behind while running and sits ahead after stopping.
            dustSr.transform.localPosition =
                new Vector3(phase == Phase.End ? Dir * OxSprites.Width * 0.4f : -Dir * OxSprites.Width * 0.35f, 0.2f, 0f);
            dustSr.transform.localScale = new Vector3(dustWidth, dustWidth * 0.4f, 1f);
            dustSr.color = new Color(0.6f, 0.5f, 0.8f, dustAlpha);
        }

        private void OnDestroy() { UnregisterAndAnnounce(); }
    }
}
