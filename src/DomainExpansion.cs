/*
 * Creates and runs the domain. Cast sends an RPC with the ground point under the owner, and
 * RPCA_Expand on each client builds a ChimeraDomain registered in WolfNet.Wolves under the given
 * id, with authority on the owner's client. A static list, added to in Start and removed from in
 * OnDestroy, backs ActiveCount and Inside. On the authority, Update calls Ambush on a timer;
 * Ambush damages and pushes enemies inside the box and broadcasts RPCA_Ambush so clients draw a
 * jaw. Animate draws every part, and the decoy and jaw sprites are generated once and cached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace MyFirstMod
{
    // Domain expansion: an authority-driven area where shadow jaws ambush enemies inside it
    // while decoys of the owner circle him.
    public class ChimeraDomain : ShadowMinion
    {
        /// <summary>
        /// Radius is the half-width of the box tested by Contains, not a circle radius.
        /// </summary>
        public const float Radius = 13f, Duration = 12f, Cooldown = 40f, CostCE = 60f;
        public const float AmbushDamage = 14f, AmbushInterval = 2.2f;
        private const float OpenTime = 0.5f, CloseTime = 0.6f;
        private const int Wisps = 22, Decoys = 3;

        /// <summary>
        /// Shared by all instances; it holds the domains that have started and are not yet
        /// destroyed.
        /// </summary>
        private static readonly List<ChimeraDomain> active = new List<ChimeraDomain>();

        // ---------------- network ----------------

        // broadcast-only
        public static void Cast(Player owner, int id, Vector2 pos)
        {
            // The ground probe starts half a unit above the owner's position.
            Vector2 ground = ToadFactory.GroundBelow((Vector2)owner.transform.position + Vector2.up * 0.5f);
            NetworkingManager.RPC(typeof(ChimeraDomain), nameof(RPCA_Expand),
                owner.playerID, id, ground.x, ground.y);
        }

        // ---------------- shared run-state ----------------

        public static int ActiveCount(Player owner)
        {
            int n = 0;
            foreach (ChimeraDomain d in active)
                if (d != null && d.owner == owner) n++;
            return n;
        }

        public static bool Inside(Player p)
        {
            // True only when the player stands inside a domain that player owns; other players'
            // domains do not count.
            if (p == null) return false;
            foreach (ChimeraDomain d in active)
                if (d != null && d.owner == p && d.Contains(p.transform.position)) return true;
            return false;
        }

        public bool Contains(Vector2 pos)
        {
            // The box spans Radius to each side, 3 units below the centre and 9.75 above it. With
            // the centre at (0,0), (12, 9) is inside and (0, 10) is outside.
            Vector2 c = transform.position;
            // a box, not a circle — the floor is wide and the space above it tall
            return Mathf.Abs(pos.x - c.x) <= Radius && pos.y >= c.y - 3f && pos.y <= c.y + 9.75f;
        }

        [UnboundRPC]
        public static void RPCA_Expand(int ownerId, int id, float x, float y)
        {
            // An id that is already registered is ignored, so a repeated RPC does not create a
            // second domain.
            if (WolfNet.Wolves.ContainsKey(id)) return;
            Player owner = PlayerManager.instance.players.Find(p => p.playerID == ownerId);
            if (owner == null) return;
            GameObject go = new GameObject("ChimeraShadowGarden");
            go.transform.position = new Vector3(x, y, 0f);
            ChimeraDomain d = go.AddComponent<ChimeraDomain>();
            d.owner = owner;
            d.netId = id;
            // Only the owner's own client runs ambushes.
            d.isAuthority = owner.data.view.IsMine;
            WolfNet.Wolves[id] = d;
            ShadowCaster cast = owner.GetComponent<ShadowCaster>();
            if (cast != null) cast.Track(go);
            Debug.Log("[Domain] Domain Expansion: Chimera Shadow Garden, player " + ownerId);
        }

        // A ground ambush — shows a jaw at the given spot for everyone.
        [UnboundRPC]
        public static void RPCA_Ambush(int domainId, float x, float y)
        {
            // Unknown ids are dropped, and an id that belongs to some other minion type does
            // nothing.
            if (!WolfNet.Wolves.TryGetValue(domainId, out ShadowMinion m)) return;
            (m as ChimeraDomain)?.SpawnJaw(new Vector2(x, y));
        }

        // ---------------- lifecycle ----------------

        private readonly SpriteRenderer[] wisps = new SpriteRenderer[Wisps];
        private readonly float[] wispSeed = new float[Wisps];
        private readonly SpriteRenderer[] decoys = new SpriteRenderer[Decoys];
        private readonly List<Jaw> jaws = new List<Jaw>();
        private float startTime;
        private float nextAmbush;
        private SpriteRenderer floorSr, rimSr, hazeSr;

        private class Jaw
        {
            public SpriteRenderer upper;
            public SpriteRenderer lower;
            public Vector2 at;
            public float start;
        }

        private void Start()
        {
            startTime = Time.time;
            // The first ambush comes 1 s after start, which is past the 0.5 s opening gate checked
            // in Update.
            nextAmbush = Time.time + 1f;
            active.Add(this);

            // Every part starts transparent until the first Animate call.
            hazeSr = Part("Haze", ElephantSprites.Disc(), 1, new Color(0.05f, 0.02f, 0.1f, 0f));
            floorSr = Part("Floor", ElephantSprites.Disc(), 6, new Color(0.02f, 0.01f, 0.05f, 0f));
            rimSr = Part("Rim", ElephantSprites.Disc(), 5, new Color(0.55f, 0.35f, 1f, 0f));
            for (int i = 0; i < Wisps; i++)
            {
                wisps[i] = Part("Wisp", ElephantSprites.Disc(), 7, new Color(0.1f, 0.05f, 0.2f, 0f));
                wispSeed[i] = i * 1.37f;
            }
            for (int i = 0; i < Decoys; i++)
                decoys[i] = Part("Decoy", ShadowClone.CloneSprite(), 30, new Color(1f, 1f, 1f, 0f));
        }

        private SpriteRenderer Part(string name, Sprite sprite, int order, Color color)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(transform, false);
            SpriteRenderer s = g.AddComponent<SpriteRenderer>();
            s.sprite = sprite;
            s.sortingOrder = order;
            s.color = color;
            return s;
        }

        private void Update()
        {
            float age = Time.time - startTime;
            // There is no network timeout here; a domain ends only when its owner is null or its
            // duration runs out.
            if (owner == null || age >= Duration) { Destroy(gameObject); return; }

            if (isAuthority && age > OpenTime && Time.time >= nextAmbush)
            {
                // Scheduled from the current time, so a late frame does not cause ambushes to
                // bunch up.
                nextAmbush = Time.time + AmbushInterval;
                Ambush();
            }

            Animate(age);
        }

        // The shadow rises under every enemy or dummy inside and bites them.
        private void Ambush()
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                // Skips teammates (the owner included), dead players and anyone outside the box.
                if (p.teamID == owner.teamID || p.data.dead || !Contains(p.transform.position)) continue;
                Vector2 strike = ToadFactory.GroundBelow(p.transform.position);
                // The jaw uses the player's x and the y of the ground below them.
                NetworkingManager.RPC(typeof(ChimeraDomain), nameof(RPCA_Ambush), netId, p.transform.position.x, strike.y);
                ShadowDamage.Hit(this, p, AmbushDamage, Vector2.up);
                // A short upward push of 9 for 0.12, applied along with the damage.
                WolfNet.SendPush(p, new Vector2(0f, 9f), 0.12f);
            }

            // Dummies get their jaw locally rather than through the RPC, so only the authority
            // client draws it.
            foreach (DummyTarget d in DummyTarget.All)
                if (Contains(d.transform.position))
                {
                    SpawnJaw(ToadFactory.GroundBelow(d.transform.position));
                    ShadowDamage.HitDummy(this, d, AmbushDamage);
                }
        }

        private void SpawnJaw(Vector2 at)
        {
            // Jaw renderers are children of the domain through Part, so they are destroyed with
            // it.
            Jaw j = new Jaw { at = at, start = Time.time };
            j.upper = Part("JawUpper", JawSprite(), 25, Color.white);
            j.lower = Part("JawLower", JawSprite(), 25, Color.white);
            // The lower jaw is the same sprite mirrored vertically.
            j.lower.flipY = true;
            jaws.Add(j);
        }

        private void Animate(float age)
        {
            float open = Mathf.Clamp01(age / OpenTime);
            // Ease-out curve: at age 0.25, open is 0.5 and becomes 1 - 0.25 = 0.75.
            open = 1f - (1f - open) * (1f - open);
            // At age 11.7, close = 0.3 / 0.6 = 0.5.
            float close = Mathf.Clamp01((Duration - age) / CloseTime);
            float k = open * close;                       // opens over half a second, seals over the last six tenths
            float t = Time.time;

            floorSr.transform.localScale = new Vector3(28.6f * k, 2.2f * k, 1f);
            floorSr.color = new Color(0.02f, 0.01f, 0.05f, 0.95f * k);

            rimSr.transform.localScale = new Vector3(30.55f * k, 2.8f * k, 1f);
            rimSr.color = new Color(0.55f, 0.35f, 1f, (0.55f + 0.15f * Mathf.Sin(t * 4f)) * k);

            // The haze is raised 4.55 units so it covers the space above the floor.
            hazeSr.transform.localPosition = new Vector3(0f, 4.55f, 0f);
            hazeSr.transform.localScale = new Vector3(31.2f * k, 19.5f * k, 1f);
            hazeSr.color = new Color(0.05f, 0.02f, 0.1f, 0.45f * k);

            for (int i = 0; i < Wisps; i++)
            {
                float seed = wispSeed[i];
                // Wisps drift from the floor up to 6 units, each offset by its seed.
                float rise = Mathf.Repeat(t * 0.35f + seed * 0.29f, 1f);
                float sx = Mathf.Sin(seed * 5.1f) * Radius * 0.95f;
                wisps[i].transform.localPosition = new Vector3(sx + Mathf.Sin(t * 1.3f + seed) * 0.5f, rise * 6f, 0f);
                // Wisps shrink to half their size as they reach the top of their rise.
                float s = (0.8f + 0.6f * Mathf.Sin(seed * 3f)) * (1f - rise * 0.5f);
                wisps[i].transform.localScale = new Vector3(s, s * 1.8f, 1f);
                wisps[i].color = new Color(0.12f, 0.06f, 0.22f, 0.7f * Mathf.Sin(rise * Mathf.PI) * k);
            }

            // Decoys circle the owner at his own scale; hidden when he is not inside.
            bool inside = owner != null && !owner.data.dead && Contains(owner.transform.position);
            // The owner's vertical scale, clamped to 0.7–2.5, sizes the decoys and their orbit.
            float s2 = owner != null ? Mathf.Clamp(owner.transform.localScale.y, 0.7f, 2.5f) : 1f;
            for (int i = 0; i < Decoys; i++)
            {
                SpriteRenderer dec = decoys[i];
                // Hidden decoys are only made transparent; they are not disabled.
                if (!inside) { dec.color = new Color(0, 0, 0, 0); continue; }
                // The three decoys are spaced a third of a turn apart on the same orbit.
                float ang = t * 0.9f + i * Mathf.PI * 2f / Decoys;
                // The horizontal swing is 3.2 units. The vertical bob runs at 1.7 times the orbit
                // rate, so the path is not a plain ellipse.
                Vector3 off = new Vector3(Mathf.Cos(ang) * 3.2f, Mathf.Sin(ang * 1.7f) * 0.8f + 0.3f, 0f);
                // World position is set here, so the decoys follow the owner wherever the domain
                // sits.
                dec.transform.position = owner.transform.position + off * s2;
                dec.transform.localScale = Vector3.one * s2 * 1.9f;
                dec.color = new Color(1f, 1f, 1f, (0.7f + 0.1f * Mathf.Sin(t * 6f + i)) * k);
            }

            // The loop runs backwards so that RemoveAt does not skip the next jaw.
            for (int i = jaws.Count - 1; i >= 0; i--)
            {
                Jaw j = jaws[i];
                // Each jaw lives for CloseTime, 0.6 s, measured from its own start.
                float f = (Time.time - j.start) / CloseTime;
                if (f >= 1f)
                {
                    Destroy(j.upper.gameObject);
                    Destroy(j.lower.gameObject);
                    jaws.RemoveAt(i);
                    continue;
                }
                // Rise off the ground, snap shut, then sink and fade.
                float rise = Mathf.Sin(Mathf.Min(1f, f * 1.6f) * Mathf.PI * 0.5f) * (1f - Mathf.Clamp01((f - 0.7f) / 0.3f));
                // The jaw stays open until f 0.35 and is fully shut by f ≈ 0.517 (0.35 + 1/6).
                float snap = f < 0.35f ? 1f : Mathf.Clamp01(1f - (f - 0.35f) * 6f);   // 1 open, 0 shut
                Vector3 at = new Vector3(j.at.x, j.at.y + rise * 1.6f, 0f);
                j.upper.transform.position = at + Vector3.up * (0.4f + snap * 0.9f);
                j.lower.transform.position = at - Vector3.up * (0.2f + snap * 0.5f);
                // Fully opaque until f = 2/3, then fading linearly to zero at f = 1.
                float fade = Mathf.Clamp01((1f - f) * 3f);
                j.upper.color = new Color(1f, 1f, 1f, fade);
                j.lower.color = new Color(1f, 1f, 1f, fade);
                j.upper.transform.localScale = j.lower.transform.localScale = Vector3.one * 1.4f;
            }
        }

        /// <summary>
        /// The domain has no state to apply; clients only follow the expand and ambush RPCs.
        /// </summary>
        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool a, bool b) { }

        private void OnDestroy()
        {
            // Leaving the static list keeps ActiveCount and Inside from counting a destroyed
            // domain.
            active.Remove(this);
            UnregisterAndAnnounce();
        }

        // ---------------- shared sprites ----------------

        private static Sprite icon;
        private static Sprite decoySprite;
        private static Sprite jawSprite;

        // The card art, used as the wheel icon.
        public static Sprite Icon()
        {
            // Cached after the first call. When the texture is missing, the disc is cached instead
            // and loading is not retried.
            if (icon != null) return icon;
            Texture2D tex = WolfSprite.LoadTexture("domain_cardart.png");
            if (tex == null) return icon = ElephantSprites.Disc();
            // Pixels per unit equals the texture width, so the icon is one unit wide.
            return icon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), tex.width);
        }

        // A pale disc with a pair of round glasses.
        private static Sprite DecoySprite()
        {
            if (decoySprite != null) return decoySprite;
            // A 64-pixel texture at 64 pixels per unit gives a one-unit sprite.
            const int S = 64;
            Texture2D tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    // Pixel coordinates are mapped to the range -1 to 1 around the centre.
                    float nx = (x - S * 0.5f) / (S * 0.5f), ny = (y - S * 0.5f) / (S * 0.5f);
                    // Weighting y by 0.9 stretches the disc slightly vertically.
                    float d = Mathf.Sqrt(nx * nx + ny * ny * 0.9f);
                    // Alpha falls from 1 at d ≤ 5/6 to 0 at d = 1, e.g. d = 0.9 gives 0.6.
                    float a = Mathf.Clamp01((1f - d) * 6f);          // feather the rim
                    // a pair of round glasses, the rest left near white
                    float g1 = Mathf.Sqrt((nx + 0.28f) * (nx + 0.28f) * 4f + (ny - 0.18f) * (ny - 0.18f));
                    // The 4x weight on x makes each lens half as wide as it is tall, centred 0.28
                    // to either side and 0.18 up.
                    float g2 = Mathf.Sqrt((nx - 0.28f) * (nx - 0.28f) * 4f + (ny - 0.18f) * (ny - 0.18f));
                    bool ink = g1 < 0.13f || g2 < 0.13f;
                    tex.SetPixel(x, y, ink ? new Color(0.9f, 0.85f, 1f, a) : new Color(1f, 1f, 1f, a * 0.95f));
                }
            tex.Apply();
            return decoySprite = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), S);
        }

        // A jaw: dark flesh under an arch, with pale fangs along its base.
        private static Sprite JawSprite()
        {
            if (jawSprite != null) return jawSprite;
            // 96×48 pixels at 80 pixels per unit gives a sprite 1.2 × 0.6 units.
            const int W = 96, H = 48;
            Texture2D tex = new Texture2D(W, H, TextureFormat.RGBA32, false);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    float nx = (x - W * 0.5f) / (W * 0.5f);
                    float ny = y / (float)H;
                    // A parabola from the base, peak in the middle — the bow of the mouth.
                    float arch = 1f - nx * nx;
                    // Flesh fills the band above ny 0.25 and under the arch, which rises to the
                    // full height at the centre.
                    bool flesh = ny < arch * 0.9f + 0.1f && ny > 0.25f;
                    // Teeth: ridges along the base, only near the bottom.
                    float tooth = Mathf.Abs(Mathf.Repeat(nx * 4f + 0.5f, 1f) - 0.5f) * 2f;
                    // Fangs hang from ny 0.25 toward the bottom edge, longest at multiples of 0.25
                    // in nx, with none at the midpoints between them.
                    bool fang = ny <= 0.25f && ny > tooth * 0.25f && Mathf.Abs(nx) < 0.85f;

                    Color c = new Color(0, 0, 0, 0);
                    if (flesh)
                        c = Color.Lerp(new Color(0.05f, 0.02f, 0.10f, 1f),
                                       new Color(0.30f, 0.15f, 0.55f, 1f),
                                       Mathf.Clamp01((ny - 0.25f) * 1.5f) * 0.4f + (arch - ny) * 0.3f);
                    // Fang colour overrides flesh wherever the two overlap.
                    if (fang) c = new Color(0.92f, 0.90f, 1f, 1f);
                    tex.SetPixel(x, y, c);
                }
            tex.Apply();
            // The pivot at the bottom centre lets the jaw stand on the ground point it is placed
            // at.
            return jawSprite = Sprite.Create(tex, new Rect(0, 0, W, H), new Vector2(0.5f, 0f), 80f);
        }
    }
}
