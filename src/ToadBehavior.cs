using System.Linq;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Prairie toad shikigami. It waits on the ground; when a target comes
    /// within range it lashes its tongue out, grabs, and then lets the grabbed
    /// target go.
    /// </summary>
    public class ToadBehavior : ShadowMinion
    {
        public const float SummonCooldown = 10f;

        public const float MaxHealth = 250f;
        public const float TongueRange = 35f;
        public const float TongueDamage = 10f;
        public const float HoldTime = 2f;
        public const float PullTime = 0.8f;

        /// <summary>
        /// The first lash comes no sooner than 0.25 s after spawning.
        /// </summary>
        private const float TongueDelay = 0.25f;
        /// <summary>
        /// A toad that never finds a target removes itself this long after spawning.
        /// </summary>
        private const float NoTargetTime = 0.9f;
        private const float AfterGrabTime = 0.35f;
        /// <summary>
        /// The tongue grows from the mouth to its full length over this time.
        /// </summary>
        private const float ExtendTime = 0.12f;
        private const float StateInterval = 0.1f;
        /// <summary>
        /// A copy that hears no state for this long destroys itself.
        /// </summary>
        private const float CopyTimeout = 3f;

        private SpriteRenderer sr;
        private WolfHealth hp;

        private float dieAt = 0f;
        private float nextStateSend = 0f;
        private float lastNetUpdate = 0f;
        private float nextTongue = 0f;
        private bool lashed = false;

        // What is currently held, if anything. A dummy has nothing of its own to
        // move it, so the toad moves it and remembers it here.
        private Transform grabbed;
        private DummyTarget grabbedDummy;
        private float grabStart;
        private float grabUntil;

        private Transform tongue;
        private Transform tongueEdge;
        private Transform tongueTip;
        /// <summary>
        /// Shared by every toad and built only once.
        /// </summary>
        private static Sprite segmentSprite;
        private static Sprite discSprite;

        private void Start()
        {
            sr = transform.Find("Visual").GetComponent<SpriteRenderer>();
            hp = GetComponent<WolfHealth>();

            dieAt = Time.time + NoTargetTime;
            lastNetUpdate = Time.time;
            nextTongue = Time.time + TongueDelay;

            // It stands on the ground, so it must not stop a character at its
            // collider.
            var box = GetComponent<BoxCollider2D>();
            if (box != null)
            {
                foreach (var player in PlayerManager.instance.players)
                {
                    // IgnoreCollision works per collider pair, so every collider under each player
                    // is paired with the box, not just the root's.
                    foreach (var col in player.GetComponentsInChildren<Collider2D>())
                    {
                        Physics2D.IgnoreCollision(box, col);
                    }
                }
            }

            BuildTongue();
        }

        private void Update()
        {
            // This check runs on every client, authority and copy alike.
            if (owner == null || owner.data.dead)
            {
                Destroy(gameObject);
                return;
            }

            // The tongue is updated before the authority check, so copies draw it and release the
            // grab on their own clock too.
            UpdateTongue();

            if (!isAuthority)
            {
                if (Time.time - lastNetUpdate > CopyTimeout)
                {
                    Destroy(gameObject);
                }
                return;
            }

            // Before a lash this is spawn + 0.9 s. After a lash it becomes hold + 0.35 s, e.g. 2 +
            // 0.35 = 2.35 s.
            if (Time.time >= dieAt)
            {
                Destroy(gameObject);
                return;
            }

            Transform target = FindTarget(out Player foundPlayer, out DummyTarget foundDummy);

            // Turn towards the target before grabbing, so the tongue leaves the
            // side it is on. Once holding, the mouth must stay where the target
            // is being held, so it stops tracking.
            if (grabbed == null && target != null)
            {
                Face(target.position.x - transform.position.x);
            }

            // lashed is only ever set, never cleared, so each toad lashes once. FindTarget also
            // returns null from then on.
            if (!lashed && target != null && Time.time >= nextTongue)
            {
                lashed = true;
                float holdTime = TigerBuffs.Active(owner) ? TigerBuffs.ToadHold : HoldTime;
                dieAt = Time.time + holdTime + AfterGrabTime;

                // A player's grab goes out through WolfNet. A dummy is grabbed here directly, and
                // grabbedDummy is set after StartGrab, which leaves it untouched.
                if (foundPlayer != null)
                {
                    WolfNet.SendToadGrab(this, foundPlayer, holdTime);
                    ShadowDamage.Hit(this, foundPlayer, TongueDamage, Vector2.up);
                }
                else
                {
                    StartGrab(target, holdTime);
                    grabbedDummy = foundDummy;
                    ShadowDamage.HitDummy(this, foundDummy, TongueDamage);
                }
            }

            // A grabbed dummy is moved by the toad itself, with a plain lerp
            // towards the hold point.
            if (grabbedDummy != null && grabbed != null)
            {
                Vector2 hold = HoldPoint();
                // The factor 1 - e^(-10·dt) makes the pull independent of frame rate. After 0.3 s
                // about 95% of the gap is closed (e^-3 ≈ 0.05).
                grabbedDummy.transform.position = Vector2.Lerp(
                    grabbedDummy.transform.position,
                    hold,
                    1f - Mathf.Exp(-10f * Time.deltaTime));
            }

            if (Time.time >= nextStateSend)
            {
                nextStateSend = Time.time + StateInterval;
                // The last flag is always false for a toad.
                WolfNet.SendState(this,
                    sr.flipX,
                    hp != null ? hp.Ratio : 1f,
                    grabbed != null,
                    false);
            }
        }

        /// <summary>
        /// The hold window is measured from now. The toad faces the target once here; Update stops
        /// turning while holding.
        /// </summary>
        public void StartGrab(Transform target, float duration)
        {
            grabbed = target;
            grabStart = Time.time;
            grabUntil = Time.time + duration;
            Face(target.position.x - transform.position.x);
        }

        public Vector2 HoldPoint()
        {
            // 1.1 units in front of the mouth and 0.2 up, mirrored with the sprite.
            float side = sr != null && sr.flipX ? -1f : 1f;
            return MouthWorld() + new Vector2(side * 1.1f, 0.2f);
        }

        // Flipping mirrors the sprite, and the mouth has to be mirrored with it
        // or the tongue would leave the wrong cheek.
        private Vector2 MouthWorld()
        {
            float side = sr != null && sr.flipX ? -1f : 1f;
            return (Vector2)transform.position + new Vector2(ToadSprites.Mouth.x * side, ToadSprites.Mouth.y);
        }

        private void Face(float dx)
        {
            // A dead zone of 0.3 units keeps the toad from flipping back and forth when a target
            // is nearly straight above or below.
            if (sr == null || Mathf.Abs(dx) < 0.3f)
            {
                return;
            }
            sr.flipX = dx < 0f;
        }

        /// <summary>
        /// The nearest thing worth lashing at: an enemy player or a training
        /// dummy. Only one is chosen, since a tongue has one tip.
        /// </summary>
        private Transform FindTarget(out Player foundPlayer, out DummyTarget foundDummy)
        {
            foundPlayer = null;
            foundDummy = null;
            Transform best = null;
            // Starting at the range means anything farther is never chosen. The tiger widens it to
            // ToadRange.
            float bestDist = TigerBuffs.Active(owner) ? TigerBuffs.ToadRange : TongueRange;
            Vector2 here = transform.position;

            if (lashed)
            {
                // Already committed; do not swap targets mid-lash.
                return null;
            }

            foreach (var player in PlayerManager.instance.players)
            {
                // Dummies have no team and are always considered.
                if (player.teamID == owner.teamID || player.data.dead)
                {
                    continue;
                }
                float d = Vector2.Distance(player.transform.position, here);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = player.transform;
                    foundPlayer = player;
                    // Only one of foundPlayer and foundDummy is ever non-null.
                    foundDummy = null;
                }
            }

            // Players are checked first and the comparison is strict, so on an exact tie the
            // player is kept.
            foreach (var dummy in DummyTarget.All)
            {
                float d = Vector2.Distance(dummy.transform.position, here);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = dummy.transform;
                    foundDummy = dummy;
                    foundPlayer = null;
                }
            }

            return best;
        }

        // --------------------------------------------------------------- tongue

        // Everything the tongue is made of is drawn with the same two sprites,
        // because a tongue is just a rectangle or a disc that can be moved.
        private void BuildTongue()
        {
            if (segmentSprite == null)
            {
                Texture2D white = Texture2D.whiteTexture;
                // The pivot is at the left middle and there is one unit per texture width. An x
                // scale of len then stretches exactly len units out from the mouth.
                segmentSprite = Sprite.Create(white, new Rect(0, 0, white.width, white.height), new Vector2(0f, 0.5f), white.width);
                // 32 px at 32 ppu is one unit across, so the tip scale of 0.55 gives a 0.55-unit
                // disc.
                discSprite = Sprite.Create(MakeDisc(32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
            }

            // Orders 11 to 13 sit above the body's 10. The darker edge is 0.42 thick under a 0.28
            // tongue, leaving a 0.07 outline on each side.
            tongueEdge = NewPart("TongueEdge", segmentSprite, new Color(0.24f, 0.05f, 0.13f), 11);
            tongue = NewPart("Tongue", segmentSprite, new Color(0.89f, 0.38f, 0.56f), 12);
            tongueTip = NewPart("TongueTip", discSprite, new Color(0.94f, 0.47f, 0.63f), 13);
            SetTongueVisible(false);
        }

        private Transform NewPart(string name, Sprite sprite, Color color, int order)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var r = go.AddComponent<SpriteRenderer>();
            r.sprite = sprite;
            r.color = color;
            r.sortingOrder = order;
            return go.transform;
        }

        private void SetTongueVisible(bool on)
        {
            tongue.gameObject.SetActive(on);
            tongueEdge.gameObject.SetActive(on);
            tongueTip.gameObject.SetActive(on);
        }

        /// <summary>
        /// Every client recomputes the same shape from the same two points, so
        /// the tongue lands where it looks like it lands on all of them.
        /// </summary>
        private void UpdateTongue()
        {
            // The release is decided by time on each client, not by a message.
            bool on = grabbed != null && Time.time < grabUntil;
            if (!on && grabbed != null)
            {
                // Released at the end.
                grabbed = null;
                grabbedDummy = null;
            }

            if (sr != null)
            {
                sr.sprite = ToadSprites.Get(on ? ToadSprites.Open : ToadSprites.Closed);
            }

            SetTongueVisible(on);
            if (!on)
            {
                return;
            }

            Vector2 from = MouthWorld();
            Vector2 delta = (Vector2)grabbed.position - from;
            // Linear growth: at 0.06 s of the 0.12 s the tongue covers half the distance.
            float len = delta.magnitude * Mathf.Clamp01((Time.time - grabStart) / ExtendTime);
            float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

            foreach (var part in new[] { tongueEdge, tongue })
            {
                part.position = new Vector3(from.x, from.y, transform.position.z);
                part.rotation = Quaternion.Euler(0f, 0f, angle);
            }
            tongueEdge.localScale = new Vector3(len, 0.42f, 1f);
            tongue.localScale = new Vector3(len, 0.28f, 1f);

            Vector2 end = from + delta.normalized * len;
            tongueTip.position = new Vector3(end.x, end.y, transform.position.z);
            tongueTip.localScale = Vector3.one * 0.55f;
        }

        private static Texture2D MakeDisc(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            float r = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The alpha is opaque for d up to 5/6 and fades to zero at the rim. For a 32
                    // px disc that fade is about the last 2.7 px.
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(r, r)) / r;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01((1f - d) * 6f)));
                }
            }
            tex.Apply();
            return tex;
        }

        // ------------------------------------------------------------- network

        public override void ApplyNetworkState(Vector2 pos, bool flip, float hpRatio, bool isGrabbing, bool unused)
        {
            // Any state, even an unchanged one, resets the copy timeout.
            lastNetUpdate = Time.time;
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
            if (sr != null && grabbed == null)
            {
                // While holding someone the body faces them, so the sent flip is
                // ignored.
                sr.flipX = flip;
            }
            if (hp == null)
            {
                // hp is otherwise looked up only in Start, so a state that arrives first fetches
                // it here.
                hp = GetComponent<WolfHealth>();
            }
            if (hp != null)
            {
                hp.SetFromNetwork(hpRatio, false);
            }
        }

        private void OnDestroy()
        {
            UnregisterAndAnnounce();
        }
    }
}
