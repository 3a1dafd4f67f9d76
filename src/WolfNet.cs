using System.Collections.Generic;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace MyFirstMod
{
    // the multiplayer plumbing. RPCs live on a static type that every client has, and each
    // receiving method carries the UnboundRPC attribute.
    //
    // Who runs what:
    //   - OWNER of the wolf: spawns it, uses it for casting, sends its state and deaths.
    //   - Everyone else: trusts those RPCs and keeps a copy in sync.
    //   - A hit on a copy is reported as a damage request to the OWNER with the wolf's id -
    //     the owner applies it to its own wolf health, which is the authoritative number.
    public static class WolfNet
    {
        // every wolf currently alive, by id, on THIS client (owned or copied)
        public static readonly Dictionary<int, ShadowMinion> Wolves = new Dictionary<int, ShadowMinion>();

        // summon. just sends the RPC, doesn't return a wolf.
        //variant: 0 black, 1 white, 2 totality, 3 tiger
        public static void SummonDog(Player owner, int wolfId, Vector2 pos)
        {
            // Totality if it's been made this game; else the white spirit if the owner already
            // has the black one out. everyone rebuilds the same dog from these ids.
            int variant = DivineDogs.HasTotality(owner) ? DivineDogs.Totality
                        : (HasDog(owner, DivineDogs.Black) ? DivineDogs.White : DivineDogs.Black);
            // The variant is decided once on the summoner's client, from its own Wolves, and sent
            // along, so receivers never recompute it from their possibly lagging copies. This uses
            // RPC rather than RPC_Others, so the summoner's own client also builds the wolf
            // through RPCA_SpawnWolf.
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnWolf), owner.playerID, wolfId, pos.x, pos.y, variant);
        }

        // live wolf shadows for a player, not counting the Tiger Funeral.
        public static int ActiveCount(Player owner)
        {
            // Only wolf shadows count; other ShadowMinion types in Wolves are skipped.
            int n = 0;
            foreach (var s in Wolves.Values)
                if (s is WolfBehavior && s.owner == owner && s.variant != DivineDogs.Tiger) n++;
            return n;
        }

        private static bool HasDog(Player owner, int variant)
        {
            foreach (var s in Wolves.Values)
                if (s is WolfBehavior && s.owner == owner && s.variant == variant) return true;
            return false;
        }

        // tell everyone this player's Totality is formed
        public static void SendFormTotality(Player owner)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_FormTotality), owner.playerID);
        }

        // this player's Totality was destroyed: no more summons of it this game
        public static void SendTotalityDestroyed(Player owner)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_TotalityDestroyed), owner.playerID);
        }

        [UnboundRPC]
        public static void RPCA_TotalityDestroyed(int ownerId)
        {
            DivineDogs.MarkTotalityDestroyed(ownerId);
        }

        // the funeral: a ghost tiger, built through the same wolf spawn
        public static void SummonTiger(Player owner, int id, Vector2 pos)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnWolf), owner.playerID, id, pos.x, pos.y, DivineDogs.Tiger);
        }

        public static int TigerCount(Player owner)
        {
            // At most one tiger is counted, so this is always 0 or 1.
            return ShadowDamage.TigerOut(owner) ? 1 : 0;
        }


        // damage that bypasses the target's block, applied by the target's own client.
        public static void SendUnblockableHit(Player target, Vector2 damage, Player attacker)
        {
            // -1 means there was no attacker; receivers turn it back into null.
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_UnblockableHit), target.playerID, damage.x, damage.y,
                attacker != null ? attacker.playerID : -1);
        }

        // start a burn over DoT ticks, applied by the target's own client through vanilla's DoT.
        public static void SendBurn(Player target, float perTick, int ticks, float interval, Player attacker)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_Burn), target.playerID, perTick, ticks, interval,
                attacker != null ? attacker.playerID : -1);
        }

        // the nue: a thunderbird that appears above its owner.
        public static void SummonNue(Player owner, int id, Vector2 pos)
        {
            // The 2.5 lift is applied before sending, so every client spawns the nue at the same
            // height.
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnNue), owner.playerID, id, pos.x, pos.y + 2.5f);
        }

        public static int NueCount(Player owner)
        {
            return Count<NueBehavior>(owner);
        }


        // Stun (seconds), routed to the owning client.
        public static void SendStun(Player target, float seconds)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_Stun), target.playerID, seconds);
        }


        // the toad: summons on the ground below the given point.
        public static void SummonToad(Player owner, int id, Vector2 pos)
        {
            // The ground point is found once on the summoner's client and sent, so all clients
            // place the toad at the same spot instead of probing the ground themselves.
            Vector2 ground = ToadFactory.GroundBelow(pos);
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnToad), owner.playerID, id, ground.x, ground.y);
        }

        public static int ToadCount(Player owner)
        {
            return Count<ToadBehavior>(owner);
        }

        // the toad caught someone: everyone runs the grab against their own copy of the toad.
        public static void SendToadGrab(ToadBehavior toad, Player target, float duration)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_ToadGrab), toad.netId, target.playerID, duration);
        }


        // the serpent: always ON the ground (nearest ground below the given point).
        public static void SummonSerpent(Player owner, int id, Vector2 pos)
        {
            Vector2 ground = ToadFactory.GroundBelow(pos);
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnSerpent), owner.playerID, id, ground.x, ground.y);
        }

        public static int SerpentCount(Player owner)
        {
            return Count<SerpentBehavior>(owner);
        }

        // the strike: coil on the victim and drive down to the recorded ground point.
        // everyone runs their own copy.
        public static void SendSerpentStrike(SerpentBehavior serpent, Player target, Vector2 ground, float hold)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SerpentStrike), serpent.netId, target.playerID,
                ground.x, ground.y, hold);
        }


        // the elephant appears in the sky above the caster and lands on the recorded ground height.
        public static void SummonElephant(Player owner, int id, Vector2 pos)
        {
            // The start point comes from the owner's position rather than pos, and the landing
            // height is measured once here and shared by every client.
            Vector2 start = (Vector2)owner.transform.position + Vector2.up * ElephantBehavior.StartAbove;
            float groundY = ElephantFactory.GroundYBelow(start);
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnElephant), owner.playerID, id, start.x, start.y, groundY);
        }

        // heal a shadow, applied only by the client that controls it.
        [UnboundRPC]
        public static void RPCA_HealShadow(int shadowId, float amount)
        {
            // This goes to everyone, but only the client with authority over the shadow heals it;
            // unknown or destroyed ids are ignored.
            if (!Wolves.TryGetValue(shadowId, out ShadowMinion s) || s == null || !s.isAuthority) return;
            var h = s.GetComponent<WolfHealth>();
            if (h != null) h.Heal(amount);
        }

        public static void SendHealShadow(int shadowId, float amount)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_HealShadow), shadowId, amount);
        }


        // slow a player.
        [UnboundRPC]
        public static void RPCA_Slow(int targetId, float amount)
        {
            Player p = FindPlayer(targetId);
            // Dead players and players without stats are skipped.
            if (p == null || p.data.dead || p.data.stats == null) return;
            p.data.stats.RPCA_AddSlow(amount, false);
        }

        public static void SendSlow(Player target, float amount)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_Slow), target.playerID, amount);
        }

        public static int ElephantCount(Player owner)
        {
            return Count<ElephantBehavior>(owner);
        }

        // the elephant knocks someone away.
        public static void SendPush(Player target, Vector2 velocity, float duration)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_Push), target.playerID, velocity.x, velocity.y, duration);
        }

        // rabbits: no position is sent - the factory places them around the owner on each client.
        public static void SummonRabbits(Player owner, int id, Vector2 pos)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnRabbits), owner.playerID, id);
        }

        public static int RabbitCount(Player owner)
        {
            return Count<RabbitSwarm>(owner);
        }

        // the ox: facing set by where the owner aims; it spawns on the ground behind the owner.
        public static void SummonOx(Player owner, int id, Vector2 pos)
        {
            int dir = OxFactory.AimSide(owner);
            // The ground probe starts 1.5 units behind the aim side and 0.5 up; with dir 1 it
            // starts 1.5 to the left of the owner.
            Vector2 spawn = ToadFactory.GroundBelow(owner.transform.position + new Vector3(-dir * 1.5f, 0.5f));
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnOx), owner.playerID, id, spawn.x, spawn.y, dir);
        }

        public static int OxCount(Player owner)
        {
            return Count<OxBehavior>(owner);
        }

        public static void SummonDeer(Player owner, int id, Vector2 pos)
        {
            Vector2 ground = ToadFactory.GroundBelow(pos);
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_SpawnDeer), owner.playerID, id, ground.x, ground.y);
        }

        public static int DeerCount(Player owner)
        {
            return Count<DeerBehavior>(owner);
        }

        // heal a player.
        public static void SendHeal(Player target, float amount)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_Heal), target.playerID, amount);
        }

        // --- generic helpers, so the set doesn't blow the file up --------------------

        private static int Count<T>(Player owner) where T : ShadowMinion
        {
            // Counts both owned shadows and copies in this client's map, matched by exact owner
            // reference.
            int n = 0;
            foreach (var s in Wolves.Values)
                if (s is T && s.owner == owner) n++;
            return n;
        }

        // owner -> others. unreliable, since position is streamed continuously.
        public static void SendState(ShadowMinion shadow, bool flip, float hpRatio, bool flagA = false, bool flagB = false)
        {
            Vector3 p = shadow.transform.position;
            // Losing a state packet is harmless because the next one overwrites it.
            NetworkingManager.RPC_Others_Unreliable(typeof(WolfNet), nameof(RPCA_WolfState),
                shadow.netId, p.x, p.y, flip, hpRatio, flagA, flagB);
        }

        // non-owner -> owner. reliable, so no damage is lost.
        public static void SendDamage(int wolfId, float amount, int attackerId)
        {
            NetworkingManager.RPC(typeof(WolfNet), nameof(RPCA_WolfDamage), wolfId, amount, attackerId);
        }

        public static void SendDespawn(int wolfId)
        {
            // A failed send is only logged, so the caller's teardown still carries on.
            try { NetworkingManager.RPC_Others(typeof(WolfNet), nameof(RPCA_WolfDespawn), wolfId); }
            catch (System.Exception e) { Debug.Log("[Wolf] could not send despawn: " + e.Message); }
        }


        // ---------- RPC receive side ----------

        // players can't be serialized, so the id. if it's unknown here something is out of
        // sync - say so instead of guessing
        private static Player FindPlayer(int id)
        {
            // Returns null for an id that is not in the player list.
            Player p = PlayerManager.instance.players.Find(x => x.playerID == id);
            if (p == null) Debug.LogWarning("[TenShadows] unknown player " + id);
            return p;
        }

        // everyone builds the same wolf; the id is how they'll all find it again everywhere else
        [UnboundRPC]
        public static void RPCA_SpawnWolf(int ownerId, int wolfId, float x, float y, int variant)
        {
            // A repeated spawn message for an id already in the map builds nothing.
            if (Wolves.ContainsKey(wolfId)) return;                 // already have it
            Player owner = FindPlayer(ownerId);
            if (owner == null) return;

            GameObject go = WolfFactory.Create(owner, wolfId, new Vector3(x, y, 0f), variant);
            var caster = owner.GetComponent<ShadowCaster>();
            // Wolves are tracked by both the caster and the summoner; the other spawn handlers
            // track only on the caster.
            if (caster != null) caster.Track(go);                   // caster state is per-player
            var summoner = owner.GetComponent<WolfSummoner>();
            if (summoner != null) summoner.Track(go);
        }


        [UnboundRPC]
        public static void RPCA_SpawnNue(int ownerId, int id, float x, float y)
        {
            if (Wolves.ContainsKey(id)) return;
            Player owner = FindPlayer(ownerId);
            if (owner == null) return;
            GameObject go = NueFactory.Create(owner, id, new Vector3(x, y, 0f));
            var caster = owner.GetComponent<ShadowCaster>();
            if (caster != null) caster.Track(go);
        }


        [UnboundRPC]
        public static void RPCA_SpawnToad(int ownerId, int id, float x, float y)
        {
            if (Wolves.ContainsKey(id)) return;
            Player owner = FindPlayer(ownerId);
            if (owner == null) return;
            GameObject go = ToadFactory.Create(owner, id, new Vector3(x, y, 0f));
            var caster = owner.GetComponent<ShadowCaster>();
            if (caster != null) caster.Track(go);
        }

        // the toad caught someone: every client starts the grab on its copy of the toad and
        // restrains the named victim.
        [UnboundRPC]
        public static void RPCA_ToadGrab(int toadId, int targetId, float duration)
        {
            // The id must belong to a toad; any other shadow type, or a missing or dead target,
            // makes this a no-op.
            if (!Wolves.TryGetValue(toadId, out ShadowMinion m)) return;
            var toad = m as ToadBehavior;
            Player target = FindPlayer(targetId);
            if (toad == null || target == null || target.data.dead) return;

            toad.StartGrab(target.transform, duration);
            ShadowRestraint.Apply(target, toad, toad.HoldPoint, duration, ToadBehavior.PullTime);
        }


        [UnboundRPC]
        public static void RPCA_SpawnSerpent(int ownerId, int id, float x, float y)
        {
            if (Wolves.ContainsKey(id)) return;
            Player owner = FindPlayer(ownerId);
            if (owner == null) return;
            GameObject go = SerpentFactory.Create(owner, id, new Vector3(x, y, 0f));
            var caster = owner.GetComponent<ShadowCaster>();
            if (caster != null) caster.Track(go);
        }

        [UnboundRPC]
        public static void RPCA_SerpentStrike(int serpentId, int targetId, float gx, float gy, float hold)
        {
            if (!Wolves.TryGetValue(serpentId, out ShadowMinion m)) return;
            var serpent = m as SerpentBehavior;
            Player target = FindPlayer(targetId);
            if (serpent == null || target == null || target.data.dead) return;
            serpent.BeginStrike(target.transform, new Vector2(gx, gy), hold);
            // The restraint outlasts the hold by 0.2 seconds; a hold of 1 keeps the victim
            // restrained for 1.2 seconds, with a 0.25 second pull.
            ShadowRestraint.Apply(target, serpent, serpent.CoilPoint, hold + 0.2f, 0.25f);
        }


        [UnboundRPC]
        public static void RPCA_SpawnElephant(int ownerId, int id, float x, float y, float groundY)
        {
            if (Wolves.ContainsKey(id)) return;
            Player owner = FindPlayer(ownerId);
            if (owner == null) return;
            GameObject go = ElephantFactory.Create(owner, id, new Vector2(x, y), groundY);
            var caster = owner.GetComponent<ShadowCaster>();
            if (caster != null) caster.Track(go);
        }

        [UnboundRPC]
        public static void RPCA_SpawnRabbits(int ownerId, int id)
        {
            if (Wolves.ContainsKey(id)) return;
            Player owner = FindPlayer(ownerId);
            if (owner == null) return;
            GameObject go = RabbitFactory.Create(owner, id);
            var caster = owner.GetComponent<ShadowCaster>();
            if (caster != null) caster.Track(go);
        }


        [UnboundRPC]
        public static void RPCA_SpawnOx(int ownerId, int id, float x, float y, int dir)
        {
            if (Wolves.ContainsKey(id)) return;
            Player owner = FindPlayer(ownerId);
            if (owner == null) return;
            GameObject go = OxFactory.Create(owner, id, new Vector3(x, y, 0f), dir);
            var caster = owner.GetComponent<ShadowCaster>();
            if (caster != null) caster.Track(go);
        }

        [UnboundRPC]
        public static void RPCA_SpawnDeer(int ownerId, int id, float x, float y)
        {
            if (Wolves.ContainsKey(id)) return;
            Player owner = FindPlayer(ownerId);
            if (owner == null) return;
            GameObject go = DeerFactory.Create(owner, id, new Vector3(x, y, 0f));
            var caster = owner.GetComponent<ShadowCaster>();
            if (caster != null) caster.Track(go);
        }

        [UnboundRPC]
        public static void RPCA_Heal(int targetId, float amount)
        {
            Player p = FindPlayer(targetId);
            if (p == null || p.data.dead || p.data.healthHandler == null) return;
            p.data.healthHandler.Heal(amount);
        }

        // a hit that skips block entirely.
        [UnboundRPC]
        public static void RPCA_UnblockableHit(int targetId, float dx, float dy, int attackerId)
        {
            Player target = FindPlayer(targetId);
            if (target == null || target.data.dead) return;
            // The attacker is looked up directly, so an unknown id quietly becomes null without
            // the warning FindPlayer gives.
            Player attacker = attackerId >= 0
                ? PlayerManager.instance.players.Find(x => x.playerID == attackerId) : null;
            // The last two arguments are lethal and ignoreBlock, both true.
            target.data.healthHandler.TakeDamage(new Vector2(dx, dy),
                target.transform.position, null, attacker, true, true);
        }

        // damage over time through vanilla's own DoT: `ticks` hits of `perTick`, one every
        // `interval` seconds, as a friendly hit.
        [UnboundRPC]
        public static void RPCA_Burn(int targetId, float perTick, int ticks, float interval, int attackerId)
        {
            Player target = FindPlayer(targetId);
            if (target == null || target.data.dead) return;
            Player attacker = attackerId >= 0
                ? PlayerManager.instance.players.Find(x => x.playerID == attackerId) : null;
            // The total damage is spread over the whole burn; 5 per tick, 4 ticks and a 0.5
            // interval give 20 damage over 2 seconds.
            target.data.healthHandler.TakeDamageOverTime(Vector2.up * perTick * ticks,
                target.transform.position, ticks * interval, interval,
                new Color(1f, 0.45f, 0.1f), null, attacker, true);
        }


        // push a player with the given velocity for the given duration.
        [UnboundRPC]
        public static void RPCA_Push(int targetId, float vx, float vy, float duration)
        {
            Player target = FindPlayer(targetId);
            if (target == null || target.data.dead) return;
            ShadowPush.Apply(target, new Vector2(vx, vy), duration);
        }


        [UnboundRPC]
        public static void RPCA_WolfState(int wolfId, float x, float y, bool flip, float hpRatio, bool flagA, bool flagB)
        {
            if (!Wolves.TryGetValue(wolfId, out ShadowMinion shadow) || shadow == null) return;
            if (shadow.isAuthority) return;                         // ignore our own echo
            shadow.ApplyNetworkState(new Vector2(x, y), flip, hpRatio, flagA, flagB);
        }

        [UnboundRPC]
        public static void RPCA_WolfDamage(int wolfId, float amount, int attackerId)
        {
            if (!Wolves.TryGetValue(wolfId, out ShadowMinion shadow) || shadow == null) return;
            if (!shadow.isAuthority) return;                        // only the owner's hook counts
            var health = shadow.GetComponent<WolfHealth>();
            if (health != null) health.ApplyDamage(amount);
        }

        // mark Totality for that player on every client. a black dog of theirs that is already
        // here promotes into Totality on the spot; a copy that arrives later builds in as Totality.
        [UnboundRPC]
        public static void RPCA_FormTotality(int ownerId)
        {
            // If MarkTotality returns false, no wolf is promoted.
            if (!DivineDogs.MarkTotality(ownerId)) return;

            // Only the first black dog found is promoted, and then the loop stops.
            foreach (var s in Wolves.Values)
                if (s is WolfBehavior wolf && wolf.owner != null && wolf.owner.playerID == ownerId
                    && wolf.variant == DivineDogs.Black)
                { wolf.BecomeTotality(); return; }
        }

        [UnboundRPC]
        public static void RPCA_Stun(int targetId, float seconds)
        {
            Player p = FindPlayer(targetId);
            if (p == null || p.data.dead || p.data.stunHandler == null) return;
            p.data.stunHandler.AddStun(seconds);
        }

        // the owner let it go. non-owners destroy their copy; nothing here talks back out.
        [UnboundRPC]
        public static void RPCA_WolfDespawn(int wolfId)
        {
            if (!Wolves.TryGetValue(wolfId, out ShadowMinion shadow) || shadow == null) return;
            // The client with authority is never told to destroy its own wolf here.
            if (shadow.isAuthority) return;
            Object.Destroy(shadow.gameObject);
        }
    }
}
