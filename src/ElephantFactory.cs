/*
 * Builds the Max Elephant and runs its whole life: a fall, a stand, a sink, then waiting until the
 * water ends. Create places the root at ground level and sets the fall height. It registers the
 * minion in WolfNet.Wolves under its id, then adds a disabled trigger hitbox and a hidden health
 * bar. From then on, ElephantBehavior advances through its phases by Time.time. Only the copy
 * whose owner's view is local deals the impact damage, applies the water slow and sends state. The
 * other copies only animate and take flip and health from ApplyNetworkState.
 */
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Builds the Max Elephant. Its feet are placed on the ground, and it
    /// falls from the summoner's height (see <see cref="ElephantBehavior"/>).
    /// </summary>
    public static class ElephantFactory
    {
        public static GameObject Create(Player owner, int id, Vector2 start, float groundY)
        {
            GameObject go = new GameObject("MaxElephant");
            // The root sits on the ground, not at start. The fall is drawn by lifting the body
            // sprite above the root (see Animate), so damage and water always centre on the
            // landing spot.
            go.transform.position = new Vector3(start.x, groundY, 0f);

            ElephantBehavior behavior = go.AddComponent<ElephantBehavior>();
            behavior.owner = owner;
            behavior.netId = id;
            behavior.isAuthority = owner.data.view.IsMine;
            // The height is clamped so a start point below groundY gives a zero-height drop. For
            // example, a start y of 12 over ground at 2 gives dropHeight 10.
            behavior.dropHeight = Mathf.Max(0f, start.y - groundY);
            // Writing to this index overwrites whatever the id held before.
            WolfNet.Wolves[id] = behavior;

            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            // The box is 4.9 wide and 85% of the body height tall. The offset of half the body
            // height lifts it so its middle sits above the feet pivot.
            box.size = new Vector2(4.9f, ElephantSprites.BodyHeight * 0.85f);
            box.offset = new Vector2(0f, ElephantSprites.BodyHeight * 0.5f);
            box.isTrigger = true;
            // The box starts disabled, and Enter turns it on only for the Stand phase.
            box.enabled = false;
            go.layer = ShadowLayers.HitboxLayer;

            WolfHealth hp = go.AddComponent<WolfHealth>();
            hp.owner = owner;
            hp.behavior = behavior;
            hp.SetMaxHealth(ElephantBehavior.MaxHealth);
            hp.SetBarPlacement(3f, ElephantSprites.BodyHeight + 0.5f);
            // The bar stays hidden during the fall, and Enter shows it only while the elephant
            // stands.
            hp.SetBarVisible(false);

            Debug.Log("[Elephant] dropping " + id + " from " + behavior.dropHeight.ToString("F1") + " units for player " + owner.playerID + (behavior.isAuthority ? " (controlled here)" : " (copy)"));
            return go;
        }

        /// <summary>Put the elephant's feet on real ground.</summary>
        public static float GroundYBelow(Vector2 from)
        {
            // The ray is cast 200 units straight down against map geometry only. If nothing is
            // hit, the ground is set MaxFall below. When start equals from, this caps the drop at
            // 40 units, giving a damage of min(100, 15 + 3.5 × 40) = 100.
            if (MapCast.Cast(ShadowLayers.MapMask, from, Vector2.down, 200f, out RaycastHit2D hit))
            {
                return hit.point.y;
            }
            return from.y - ElephantBehavior.MaxFall;
        }
    }

    /// <summary>
    /// Max Elephant.
    ///
    /// THE FALL: it drops from above onto its spot. A shadow on the ground
    /// grows as it falls. The higher the fall, the harder the impact.
    ///
    /// THE LANDING: enemies within the crush radius take the impact damage
    /// and are shoved hard. Enemies a little further out are only shoved.
    /// After that it stands for a moment and then sinks away.
    ///
    /// THE WATER: the impact leaves a pool that slows enemies standing in it
    /// for a few seconds. With the tiger buff the pool lasts longer, is
    /// wider and slows more.
    /// </summary>
    public class ElephantBehavior : ShadowMinion
    {
        public const float SummonCooldown = 18f;
        public const float MaxHealth = 400f;
        public const float BaseDamage = 15f;
        /// <summary>
        /// ImpactDamage is BaseDamage + DamagePerUnit × dropHeight, so the 100 cap is reached at
        /// about 24.3 units of fall.
        /// </summary>
        public const float DamagePerUnit = 3.5f;
        public const float MaxDamage = 100f;
        public const float CrushRadius = 4.5f;
        /// <summary>
        /// Enemies between CrushRadius and this distance from the impact centre are shoved but not
        /// damaged.
        /// </summary>
        public const float KnockRadius = 7f;
        /// <summary>How long the impact water lasts, counted from the landing.</summary>
        public const float WaterTime = 5f;
        public const float StartAbove = 4f;
        public const float MaxFall = 40f;

        /// <summary>
        /// This value is used only for the fall duration, not for any physics body.
        /// </summary>
        private const float Gravity = 70f;
        private const float StandTime = 1.2f;
        private const float SinkTime = 0.5f;
        private const float WaterHalfWidth = 6.5f;
        private const float WaterHeight = 2.5f;
        private const float WaterTick = 0.25f;      // how often the slow is refreshed
        private const float SlowAmount = 0.6f;
        private const int Droplets = 14;
        /// <summary>
        /// The authority sends state at most once per 0.1 seconds.
        /// </summary>
        private const float StateInterval = 0.1f;

        public float dropHeight;

        /// <summary>
        /// Gone has no natural end, so the object is destroyed from Update once the water has also
        /// run out.
        /// </summary>
        private enum Phase { Fall, Stand, Sink, Gone }
        private Phase phase = Phase.Fall;
        private float phaseStart;
        private float phaseEnd;
        private float nextWaterTick;
        private float nextStateSend;

        private SpriteRenderer bodySr;
        private SpriteRenderer shadowSr;
        private SpriteRenderer ringSr;
        private SpriteRenderer waterSr;
        private SpriteRenderer waterEdgeSr;
        private BoxCollider2D box;
        private WolfHealth hp;

        // Water settings; the tiger buff raises them on landing
        private float waterTime = WaterTime;
        private float waterHalfWidth = WaterHalfWidth;
        private float slowAmount = SlowAmount;
        /// <summary>
        /// A value of -1 means the elephant has not landed yet. That gates the water slow, the
        /// ring, the pool and the droplets.
        /// </summary>
        private float landTime = -1f;

        private readonly SpriteRenderer[] drops = new SpriteRenderer[Droplets];
        private readonly Vector2[] dropVel = new Vector2[Droplets];

        private float FallTime
        {
            // The fall time comes from h = ½gt², so t = √(2h/g). For h = 35, t = √1 = 1 s. The
            // 0.25 s floor keeps a zero-height drop from landing instantly.
            get { return Mathf.Max(0.25f, Mathf.Sqrt(2f * dropHeight / Gravity)); }
        }

        /// <summary>Damage at the moment of landing. It grows with the fall height, up to MaxDamage.</summary>
        public float ImpactDamage
        {
            // For example, a 10-unit fall gives 15 + 35 = 50 damage.
            get { return Mathf.Min(MaxDamage, BaseDamage + DamagePerUnit * dropHeight); }
        }

        private void Start()
        {
            box = GetComponent<BoxCollider2D>();
            hp = GetComponent<WolfHealth>();
            // The sorting orders layer the sprites from back to front: water edge (7), water and
            // shadow (8), ring (9), body (10), then droplets (12).
            waterEdgeSr = Part("WaterEdge", ElephantSprites.Disc(), 7, new Color(0.3f, 0.55f, 1f, 0f));
            waterSr = Part("Water", ElephantSprites.Disc(), 8, new Color(0.55f, 0.8f, 1f, 0f));
            shadowSr = Part("Shadow", ElephantSprites.Disc(), 8, new Color(0.05f, 0.03f, 0.09f, 0.85f));
            ringSr = Part("Shockwave", ElephantSprites.Disc(), 9, new Color(0.7f, 0.85f, 1f, 0f));
            bodySr = Part("Body", ElephantSprites.Get(ElephantSprites.Idle), 10, Color.white);
            bodySr.flipX = owner.transform.localScale.x < 0f;

            for (int i = 0; i < Droplets; i++)
            {
                drops[i] = Part("Drop", ElephantSprites.Disc(), 12, new Color(0.75f, 0.92f, 1f, 0f));
            }

            // This runs after box and hp are cached, so entering Fall actually disables the hitbox
            // and hides the bar.
            Enter(Phase.Fall, FallTime);

            if (box != null)
            {
                foreach (Player p in PlayerManager.instance.players)
                {
                    foreach (Collider2D c in p.GetComponentsInChildren<Collider2D>())
                    {
                        // The trigger ignores every collider under each player present at this
                        // moment.
                        Physics2D.IgnoreCollision(box, c);
                    }
                }
            }
        }

        private SpriteRenderer Part(string name, Sprite sprite, int order, Color color)
        {
            GameObject g = new GameObject(name);
            // Each part is parented in local space, so it moves with the root and is destroyed
            // with it.
            g.transform.SetParent(transform, false);
            SpriteRenderer sr = g.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = order;
            sr.color = color;
            return sr;
        }

        private void Update()
        {
            if (owner == null)
            {
                // If the owner is gone, the minion is removed at once; OnDestroy still unregisters
                // it.
                Object.Destroy(gameObject);
                return;
            }

            // At most one phase change happens per frame. Enter(Stand) runs before Land, so the
            // hitbox and bar are already live when the impact is applied.
            if (Time.time >= phaseEnd)
            {
                if (phase == Phase.Fall)
                {
                    Enter(Phase.Stand, StandTime);
                    Land();
                }
                else if (phase == Phase.Stand)
                {
                    Enter(Phase.Sink, SinkTime);
                }
                else if (phase == Phase.Sink)
                {
                    Enter(Phase.Gone, 999f);
                }
            }

            // Removal waits for both the sink to finish and the water to end. With the defaults,
            // Gone starts 1.7 s after landing, but the object lives until 5 s.
            if (landTime >= 0f && Time.time - landTime >= waterTime && phase == Phase.Gone)
            {
                Object.Destroy(gameObject);
                return;
            }

            // nextWaterTick starts at 0, so the first slow fires on the landing frame itself.
            // After that it fires every 0.25 s for as long as the water lasts.
            if (isAuthority && landTime >= 0f && Time.time - landTime < waterTime && Time.time >= nextWaterTick)
            {
                nextWaterTick = Time.time + WaterTick;
                SlowInWater();
            }
            Animate();
            if (isAuthority && Time.time >= nextStateSend)
            {
                nextStateSend = Time.time + StateInterval;
                // This copy's ApplyNetworkState ignores the two trailing flags.
                WolfNet.SendState(this, bodySr.flipX, hp != null ? hp.Ratio : 1f, false, false);
            }
        }

        private void Enter(Phase p, float duration)
        {
            phase = p;
            phaseStart = Time.time;
            phaseEnd = Time.time + duration;
            // The hitbox and the bar exist only while it stands
            bool standing = (p == Phase.Stand);
            if (box != null)
            {
                box.enabled = standing;
            }
            if (hp != null)
            {
                hp.SetBarVisible(standing);
            }
        }

        /// <summary>The impact: crush everyone close under it, shove everyone off, start the water.</summary>
        private void Land()
        {
            // landTime is set before the authority check, so remote copies also play the splash,
            // pool and droplets.
            landTime = Time.time;
            // Tiger buff: longer, wider and stronger water
            if (TigerBuffs.Active(owner))
            {
                // The tiger buff is checked once, at landing. Its values replace the defaults for
                // the rest of this elephant's life.
                waterTime = TigerBuffs.ElephantWaterTime;
                waterHalfWidth = TigerBuffs.ElephantWaterHalfWidth;
                slowAmount = TigerBuffs.ElephantSlow;
            }
            for (int i = 0; i < Droplets; i++)
            {
                // The droplets fan from 15° to 165°: i = 0 gets about 20.4° and i = 13 about
                // 159.6°. The speed term 8 + (i·7 % 5) varies between 8 and 12, for example 8, 10,
                // 12, 9, 11 for the first five.
                float ang = Mathf.Lerp(15f, 165f, (i + 0.5f) / Droplets) * Mathf.Deg2Rad;
                dropVel[i] = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (8f + (i * 7 % 5));
                drops[i].transform.localPosition = new Vector3(0f, 0.5f, 0f);
            }

            Debug.Log("[Elephant] lands after a " + dropHeight.ToString("F1") + " unit fall: " + ImpactDamage.ToString("F0") + " damage");

            // Copies stop here, so damage and shoves come only from the owner's machine.
            if (!isAuthority) return;
            Vector2 center = (Vector2)transform.position + Vector2.up * 1.5f;
            float dmg = ImpactDamage;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.teamID == owner.teamID || p.data.dead)
                {
                    continue;
                }
                Vector2 d = (Vector2)p.transform.position - center;
                float dist = d.magnitude;
                if (dist > KnockRadius)
                {
                    continue;
                }
                // The shove direction follows the target's horizontal side. A target within 0.2
                // units of centre gets a random side instead of a zero horizontal push.
                float side = (Mathf.Abs(d.x) < 0.2f) ? (Random.value < 0.5f ? -1f : 1f) : Mathf.Sign(d.x);
                if (dist <= CrushRadius)
                {
                    ShadowDamage.Hit(this, p, dmg, Vector2.up);
                    // Crushed enemies also get a stronger, higher shove (14, 16) than the
                    // knock-only ring (12, 8).
                    WolfNet.SendPush(p, new Vector2(side * 14f, 16f), 0.18f);
                }
                else
                {
                    // Outside the crush radius: only a shove
                    WolfNet.SendPush(p, new Vector2(side * 12f, 8f), 0.15f);
                }
            }

            // Dummies inside the crush radius take the impact damage but are never shoved.
            foreach (DummyTarget dummy in DummyTarget.All)
            {
                if (Vector2.Distance(dummy.transform.position, center) <= CrushRadius)
                {
                    ShadowDamage.HitDummy(this, dummy, dmg);
                }
            }
        }

        private void SlowInWater()
        {
            Vector2 pos = transform.position;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.teamID == owner.teamID || p.data.dead)
                {
                    continue;
                }
                Vector2 pp = p.transform.position;
                // The water zone is a box, not a circle: |dx| ≤ 6.5 by default, and y from 1 below
                // the feet to 2.5 above. A player 5 across and 1 up is slowed, while one 3 up is
                // not.
                if (Mathf.Abs(pp.x - pos.x) <= waterHalfWidth && pp.y >= pos.y - 1f && pp.y <= pos.y + WaterHeight)
                {
                    WolfNet.SendSlow(p, slowAmount);
                }
            }
        }

        /// <summary>The fall, the landing squash, the sink, and the impact water and droplets.</summary>
        private void Animate()
        {
            float now = Time.time;
            // prog runs from 0 to 1 across the current phase. The 0.001 floor prevents division by
            // zero.
            float prog = Mathf.Clamp01((now - phaseStart) / Mathf.Max(phaseEnd - phaseStart, 0.001f));

            // The shadow on the ground grows as it falls and shrinks as it sinks
            float shadow = (phase == Phase.Fall) ? Mathf.Lerp(2f, ElephantSprites.Width, prog)
                         : (phase == Phase.Stand) ? ElephantSprites.Width
                         : (phase == Phase.Sink) ? ElephantSprites.Width * (1f - prog)
                         : 0f;
            shadowSr.transform.localScale = new Vector3(shadow, shadow * 0.22f, 1f);
            shadowSr.transform.localPosition = new Vector3(0f, 0.05f, 0f);

            float height = 0f;
            float squash = 1f;
            if (phase == Phase.Fall)
            {
                // h(1 − prog²) speeds up like a real fall. At half the fall time, the body is
                // still at 0.75h.
                height = dropHeight * (1f - prog * prog);
            }
            else if (phase == Phase.Stand)
            {
                float stateTime = Time.time - phaseStart;
                // In the first 0.2 s of standing, the body dips to 0.86 height at 0.1 s and then
                // recovers.
                squash = stateTime < 0.2f ? 1f - 0.14f * Mathf.Sin(stateTime / 0.2f * Mathf.PI) : 1f;
            }
            else if (phase == Phase.Sink)
            {
                squash = 1f - prog;
            }
            else
            {
                squash = 0f;
            }
            // The body is hidden once squash falls to 0.02 or below, which is always the case in
            // Gone.
            bodySr.enabled = squash > 0.02f;
            bodySr.transform.localPosition = new Vector3(0f, height, 0f);
            // Squashing widens the body a little
            bodySr.transform.localScale = new Vector3(1f + (1f - squash) * 0.3f, squash, 1f);

            // The splash: a ring and a water pool that swell, then recede
            float t = landTime >= 0f ? now - landTime : -1f;
            if (t >= 0f && t < 0.45f)
            {
                float g = t / 0.45f;
                // The ring reaches 14 × 3.5 units after 0.45 s while its alpha fades from 0.6 to
                // 0.
                ringSr.transform.localScale = new Vector3(ElephantSprites.Width * 2f * g, 3.5f * g, 1f);
                ringSr.color = new Color(0.7f, 0.85f, 1f, 0.6f * (1f - g));
            }
            else
            {
                ringSr.color = new Color(0f, 0f, 0f, 0f);
            }

            if (t >= 0f && t < waterTime)
            {
                float grow = Mathf.Clamp01(t / 0.35f);
                // For example, with waterTime 5 at t = 4.6, fade is 0.5.
                float fade = Mathf.Clamp01((waterTime - t) / 0.8f);  // fades out over the last 0.8s
                // The default full width of 13 units matches the ±6.5 used by SlowInWater.
                float width = waterHalfWidth * 2f * grow;
                float wave = 1f + Mathf.Sin(now * 6f) * 0.03f;  // small surface shimmer
                waterEdgeSr.transform.localScale = new Vector3(width * 1.05f * wave, 1.6f, 1f);
                waterEdgeSr.transform.localPosition = new Vector3(0f, 0.25f, 0f);
                waterEdgeSr.color = new Color(0.3f, 0.55f, 1f, 0.5f * fade);
                waterSr.transform.localScale = new Vector3(width * wave, 1.1f, 1f);
                waterSr.transform.localPosition = new Vector3(0f, 0.3f, 0f);
                waterSr.color = new Color(0.6f, 0.85f, 1f, 0.55f * fade);
            }
            else
            {
                waterSr.color = new Color(0f, 0f, 0f, 0f);
                waterEdgeSr.color = new Color(0f, 0f, 0f, 0f);
            }

            for (int i = 0; i < Droplets; i++)
            {
                if (t < 0f || t > 0.9f)
                {
                    drops[i].color = new Color(0f, 0f, 0f, 0f);
                }
                else
                {
                    // Each droplet falls under a gravity of 30 units/s² and is shown only for the
                    // first 0.9 s. Land resets their positions.
                    dropVel[i] += Vector2.down * 30f * Time.deltaTime;
                    drops[i].transform.localPosition += (Vector3)(dropVel[i] * Time.deltaTime);
                    drops[i].transform.localScale = Vector3.one * 0.45f;
                    drops[i].color = new Color(0.75f, 0.92f, 1f, 0.9f * (1f - (t / 0.9f)));
                }
            }
        }

        /// <summary>
        /// Copies take only flip and health from here; the position argument is unused in this
        /// method.
        /// </summary>
        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool unusedA, bool unusedB)
        {
            if (bodySr != null)
            {
                bodySr.flipX = flip;
            }
            if (hp == null)
            {
                // hp may still be null if state arrives before Start has run, so it is fetched
                // here.
                hp = GetComponent<WolfHealth>();
            }
            if (hp != null)
            {
                hp.SetFromNetwork(hpRatio, false);
            }
        }

        private void OnDestroy()
        {
            // OnDestroy runs for every destroy path, owner loss and water end alike, so
            // unregistering happens exactly here.
            UnregisterAndAnnounce();
        }
    }
}
