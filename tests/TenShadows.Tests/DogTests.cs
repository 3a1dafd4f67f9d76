/*
 * Drives the Divine Dogs and the Tiger through whole fights: each test builds Megumi with the Game
 * helpers, summons with a block press, advances time with Run, then checks health, transforms and
 * the mod's log lines. SummonDog keeps the player in megumi so later steps can move her, block
 * again or pick cards.
 */
using System.Linq;
using MyFirstMod;
using UnityEngine;
using Xunit;

namespace TenShadows.Tests
{
    // The Divine Dogs, Totality and Tiger Funeral.
    public class DogTests : Game
    {
        private Player megumi;

        /// <summary>
        /// Megumi() gives only Unlock Ten Shadows, so one block press brings out the Divine Dog;
        /// Single fails the test unless exactly one wolf is out afterwards.
        /// </summary>
        private WolfBehavior SummonDog()
        {
            megumi = Megumi();
            megumi.data.block.TryBlock();
            return Out<WolfBehavior>().Single();
        }

        private static WolfHealth Health(ShadowMinion shadow) => shadow.GetComponent<WolfHealth>();

        [Fact]
        public void ADogHuntsTheNearestEnemyAndBitesFor25UnderAnArrow()
        {
            var enemy = Spawn(1, 10f);
            var dog = SummonDog();
            Run(3f);

            Assert.True(enemy.data.health < 100f);
            // Any number of 25-point bites passes, e.g. two bites leave 50 and 50 % 25 is 0; a hit
            // of any other size would leave a remainder.
            Assert.Equal(0f, (100f - enemy.data.health) % 25f);
            var marker = Assert.Single(Object.FindObjectsOfType<HuntMarker>());
            Assert.True(marker.gameObject.activeSelf);

            // past its leash, the dog lets the enemy by its owner go and comes back
            dog.transform.position = new Vector3(-42f, dog.transform.position.y);
            Run(0.02f);
            Assert.False(marker.gameObject.activeSelf);
        }

        [Fact]
        public void AWoundedDogRetreatsAndHealsBesideItsOwner()
        {
            var dog = SummonDog();
            Run(1f);
            Health(dog).ApplyDamage(150f);
            Run(0.1f);
            Assert.Contains("[Wolf] low health, retreating to owner", Log);

            Run(10f);
            Assert.Contains("[Wolf] recovered, back to hunting", Log);
            Assert.True(Health(dog).Ratio >= 0.7f);
        }

        [Fact]
        public void ADogLeftFarBehindTravelsThroughTheGroundAndGoesAfter30Seconds()
        {
            var dog = SummonDog();
            Run(1f);
            // Megumi jumps to x 60 while the dog stays near the origin; one second later the dog
            // must be within 6 units of her.
            megumi.transform.position = new Vector3(60f, 1f);
            Run(1f);
            Assert.Contains("[Wolf] shadow travel to", Log);
            Assert.True(Mathf.Abs(dog.transform.position.x - 60f) < 6f);

            // 1 + 1 + 28.1 puts this check just past 30 s after the summon.
            Run(28.1f);
            Assert.Empty(Out<WolfBehavior>());
        }

        [Fact]
        public void TheWhiteDogsDeathFormsTotalityUntilItIsDestroyedAndAGameStarts()
        {
            var black = SummonDog();
            // 8.1 s waits out the summon cooldown, so the second block brings the White dog.
            Run(8.1f);
            megumi.data.block.TryBlock();
            var white = Out<WolfBehavior>().Single(d => d != black);
            Assert.Equal(DivineDogs.White, white.variant);

            Health(white).ApplyDamage(200f);
            Run(0.1f);
            Assert.Contains("Divine Dog: Totality for player 0", Log);
            Assert.True(black.IsTotality);
            Assert.Equal(1.4f, black.transform.localScale.x, 3);
            Health(black).ApplyDamage(225f);
            // 225 damage leaving half means Totality has 450 health.
            Assert.Equal(0.5f, Health(black).Ratio, 3);

            var enemy = Spawn(1, 6f);
            // Up to 200 frames of 0.02 s (4 s) until the first hit lands; Totality's hit takes 45.
            for (int i = 0; i < 200 && enemy.data.health == 100f; i++) Run(0.02f);
            Assert.Equal(55f, enemy.data.health);

            Run(8.1f);
            megumi.data.block.TryBlock();
            // The count reads 1 while Totality lives and 0 once it is destroyed; either way
            // blocking summons no new dog.
            Assert.Contains("[TenShadows] already have 1 Divine Dog: Totality out", Log);

            Health(black).ApplyDamage(225f);
            Run(0.1f);
            megumi.data.block.TryBlock();
            Assert.Contains("[TenShadows] already have 0 Divine Dog: Totality (destroyed) out", Log);

            // Only the game-start hook lets the Black dog be summoned again.
            UnboundLib.GameModes.GameModeManager.TriggerHook(UnboundLib.GameModes.GameModeHooks.HookGameStart);
            megumi.data.block.TryBlock();
            Assert.Equal(DivineDogs.Black, Out<WolfBehavior>().Single().variant);
        }

        [Fact]
        public void TheTigerClawsThroughBlockAndBurnsFor12Ticks()
        {
            var enemy = Spawn(1, 8f);
            enemy.data.maxHealth = enemy.data.health = 1000f;
            megumi = Megumi(TigerCard.CardTitle);
            // Choose(0, 1, 2) aims at item 1 of 2: (90 - 180)° = -90°, straight below the screen
            // centre, the Tiger rather than the dogs.
            Choose(0, 1, 2);
            megumi.data.block.TryBlock();
            var tiger = Out<WolfBehavior>().Single();
            Assert.True(tiger.IsTiger);

            for (int i = 0; i < 300 && enemy.data.health == 1000f; i++)
            {
                // The enemy raises block before every frame, so any drop in health shows the claw
                // went through it.
                enemy.data.block.TryBlock();
                Run(0.02f);
            }
            Assert.Equal(940f, enemy.data.health);
            Run(0.52f);
            Assert.Equal(937f, enemy.data.health, 3);
        }

        [Fact]
        public void WhileTheTigerIsOutOtherShadowsHitHalfAgainAndThroughBlock()
        {
            var enemy = Spawn(1, 30f);
            var dog = SummonDog();
            enemy.data.block.TryBlock();
            // Before the Tiger is picked, a blocked 20-point hit does nothing.
            ShadowDamage.Hit(dog, enemy, 20f, Vector2.up);
            Assert.Equal(100f, enemy.data.health);

            Pick(megumi, TigerCard.CardTitle);
            Run(0.6f);
            Choose(0, 1, 2);
            megumi.data.block.TryBlock();
            enemy.data.block.TryBlock();
            // With the Tiger out, 20 becomes 30 (20 × 1.5) and lands through block, taking health
            // from 100 to 70.
            Assert.Equal(30f, ShadowDamage.Hit(dog, enemy, 20f, Vector2.up));
            Assert.Equal(70f, enemy.data.health);
        }
    }
}
