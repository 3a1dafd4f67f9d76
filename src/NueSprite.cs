/*
 * Loads and caches the Nue frame sprites, and builds a Nue GameObject from them. The builder gives
 * it a visual, a hitbox, a NueBehavior registered in WolfNet.Wolves under the given id, and a
 * WolfHealth bar.
 */
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// The Nue sprite frames, scaled to NueWidth units wide.
    /// A missing frame falls back to the up frame, and a missing up frame to the wolf sprite.
    /// </summary>
    public static class NueSprites
    {
        public const float NueWidth = 5.5f;
        /// <summary>
        /// Indexes into Files and cached.
        /// </summary>
        public const int    Up = 0, Down = 1, UpShock = 2, DownShock = 3;

        private static readonly string[] Files =
        {
            "nue_up.png", "nue_down.png", "nue_up_shock.png", "nue_down_shock.png"
        };

        /// <summary>
        /// One slot per file; fallback sprites are cached too, so a file that failed to load is not
        /// loaded again.
        /// </summary>
        private static readonly Sprite[] cached = new Sprite[Files.Length];

        public static Sprite Get(int frame)
        {
            if (cached[frame] != null) return cached[frame];
            var tex = WolfSprite.LoadTexture(Files[frame]);
            if (tex == null)
                return cached[frame] = (frame == Up ? WolfSprite.Get(0) : Get(Up));

            cached[frame] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), tex.width / NueWidth);
            return cached[frame];
        }
    }

    /// <summary>
    /// Builds the Nue object: sprite, hitbox, behaviour and health bar.
    /// </summary>
    public static class NueFactory
    {
        public static GameObject Create(Player owner, int id, Vector3 position)
        {
            var go = new GameObject("Nue");
            go.transform.position = position;

            var vis = new GameObject("Visual");
            vis.transform.SetParent(go.transform, false);
            var sr = vis.AddComponent<SpriteRenderer>();
            sr.sprite = NueSprites.Get(NueSprites.Up);
            sr.sortingOrder = 11;

            // The hitbox is sized from the sprite's bounds, so the sprite has to be assigned
            // first.
            ShadowBody.AddHitbox(go, sr.sprite.bounds, 0.5f, 0.6f);

            var beh = go.AddComponent<NueBehavior>();
            beh.owner = owner;
            beh.netId = id;
            // Only the owner's machine gets authority; every other machine builds a copy.
            beh.isAuthority = owner.data.view.IsMine;
            // Registering under an id that already exists replaces the earlier entry.
            WolfNet.Wolves[id] = beh;

            var hp = go.AddComponent<WolfHealth>();
            hp.owner = owner;
            hp.behavior = beh;
            hp.SetMaxHealth(NueBehavior.MaxHealth);
            hp.SetBarPlacement(2.4f, 2.0f);

            Debug.Log("[Nue] spawned " + id + " for player " + owner.playerID
                + (beh.isAuthority ? " (controlled here)" : " (copy)"));

            return go;
        }
    }
}
