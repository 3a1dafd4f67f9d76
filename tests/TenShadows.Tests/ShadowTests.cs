/*
 * Covers the Shadow Wolf card's H summon and removal, how a shadow's health answers hits from
 * enemies, allies and its owner, and the copies that stand for a remote player's shadows. The
 * static constructor patches WolfNet.RPCA_WolfDamage so that damage sent for a copy is recorded in
 * damageReports.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using MyFirstMod;
using UnityEngine;
using Xunit;

namespace TenShadows.Tests
{
    // The Shadow Wolf card, shadows taking hits, and online play.
    public class ShadowTests : Game
    {
        /// <summary>
        /// Static, so shared by every test in the class; tests run one at a time, so clearing it
        /// before a check is enough.
        /// </summary>
        private static readonly List<(int wolfId, float amount, int attackerId)> damageReports = new List<(int, float, int)>();

        static ShadowTests()
        {
            // As a prefix, Report runs before RPCA_WolfDamage with its arguments, matched by
            // parameter name, and the original still runs.
            new Harmony("tests.damage-reports").Patch(AccessTools.Method(typeof(WolfNet), nameof(WolfNet.RPCA_WolfDamage)),
                prefix: new HarmonyMethod(typeof(ShadowTests), nameof(Report)));
        }

        private static void Report(int wolfId, float amount, int attackerId) => damageReports.Add((wolfId, amount, attackerId));

        /// <summary>
        /// Down for one frame and up for the next gives one press and one release.
        /// </summary>
        private static void PressH()
        {
            Input.SetKey(KeyCode.H, true);
            Run(0.02f);
            Input.SetKey(KeyCode.H, false);
            Run(0.02f);
        }

        [Fact]
        public void TheShadowWolfCardSummonsOnHOncePer8SecondsAndTakesItsWolvesWithIt()
        {
            var megumi = Spawn(0, 0f);
            Pick(megumi, WolfCard.CardTitle);
            PressH();
            // The second press falls inside the 8 s cooldown and summons nothing.
            PressH();
            Assert.Single(Out<WolfBehavior>());
            Run(8f);
            PressH();
            Assert.Equal(2, Out<WolfBehavior>().Count);

            megumi.data.currentCards.Clear();
            Run(0.6f);
            Assert.Contains("[Wolf] card no longer owned, removing ability", Log);
            Assert.Null(megumi.GetComponent<WolfSummoner>());
            Assert.Empty(Out<WolfBehavior>());
        }

        [Fact]
        public void AnEnemysHitLowersAShadowsHealthAndBarAndZeroDestroysIt()
        {
            var megumi = Megumi();
            var ally = Spawn(0, -10f);
            var enemy = Spawn(1, 40f);
            megumi.data.block.TryBlock();
            var dog = Out<WolfBehavior>().Single();
            var health = dog.GetComponent<WolfHealth>();

            health.CallTakeDamage(Vector2.up * 50f, dog.transform.position, null, enemy);
            // 50 taken leaving 0.75 puts the shadow's health at 200; the bar's width is 2.16 times
            // that ratio.
            Assert.Equal(0.75f, health.Ratio, 3);
            Assert.Equal(2.16f * 0.75f, dog.transform.Find("HpFill").localScale.x, 3);
            health.TakeDamage(Vector2.up * 50f, dog.transform.position, null, ally);
            health.TakeDamage(Vector2.up * 50f, dog.transform.position, Color.white, null, megumi);
            Assert.Equal(0.75f, health.Ratio, 3);

            health.TakeDamage(Vector2.up * 150f, dog.transform.position, Color.white, null, enemy);
            Run(0.02f);
            Assert.Contains("[Wolf] died", Log);
            Assert.Empty(Out<WolfBehavior>());
        }

        [Fact]
        public void ARemotePlayersShadowIsACopyThatFollowsTheOwnersState()
        {
            var remote = Spawn(1, 10f, local: false);
            var megumi = Spawn(0, 0f);
            WolfNet.RPCA_SpawnWolf(remote.playerID, 7, 10f, 2f, DivineDogs.Black);
            Assert.Contains("(copy)", Log);
            var copy = Out<WolfBehavior>().Single();
            Run(0.1f);

            // State messages set position and health ratio on the copy; it reaches (14, 2) within
            // half a second.
            WolfNet.RPCA_WolfState(7, 14f, 2f, true, 0.5f, false, false);
            Run(0.5f);
            Assert.True(Vector2.Distance(copy.transform.position, new Vector2(14f, 2f)) < 0.1f);
            Assert.Equal(0.5f, copy.GetComponent<WolfHealth>().Ratio, 3);

            damageReports.Clear();
            copy.GetComponent<WolfHealth>().CallTakeDamage(Vector2.up * 30f, copy.transform.position, null, megumi);
            // Hitting the copy only sends wolf id, amount and attacker id; the copy's own ratio
            // stays 0.5.
            Assert.Equal((7, 30f, megumi.playerID), damageReports.Single());
            Assert.Equal(0.5f, copy.GetComponent<WolfHealth>().Ratio, 3);

            // With no further state messages, the copy is gone after 3.1 s.
            Run(3.1f);
            Assert.Empty(Out<WolfBehavior>());
        }

        [Fact]
        public void ACopyGoesWhenItsOwnerDespawnsIt()
        {
            var remote = Spawn(1, 10f, local: false);
            WolfNet.RPCA_SpawnNue(remote.playerID, 8, 10f, 5f);
            Run(0.1f);
            WolfNet.RPCA_WolfDespawn(8);
            Run(0.02f);
            Assert.Empty(Out<NueBehavior>());
        }
    }
}
