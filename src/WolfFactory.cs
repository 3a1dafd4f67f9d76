using UnityEngine;

namespace MyFirstMod
{
    // A wolf, fully built, on EVERY client.
    //   - The owner's client: real owner, casting, card hooks.
    //   - Everyone else's: a copy that follows the RPCs (isAuthority = false).
    // The visual is a sprite on a child object at sortingOrder 10; the hitbox sits on the root.
    public static class WolfFactory
    {
        public static GameObject Create(Player owner, int wolfId, Vector3 position, int variant)
        {
            // Ids outside Black, White and Tiger fall through to the Totality name.
            string name = variant == DivineDogs.Tiger ? "TigerFuneral"
                        : variant == DivineDogs.White ? "DivineDog_White"
                        : variant == DivineDogs.Black ? "DivineDog_Black" : "DivineDog_Totality";
            GameObject wolf = new GameObject(name);
            wolf.transform.position = position;

            GameObject visual = new GameObject("Visual");
            // With worldPositionStays false the child keeps local position zero, so the sprite
            // sits exactly on the root.
            visual.transform.SetParent(wolf.transform, false);
            var sr = visual.AddComponent<SpriteRenderer>();
            sr.sprite = WolfSprite.Get(variant);
            sr.sortingOrder = 10;

            // exactly one collider on the whole shadow, on the root - see ShadowBody.
            ShadowBody.AddHitbox(wolf, sr.sprite.bounds, 0.8f, 0.7f);

            var behavior = wolf.AddComponent<WolfBehavior>();
            behavior.owner = owner;
            behavior.netId = wolfId;
            behavior.variant = variant;
            // Only the client whose view this is drives the wolf; every other client gets a copy
            // that follows the RPCs.
            behavior.isAuthority = owner.data.view.IsMine;          // PhotonView.IsMine, exactly
            WolfNet.Wolves[wolfId] = behavior;

            var health = wolf.AddComponent<WolfHealth>();
            health.owner = owner;
            health.behavior = behavior;
            // These run last, after owner, variant and WolfHealth are in place.
            if (variant == DivineDogs.Totality) behavior.BecomeTotality();
            if (variant == DivineDogs.Tiger) behavior.BecomeTiger();

            Debug.Log("[Wolf] spawned " + wolf.name + " " + wolfId + " for player " + owner.playerID
                + (behavior.isAuthority ? " (controlled here)" : " (copy)"));
            return wolf;
        }
    }
}
