/*
 * Summons short-lived clones that dash at enemies, land one hit and vanish, and draws the spawn
 * and strike effects. Cast ranks nearby enemies and sends one spawn RPC per clone. Each receiver
 * builds the clone in RPCA_SpawnClone and registers it in WolfNet.Wolves by id. Only the owner's
 * copy (isAuthority) runs Rush: it moves, retargets and strikes while streaming its position
 * through WolfNet.SendState. Other copies ease toward those positions and delete themselves once
 * updates stop. A strike deals damage, pushes the victim and broadcasts RPCA_Strike for the
 * ShadowFx before destroying the clone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace MyFirstMod
{
    /// <summary>
    /// Shadow Clone. Three jet-black weapon-wielding copies of the caster rush the
    /// nearest enemies and strike. They follow the same authority/replication pattern
    /// as every other wolf.
    /// </summary>
    public class ShadowClone : ShadowMinion
    {
        public const int Count = 3;
        public const float Cooldown = 10f;
        public const float CostCE = 30f;

        private const float Speed = 22f;
        private const float StrikeRange = 1.6f;
        private const float Lifetime = 2.6f;
        private const float SearchRange = 35f;
        private const float GunShare = 0.6f;
        private const float StateInterval = 0.08f;

        private static Sprite cloneSprite;

        private bool sword;
        private Transform target;
        private float bornAt;
        private float nextStateSend;
        private float lastNet;
        private Vector2 netPos;

        private SpriteRenderer bodySr;
        private SpriteRenderer weaponSr;
        private SpriteRenderer trailSr;
        private Vector2 lastPos;

        /// <summary>
        /// This is a presence flag, not a count. It returns 1 as soon as any registered clone owned
        /// by this player is found, and 0 otherwise.
        /// </summary>
        public static int ActiveCount(Player owner)
        {
            foreach (ShadowMinion m in WolfNet.Wolves.Values)
            {
                if (m is ShadowClone && m.owner == owner) return 1;
            }
            return 0;
        }

        /// <summary>
        /// The caller supplies a base id. Each clone's id is derived from it, so one cast yields
        /// distinct ids.
        /// </summary>
        public static void Cast(Player owner, int id, Vector2 pos)
        {
            // Rank enemies by distance so each clone can target a different one.
            List<Player> enemies = new List<Player>();
            // Only living enemies within SearchRange (35 units) of the caster qualify.
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.teamID != owner.teamID && !p.data.dead
                    && Vector2.Distance(p.transform.position, owner.transform.position) <= SearchRange)
                {
                    enemies.Add(p);
                }
            }
            enemies.Sort((a, b) => Vector2.Distance(a.transform.position, owner.transform.position)
                .CompareTo(Vector2.Distance(b.transform.position, owner.transform.position)));

            int weapon = WeaponWielder.Equipped(owner) == "Black-Bladed Sword" ? 1 : 0;
            for (int i = 0; i < Count; i++)
            {
                // Targets wrap around the sorted list. With two enemies, clones 0, 1 and 2 take
                // the nearest, the second and the nearest again. With no enemies the id is -1, no
                // player matches it at spawn, and the clone starts without a target.
                int targetId = enemies.Count > 0 ? enemies[i % enemies.Count].playerID : -1;
                // Spread them in a fan around the caster so they don't stack.
                float a = (i - 1) * 40f;
                // The offsets are -40°, 0° and 40°, applied by rotating the up vector. Each clone
                // appears StrikeRange (1.6 units) from the caster, one straight above and two
                // tilted to either side.
                Vector2 spawn = (Vector2)owner.transform.position + (Vector2)(Quaternion.Euler(0, 0, a) * Vector3.up) * StrikeRange;
                // The id -(id*4+i) gives, for base id 5, the ids -20, -21 and -22.
                NetworkingManager.RPC(typeof(ShadowClone), nameof(RPCA_SpawnClone),
                    owner.playerID, -(id * 4 + i), spawn.x, spawn.y, targetId, weapon);
            }
        }

        [UnboundRPC]
        public static void RPCA_SpawnClone(int ownerId, int id, float x, float y, int targetId, int weapon)
        {
            // If the id is already registered, a repeated spawn message creates no second object.
            if (WolfNet.Wolves.ContainsKey(id)) return;
            Player owner = PlayerManager.instance.players.Find(p => p.playerID == ownerId);
            if (owner == null) return;

            GameObject go = new GameObject("ShadowClone");
            go.transform.position = new Vector3(x, y, 0f);
            ShadowClone b = go.AddComponent<ShadowClone>();
            b.owner = owner;
            b.netId = id;
            b.variant = weapon;
            // Only the owner's machine simulates the clone. Everywhere else it is a replica driven
            // by ApplyNetworkState.
            b.isAuthority = owner.data.view.IsMine;

            Player t = PlayerManager.instance.players.Find(p => p.playerID == targetId);
            b.target = t != null ? t.transform : null;

            WolfNet.Wolves[id] = b;
            // Clones owned by a caster with a ShadowCaster are also handed to its Track.
            ShadowCaster caster = owner.GetComponent<ShadowCaster>();
            if (caster != null) caster.Track(go);
            ShadowFx.Burst(new Vector2(x, y), 0.8f);
        }

        [UnboundRPC]
        public static void RPCA_Strike(float x, float y, float dx, float dy, int sword)
        {
            ShadowFx.Strike(new Vector2(x, y), new Vector2(dx, dy), sword == 1);
        }

        /// <summary>
        /// The values are set here rather than at spawn because variant and owner are assigned just
        /// after AddComponent.
        /// </summary>
        private void Start()
        {
            sword = variant == 1;
            bornAt = Time.time;
            lastNet = Time.time;
            netPos = transform.position;
            lastPos = transform.position;

            // Same size as the caster, since the clones impersonate him.
            float scale = owner != null ? Mathf.Clamp(owner.transform.localScale.y, 0.7f, 2.5f) : 1f;
            transform.localScale = Vector3.one * scale;

            trailSr = Part("Trail", ElephantSprites.Disc(), 28, new Color(0.35f, 0.2f, 0.7f, 0.5f));
            bodySr = Part("Body", CloneSprite(), 30, Color.white);
            // The artwork fills less of its own frame, so it's drawn a touch larger.
            bodySr.transform.localScale = Vector3.one * 1.9f;
            weaponSr = Part("Weapon", sword ? WeaponWielder.SwordSprite() : ElephantSprites.Disc(), 31,
                sword ? Color.white : new Color(0.2f, 0.15f, 0.3f, 1f));
            if (!sword) weaponSr.transform.localScale = new Vector3(0.9f, 0.35f, 1f);
        }

        private SpriteRenderer Part(string name, Sprite s, int order, Color c)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = s;
            sr.sortingOrder = order;
            sr.color = c;
            return sr;
        }

        /// <summary>
        /// A clone whose owner has gone removes itself on every machine.
        /// </summary>
        private void Update()
        {
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }

            if (isAuthority)
            {
                Rush();
            }
            else
            {
                // Ease towards the caster's last reported spot so the updates
                // read as movement rather than teleports.
                transform.position = Vector2.Lerp(transform.position, netPos,
                    1f - Mathf.Exp(-18f * Time.deltaTime));
                // A replica that has received no state for 1.5 seconds deletes itself, since the
                // authoritative copy has presumably expired or struck.
                if (Time.time - lastNet > 1.5f) Destroy(gameObject);
            }

            Animate();
        }

        /// <summary>
        /// The clone lives at most Lifetime (2.6 s), whether or not it reaches anyone.
        /// </summary>
        private void Rush()
        {
            if (Time.time - bornAt > Lifetime)
            {
                Destroy(gameObject);
                return;
            }

            // The clone retargets when its target was destroyed, deactivated or, for a player,
            // died.
            if (target == null || !target.gameObject.activeInHierarchy || IsDead(target))
                target = Nearest();

            Vector2 mine = transform.position;
            Vector2 goal = target != null ? (Vector2)target.position
                : mine + new Vector2(owner.transform.localScale.x >= 0 ? 1f : -1f, 0f) * 5f;
            Vector2 delta = goal - mine;

            if (target != null && delta.magnitude <= StrikeRange)
            {
                // When the clone sits exactly on the target, a zero delta can't be normalized, so
                // the clone strikes to the right.
                Strike(delta.sqrMagnitude > 0.001f ? delta.normalized : Vector2.right);
                return;
            }

            // The clone moves at up to 22 units per second and never overshoots the goal.
            transform.position = Vector2.MoveTowards(mine, goal, Speed * Time.deltaTime);
            // State goes out at most every 0.08 s, about 12 times a second. The flip flag is true
            // when the goal lies to the left, and the sword flag is passed as flagA.
            if (Time.time >= nextStateSend)
            {
                nextStateSend = Time.time + StateInterval;
                WolfNet.SendState(this, delta.x < 0f, 1f, sword, false);
            }
        }

        private void Strike(Vector2 dir)
        {
            // The owner's current gun damage scales the hit. It falls back to 1 when the owner has
            // no weapon handler or gun.
            float gun = owner.data.weaponHandler != null && owner.data.weaponHandler.gun != null
                ? owner.data.weaponHandler.gun.damage : 1f;
            // A gun clone deals 55 × 0.6 = 33 times the gun's damage, so a damage of 1.5 gives
            // 49.5. A sword clone uses WeaponWielder.SwordDamage times the gun's damage.
            float damage = sword ? WeaponWielder.SwordDamage * gun : 55f * gun * GunShare;

            Player p = target.GetComponent<Player>();
            if (p != null)
            {
                ShadowDamage.Hit(this, p, damage, dir);
                // The knockback is 10 units along the strike direction plus 4 upward, sent for
                // 0.12 s.
                WolfNet.SendPush(p, dir * 10f + Vector2.up * 4f, 0.12f);
            }
            else
            {
                // A target without a Player can only be a training dummy picked by Nearest.
                DummyTarget d = target.GetComponent<DummyTarget>();
                if (d != null) ShadowDamage.HitDummy(this, d, damage);
            }

            NetworkingManager.RPC(typeof(ShadowClone), nameof(RPCA_Strike),
                transform.position.x, transform.position.y, dir.x, dir.y, sword ? 1 : 0);
            // Each clone strikes exactly once and is then removed, which also triggers OnDestroy.
            Destroy(gameObject);
        }

        /// <summary>
        /// Backup targeting — if the enemy a clone was assigned has died on its own,
        /// it finds the nearest live one instead of wandering off empty.
        /// </summary>
        private Transform Nearest()
        {
            Transform best = null;
            // Starting at SearchRange means anything farther than 35 units is ignored, and null
            // comes back when nothing is in range. Dummies are checked after players with no team
            // test, and the nearest of either kind wins.
            float bestDist = SearchRange;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.teamID == owner.teamID || p.data.dead) continue;
                float d = Vector2.Distance(p.transform.position, transform.position);
                if (d < bestDist) { bestDist = d; best = p.transform; }
            }
            foreach (DummyTarget d in DummyTarget.All)
            {
                float dist = Vector2.Distance(d.transform.position, transform.position);
                if (dist < bestDist) { bestDist = dist; best = d.transform; }
            }
            return best;
        }

        /// <summary>
        /// Only players can count as dead. A dummy is never treated as dead here.
        /// </summary>
        private static bool IsDead(Transform t)
        {
            Player p = t.GetComponent<Player>();
            return p != null && p.data.dead;
        }

        private void Animate()
        {
            Vector2 pos = transform.position;
            // Velocity is measured from this frame's movement, with the time step floored at 0.001
            // s to avoid dividing by zero. Replicas therefore animate from their eased motion too.
            Vector2 vel = (pos - lastPos) / Mathf.Max(Time.deltaTime, 0.001f);
            lastPos = pos;

            // Face the way it's running.
            bool left = vel.x < -0.1f || (Mathf.Abs(vel.x) <= 0.1f && bodySr.flipX);
            bodySr.flipX = left;

            // Lean into the run a little.
            float lean = Mathf.Clamp(-vel.x * 0.8f, -20f, 20f);
            bodySr.transform.localRotation = Quaternion.Euler(0, 0, lean);

            // Fade in out of the smoke rather than popping.
            float fade = Mathf.Clamp01((Time.time - bornAt) / 0.15f);
            bodySr.color = new Color(1, 1, 1, fade);

            // Sword sits in front with the blade pointing dead ahead.
            float ang = vel.sqrMagnitude > 0.1f ? Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg
                : (left ? 180f : 0f);
            weaponSr.transform.localPosition = (Vector3)((Vector2)(Quaternion.Euler(0, 0, ang) * Vector3.right) * 0.55f);
            // The sword is tilted 40° off its aim, in opposite directions for each facing, and
            // flipped vertically when facing left so it isn't drawn upside down.
            weaponSr.transform.localRotation = Quaternion.Euler(0, 0, ang + (sword ? (left ? 40f : -40f) : 0f));
            weaponSr.flipY = left && sword;

            // Dark trail behind the direction of travel.
            trailSr.transform.localPosition = -(Vector3)(vel.normalized * 0.8f);
            // The trail stretches with speed between 0.5 and 3. At 22 units per second it is 2.64
            // wide.
            trailSr.transform.localScale = new Vector3(Mathf.Clamp(vel.magnitude * 0.12f, 0.5f, 3f), 1.1f, 1f);
            trailSr.transform.localRotation = Quaternion.Euler(0, 0, ang);
        }

        /// <summary>
        /// Only the position is used. The facing, health and flag values are ignored because
        /// Animate derives facing from motion.
        /// </summary>
        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool flagA, bool flagB)
        {
            // Remote copies animate towards the last reported spot in Update rather
            // than snapping, so they read as motion instead of teleports.
            netPos = pos;
            lastNet = Time.time;
        }

        private void OnDestroy()
        {
            // Every exit path goes through here: lifetime expiry, strike, owner loss and stale
            // replica.
            UnregisterAndAnnounce();
        }

        // ---------------------------------------------------------------- art

        public static Sprite CloneSprite()
        {
            // The sprite is cached after the first call. If the texture is missing, the cached
            // fallback is the generic disc.
            if (cloneSprite != null) return cloneSprite;
            Texture2D tex = WolfSprite.LoadTexture("shadow_clone.png");
            if (tex == null) return cloneSprite = ElephantSprites.Disc();
            // The pixels-per-unit equals the texture width, so the sprite is one world unit wide.
            return cloneSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), tex.width);
        }
    }

    /// <summary>
    /// Visual for a clone's strike — a slash arc with the sword, a thrust line with
    /// the gun, plus a small shadow burst. Purely cosmetic, remote-safe.
    /// </summary>
    public class ShadowFx : MonoBehaviour
    {
        private float born;
        private float life;
        private SpriteRenderer primary;
        private SpriteRenderer secondary;
        private Vector2 dir;
        /// <summary>
        /// Any kind other than 0 or 1 is drawn as the gun thrust.
        /// </summary>
        private int kind;   // 0 = burst, 1 = sword slash, 2 = gun thrust

        /// <summary>
        /// A burst lasts 0.45 s and points up. A strike lasts 0.25 s at unit size.
        /// </summary>
        public static void Burst(Vector2 at, float size)
        {
            Make(at, Vector2.up, 0, 0.45f, size);
        }

        public static void Strike(Vector2 at, Vector2 dir, bool sword)
        {
            Make(at, dir, sword ? 1 : 2, 0.25f, 1f);
        }

        private static void Make(Vector2 at, Vector2 dir, int kind, float life, float size)
        {
            GameObject go = new GameObject("ShadowFx");
            go.transform.position = at;
            go.transform.localScale = Vector3.one * size;
            ShadowFx fx = go.AddComponent<ShadowFx>();
            fx.dir = dir.normalized;
            fx.kind = kind;
            fx.life = life;
            fx.born = Time.time;
            fx.primary = fx.Part(ElephantSprites.Disc(), 33);
            fx.secondary = fx.Part(ElephantSprites.Disc(), 34);
        }

        private SpriteRenderer Part(Sprite s, int order)
        {
            GameObject go = new GameObject("p");
            go.transform.SetParent(transform, false);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = s;
            sr.sortingOrder = order;
            return sr;
        }

        /// <summary>
        /// t is the fraction of life elapsed. Every fade uses (1 - t), so each effect reaches zero
        /// alpha as it is removed.
        /// </summary>
        private void Update()
        {
            float t = (Time.time - born) / life;
            if (t >= 1f) { Destroy(gameObject); return; }
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

            if (kind == 0)
            {
                // A puff of black that swells and vanishes.
                primary.transform.localScale = new Vector3(3.2f * t + 0.6f, 1f * t + 0.3f, 1f);
                primary.color = new Color(0.05f, 0.02f, 0.1f, 0.9f * (1 - t));
                secondary.transform.localPosition = new Vector3(0, 1.2f * t, 0);
                secondary.transform.localScale = new Vector3(1.2f * (1 - t * 0.5f), 2.4f * t + 0.4f, 1f);
                secondary.color = new Color(0.45f, 0.3f, 0.9f, 0.6f * (1 - t));
            }
            else if (kind == 1)
            {
                // Horizontal slash across where the sword went, with a violet smear.
                primary.transform.localRotation = Quaternion.Euler(0, 0, ang);
                primary.transform.localPosition = (Vector3)(dir * 0.6f);
                primary.transform.localScale = new Vector3(0.6f + t * 0.6f, 2.6f, 1f);
                primary.color = new Color(0.85f, 0.8f, 1f, 0.9f * (1 - t));
                secondary.transform.localScale = Vector3.one * (1.2f + t);
                secondary.color = new Color(0.3f, 0.2f, 0.6f, 0.5f * (1 - t));
            }
            else
            {
                // Thinner bright thrust forward for the pistol fallback.
                primary.transform.localRotation = Quaternion.Euler(0, 0, ang);
                primary.transform.localPosition = (Vector3)(dir * 1f);
                primary.transform.localScale = new Vector3(2.4f, 0.25f, 1f);
                primary.color = new Color(1f, 0.95f, 0.8f, 1 - t);
                secondary.transform.localScale = Vector3.one * (0.9f + t * 0.8f);
                secondary.color = new Color(1f, 0.8f, 0.5f, 0.8f * (1 - t));
            }
        }
    }
}
