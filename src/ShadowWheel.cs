/*
 * Builds a screen-space overlay for one page of the wheel and tracks which item the aim points at.
 * Open lays out one slot per item, clockwise from the top, and asks the ShadowCaster for each
 * item's icon, name, cost, cooldown and counts. It keeps the items and their slots in two lists in
 * matching order. Hover maps an aim vector onto that same clockwise layout, sets Hovered and
 * enlarges that slot. The wheel holds no reference to the caster, so the figures it shows are the
 * ones read when Open ran.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MyFirstMod
{
    /// <summary>
    /// The wheel overlay of one page: its items around a ring, each with its icon, name, cost,
    /// cooldown left and how many are out. What the player can't afford is dimmed and the
    /// selected one is marked. The page header sits on top; an empty page shows its text.
    /// The item in the aim's direction is the hovered one.
    /// </summary>
    public class ShadowWheel : MonoBehaviour
    {
        private const float Radius = 260f;
        private const float IconSize = 96f;

        /// <summary>
        /// Filled in Open in step with slots, so index i in both lists is the same item; Hover
        /// relies on that.
        /// </summary>
        private readonly List<ShadowDef> items = new List<ShadowDef>();
        private readonly List<RectTransform> slots = new List<RectTransform>();

        public ShadowDef Hovered { get; private set; }

        public static ShadowWheel Open(Player player, List<ShadowDef> items, ShadowDef selected, ShadowCaster caster,
                                       string header, string emptyText)
        {
            GameObject go = new GameObject("ShadowWheel_" + player.playerID, typeof(RectTransform));
            ShadowWheel wheel = go.AddComponent<ShadowWheel>();
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 500 draws this canvas above overlay canvases with a lower order.
            canvas.sortingOrder = 500;

            // The header sits 404 units above centre (260 + 96 x 1.5), clear of the top slot's
            // icon.
            Label(go.transform, "Header", header, new Vector2(0f, Radius + IconSize * 1.5f), 30f);
            if (items.Count == 0)
            {
                Label(go.transform, "Empty", emptyText, Vector2.zero, 28f);
            }

            for (int i = 0; i < items.Count; i++)
            {
                ShadowDef item = items[i];
                // Item 0 is at the top (90 degrees) and the rest follow clockwise; with four
                // items, item 1 is at 0 degrees, on the right at (260, 0).
                float angle = (90f - i * 360f / items.Count) * Mathf.Deg2Rad;

                RectTransform slot = (RectTransform)new GameObject("Item", typeof(RectTransform)).transform;
                slot.SetParent(go.transform, false);
                slot.anchoredPosition = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Radius;
                slot.sizeDelta = new Vector2(IconSize, IconSize);

                // The mark is added to the slot before the icon, so it is drawn beneath it and
                // shows as a ring 1.3 times the icon's size.
                if (item == selected)
                {
                    Image mark = new GameObject("Selected", typeof(RectTransform)).AddComponent<Image>();
                    mark.transform.SetParent(slot, false);
                    ((RectTransform)mark.transform).sizeDelta = new Vector2(IconSize * 1.3f, IconSize * 1.3f);
                    mark.sprite = ElephantSprites.Disc();
                    mark.color = new Color(1f, 0.88f, 0.54f, 0.8f);
                    mark.raycastTarget = false;
                }

                bool affordable = caster.CanAfford(item);
                Color tint = affordable ? Color.white : new Color(0.45f, 0.45f, 0.5f, 0.6f);
                Image icon = new GameObject("Icon", typeof(RectTransform)).AddComponent<Image>();
                icon.transform.SetParent(slot, false);
                ((RectTransform)icon.transform).sizeDelta = new Vector2(IconSize, IconSize);
                icon.sprite = caster.IconOf(item);
                icon.preserveAspect = true;
                icon.raycastTarget = false;
                icon.color = tint;

                float cost = caster.CostOf(item), cooldown = caster.CooldownLeft(item);
                // Toggle items have no summons out, so they get no "x/y out" part; Trim drops the
                // leading spaces when there is no cost, so a free item on cooldown reads "2.5s".
                string details = "";
                if (cost > 0f) details += cost.ToString("F0") + " CE";
                if (cooldown > 0f) details += "  " + cooldown.ToString("F1") + "s";
                if (item.Toggle == null) details += "  " + caster.ActiveCount(item) + "/" + caster.MaxActive(item) + " out";
                // The label sits 86.4 units below the slot's centre and takes the same dimming
                // tint as the icon.
                Label(slot, "Label", caster.NameOf(item) + "\n<size=70%>" + details.Trim() + "</size>",
                    new Vector2(0f, -IconSize * 0.9f), 22f).color = tint;

                wheel.items.Add(item);
                wheel.slots.Add(slot);
            }
            return wheel;
        }

        /// <summary>Hovers the item whose place on the ring is nearest the aim's direction.</summary>
        public void Hover(Vector2 aim)
        {
            // With no items nothing is hovered and Hovered keeps its value.
            if (items.Count == 0) return;
            float step = 360f / items.Count;
            float aimAngle = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            // Turns the counter-clockwise angle from +x into the clockwise angle from the top that
            // Open used, shifts it by half a sector so each item owns the sector centred on it,
            // and wraps it into 0..360; the modulo folds a result of exactly 360 back to item 0.
            // With two items and the aim straight down: 90 + 90 + 90 = 270, and 270 / 180 gives
            // item 1, the bottom slot. A zero aim counts as pointing right.
            int index = (int)(Mathf.Repeat(90f - aimAngle + step / 2f, 360f) / step) % items.Count;
            Hovered = items[index];
            for (int i = 0; i < slots.Count; i++)
            {
                // Every other slot is reset to scale 1, so only the hovered one stays enlarged.
                slots[i].localScale = Vector3.one * (i == index ? 1.25f : 1f);
            }
        }

        /// <summary>
        /// Each label gets a fixed 420 x 120 box with centred text; its colour is left at the
        /// default for the caller to set.
        /// </summary>
        private static TextMeshProUGUI Label(Transform parent, string name, string text, Vector2 at, float size)
        {
            RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            rt.anchoredPosition = at;
            rt.sizeDelta = new Vector2(420f, 120f);
            TextMeshProUGUI tmp = rt.gameObject.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            tmp.fontSize = size;
            tmp.alignment = TextAlignmentOptions.Center;
            return tmp;
        }
    }
}
