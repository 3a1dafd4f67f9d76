using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// A wheel that fills as the wearer takes a single damage or status type.
    /// A full wheel adapts: that type's damage dealt to the wearer drops by 20%, a status effect's by 25%.
    /// Up to four adaptations stack per type.
    ///
    /// Wheel state and adaptations are synced to everyone.
    /// </summary>
    public class MahoragaWheel : MonoBehaviour
    {
        /// <summary>
        /// When set, the card check in Update is skipped and the wheel stays even without the card.
        /// </summary>
        public bool keepWithoutCard;
        private const float ProgressNeeded = 100f;
        private const float PassiveRate = 3f;
        private const float WheelSize = 1.7f;
        private const float StateInterval = 0.2f;
        private const float CheckInterval = 0.5f;
        /// <summary>
        /// Seconds after Awake before the missing-card check may destroy the wheel.
        /// </summary>
        private const float GracePeriod = 2f;

        // switched by the bound key
        public bool On { get; private set; } = true;

        private Player player;
        private int active = -1;
        private float progress;
        private float rate;
        private float angle;
        private float clunkFrom;
        private float clunkUntil;
        private float flashUntil;
        private float nextStateSend;
        private float nextCheck;
        private float graceUntil;

        private Transform root;
        private Transform spin;
        private SpriteRenderer wheelSr;
        private SpriteRenderer glowSr;
        private readonly List<SpriteRenderer> pips = new List<SpriteRenderer>();
        private static Sprite wheelSprite;

        /// <summary>
        /// Only the owning machine fills progress and decides adaptations. Copies take both from
        /// ApplyNetworkState.
        /// </summary>
        private bool IsLocal => player != null && player.data.view.IsMine;

        /// <summary>
        /// True if this player has a wheel and it is on.
        /// </summary>
        public static bool IsOn(Player p)
        {
            var w = p != null ? p.GetComponent<MahoragaWheel>() : null;
            return w != null && w.On;
        }

        /// <summary>
        /// Called by the key bind. Flips the local wheel and shares the state.
        /// </summary>
        public static void RequestToggle(Player p)
        {
            var w = p != null ? p.GetComponent<MahoragaWheel>() : null;
            if (w == null) return;
            Debug.Log("[Mahoraga] wheel switched " + (w.On ? "off" : "on"));
            // On is not changed here. The flipped value is sent, and SetOn applies it.
            Adaptation.SendToggle(p, !w.On);
        }

        /// <summary>
        /// Applied on every machine. Turning the wheel off wipes its progress.
        /// </summary>
        public void SetOn(bool on)
        {
            On = on;
            if (!on)
            {
                active = -1;
                progress = 0f;
                rate = 0f;
            }
        }

        /// <summary>
        /// Card icon: the wheel sprite.
        /// </summary>
        public static Sprite Icon() => GetWheelSprite();

        private void Awake()
        {
            player = GetComponent<Player>();
            graceUntil = Time.time + GracePeriod;
        }

        private void Start()
        {
            BuildVisual();
        }

        /// <summary>
        /// Progress comes from what the wearer takes, one type at a time.
        /// </summary>
        public void Feed(AdaptType t, float amount)
        {
            if (!IsLocal || player.data.dead || !On) return;
            // A type already at MaxLevel never becomes active, so progress never builds toward a
            // level past the cap.
            if (Adaptation.Level(player, t) >= Adaptation.MaxLevel) return;
            // One type fills at a time. The first type fed after a reset takes the wheel, and
            // other types are ignored until it adapts or is reset.
            if (active < 0) { active = (int)t; progress = 0f; }
            if (active != (int)t) return;
            progress += amount;
            // Rate only drives spin speed and decays in Update. Feeding 10 adds 10 progress and 20
            // rate.
            rate += amount * 2f;
        }

        private void Update()
        {
            if (player == null) { Destroy(this); return; }

            if (Time.time >= nextCheck)
            {
                nextCheck = Time.time + CheckInterval;
                // The card is checked every 0.5 s rather than every frame, and not during the
                // grace period.
                if (!keepWithoutCard && Time.time >= graceUntil
                    && !Shadows.HasCard(player, MahoragaCard.CardTitle))
                {
                    Destroy(this);
                    return;
                }
            }

            if (IsLocal && active >= 0 && !player.data.dead)
            {
                // An active type keeps filling at 3 per second with no further hits, so from zero
                // it adapts within 100 / 3 ≈ 33 s.
                progress += PassiveRate * Time.deltaTime;
                if (progress >= ProgressNeeded)
                {
                    var t = (AdaptType)active;
                    int next = Adaptation.Level(player, t) + 1;
                    // Cleared before sending, so the next frame's passive fill does not start over
                    // on the old type.
                    active = -1;
                    progress = 0f;
                    Adaptation.SendAdapted(player, t, next);
                }

                // State goes out at most every 0.2 s, and only from the owner.
                if (Time.time >= nextStateSend)
                {
                    nextStateSend = Time.time + StateInterval;
                    Adaptation.SendState(player, active, progress, rate);
                }
            }

            // rate falls faster the higher it is
            rate = Mathf.MoveTowards(rate, 0f, rate * 1.5f * Time.deltaTime + 0.5f * Time.deltaTime);
        }

        /// <summary>
        /// What a copy sees: the owner's active type and progress; the spin rate never
        /// drops below what is already shown.
        /// </summary>
        public void ApplyNetworkState(int newActive, float newProgress, float newRate)
        {
            // The owner ignores state for itself. Its own values are the source.
            if (IsLocal) return;
            active = newActive;
            progress = newProgress;
            // Max keeps a copy's spin from dropping between updates. The copy's own decay in
            // Update still lowers it.
            rate = Mathf.Max(rate, newRate);
        }

        /// <summary>
        /// Every machine runs this from the adapted RPC: the wheel clunks, flashes
        /// and shows a new pip.
        /// </summary>
        public void OnAdapted(AdaptType t)
        {
            // The owner cleared these before sending. Copies clear them here instead of waiting
            // for the next state update.
            if (!IsLocal) { active = -1; progress = 0f; }
            clunkFrom = angle;
            clunkUntil = Time.time + 0.18f;
            flashUntil = Time.time + 0.5f;
            // Tints the glow to the adapted type for the flash in LateUpdate.
            if (glowSr != null) glowSr.color = Adaptation.Colors[(int)t];
            RefreshPips();
        }

        public void ResetProgress()
        {
            active = -1;
            progress = 0f;
            rate = 0f;
            RefreshPips();
        }

        private void BuildVisual()
        {
            root = new GameObject("MahoragaWheel").transform;
            spin = new GameObject("Spin").transform;
            spin.SetParent(root, false);

            glowSr = NewPart("Glow", ElephantSprites.Disc(), root, 30, new Color(1f, 1f, 1f, 0f));
            wheelSr = NewPart("Wheel", GetWheelSprite(), spin, 31, Color.white);
            wheelSr.transform.localScale = Vector3.one * WheelSize;
            RefreshPips();
        }

        private SpriteRenderer NewPart(string name, Sprite sprite, Transform parent, int order, Color color)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = order;
            sr.color = color;
            return sr;
        }

        /// <summary>
        /// Adapted markers around the rim, starting at 12 o'clock, one per level.
        /// </summary>
        private void RefreshPips()
        {
            if (root == null) return;
            // Pips are rebuilt from scratch from the current levels, in type order.
            foreach (var p in pips) if (p != null) Destroy(p.gameObject);
            pips.Clear();

            for (int t = 0; t < Adaptation.TypeCount; t++)
                for (int l = 0; l < Adaptation.Level(player, (AdaptType)t); l++)
                    pips.Add(NewPart("Adapted", ElephantSprites.Disc(), root, 32, Adaptation.Colors[t]));

            for (int i = 0; i < pips.Count; i++)
            {
                // Slots are 15° apart (24 slots), running clockwise from the top. Pip 6 sits at 90
                // - 90 = 0°, which is 3 o'clock.
                float a = (90f - i * (360f / 24f)) * Mathf.Deg2Rad;
                // Radius 1.7 × 0.62 ≈ 1.05 units, just inside the rim.
                pips[i].transform.localPosition = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * (WheelSize * 0.62f);
                pips[i].transform.localScale = Vector3.one * 0.32f;
            }
        }

        private void LateUpdate()
        {
            if (root == null || player == null) return;

            // The root is not parented to the player, so it has to be hidden and moved here by
            // hand.
            bool show = On && !player.data.dead && player.gameObject.activeInHierarchy
                        && !ShadowSwim.IsSwimming(player);
            if (root.gameObject.activeSelf != show) root.gameObject.SetActive(show);
            if (!show) return;

            // a bigger body lifts the wheel, so it keeps its distance
            float scale = Mathf.Clamp(player.transform.localScale.y, 0.7f, 2.5f);
            // At body scale 1 the centre sits 1.25 + 0.935 = 2.185 above the player. Root scale is
            // halfway between 1 and the body scale, so 1.5 at scale 2.
            root.position = player.transform.position
                + Vector3.up * (scale * 1.25f + WheelSize * 0.55f);
            root.localScale = Vector3.one * Mathf.Lerp(1f, scale, 0.5f);

            // A clunk turns the wheel 45° clockwise over 0.18 s. Otherwise it spins at 25 + 6 ×
            // rate deg/s, capped at 720, which is reached at rate ≈ 116.
            if (Time.time < clunkUntil)
                angle = Mathf.Lerp(clunkFrom, clunkFrom - 45f, 1f - (clunkUntil - Time.time) / 0.18f);
            else if (active >= 0)
                angle -= Mathf.Min(720f, 25f + rate * 6f) * Time.deltaTime;
            spin.localRotation = Quaternion.Euler(0f, 0f, angle);

            float glow;
            // The flash fades from 0.9 to 0 over 0.5 s.
            if (Time.time < flashUntil)
                glow = 0.9f * (flashUntil - Time.time) / 0.5f;
            else if (active >= 0)
            {
                // Only the hue is taken here, because alpha is overwritten below.
                glowSr.color = new Color(Adaptation.Colors[active].r, Adaptation.Colors[active].g, Adaptation.Colors[active].b, 0f);
                // The glow runs from 0.2 to 0.7 as progress goes from 0 to 100.
                glow = 0.2f + 0.5f * Mathf.Clamp01(progress / ProgressNeeded);
            }
            else glow = 0f;

            var c = glowSr.color;
            glowSr.color = new Color(c.r, c.g, c.b, glow);
            // The glow pulses between 1.4 and 1.6 wheel sizes.
            glowSr.transform.localScale = Vector3.one * WheelSize * (1.5f + 0.1f * Mathf.Sin(Time.time * 6f));
        }

        private void OnDestroy()
        {
            // The root is a separate object, so it is destroyed explicitly.
            if (root != null) Destroy(root.gameObject);
        }

        private static Sprite GetWheelSprite()
        {
            // The sprite is cached statically. The fallback disc is cached too, so a missing file
            // is not retried.
            if (wheelSprite != null) return wheelSprite;
            var tex = WolfSprite.LoadTexture("mahoraga_wheel.png");
            if (tex == null) return wheelSprite = ElephantSprites.Disc();
            // Pixels per unit equals the width, so the sprite is one unit wide at any resolution,
            // and WheelSize scales it.
            return wheelSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), tex.width);
        }
    }
}
