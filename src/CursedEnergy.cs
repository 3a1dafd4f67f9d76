using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// A pool of cursed energy on the player — pays for techniques and caps how often
    /// they can be spammed. One per player.
    ///
    /// Each player regenerates their own pool locally; nothing is synced.
    /// </summary>
    public class CursedEnergy : MonoBehaviour
    {
        public const float Max = 100f;
        public const float Regen = 7f;
        public const float DomainRegenBonus = 2.5f;

        private Player player;
        private Transform root;          // the little bar drawn under the player
        private Transform fill;
        private SpriteRenderer fillSr;
        private SpriteRenderer backSr;
        private SpriteRenderer flashSr;
        private float flashUntil;        // white pulse when a cast spends CE
        private float emptyUntil;        // red pulse when a cast is refused
        private bool wasDead;

        private const float BarWidth = 1.6f;
        private const float BarHeight = 0.13f;

        public float Current { get; private set; }

        private void Awake()
        {
            player = GetComponent<Player>();
            Current = Max;
        }

        /// <summary>
        /// Tries to spend `cost` CE. Returns true when there was enough. A cost of zero
        /// always succeeds.
        /// </summary>
        public bool TrySpend(float cost)
        {
            if (cost <= 0f) return true;
            // The 0.01 slack lets float drift from regen pass, so 29.995 CE still pays a 30 cost.
            if (Current + 0.01f < cost)
            {
                emptyUntil = Time.time + 0.4f;   // cue that casting is blocked
                return false;
            }
            Current -= cost;
            flashUntil = Time.time + 0.25f;
            return true;
        }

        private void Update()
        {
            if (player == null)
            {
                Destroy(this);   // no player left to drive
                return;
            }
            bool dead = player.data.dead;
            // Held at Max every frame while dead, so nothing spent during death carries into the
            // next life.
            if (dead)
            {
                Current = Max;                       // a fresh life starts full
            }
            else if (wasDead)
            {
                Current = Max;                       // one-time refill on the first frame alive
            }
            wasDead = dead;

            // Inside the domain regen is 7 × 2.5 = 17.5 per second, so empty to full takes about
            // 5.7 s instead of about 14.3 s.
            float regen = Regen * (ChimeraDomain.Inside(player) ? DomainRegenBonus : 1f);
            Current = Mathf.Min(Max, Current + regen * Time.deltaTime);
        }

        private void LateUpdate()
        {
            // Only the owning client sees its bar, and it is built lazily on the first visible
            // frame.
            bool visible = player != null && player.data.view.IsMine && !player.data.dead
                           && player.gameObject.activeInHierarchy && !ShadowSwim.IsSwimming(player);
            if (visible && root == null) Build();
            if (root == null) return;
            if (root.gameObject.activeSelf != visible) root.gameObject.SetActive(visible);
            if (!visible) return;

            // At scale 1 the bar sits 1.5 units below the player. It grows only halfway with size,
            // so scale 2 gives a bar scale of 1.5.
            float scale = Mathf.Clamp(player.transform.localScale.y, 0.7f, 2.5f);
            root.position = player.transform.position
                          + Vector3.down * (scale * 1.05f + 0.45f);
            root.localScale = Vector3.one * Mathf.Lerp(1f, scale, 0.5f);

            float ratio = Current / Max;
            fill.localScale = new Vector3(BarWidth * ratio, BarHeight, 1f);

            // Energy glows whiter as it refills; red when you just failed to cast.
            Color c = Color.Lerp(new Color(0.45f, 0.35f, 1f), new Color(0.55f, 0.85f, 1f), ratio);
            if (Time.time < emptyUntil) c = Color.Lerp(c, new Color(1f, 0.25f, 0.25f),
                Mathf.PingPong(Time.time * 12f, 1f));
            fillSr.color = c;
            // Alpha fades from 0.8 to 0 over the same 0.25 s window that TrySpend sets.
            flashSr.color = new Color(1, 1, 1, Time.time < flashUntil
                ? (flashUntil - Time.time) / 0.25f * 0.8f : 0f);
            flashSr.transform.localScale = new Vector3(BarWidth * ratio, BarHeight, 1f);
        }

        private void Build()
        {
            // A white square stretched flat reads as a bar.
            Texture2D tex = Texture2D.whiteTexture;
            Rect r = new Rect(0, 0, tex.width, tex.height);
            // Pixels per unit equals the texture width, so the sprite is one unit square and
            // localScale is its world size.
            Sprite square = Sprite.Create(tex, r, new Vector2(0.5f, 0.5f), tex.width);
            // The left-edge pivot makes the bar shrink toward its left end; with the -BarWidth/2
            // offset a full bar is centred.
            Sprite bar = Sprite.Create(tex, r, new Vector2(0f, 0.5f), tex.width);

            // The root is unparented, so OnDestroy must remove it or it stays in the scene.
            root = new GameObject("CursedEnergyBar").transform;
            backSr = Part("Back", square, 19, new Color(0.05f, 0.03f, 0.1f, 0.8f));
            backSr.transform.localScale = new Vector3(BarWidth + 0.08f, BarHeight + 0.07f, 1f);

            fillSr = Part("Fill", bar, 20, Color.white);
            fill = fillSr.transform;
            fill.localPosition = new Vector3(-BarWidth / 2f, 0f, 0f);

            flashSr = Part("Flash", bar, 21, new Color(1, 1, 1, 0f));
            flashSr.transform.localPosition = new Vector3(-BarWidth / 2f, 0f, 0f);
        }

        private SpriteRenderer Part(string name, Sprite sprite, int order, Color color)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(root, false);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = order;
            sr.color = color;
            return sr;
        }

        private void OnDestroy() { if (root != null) Destroy(root.gameObject); }
    }
}
