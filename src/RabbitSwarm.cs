using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Rabbit Escape: a swarm of small rabbits bursts out around the caster,
    /// hops around them for a few seconds as a smoke screen, and shoves any
    /// enemy that runs into it back the way it came, dealing a little damage.
    ///
    /// Every client simulates the swarm's movement itself from a seed shared
    /// through the network id; only the authority applies the contact hits.
    /// </summary>
    public class RabbitSwarm : ShadowMinion
    {
        public const float SummonCooldown = 14f;
        /// <summary>How long the swarm lasts before it disappears.</summary>
        public const float Duration = 6f;
        public const int RabbitCount = 45;
        /// <summary>Damage dealt per rabbit-contact hit on an enemy. Small on its
        /// own -- the swarm's whole point is the shove-back, not the damage.</summary>
        public const float ContactDamage = 3f;

        /// <summary>Region the rabbits fan out through while hopping (world units).</summary>
        private const float SwarmRadius = 4.5f;
        /// <summary>Initial burst from the casting point before settling.</summary>
        private const float BurstTime = 0.35f;
        /// <summary>Final scatter and fade right before the swarm ends.</summary>
        private const float ScatterTime = 0.5f;
        /// <summary>Rate at which the swarm's centre follows the owner.</summary>
        private const float Follow = 6f;
        private const float HopHeight = 0.55f;
        private const float ContactRadius = 0.75f;
        private const float HitCooldown = 0.3f;
        private const float PushSpeed = 15f;
        private const int HazeCount = 6;

        private Rabbit[] rabbits;
        private SpriteRenderer[] haze;
        private Vector2 center;
        private float startTime;
        private float[] nextHit;
        private float nextDummyHit;

        private void Start()
        {
            startTime = Time.time;
            center = owner.transform.position;
            // Hit cooldowns are kept only for player ids 0 to 63.
            nextHit = new float[64];

            // seeded by the network id so every client builds the same swarm
            System.Random rand = new System.Random(netId);

            float R() { return (float)rand.NextDouble(); }

            haze = new SpriteRenderer[HazeCount];
            for (int i = 0; i < HazeCount; i++)
                haze[i] = Part("Haze", ElephantSprites.Disc(), 55,
                    new Color(0.16f, 0.1f, 0.26f, 0f));

            rabbits = new Rabbit[RabbitCount];
            for (int i = 0; i < RabbitCount; i++)
            {
                rabbits[i] = new Rabbit
                {
                    sr = Part("Rabbit", RabbitSprites.Get(), 60 + i % 20, Color.white),
                    angle = R() * Mathf.PI * 2f,
                    angleSpeed = (0.6f + R() * 1.2f) * (R() < 0.5f ? -1f : 1f),
                    radius = Mathf.Sqrt(0.08f + R() * 0.92f),
                    hopRate = 4f + R() * 3f,
                    hopPhase = R() * Mathf.PI,
                    size = 0.8f + R() * 0.45f,
                    noise = R() * 100f,
                    pos = center,
                };
            }
        }

        private SpriteRenderer Part(string name, Sprite sprite, int order, Color color)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(transform, false);
            SpriteRenderer sr = part.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = order;
            sr.color = color;
            return sr;
        }

        private void Update()
        {
            // Duration is counted from this client's own start.
            if (owner == null || owner.data.dead || Time.time - startTime >= Duration)
            {
                Destroy(gameObject);
                return;
            }

            // Under Tiger's Domain the centre chases the nearest enemy at a fixed speed. Otherwise
            // it eases toward the owner, about 10% of the gap per frame at 60 fps.
            Transform target = TigerBuffs.Active(owner) ? NearestEnemy(TigerBuffs.RabbitChaseRange) : null;
            if (target != null)
                center = Vector2.MoveTowards(center, target.position,
                    TigerBuffs.RabbitChaseSpeed * Time.deltaTime);
            else
                center = Vector2.Lerp(center, owner.transform.position,
                    1f - Mathf.Exp(-Follow * Time.deltaTime));
            transform.position = new Vector3(center.x, center.y, transform.position.z);

            MoveRabbits();
            // Only the authority applies contact hits and pushes.
            if (isAuthority)
                Bump();
        }

        /// <summary>
        /// Rabbits burst out of the cluster over <see cref="BurstTime"/>, hop
        /// along their own orbits around the centre, and spread wide while
        /// fading out during the final <see cref="ScatterTime"/>.
        /// </summary>
        private void MoveRabbits()
        {
            float now = Time.time;
            float lastFor = now - startTime;
            float push = Mathf.Clamp01(lastFor / BurstTime);
            // Ease-out: halfway through BurstTime the spread is already at 75%.
            push = 1f - (1f - push) * (1f - push); // ease out of the cluster
            // Stays 0 until 5.5 s, then rises to 1 at Duration.
            float scatter = Mathf.Clamp01((lastFor - (Duration - ScatterTime)) / ScatterTime);

            for (int i = 0; i < rabbits.Length; i++)
            {
                // ref is required because Rabbit is a struct. A copy would drop the angle and
                // position updates.
                ref Rabbit r = ref rabbits[i];
                r.angle += r.angleSpeed * Time.deltaTime;
                float arc = HopHeight + 0.45f * Mathf.PerlinNoise(now * 0.8f, r.noise);
                // The widest orbit is 4.5 × 1 × 1 = 4.5 units, growing to 18 at full scatter.
                float radius = SwarmRadius * r.radius * arc * push * (1f + scatter * 3f);
                // The 0.7 factor flattens the orbit into an ellipse.
                Vector2 target = new Vector2(Mathf.Cos(r.angle), Mathf.Sin(r.angle) * 0.7f) * radius;
                float hop = Mathf.Abs(Mathf.Sin(now * r.hopRate + r.hopPhase)) * HopHeight;
                Vector2 prev = r.pos;
                r.pos = center + target + Vector2.up * hop;
                r.sr.transform.position = new Vector3(r.pos.x, r.pos.y, transform.position.z);
                float dx = r.pos.x - prev.x;
                // Tiny moves keep the previous facing, so a near-still rabbit doesn't flicker.
                if (Mathf.Abs(dx) > 0.002f) r.sr.flipX = dx < 0f;
                // Runs from 0.91 at the bottom of a hop to 1.09 at the top. Dividing the width by
                // it keeps area constant.
                float squash = 1f + (hop / HopHeight - 0.5f) * 0.18f;
                // Rabbits grow from 30% to full size as the burst completes.
                r.sr.transform.localScale = new Vector3(r.size / squash, r.size * squash, 1f) * Mathf.Lerp(0.3f, 1f, push);
                r.sr.color = new Color(1f, 1f, 1f, 1f - scatter);
            }

            // Dark haze behind the hopping bodies.
            for (int i = 0; i < haze.Length; i++)
            {
                // Haze discs are evenly spaced and circle at 0.4 rad per second.
                float a = i * Mathf.PI * 2f / haze.Length + now * 0.4f;
                Vector2 p = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a) * 0.6f) * SwarmRadius * 0.45f * push;
                haze[i].transform.position = new Vector3(p.x, p.y, transform.position.z);
                haze[i].transform.localScale = Vector3.one * SwarmRadius * 1.3f * push;
                haze[i].color = new Color(0.16f, 0.1f, 0.26f, 0.45f * (1f - scatter));
            }
        }

        /// <summary>
        /// Shove-back: any enemy (or dummy) that comes too close to a rabbit is
        /// pushed away from the swarm's centre, with a small upward fling, and
        /// takes contact damage.
        /// </summary>
        private void Bump()
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.teamID == owner.teamID || p.data.dead) continue;
                if (p.playerID >= 0 && p.playerID < nextHit.Length
                    && Time.time < nextHit[p.playerID]) continue;
                Vector2 pos = p.transform.position;
                // Reach is 0.75 plus half the player's x scale.
                float reach = ContactRadius + p.transform.localScale.x * 0.5f;
                if (!TouchesRabbit(pos, reach)) continue;

                if (p.playerID >= 0 && p.playerID < nextHit.Length)
                    nextHit[p.playerID] = Time.time + HitCooldown;
                // 15 away from the centre plus 4 up.
                Vector2 push = PushDirection(pos) * PushSpeed + Vector2.up * 4f;
                WolfNet.SendPush(p, push, 0.15f);
                ShadowDamage.Hit(this, p, ContactDamage, Vector2.up);
            }

            // Dummies share one cooldown. Every dummy touching this frame is hit, then none for
            // 0.3 s.
            if (Time.time < nextDummyHit) return;
            foreach (DummyTarget d in DummyTarget.All)
            {
                Vector2 pos = d.transform.position;
                if (!TouchesRabbit(pos, 1.25f)) continue;

                nextDummyHit = Time.time + HitCooldown;
                ShadowDamage.HitDummy(this, d, ContactDamage);
                // Dummies are moved directly, 0.75 units per hit.
                d.transform.position += (Vector3)(PushDirection(pos) * PushSpeed * 0.05f);
            }
        }

        /// <summary>Nearest living enemy or dummy within range of the swarm's centre.</summary>
        private Transform NearestEnemy(float range)
        {
            Transform target = null;
            float best = range;
            foreach (Player p in PlayerManager.instance.players)
                if (p.teamID != owner.teamID && !p.data.dead)
                {
                    float dist = Vector2.Distance(p.transform.position, center);
                    if (dist < best) { best = dist; target = p.transform; }
                }
            // Dummies get no team or alive check.
            foreach (DummyTarget dummy in DummyTarget.All)
            {
                float dist = Vector2.Distance(dummy.transform.position, center);
                if (dist < best) { best = dist; target = dummy.transform; }
            }
            return target;
        }

        /// <summary>
        /// Whether any rabbit's body lies within <paramref name="reach"/> of
        /// the point.
        /// </summary>
        private bool TouchesRabbit(Vector2 pos, float reach)
        {
            // Tests a point 0.3 above each rabbit's position. Squared distances avoid a square
            // root.
            float reachSqr = reach * reach;
            foreach (Rabbit r in rabbits)
                if ((r.pos + Vector2.up * 0.3f - pos).sqrMagnitude < reachSqr)
                    return true;
            return false;
        }

        /// <summary>Push directly away from the swarm's centre, never deeper
        /// into the swarm.</summary>
        private Vector2 PushDirection(Vector2 pos)
        {
            Vector2 away = pos - center;
            // Within 0.1 of the centre the direction is undefined, so a random side with a slight
            // lift is used instead.
            if (away.sqrMagnitude < 0.01f)
                away = new Vector2(Random.value < 0.5f ? -1f : 1f, 0.3f);
            return away.normalized;
        }

        /// <summary>
        /// Copies rebuild the swarm from the seed and follow the owner locally, so incoming state
        /// is ignored.
        /// </summary>
        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool flagA, bool flagB)
        {
            // The swarm has no networked state of its own.
        }

        private void OnDestroy() { UnregisterAndAnnounce(); }

        /// <summary>One rabbit's own little random hop-and-orbit.</summary>
        private struct Rabbit
        {
            public SpriteRenderer sr;
            public float angle;
            public float angleSpeed;
            /// <summary>sqrt-distributed so rabbits spread out evenly by area, not
            /// piled up at the center.</summary>
            public float radius;
            public float hopRate;
            public float hopPhase;
            public float size;
            public float noise;
            public Vector2 pos;
        }
    }
}
