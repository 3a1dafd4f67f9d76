using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;

namespace MyFirstMod
{
    /// <summary>
    /// Shadow Swim is an ability on the abilities page.
    ///
    /// A short untouchable glide along the ground: your sprites are hidden, a dark puddle
    /// and ripple mark where you are, the glide ignores damage completely (a small patch
    /// provides the immunity), and on the way back out enemies in a small radius are
    /// knocked away and take a hit.
    /// </summary>
    public class ShadowSwimCard : CustomCard
    {
        public const string CardTitle = "Shadow Swim";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player.gameObject.GetComponent<ShadowCaster>() == null)
                player.gameObject.AddComponent<ShadowCaster>();
        }

        protected override string GetTitle() => CardTitle;
        protected override string GetDescription() => "An ability (abilities page of the Ten Shadows wheel). Sink into your shadow and glide along the ground, untouchable, then burst out and knock nearby enemies up.";
        protected override GameObject GetCardArt() => CardArt.Get("swim_cardart.png");
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[]
        {
            CardArt.Stat(true, "Untouchable for", $"{ShadowSwim.Duration:0.#}s"),
            CardArt.Stat(true, "Glide speed", "very fast"),
            CardArt.Stat(true, "Emerge hit", $"{ShadowSwim.EmergeDamage:F0} dmg"),
            CardArt.Stat(false, "Cursed energy", $"{ShadowSwim.CostCE:F0}"),
            CardArt.Stat(false, "Cooldown", $"{ShadowSwim.Cooldown:F0}s")
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "JJK Ten Shadows";
    }

    /// <summary>
    /// The dive under the ground. Hides the player, spawns the puddle and the wake, and drives
    /// the player (FixedUpdate owns their velocity: a flat horizontal rush with upward speed
    /// capped) until the end of the duration, then erupts.
    /// Everyone reads it from the RPC, so it plays the same on every screen.
    /// </summary>
    public class ShadowSwim : MonoBehaviour
    {
        /// <summary>
        /// Being in the glide means having this component. It is removed on emerging or on death,
        /// and the damage patch relies on this check.
        /// </summary>
        public static bool IsSwimming(Player p) => p != null && p.GetComponent<ShadowSwim>() != null;

        public const float Duration = 1.1f;
        public const float Speed = 24f;
        public const float Cooldown = 6f;
        public const float CostCE = 20f;
        public const float EmergeDamage = 12f;
        private const float EmergeRadius = 3.2f;

        /// <summary>
        /// The velocity field is reached by its name, so that name must match the field on
        /// PlayerVelocity.
        /// </summary>
        private static readonly AccessTools.FieldRef<PlayerVelocity, Vector2> VelocityRef =
            AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity");

        private Player player;
        private float dir;
        private float endAt;
        private readonly List<Renderer> hidden = new List<Renderer>();
        private SpriteRenderer puddle;
        private SpriteRenderer wake;
        private bool ended;

        public static void Cast(Player owner, int id, Vector2 pos)
        {
            // the glide follows the owner's input, falling back to where they are aiming;
            // with neither it goes right
            float dir = owner.data.input != null ? owner.data.input.direction.x : 0f;
            // Input under 0.2 counts as none, so the aim decides. If both are zero, dir stays 0
            // and the glide goes right.
            if (Mathf.Abs(dir) < 0.2f) dir = owner.data.aimDirection.x;
            // Only the sign is sent, so every client drives the same ±1 direction.
            NetworkingManager.RPC(typeof(ShadowSwim), nameof(RPCA_Swim), owner.playerID, dir < 0f ? -1 : 1);
        }

        [UnboundRPC]
        public static void RPCA_Swim(int playerId, int dir)
        {
            var p = PlayerManager.instance.players.Find(x => x.playerID == playerId);
            // A repeated RPC during a glide, an unknown id or a dead player does nothing, so
            // glides never stack.
            if (p == null || p.data.dead || IsSwimming(p))
                return;
            var s = p.gameObject.AddComponent<ShadowSwim>();
            s.player = p;
            s.dir = dir;
            // Each client times the glide from when it received the RPC, by its own clock.
            s.endAt = Time.time + Duration;
        }

        private void Start()
        {
            foreach (var r in player.GetComponentsInChildren<Renderer>(true))
            {
                // Only renderers that were on get hidden and recorded, so OnDestroy turns back on
                // just those.
                if (r.enabled)
                {
                    r.enabled = false;
                    hidden.Add(r);
                }
            }
            // Order 12 draws the puddle over the wake at 11.
            puddle = Part("SwimPuddle", 12, new Color(0.03f, 0.01f, 0.07f, 0.95f));
            wake = Part("SwimWake", 11, new Color(0.5f, 0.3f, 1f, 0.6f));
        }

        private SpriteRenderer Part(string name, int order, Color c)
        {
            var sr = new GameObject(name).AddComponent<SpriteRenderer>();
            sr.sprite = ElephantSprites.Disc();
            sr.sortingOrder = order;
            sr.color = c;
            return sr;
        }

        private void FixedUpdate()
        {
            // Only the owner drives the velocity. It stops once ended is set, since Destroy takes
            // effect later.
            if (ended || player == null || !player.data.view.IsMine)
                return;
            var vel = player.data.playerVel;
            var v = VelocityRef(vel);
            // The horizontal speed is fixed at ±24. Upward speed is capped at 2, so the player can
            // fall but not rise.
            VelocityRef(vel) = new Vector2(dir * Speed, Mathf.Min(v.y, 2f));
        }

        private void Update()
        {
            if (player == null || player.data.dead)
            {
                Destroy(this);
                return;
            }
            // Scale is clamped to 0.7–2.5. For example, a scale of 3 gives a puddle 2.6 × 2.5 =
            // 6.5 wide.
            float size = Mathf.Clamp(player.transform.localScale.y, 0.7f, 2.5f);
            Vector3 at = player.transform.position + Vector3.down * size * 0.85f;
            // The puddle width pulses by ±6%.
            float pulse = 1f + Mathf.Sin(Time.time * 30f) * 0.06f;
            puddle.transform.position = at;
            puddle.transform.localScale = new Vector3(2.6f * size * pulse, 0.6f * size, 1f);
            // the ripple trails behind
            wake.transform.position = at - new Vector3(dir * 1.4f * size, 0f, 0f);
            wake.transform.localScale = new Vector3(3.4f * size, 0.45f * size, 1f);

            // Every client erupts from its own timer, so the burst shows on every screen.
            if (Time.time >= endAt)
                Emerge();
        }

        private void Emerge()
        {
            ended = true;
            Vector2 at = player.transform.position;
            ShadowFx.Burst(at, Mathf.Clamp(player.transform.localScale.y, 0.7f, 2.5f));
            // Damage, push and exit velocity are applied only by the owner, so each happens once
            // rather than once per client.
            if (player.data.view.IsMine)
            {
                // enemies in a small radius around you are thrown up as you erupt and take a hit
                foreach (var p in PlayerManager.instance.players)
                {
                    // The caster's own team, including the caster, is skipped.
                    if (p.teamID == player.teamID || p.data.dead || Vector2.Distance(p.transform.position, at) > EmergeRadius)
                        continue;
                    p.data.healthHandler.CallTakeDamage(Vector2.up * EmergeDamage, p.transform.position, null, player, true);
                    // Targets are thrown away from the eruption point, 6 sideways and 16 up.
                    WolfNet.SendPush(p, new Vector2(Mathf.Sign(p.transform.position.x - at.x) * 6f, 16f), 0.15f);
                }
                foreach (var dummy in DummyTarget.All)
                {
                    if (Vector2.Distance(dummy.transform.position, at) <= EmergeRadius)
                        dummy.TakeHit(EmergeDamage);
                }
                // and you come up moving on your way
                var vel = player.data.playerVel;
                VelocityRef(vel) = new Vector2(dir * 8f, 14f);
            }
            // Removing the component ends the immunity and runs OnDestroy's restore.
            Destroy(this);
        }

        private void OnDestroy()
        {
            // A renderer destroyed during the glide is skipped.
            foreach (var r in hidden)
                if (r != null) r.enabled = true;
            hidden.Clear();
            if (puddle != null) Destroy(puddle.gameObject);
            if (wake != null) Destroy(wake.gameObject);
        }
    }

    /// <summary>
    /// During the glide damage does not exist: the player takes nothing.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    static class ShadowSwimImmunityPatch
    {
        /// <summary>
        /// Returning false skips the original DoDamage, so all damage is dropped for a swimmer.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        static bool Prefix(HealthHandler __instance)
        {
            // If the object has no Player, the check is false and damage goes through.
            return !ShadowSwim.IsSwimming(__instance.GetComponent<Player>());
        }
    }
}
