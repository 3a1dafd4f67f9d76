/*
 * Tracks a wolf's health, sends incoming hits over the network, and draws a two-sprite health bar
 * as child objects. The three damage overrides all pass into ReportHit. ReportHit drops same-team
 * and non-positive hits and lets only one machine send each hit through WolfNet. ApplyDamage then
 * subtracts the amount, and at zero or below it may send a form message for the wolf's variant
 * before destroying the object, while SetFromNetwork mirrors a health ratio onto other machines.
 * Each health change ends in UpdateBar, which draws nothing until Awake has built the bar.
 */
using UnityEngine;

namespace MyFirstMod
{
    // Damageable health for the wolf. Hits are reported over the network,
    // where ApplyDamage lowers the health and destroys the wolf at zero.
    public class WolfHealth : Damagable
    {
        public const float MaxHealth = 200f;

        /// <summary>
        /// Clamped to 0..1, so health 50 of 200 reads 0.25 and the negative health left by a
        /// killing hit reads 0.
        /// </summary>
        public float Ratio => Mathf.Clamp01(health / maxHealth);

        /// <summary>
        /// Also refills current health, so calling this in the middle of a fight fully heals the
        /// wolf.
        /// </summary>
        public void SetMaxHealth(float value)
        {
            maxHealth = value;
            health = value;
            UpdateBar();
        }
        public Player owner;
        public ShadowMinion behavior;
        private float maxHealth = MaxHealth;
        private float health = MaxHealth;
        /// <summary>
        /// Only changes the bar colour, not the fill length.
        /// </summary>
        private bool retreating;
        private Transform barFill;
        private SpriteRenderer barFillRenderer;
        /// <summary>
        /// Read by BuildHealthBar in Awake, so these defaults set the first placement until
        /// SetBarPlacement moves the existing objects.
        /// </summary>
        private float barWidth = 2.16f;
        private float barY = 2.016f;
        private const float BarHeight = 0.2f;
        private Transform barBack;

        public void SetBarVisible(bool visible)
        {
            // Before Awake builds the bar, both references are null and this does nothing.
            if (barBack != null) barBack.gameObject.SetActive(visible);
            if (barFill != null) barFill.gameObject.SetActive(visible);
        }

        public void SetBarPlacement(float width, float y)
        {
            barWidth = width;
            barY = y;
            if (barBack != null)
            {
                barBack.localPosition = new Vector3(0f, barY, 0f);
                // The background is 0.1 wider than the full fill, which leaves a 0.05 border on
                // each side.
                barBack.localScale = new Vector3(barWidth + 0.1f, 0.28f, 1f);
            }
            if (barFill != null)
            {
                // The fill sprite pivots on its left edge, so placing it at -width/2 makes it
                // shrink toward the background's left end.
                barFill.localPosition = new Vector3(-barWidth / 2f, barY, 0f);
            }
            UpdateBar();
        }

        private void Awake()
        {
            BuildHealthBar();
            UpdateBar();
        }

        public void Heal(float amount)
        {
            // Dead wolves cannot be healed, and the result is capped, so 190 plus 30 gives 200.
            if (amount <= 0f || health <= 0f)
            {
                return;
            }
            health = Mathf.Min(maxHealth, health + amount);
            UpdateBar();
        }

        public void SetRetreating(bool value)
        {
            // Skips the redraw when the state has not changed.
            if (retreating == value)
            {
                return;
            }
            retreating = value;
            UpdateBar();
        }

        /// <summary>
        /// Position, weapon, lethal and block flags are ignored; the amount is the vector's length,
        /// so (3, 4) deals 5.
        /// </summary>
        public override void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
        {
            ReportHit(damage.magnitude, damagingPlayer);
        }

        public override void TakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
        {
            ReportHit(damage.magnitude, damagingPlayer);
        }

