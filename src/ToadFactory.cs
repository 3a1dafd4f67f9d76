/*
 * Builds a toad minion: a root object at the given position carries the hitbox, behaviour and
 * health, and a child named Visual holds the closed-mouth sprite, which the behaviour looks up by
 * that name. The toad is registered in WolfNet.Wolves under its id. GroundBelow finds a landing
 * point for a summon by casting straight down.
 */
using System.Linq;
using UnityEngine;

namespace MyFirstMod
{
    public static class ToadFactory
    {
        public static GameObject Create(Player owner, int id, Vector3 position)
        {
            var root = new GameObject("Toad");
            root.transform.position = position;

            var visual = new GameObject("Visual");
            visual.transform.SetParent(root.transform, false);

            var sr = visual.AddComponent<SpriteRenderer>();
            sr.sprite = ToadSprites.Get(ToadSprites.Closed);
            sr.sortingOrder = 10;

            // The hitbox sits on the root, outside the flipping visual, so
            // bullets and beams strike the toad wherever it is facing.
            ShadowBody.AddHitbox(root, sr.sprite.bounds, 0.8f, 0.75f);

            var toad = root.AddComponent<ToadBehavior>();
            toad.owner = owner;
            toad.netId = id;
            // Only the owner's client drives the toad; elsewhere it is a copy moved by network
            // state.
            toad.isAuthority = owner.data.view.IsMine;
            // Assigned by id, so a later toad with the same id replaces this entry.
            WolfNet.Wolves[id] = toad;

            var hp = root.AddComponent<WolfHealth>();
            hp.owner = owner;
            hp.behavior = toad;
            hp.SetMaxHealth(ToadBehavior.MaxHealth);
            hp.SetBarPlacement(2.4f, 3f);

            Debug.Log($"[Toad] spawned {id} for player {owner.playerID}" + (toad.isAuthority ? " (controlled here)" : " (copy)"));
            return root;
        }

        /// <summary>Where the ground is directly below a point, for summoning.</summary>
        public static Vector2 GroundBelow(Vector2 from)
        {
            int mask = ShadowLayers.MapMask;
            // The ray starts half a unit above the point, so a surface level with it is still
            // found.
            foreach (RaycastHit2D hit in Physics2D.RaycastAll(from + Vector2.up * 0.5f, Vector2.down, 25f, mask))
            {
                // Triggers and player colliders are skipped, so the toad lands on map ground, not
                // on someone standing there.
                if (hit.collider == null || hit.collider.isTrigger)
                {
                    continue;
                }
                if (hit.collider.GetComponentInParent<Player>() != null)
                {
                    continue;
                }
                return hit.point;
            }
            // With no ground within reach, the point itself is used.
            return from;
        }
    }
}
