/*
 * Runs a stationary healing summon. Start builds its sprite parts and turns off collision between
 * its box collider and each player's colliders. Update then destroys it when the owner is gone or
 * dead, when its lifetime ends, or when a copy stops receiving network state; otherwise it heals,
 * animates and broadcasts. Only the authority copy heals and sends state, and the other copies are
 * driven through ApplyNetworkState. The aura centre, radius and heal rate are shared by healing
 * and drawing, so a buff changes both together.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace MyFirstMod
{
    // A stationary summon that heals allied players and allied shikigami inside its aura.
    // 22 s cooldown, 12 s life.
    public class DeerBehavior : ShadowMinion
    {
        public const float SummonCooldown = 22f, Lifetime = 12f;
        public const float MaxHealth = 250f, HealPerSecond = 15f, AuraRadius = 7f;
        /// <summary>
        /// A heal tick is sent every 0.25 s, so each tick gives HealRate * 0.25, e.g. 15 * 0.25 =
        /// 3.75 health to a player missing at least that much.
        /// </summary>
        private const float HealTick = 0.25f;
        private const float AppearTime = 0.4f, SinkTime = 0.5f;
        /// <summary>
        /// The authority sends state every 0.2 s. A non-authority copy destroys itself after 3 s
        /// without state, which is about fifteen missed sends.
        /// </summary>
        private const float StateInterval = 0.2f, CopyTimeout = 3f;
        private const int Sparkles = 14;

        private SpriteRenderer bodySr, auraSr, ringSr;
        private readonly SpriteRenderer[] sparkles = new SpriteRenderer[Sparkles];
        /// <summary>
        /// Per-sparkle phase offsets (i * 7.31) that keep the sparkles from moving in step.
        /// </summary>
        private readonly float[] sparkleSeed = new float[Sparkles];
        private WolfHealth hp;
        /// <summary>
        /// nextHeal and nextStateSend start at zero, so the first heal fires as soon as AppearTime
        /// has passed and the first state goes out on the first authority Update.
        /// </summary>
        private float spawnTime, nextHeal, nextStateSend, lastNetUpdate;

        private void Start()
        {
            hp = GetComponent<WolfHealth>();
            spawnTime = Time.time;
            // Starting the timeout clock at spawn gives a remote copy CopyTimeout seconds to
            // receive its first state.
            lastNetUpdate = Time.time;

            // Aura, ring and sparkles start fully transparent; Animate sets their colours every
            // frame.
            auraSr = Part("Aura", ElephantSprites.Disc(), 8, new Color(0.55f, 1f, 0.8f, 0f));
            ringSr = Part("Ring", ElephantSprites.Disc(), 9, new Color(0.7f, 1f, 0.85f, 0f));
            bodySr = Part("Body", DeerSprites.Get(), 10, Color.white);
            // The body is flipped when the owner stands to its left. Remote copies overwrite this
            // flag with the one they receive from the network.
            bodySr.flipX = owner.transform.position.x < transform.position.x;

            for (int i = 0; i < Sparkles; i++)
            {
                sparkles[i] = Part("Sparkle", ElephantSprites.Disc(), 11, new Color(0.8f, 1f, 0.9f, 0f));
                sparkleSeed[i] = i * 7.31f;
            }

            BoxCollider2D col = GetComponent<BoxCollider2D>();
            if (col != null)
            {
                // Collision pairs are set once, for the colliders each player has at this moment.
                foreach (Player player in PlayerManager.instance.players)
                    foreach (Collider2D colliderPart in player.GetComponentsInChildren<Collider2D>())
                        Physics2D.IgnoreCollision(col, colliderPart);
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

        /// <summary>
        /// The buff is checked on every read, so the radius and heal rate follow the owner's buff
        /// state live.
        /// </summary>
        private float Radius => TigerBuffs.Active(owner) ? TigerBuffs.DeerRadius : AuraRadius;
        private float HealRate => TigerBuffs.Active(owner) ? TigerBuffs.DeerHeal : HealPerSecond;

        /// <summary>
        /// The aura is centred 40% of the body height above the object's pivot.
        /// </summary>
        private Vector2 AuraCenter => (Vector2)transform.position
                                      + Vector2.up * (DeerSprites.BodyHeight * 0.4f);

        private void Update()
        {
            if (owner == null || owner.data.dead) { Destroy(gameObject); return; }

            float age = Time.time - spawnTime;
            if (age >= Lifetime) { Destroy(gameObject); return; }

            // Copies that stop hearing from the authority remove themselves instead of lingering.
            if (!isAuthority && Time.time - lastNetUpdate > CopyTimeout)
            { Destroy(gameObject); return; }

            // Heal ticks — owner client only, to teammates and allied shikigami nearby.
            if (isAuthority && age >= AppearTime && Time.time >= nextHeal)
            {
                // The next tick is scheduled from the current time, not from the previous
                // nextHeal, so a slow frame does not cause catch-up ticks.
                nextHeal = Time.time + HealTick;
                HealAllies();
            }

            Animate(age);

            if (isAuthority && Time.time >= nextStateSend)
            {
                nextStateSend = Time.time + StateInterval;
                // Sends a full ratio of 1 when there is no WolfHealth component.
                WolfNet.SendState(this, bodySr.flipX, hp != null ? hp.Ratio : 1f);
            }
        }

        private void HealAllies()
        {
            Vector2 center = AuraCenter;
            foreach (Player player in PlayerManager.instance.players)
            {
                // Every living player on the owner's team qualifies, including the owner.
                if (player.teamID != owner.teamID || player.data.dead) continue;
                if (Vector2.Distance(player.transform.position, center) > Radius) continue;
                float missing = player.data.maxHealth - player.data.health;
                if (missing <= 0.01f) continue;
                // The heal is capped at the missing health, e.g. 2 missing with a 3.75 tick sends
                // 2.
                WolfNet.SendHeal(player, Mathf.Min(missing, HealRate * HealTick));
            }
            foreach (ShadowMinion minion in WolfNet.Wolves.Values)
            {
                // Skipping itself means the deer never heals itself.
                if (minion == null || minion == this || minion.owner == null) continue;
                if (minion.owner.teamID != owner.teamID) continue;
                if (Vector2.Distance(minion.transform.position, center) > Radius) continue;
                WolfHealth minionHp = minion.GetComponent<WolfHealth>();
                if (minionHp == null || minionHp.Ratio >= 0.999f) continue;
                // Shikigami get the full tick without a cap and are skipped once their ratio
                // reaches 0.999.
                WolfNet.SendHealShadow(minion.netId, HealRate * HealTick);
            }
        }

        // Spawn-up / recede silhouette with a pulsing aura and an expanding ring.
        private void Animate(float age)
        {
            float t = Time.time;
            float appear = Mathf.Clamp01(age / AppearTime);
            // appear ramps from 0 to 1 over the first 0.4 s and sink over the last 0.5 s. At age
            // 11.75, sink = (11.75 - 11.5) / 0.5 = 0.5, so drawK = 0.5.
            float sink = Mathf.Clamp01((age - (Lifetime - SinkTime)) / SinkTime);
            float drawK = appear * (1f - sink);
            float breathe = 1f + Mathf.Sin(t * 2f) * 0.02f;
            bodySr.transform.localScale = new Vector3(1f, drawK * breathe, 1f);
            // Hidden when almost flat, so no sliver is drawn at the start or end.
            bodySr.enabled = drawK > 0.02f;

            float d = Radius * 2f;
            // The aura offset in local space, shared by the aura, ring and sparkles.
            Vector3 center = AuraCenter - (Vector2)transform.position;
            auraSr.transform.localPosition = center;
            auraSr.transform.localScale = Vector3.one * d * drawK;
            auraSr.color = new Color(0.55f, 1f, 0.8f, 0.16f + 0.04f * Mathf.Sin(t * 3f));

            // The ring grows from zero to the full diameter and fades out, repeating every 1 / 0.7
            // ≈ 1.43 s.
            float wave = Mathf.Repeat(t * 0.7f, 1f);
            ringSr.transform.localPosition = center;
            ringSr.transform.localScale = Vector3.one * d * wave * drawK;
            ringSr.color = new Color(0.7f, 1f, 0.85f, 0.25f * (1f - wave));

            for (int i = 0; i < Sparkles; i++)
            {
                float seed = sparkleSeed[i];
                float rise = Mathf.Repeat(t * 0.5f + seed * 0.13f, 1f);
                float sx = Mathf.Sin(seed * 3.7f) * Radius * 0.8f + Mathf.Sin(t + seed) * 0.3f;
                // Sparkles rise from 0.5 radius below the centre to 0.7 radius above it.
                float sy = -Radius * 0.5f + rise * (Radius * 1.2f);
                sparkles[i].transform.localPosition = center + new Vector3(sx, sy, 0f);
                sparkles[i].transform.localScale = Vector3.one * (0.25f + 0.15f * Mathf.Sin(seed));
                // Alpha peaks halfway up a sparkle's rise and is zero at both ends.
                sparkles[i].color = new Color(0.8f, 1f, 0.9f, 0.8f * Mathf.Sin(rise * Mathf.PI) * drawK);
            }
        }

        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio,
                                               bool unusedA, bool unusedB)
        {
            // Any received state keeps this copy alive past the CopyTimeout check.
            lastNetUpdate = Time.time;
            if (bodySr != null) bodySr.flipX = flip;
            // State can arrive before Start has run, so the health component is fetched here if it
            // is not set yet.
            if (hp == null) hp = GetComponent<WolfHealth>();
            if (hp != null) hp.SetFromNetwork(hpRatio);
        }

        private void OnDestroy()
        {
            UnregisterAndAnnounce();
        }
    }
}