        public override void TakeDamage(Vector2 damage, Vector2 damagePosition, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
        {
            ReportHit(damage.magnitude, damagingPlayer);
        }

        private void ReportHit(float amount, Player attacker)
        {
            // The owner's own team shouldn't bite the wolf.
            if (attacker != null && owner != null && attacker.teamID == owner.teamID)
            {
                return;
            }
            // behavior supplies the netId needed to address the hit.
            if (amount <= 0f || behavior == null)
            {
                return;
            }
            // The machine that owns the attacking player's view sends the hit, or the authority
            // machine when there is no attacker, so each hit is sent from one place; -1 marks a
            // missing attacker.
            if (!(attacker != null ? attacker.data.view.IsMine : behavior.isAuthority))
            {
                return;
            }
            WolfNet.SendDamage(behavior.netId, amount, attacker != null ? attacker.playerID : -1);
        }

        // Runs when a reported hit arrives, where the authoritative value lives.
        public void ApplyDamage(float amount)
        {
            // Destroy takes effect only at the end of the frame, so this guard stops a later hit
            // in the same frame from sending the death messages again.
            if (health <= 0f)
            {
                return;
            }
            health -= amount;
            // The logged value is floored at 0 even though health itself can go negative.
            Debug.Log("[Wolf] took " + amount.ToString("F0") + " damage, health now " + Mathf.Max(health, 0f).ToString("F0"));
            UpdateBar();
            if (health <= 0f)
            {
                Debug.Log("[Wolf] died");
                // A dying variant 1 wolf turns into the totality form.
                if (behavior is WolfBehavior && behavior.variant == DivineDogs.White && owner != null)
                {
                    WolfNet.SendFormTotality(owner);
                }
                // Both checks need a WolfBehavior with an owner.
                if (behavior is WolfBehavior && behavior.variant == DivineDogs.Totality && owner != null)
                {
                    WolfNet.SendTotalityDestroyed(owner);
                }
                // The bar objects are children, so they are destroyed along with the wolf.
                Destroy(gameObject);
            }
        }

        // Every machine mirrors the reported value so the bar can display it.
        public void SetFromNetwork(float ratio, bool isRetreating = false)
        {
            // The ratio is scaled by this machine's maxHealth, so 0.5 with the default of 200
            // gives 100; it is not clamped.
            health = ratio * maxHealth;
            retreating = isRetreating;
            UpdateBar();
        }

        private void BuildHealthBar()
        {
            Texture2D pixel = Texture2D.whiteTexture;
            Rect rect = new Rect(0f, 0f, pixel.width, pixel.height);
            // With pixels-per-unit equal to the texture width, each sprite is one unit square, so
            // localScale sets the bar's size directly.
            Sprite quad = Sprite.Create(pixel, rect, new Vector2(0.5f, 0.5f), pixel.width);
            Sprite leftQuad = Sprite.Create(pixel, rect, new Vector2(0f, 0.5f), pixel.width);

            GameObject back = new GameObject("HpBack");
            back.transform.SetParent(transform, false);
            barBack = back.transform;
            back.transform.localPosition = new Vector3(0f, barY, 0f);
            back.transform.localScale = new Vector3(barWidth + 0.1f, 0.28f, 1f);
            SpriteRenderer backRenderer = back.AddComponent<SpriteRenderer>();
            backRenderer.sprite = quad;
            backRenderer.color = new Color(0f, 0f, 0f, 0.75f);
            // The fill uses order 21 so it draws over this background.
            backRenderer.sortingOrder = 20;

            GameObject fill = new GameObject("HpFill");
            fill.transform.SetParent(transform, false);
            fill.transform.localPosition = new Vector3(-barWidth / 2f, barY, 0f);
            barFill = fill.transform;
            barFillRenderer = fill.AddComponent<SpriteRenderer>();
            barFillRenderer.sprite = leftQuad;
            barFillRenderer.sortingOrder = 21;
        }

        private void UpdateBar()
        {
            if (barFill == null) return;
            float ratio = Ratio;
            barFill.localScale = new Vector3(barWidth * ratio, BarHeight, 1f);
            // When not retreating, the colour fades from red at empty to green at full, so a ratio
            // of 0.5 gives (0.6, 0.525, 0.25).
            barFillRenderer.color = retreating
                ? new Color(0.35f, 0.75f, 1f)
                : Color.Lerp(new Color(0.9f, 0.15f, 0.15f), new Color(0.3f, 0.9f, 0.35f), ratio);
        }
    }
}
