/*
 * Builds a Rabbit Escape swarm at the owner's position, sets its owner, network id and whether
 * this client controls it, then stores it in WolfNet.Wolves under that id.
 */
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>Creates a Rabbit Escape swarm for a player and registers it for networking.</summary>
    public static class RabbitFactory
    {
        public static GameObject Create(Player owner, int id)
        {
            GameObject obj = new GameObject("RabbitEscape");
            obj.transform.position = owner.transform.position;
            RabbitSwarm swarm = obj.AddComponent<RabbitSwarm>();
            swarm.owner = owner;
            swarm.netId = id;
            // Only the client that owns the player's view gets the authority swarm; every other
            // client builds a copy.
            swarm.isAuthority = owner.data.view.IsMine;
            WolfNet.Wolves[id] = swarm;
            Debug.Log("[Rabbit] swarm " + id + " for player " + owner.playerID
                + (swarm.isAuthority ? " (controlled here)" : " (copy)"));
            return obj;
        }
    }
}
