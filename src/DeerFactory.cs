/*
 * Assembles a round deer at a ground spot and registers it in WolfNet.Wolves under the given id.
 * It adds a shootable trigger hitbox and a health bar sized from DeerSprites, and it marks the
 * copy as authoritative only on the owner's machine.
 */
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// Builds the deer GameObject: its behaviour, hitbox and health.
    /// </summary>
    public static class DeerFactory
    {
        public static GameObject Create(Player owner, int id, Vector3 groundSpot)
        {
            GameObject go = new GameObject("RoundDeer");
            go.transform.position = groundSpot;

            DeerBehavior deer = go.AddComponent<DeerBehavior>();
            deer.owner = owner;
            deer.netId = id;
            // Only the owning player's machine gets true here; every other copy is marked as a
            // replica.
            deer.isAuthority = owner.data.view.IsMine;
            // This overwrites any existing entry with the same id.
            WolfNet.Wolves[id] = deer;

            // Trigger collider so it can be shot down.
            BoxCollider2D col = go.AddComponent<BoxCollider2D>();
            // The box covers 60% of the sprite width and 75% of the body height. Its centre is
            // raised to 45% of the body height so it sits over the body.
            col.size = new Vector2(DeerSprites.Width * 0.6f, DeerSprites.BodyHeight * 0.75f);
            col.offset = new Vector2(0f, DeerSprites.BodyHeight * 0.45f);
            col.isTrigger = true;
            go.layer = ShadowLayers.HitboxLayer;

            WolfHealth health = go.AddComponent<WolfHealth>();
            health.owner = owner;
            health.behavior = deer;
            health.SetMaxHealth(DeerBehavior.MaxHealth);
            health.SetBarPlacement(2.2f, DeerSprites.BodyHeight + 0.4f);

            Debug.Log($"[Deer] summoned {id} for player {owner.playerID}"
                      + (deer.isAuthority ? " (controlled here)" : " (copy)"));

            return go;
        }
    }
}
