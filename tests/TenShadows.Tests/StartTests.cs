/*
 * Checks what loading the plugin sets up and what its game-mode hooks clear: the exact set of
 * built cards and Harmony patches, adaptation and Totality across the round-end and game-start
 * hooks, and the stats and components Unlock Ten Shadows gives.
 */
using System.Linq;
using HarmonyLib;
using MyFirstMod;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using Xunit;

namespace TenShadows.Tests
{
    // Loading the mod, the plugin's hooks, and Unlock Ten Shadows.
    public class StartTests : Game
    {
        [Fact]
        public void LoadingThePluginPatchesAndBuildsEveryCard()
        {
            string[] titles =
            {
                "Unlock Ten Shadows", "Nue", "Toad", "Great Serpent", "Max Elephant", "Rabbit Escape", "Piercing Ox",
                "Round Deer", "Tiger Funeral", "Divine General Mahoraga", "Black-Bladed Sword", "Chimera Shadow Garden",
                "Shadow Swim", "Shadow Clones", "Shadow Wolf"
            };
            // Both lists are sorted, so order doesn't matter but a missing, extra or repeated card
            // fails.
            Assert.Equal(titles.OrderBy(t => t), CustomCard.BuiltCards.Select(c => c.cardName).OrderBy(t => t));

            // Patched methods are named Type.Method for the lookups below.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (var method in new[] { "HealthHandler.DoDamage", "DamageOverTime.TakeDamageOverTime", "StunHandler.AddStun",
                         "SilenceHandler.RPCA_AddSilence", "CharacterStatModifiers.RPCA_AddSlow",
                         "CharacterStatModifiers.AddSlowAddative", "WeaponHandler.Attack" })
                Assert.Contains(method, patched);
            // The damage-over-time coroutine is matched as a MoveNext on a type whose name
            // contains DoDamageOverTime.
            Assert.Contains(patched, m => m.Contains("DoDamageOverTime") && m.EndsWith("MoveNext"));
        }

        [Fact]
        public void RoundEndClearsAdaptationsAndGameStartClearsTotality()
        {
            var megumi = Spawn(0, 0f);
            Pick(megumi, MahoragaCard.CardTitle);
            Run(0.1f);
            megumi.data.healthHandler.CallTakeDamage(UnityEngine.Vector2.up * 70f, megumi.transform.position);
            Run(0.1f);
            Assert.Equal(1, Adaptation.Level(megumi, AdaptType.Bullets));
            // Totality is formed directly through WolfNet, with no dogs summoned.
            WolfNet.SendFormTotality(megumi);
            Assert.True(DivineDogs.HasTotality(megumi));

            // Round end clears adaptations but keeps Totality; only game start clears Totality.
            GameModeManager.TriggerHook(GameModeHooks.HookRoundEnd);
            Assert.Equal(0, Adaptation.Level(megumi, AdaptType.Bullets));
            Assert.True(DivineDogs.HasTotality(megumi));
            GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
            Assert.False(DivineDogs.HasTotality(megumi));
        }

        [Fact]
        public void UnlockRaisesStatsAndGivesACasterWithFullEnergy()
        {
            var megumi = Megumi();

            // With Unlock alone: 115 maximum and current health, 1.15 movement speed, 1.1 gun
            // damage, and 100 cursed energy.
            Assert.Equal(115f, megumi.data.maxHealth, 3);
            Assert.Equal(115f, megumi.data.health, 3);
            Assert.Equal(1.15f, megumi.data.stats.movementSpeed, 3);
            Assert.Equal(1.1f, megumi.data.weaponHandler.gun.damage, 3);
            Assert.NotNull(megumi.GetComponent<ShadowCaster>());
            Assert.Equal(100f, megumi.GetComponent<CursedEnergy>().Current);
        }
    }
}
