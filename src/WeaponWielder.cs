/*
 * Turns attacking into a melee sword swing for any player with a weapon equipped, instead of
 * gunfire. RequestToggle broadcasts RPCA_Equip, and every client applies it through SetEquipped,
 * which also hides or restores the gun's renderers. Only the owning client reads input in Update
 * and runs Swing, which deals the damage and sends RPCA_Swing so other clients replay the
 * animation. LateUpdate on every client builds the blade lazily and poses it from swingStart and
 * swingDir. The Harmony prefix on WeaponHandler.Attack suppresses normal firing while a weapon is
 * equipped.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using InControl;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.Cards;
using UnityEngine;

namespace MyFirstMod
{
    // =======================================================================
    //  THE BLACK-BLADED SWORD
    //  Toggled in and out per player. With it in hand, attacking is a melee
    //  swing - a forward arc that scales with the player's size - instead of
    //  bullets, and the swing hurts enemy players, enemy wolves and training
    //  dummies. Every player carries their own wielder, so allies all swing
    //  their own.
    // =======================================================================
    public class WeaponWielder : MonoBehaviour
    {
        /// <summary>
        /// Base hit before gun scaling: Swing deals 45 × max(0.2, gun damage), so gun damage 1.5
        /// gives 67.5 and 0.1 gives 9.
        /// </summary>
        public const float SwordDamage = 45f;
        /// <summary>
        /// Base radius of the hit test, grown by player size in Swing; also sets the slash flash's
        /// length.
        /// </summary>
        public const float SwordReach = 3.4f;
        /// <summary>
        /// Multiplied by the gun's attackSpeedMultiplier clamped to 0.4–2, so the real cooldown is
        /// 0.168s to 0.84s.
        /// </summary>
        private const float SwingTime = 0.42f;     // cooldown between swings
        private const float SwingAnim = 0.16f;     // how long the blade sweep lasts
        /// <summary>
        /// Half-angle on each side of the aim, so the arc covers 160° in total.
        /// </summary>
        private const float ArcDegrees = 80f;

        private Player player;
        // The weapon equipped by THIS player (its name), or null. The wielder
        // runs on every client and keeps every player's weapon in step over
        // RPCs, so everyone sees whose blade is drawn.
        private string equipped;
        /// <summary>
        /// Advanced only on the owning client, which is the only one that swings.
        /// </summary>
        private float nextSwing;
        /// <summary>
        /// Throttles the card-ownership check to once every 0.5s.
        /// </summary>
        private float nextCheck;
        /// <summary>
        /// Starts far in the past so no sweep or flash plays before the first swing.
        /// </summary>
        private float swingStart = -10f;
        private Vector2 swingDir = Vector2.right;

        private Transform root;
        private SpriteRenderer swordSr;
        private SpriteRenderer slashSr;
        /// <summary>
        /// Holds only the renderers this component switched off, so restoring never enables ones
        /// that were already hidden.
        /// </summary>
        private readonly List<Renderer> hiddenGun = new List<Renderer>();
        /// <summary>
        /// Static, so every wielder shares one cached sprite.
        /// </summary>
        private static Sprite swordSprite;
        private static Sprite slashSprite;

        private void Awake() { player = GetComponent<Player>(); }

        // =============== queries ===============
        public static string Equipped(Player p)
        {
            var w = p != null ? p.GetComponent<WeaponWielder>() : null;
            return w == null ? null : w.equipped;
        }
        public static bool IsEquipped(Player p) { return Equipped(p) != null; }

        public static void RequestToggle(Player p, string weapon)
        {
            var w = p != null ? p.GetComponent<WeaponWielder>() : null;
            if (w == null) w = p.gameObject.AddComponent<WeaponWielder>();
            // Requesting the weapon already held sends an empty string, which puts it away; any
            // other name switches directly. RPCA_Equip turns the empty string back into null.
            string next = w.equipped == weapon ? "" : weapon;
            NetworkingManager.RPC(typeof(WeaponWielder), nameof(RPCA_Equip), p.playerID, next);
        }

        // =============== networking ===============
        [UnboundRPC]
        public static void RPCA_Equip(int playerId, string weapon)
        {
            var pl = PlayerManager.instance.players.Find(x => x.playerID == playerId);
            if (pl == null) return;
            var w = pl.GetComponent<WeaponWielder>();
            // Added on demand so that every client has a wielder for every player who equips.
            if (w == null) w = pl.gameObject.AddComponent<WeaponWielder>();
            w.SetEquipped(string.IsNullOrEmpty(weapon) ? null : weapon);
        }

        // A player's swing, shown on the screens of everyone else.
        [UnboundRPC]
        public static void RPCA_Swing(int playerId, float dx, float dy)
        {
            var pl = PlayerManager.instance.players.Find(x => x.playerID == playerId);
            var w = pl != null ? pl.GetComponent<WeaponWielder>() : null;
            // The owner already started its own animation inside Swing.
            if (w != null && !pl.data.view.IsMine)
                w.StartSwingVisual(new Vector2(dx, dy));
        }

        private void SetEquipped(string weapon)
        {
            equipped = weapon;
            Debug.Log("[Weapons] player " + player.playerID + (weapon != null ? " equipped " + weapon
                                                                               : " put the weapon away"));
            // Hides the gun when a weapon is drawn and restores it when the weapon is put away.
            ShowGun(weapon == null);
        }

        private void Update()
        {
            if (player == null) { Destroy(this); return; }

            // put it away if the player no longer holds its card
            if (Time.time >= nextCheck)
            {
                nextCheck = Time.time + 0.5f;
                var caster = player.GetComponent<ShadowCaster>();
                // keepWithoutCard lets the weapon stay drawn after the card is gone.
                bool keeping = caster != null && caster.keepWithoutCard;
                if (equipped != null && !keeping && !Shadows.HasCard(player, equipped))
                    SetEquipped(null);
            }

            // Remote copies and dead players never swing here; other clients only see swings
            // through RPCA_Swing.
            if (equipped == null || player.data.dead || !player.data.view.IsMine) return;

            var input = player.data.input;
            if (input != null && input.shootIsPressed && Time.time >= nextSwing)
            {
                Vector2 dir = input.aimDirection;
                // Falls back from live input aim, to the synced aim, to facing right, so the
                // direction is never zero before Normalize.
                if (dir.sqrMagnitude < 0.01f) dir = player.data.aimDirection;
                if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
                dir.Normalize();
                Swing(dir);
            }
        }

        // =============== swinging ===============
        private void Swing(Vector2 dir)
        {
            // the base gun's attack speed multiplier scales the cooldown
            float rate = player.data.weaponHandler != null && player.data.weaponHandler.gun != null
                ? Mathf.Clamp(player.data.weaponHandler.gun.attackSpeedMultiplier, 0.4f, 2f) : 1f;
            nextSwing = Time.time + SwingTime * rate;

            StartSwingVisual(dir);
            // Sent only to other clients; this one already started its visual on the line above.
            NetworkingManager.RPC_Others(typeof(WeaponWielder), nameof(RPCA_Swing),
                player.playerID, dir.x, dir.y);

            float size = Mathf.Clamp(transform.localScale.y, 0.7f, 2.5f);
            // The reach grows at 60% of the size change: a size of 2 gives 3.4 × 1.6 = 5.44, and
            // the 0.7 floor gives 3.4 × 0.82 ≈ 2.79.
            float reach = SwordReach * Mathf.Lerp(1f, size, 0.6f);
            Vector2 origin = transform.position;

            // damage scales with the base gun's damage
            float gunDamage = player.data.weaponHandler != null && player.data.weaponHandler.gun != null
                ? player.data.weaponHandler.gun.damage : 1f;
            float dmg = SwordDamage * Mathf.Max(0.2f, gunDamage);

            // players
            foreach (var target in PlayerManager.instance.players)
            {
                // Skips the swinger, teammates and dead players.
                if (target == player || target.teamID == player.teamID || target.data.dead) continue;
                // Wider targets are reachable a bit farther out, by 0.4 of their x scale.
                if (!InArc(origin, dir, target.transform.position, reach + target.transform.localScale.x * 0.4f)) continue;
                target.data.healthHandler.CallTakeDamage(dir * dmg, target.transform.position, null, player, true);
                WolfNet.SendPush(target, dir * 12f + Vector2.up * 4f, 0.12f);
            }
            // enemy wolves in the arc take the hit
            foreach (var m in new List<ShadowMinion>(WolfNet.Wolves.Values))
            {
                // Wolves without an owner, wolves on the swinger's team and wolves with no health
                // component are never hit.
                if (m == null || m.owner == null || m.owner.teamID == player.teamID) continue;
                if (m.GetComponent<WolfHealth>() == null) continue;
                if (!InArc(origin, dir, m.transform.position, reach + 1f)) continue;
                // Wolves are damaged through WolfNet by net id rather than on the local object.
                WolfNet.SendDamage(m.netId, dmg, player.playerID);
            }
            // training dummies
            foreach (var d in DummyTarget.All)
                if (InArc(origin, dir, d.transform.position, reach + 0.5f)) d.TakeHit(dmg);
        }

        /// <summary>
        /// Distance is checked first, and anything within 0.8 counts as hit whatever its angle.
        /// Facing right, a target at (1,1) is 1.41 away at 45° and is hit; one at (-2,0) is at 180°
        /// and missed.
        /// </summary>
        private static bool InArc(Vector2 origin, Vector2 dir, Vector2 target, float reach)
        {
            Vector2 to = target - origin;
            float dist = to.magnitude;
            if (dist > reach) return false;
            if (dist < 0.8f) return true;
            return Vector2.Angle(dir, to) <= ArcDegrees;
        }

        private void StartSwingVisual(Vector2 dir) { swingDir = dir; swingStart = Time.time; }

        // =============== visuals ===============
        private void LateUpdate()
        {
            // The blade is hidden whenever the player is dead, inactive or swimming in shadow,
            // even if a weapon is equipped.
            bool usable = equipped != null && player != null && !player.data.dead
                          && player.gameObject.activeInHierarchy && !ShadowSwim.IsSwimming(player);
            // Built only the first time it is needed, so players who never equip create no
            // objects.
            if (usable && root == null) Build();
            if (root == null) return;
            if (root.gameObject.activeSelf != usable) root.gameObject.SetActive(usable);
            if (!usable) return;

            float size = Mathf.Clamp(transform.localScale.y, 0.7f, 2.5f);
            Vector2 rest = player.data.aimDirection;
            // The local player follows live input aim, while remote copies rely on the synced
            // aimDirection.
            if (player.data.view.IsMine && player.data.input != null)
            {
                Vector2 a = player.data.input.aimDirection;
                if (a.sqrMagnitude > 0.01f) rest = a;
            }
            if (rest.sqrMagnitude < 0.01f) rest = Vector2.right;
            rest.Normalize();

            // the blade sweeps through its arc when it swings, then waits ready
            float age = Time.time - swingStart;
            // Holds the swing's direction for 0.26s after a swing, then follows the aim again.
            Vector2 face = age < 0.26f ? swingDir : rest;
            float baseAngle = Mathf.Atan2(face.y, face.x) * Mathf.Rad2Deg;
            bool flip = face.x < 0f;
            float sweep;
            // Facing right, the sweep runs from +100° to -80° over 0.16s, so at age 0.08 it is
            // +10°. Facing left, it mirrors from -100° to +80°. It then holds until 0.26s and
            // settles into a ±35° guard.
            if (age < SwingAnim)          sweep = Mathf.Lerp(flip ? -100f : 100f, flip ? 80f : -80f, age / SwingAnim);
            else if (age < 0.26f)         sweep = flip ? 80f : -80f;   // hold through the impact beat
            else                          sweep = flip ? -35f : 35f;          // drawn, guard stance

            root.position = transform.position + (Vector3)(face * (0.55f * size));
            root.localScale = Vector3.one * Mathf.Lerp(1f, size, 0.6f);
            swordSr.transform.localRotation = Quaternion.Euler(0f, 0f, baseAngle + sweep);
            // Flipping Y when facing left keeps the blade's edge on the same side after the
            // rotation passes 90°.
            swordSr.flipY = flip;

            // the slash flash
            float flash = age / 0.28f;
            // The flash lasts 0.28s. Its alpha fades from 0.85 to 0 while it grows from 0.85 to
            // 1.05 of its size.
            if (flash < 1f)
            {
                slashSr.enabled = true;
                slashSr.transform.localRotation = Quaternion.Euler(0f, 0f, baseAngle);
                // A negative y scale mirrors the crescent for left-facing swings.
                slashSr.transform.localScale = new Vector3(2.55f, SwordReach * (flip ? -1.2f : 1.2f), 1f)
                    * Mathf.Lerp(0.85f, 1.05f, flash);
                slashSr.color = new Color(0.85f, 0.8f, 1f, 0.85f * (1f - flash));
            }
            else slashSr.enabled = false;
        }

        private void Build()
        {
            root = new GameObject("BlackBladedSword").transform;
            var bladeGo = new GameObject("Blade");
            bladeGo.transform.SetParent(root, false);
            swordSr = bladeGo.AddComponent<SpriteRenderer>();
            swordSr.sprite = SwordSprite();
            // Draws above the slash, which sits at sortingOrder 39.
            swordSr.sortingOrder = 40;
            var slashGo = new GameObject("Slash");
            slashGo.transform.SetParent(root, false);
            slashSr = slashGo.AddComponent<SpriteRenderer>();
            slashSr.sprite = SlashSprite();
            slashSr.sortingOrder = 39;
            slashSr.enabled = false;
        }

        // Put the gun's look away while the sword is out, and bring it back.
        private void ShowGun(bool visible)
        {
            try
            {
                if (!visible)
                {
                    // Restores anything already hidden before hiding again, so repeated equips
                    // don't leave stale entries in hiddenGun.
                    ShowGun(true);
                    var gun = player.data.weaponHandler != null ? player.data.weaponHandler.gun : null;
                    if (gun == null) return;
                    // Passing true includes inactive children.
                    foreach (var r in gun.GetComponentsInChildren<Renderer>(true))
                        if (r.enabled) { r.enabled = false; hiddenGun.Add(r); }
                }
                else
                {
                    foreach (var r in hiddenGun)
                        if (r != null) r.enabled = true;
                    hiddenGun.Clear();
                }
            }
            catch (Exception e) { Debug.Log("[Weapons] could not toggle the gun's look: " + e.Message); }
        }

        // Leaving the game should not leave the gun's look hidden forever.
        private void OnDestroy()
        {
            ShowGun(true);
            // The root is a separate object, not a child of the player, so it has to be destroyed
            // here explicitly.
            if (root != null) Destroy(root.gameObject);
        }

        // =============== the blade ===============
        public static Sprite SwordSprite()
        {
            if (swordSprite != null) return swordSprite;
            Texture2D tex = WolfSprite.LoadTexture("sword.png");
            // Without the file, a plain white texture keeps the blade visible.
            if (tex == null) tex = Texture2D.whiteTexture;
            // Pivot at the grip, so the blade turns around the hand.
            return swordSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height),
                                               new Vector2(0.21875f, 0.5f), tex.width / 2.4f);
        }

        // A soft crescent flash, as a plain texture (no sprite asset needed).
        private static Sprite SlashSprite()
        {
            if (slashSprite != null) return slashSprite;
            var tex = new Texture2D(64, 128, TextureFormat.RGBA32, false);
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 64; x++)
                {
                    // u runs 0–1 across the texture and t runs -1–1 down it. The crescent lies
                    // between a half-circle and 0.55 of it, with soft edges. At t=0 and u=0.8 the
                    // bounds are 1 and 0.55, so a = 1 × 1 = 1; the alpha then fades toward the
                    // tips by 1 − 0.7|t|.
                    float u = x / 64f, t = (y - 64f) / 64f;
                    float outer = Mathf.Sqrt(Mathf.Max(0, 1f - t * t));
                    float inner = 0.55f * Mathf.Sqrt(Mathf.Max(0, 1f - t * t));
                    float a = u < outer && u > inner
                        ? Mathf.Clamp01((outer - u) * 8f) * Mathf.Clamp01((u - inner) * 5f) : 0f;
                    a *= 1f - Mathf.Abs(t) * 0.7f;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            tex.Apply();
            // The pivot at the left middle makes the crescent extend out from the sword's root; at
            // 64 ppu it is 1×2 units before scaling.
            return slashSprite = Sprite.Create(tex, new Rect(0, 0, 64, 128), new Vector2(0f, 0.5f), 64f);
        }
    }

    // While the wielder has its sword out, the gun's basic attack does not
    // fire - the swing does instead. Everything else about the gun stays put.
    [HarmonyPatch(typeof(WeaponHandler), "Attack")]
    internal static class WeaponReplacesGunPatch
    {
        /// <summary>
        /// Returning false skips the original Attack. A handler with no Player above it counts as
        /// unequipped, so it fires normally.
        /// </summary>
        private static bool Prefix(WeaponHandler __instance)
        {
            var player = __instance.GetComponentInParent<Player>();
            return !WeaponWielder.IsEquipped(player);
        }
    }
}
