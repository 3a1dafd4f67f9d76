/*
 * Builds one Great Serpent on each client: the behaviour, a trigger hitbox and a health component,
 * all on one object registered in WolfNet.Wolves under its id, with only the owner's own client
 * running the serpent's logic.
 */
using UnityEngine;

namespace MyFirstMod
{
    // Builds the serpent on every client, exactly like the other shadows.
    public static class SerpentFactory
    {
        public static GameObject Create(Player owner, int id, Vector3 position)
        {
            GameObject serpent = new GameObject("GreatSerpent");
            serpent.transform.position = position;

            SerpentBehavior behavior = serpent.AddComponent<SerpentBehavior>();
            behavior.owner = owner;
            behavior.netId = id;
            // Only the owner's client gets true here; every other client runs a copy driven by
            // ApplyNetworkState.
            behavior.isAuthority = owner.data.view.IsMine;
            WolfNet.Wolves[id] = behavior;

            // The box waits for the strike before it's enabled.
            BoxCollider2D box = serpent.AddComponent<BoxCollider2D>();
            box.size = new Vector2(1.8f, 5.95f);
            box.offset = new Vector2(0f, 3.15f);
            box.isTrigger = true;
            // Left off because SerpentBehavior.Enter turns it on only in the Burst and Coil
            // phases.
            box.enabled = false;
            serpent.layer = ShadowLayers.HitboxLayer;

            WolfHealth hp = serpent.AddComponent<WolfHealth>();
            hp.owner = owner;
            hp.behavior = behavior;
            hp.SetMaxHealth(SerpentBehavior.MaxHealth);
            hp.SetBarPlacement(2.4f, 7.5f);
            hp.SetBarVisible(false);

            Debug.Log("[Serpent] summoned " + id + " for player " + owner.playerID
                + (behavior.isAuthority ? " (controlled here)" : " (copy)"));
            return serpent;
        }
    }
}
