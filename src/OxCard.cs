using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;

namespace MyFirstMod
{
    // =======================================================================
    //  PIERCING OX - charges on a straight line where its summoner aims.
    //  The longer the charge has run without stopping, the harder each
    //  blow lands.
    // =======================================================================
    public class OxCard : CustomCard
    {
        public const string CardTitle = "Piercing Ox";

        /// <summary>
        /// The card can be taken only once per player.
        /// </summary>
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
                                       CharacterStatModifiers statModifiers, Block block)
        { cardInfo.allowMultiple = false; }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
                                       HealthHandler health, Gravity gravity, Block block,
                                       CharacterStatModifiers characterStats)
        {
            // Added only when absent, so taking this card never gives the player a second
            // ShadowCaster.
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
                player.gameObject.AddComponent<ShadowCaster>();
        }

        protected override string GetTitle() { return CardTitle; }
        protected override string GetDescription()
        {
            return "Adds Piercing Ox to your Ten Shadows. It charges in a straight line where you aim; "
                 + "the longer it runs without stopping, the harder it hits.";
        }
        protected override GameObject GetCardArt() { return CardArt.Get("ox_cardart.png"); }
        protected override CardInfo.Rarity GetRarity() { return CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// The numbers come from OxBehavior's constants, so the card follows any retuning. F0 drops
        /// the decimals.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                CardArt.Stat(true,  "Charge damage",   OxBehavior.MinDamage.ToString("F0") + "-"
                                                       + OxBehavior.MaxDamage.ToString("F0")),
                CardArt.Stat(true,  "Full power after", OxBehavior.FullPowerDistance.ToString("F0") + " units"),
                CardArt.Stat(true,  "Ox health",       OxBehavior.MaxHealth.ToString("F0")),
                CardArt.Stat(false, "Cooldown",        OxBehavior.SummonCooldown.ToString("F0") + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.EvilPurple; }
        public override string GetModName() { return "JJK Ten Shadows"; }
    }

    // ---- the ox's costume ---------------------------------------------

    public static class OxSprites
    {
        private static readonly string[] Files =
        {
            "ox.png",
            "ox_run.png",
        };

        public const int Stand = 0;
        public const int Run = 1;

        private static readonly Sprite[] cached = new Sprite[Files.Length];

        // The art runs 520px to a width of 5.5 units.
        public const float Width = 5.5f;
        /// <summary>
        /// About 94.5 pixels per unit. Unlike the Nue, this is fixed: an image of another width
        /// draws at another size, e.g. 1040px gives 11 units.
        /// </summary>
        private const float PixelsPerUnit = 520f / Width;

        public static Sprite Get(int frame)
        {
            if (cached[frame] != null) return cached[frame];
            Texture2D tex = WolfSprite.LoadTexture(Files[frame]);
            // If an image is missing, fall back to another sprite so a
            // forgotten file never leaves an invisible ox.
            if (tex == null) return cached[frame] = frame == Stand
                ? WolfSprite.Get(0)
                : Get(Stand);
            // The pivot sits just above the bottom edge, so the transform marks the ox's feet and
            // groundSpot stands it on the ground.
            return cached[frame] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                                                 new Vector2(0.5f, 0.04117647f), PixelsPerUnit);
        }

        // The height of a drawn ox.
        public static readonly float BodyHeight = 2.7076924f;
    }

    // ---- a wall is a wall ----------------------------------------------

    // The nearest solid map hit along a ray, skipping triggers and players.
    public static class MapCast
    {
        public static bool Cast(int mask, Vector2 origin, Vector2 dir, float distance,
                                out RaycastHit2D result)
        {
            result = default(RaycastHit2D);
            float best = float.MaxValue;
            // Every hit, not just the nearest: the nearest hit can be a
            // trigger or a player's collider, which would hide a real wall
            // behind it.
            RaycastHit2D[] all = Physics2D.RaycastAll(origin, dir, distance, mask);
            foreach (var h in all)
            {
                if (h.collider == null || h.collider.isTrigger) continue;
                // GetComponentInParent also skips colliders on a player's children.
                if (h.collider.GetComponentInParent<Player>() != null) continue;
                // Keeps the smallest distance whatever order the hits come in. Since best starts
                // at MaxValue, no solid hit leaves result at default and returns false.
                if (h.distance >= best) continue;
                best = h.distance;
                result = h;
            }
            return best < float.MaxValue;
        }
    }

    // ---- creating the ox ------------------------------------------------

    public static class OxFactory
    {
        public static GameObject Create(Player owner, int id, Vector3 groundSpot, int dir)
        {
            var go = new GameObject("PiercingOx");
            go.transform.position = groundSpot;
            var ox = go.AddComponent<OxBehavior>();
            ox.owner = owner;
            ox.netId = id;
            ox.variant = dir;   // which way it runs, chosen by whoever set it off
            ox.isAuthority = owner.data.view.IsMine;
            // Registered before its health, so a hit from any client finds the
            // ox on every one of them.
            WolfNet.Wolves[id] = ox;

            // A trigger hitbox sized to the ox's body, on the hitbox layer.
            var col = go.AddComponent<BoxCollider2D>();
            // With the pivot at the feet, the box is 85% of the body tall and centred at half
            // height. That makes it about 2.30 tall, spanning roughly 0.20 to 2.51 above the
            // ground spot.
            col.size = new Vector2(4.125f, OxSprites.BodyHeight * 0.85f);
            col.offset = new Vector2(0f, OxSprites.BodyHeight * 0.5f);
            col.isTrigger = true;
            go.layer = ShadowLayers.HitboxLayer;

            var health = go.AddComponent<WolfHealth>();
            health.owner = owner;
            health.behavior = ox;
            health.SetMaxHealth(OxBehavior.MaxHealth);
            // The bar sits a little above the top of the ox.
            health.SetBarPlacement(2.5f, OxSprites.BodyHeight + 0.5f);

            Debug.Log("[Ox] charging " + id + " for player " + owner.playerID
                     + (ox.isAuthority ? " (controlled here)" : " (copy)"));
            return go;
        }

        // Which way to charge - dead ahead, where the player is looking. If
        // they are not looking a way at all, the way they are facing.
        public static int AimSide(Player owner)
        {
            float ax = owner.data.aimDirection.x;
            // A horizontal aim under 0.05 counts as none, and the sign of localScale.x decides
            // instead. Exact zero falls to the right, so only -1 or 1 comes back.
            if (Mathf.Abs(ax) < 0.05f) ax = owner.transform.localScale.x;
            return ax < 0f ? -1 : 1;
        }
    }
}
