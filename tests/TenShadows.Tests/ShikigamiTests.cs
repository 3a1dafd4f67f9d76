/*
 * Exercises the other shikigami one at a time: Unlock builds Megumi with one extra card and picks
 * it on the wheel, a block press then summons it, and Run advances time until its effect on
 * enemies, allies or the owner can be checked. The floor's top is at y 0, so x distances are the
 * ranges tested.
 */
using System.Linq;
using MyFirstMod;
using UnityEngine;
using Xunit;

namespace TenShadows.Tests
{
    // Nue, Toad, Great Serpent, Max Elephant, Rabbit Escape, Piercing Ox, Round Deer.
    public class ShikigamiTests : Game
    {
        private Player megumi;

        // Megumi with the Divine Dogs and one more shikigami, selected on the wheel.
        private void Unlock(string card)
        {
            megumi = Megumi(card);
            // Item 1 of 2 lies at 90 - 180 = -90°, straight down, so the next block summons the
            // new shikigami instead of a dog.
            Choose(0, 1, 2);
        }

        private static void RunUntilHurt(Player p, float seconds)
        {
            float before = p.data.health;
            // Steps 0.02 s frames until health changes or time is up, so the check runs right
            // after the first hit.
            for (float t = 0f; t < seconds && p.data.health == before; t += 0.02f) Run(0.02f);
        }

        [Fact]
        public void NueShocksAndStunsTheNearestEnemy()
        {
            var enemy = Spawn(1, 6f);
            Unlock(NueCard.CardTitle);
            megumi.data.block.TryBlock();
            // Nue appears up and behind Megumi, at (-2.5, 4.6) from her at the origin.
            Assert.Equal(new Vector2(-2.5f, 4.6f), (Vector2)Out<NueBehavior>().Single().transform.position);

            RunUntilHurt(enemy, 5f);
            // One shock takes 20, and its stun is over within 0.8 s.
            Assert.Equal(80f, enemy.data.health);
            Assert.True(enemy.data.isStunned);
            Assert.Contains("[Nue] shock!", Log);
            Run(0.8f);
            Assert.False(enemy.data.isStunned);
        }

        [Fact]
        public void NueCarriesItsOwnerWhileJumpIsHeldUntilTheGaugeRunsOut()
        {
            Unlock(NueCard.CardTitle);
            megumi.data.block.TryBlock();
            Run(0.5f);
            megumi.data.isGrounded = false;
            megumi.data.playerActions.Jump.IsPressed = true;
            megumi.data.playerActions.Move.Value = Vector2.right;
            // Airborne with jump held and moving right, she is carried past x 20 and above y 3 in
            // 3.2 s.
            Run(3.2f);
            float x = megumi.transform.position.x;
            Assert.True(x > 20f);
            Assert.True(megumi.transform.position.y > 3f);

            megumi.data.playerActions.Move.Value = -Vector2.right;
            Run(0.5f);
            // Pushing left afterwards doesn't bring x below its value at 3.2 s.
            Assert.True(megumi.transform.position.x > x);
        }

        [Fact]
        public void TheToadTonguesDragsAndHoldsAnEnemyThenVanishes()
        {
            var enemy = Spawn(1, 20f);
            Unlock(ToadCard.CardTitle);
            megumi.data.block.TryBlock();
            var toad = Out<ToadBehavior>().Single();
            // The toad sits on the floor's top, y 0.
            Assert.Equal(0f, toad.transform.position.y, 3);

            Run(1.3f);
            Assert.Equal(90f, enemy.data.health);
            // Within 1.3 s the tongue has taken 10 and pulled the enemy within a unit of the hold
            // point, under a ShadowRestraint.
            Assert.True(Vector2.Distance(enemy.transform.position, toad.HoldPoint()) < 1f);
            Assert.NotNull(enemy.GetComponent<ShadowRestraint>());

            Run(1.5f);
            Assert.Empty(Out<ToadBehavior>());
            Assert.Null(enemy.GetComponent<ShadowRestraint>());
        }

        [Fact]
        public void TheSerpentStrikesFromBelowButNeverUnder15PercentAndHolds()
        {
            var enemy = Spawn(1, 8f);
            enemy.data.health = 20f;
            Unlock(SerpentCard.CardTitle);
            megumi.data.block.TryBlock();

            Run(1.5f);
            // From 20 the strike stops at 15, 15 % of the 100 maximum.
            Assert.Equal(15f, enemy.data.health, 3);
            Assert.Contains("[Serpent] bursts out of the ground! holding for 1.5s", Log);
            Assert.NotNull(enemy.GetComponent<ShadowRestraint>());
            Run(2.5f);
            Assert.Empty(Out<SerpentBehavior>());
        }

        [Fact]
        public void TheSerpentLooksFartherOnlyJustAfterItsSummon()
        {
            var enemy = Spawn(1, 40f);
            Unlock(SerpentCard.CardTitle);
            megumi.data.block.TryBlock();
            Run(1.2f);
            enemy.transform.position = new Vector3(20f, 1f);
            // Moved to x 20 after 1.2 s, the enemy is out of reach; after the 14 s wait, a fresh
            // summon with it at x 20 hits for 18.
            Run(2f);
            Assert.Equal(100f, enemy.data.health);

            Run(14f);
            enemy.transform.position = new Vector3(20f, 1f);
            megumi.data.block.TryBlock();
            Run(1.5f);
            Assert.Equal(82f, enemy.data.health, 3);
        }

        [Fact]
        public void TheElephantCrushesByFallHeightShovesAndSlowsInItsWater()
        {
            var near = Spawn(1, 3f);
            var far = Spawn(1, 6f);
            Unlock(ElephantCard.CardTitle);
            megumi.data.block.TryBlock();
            Assert.Contains("[Elephant] dropping", Log);

            Run(0.45f);
            // Near at x 3 takes 15 + 3.5 × 5 = 32.5, leaving 67.5; far at x 6 is outside the
            // impact.
            Assert.Equal(100f - (15f + 3.5f * 5f), near.data.health, 3);
            Assert.Equal(100f, far.data.health);
            Assert.True(near.data.stats.slow > 0.5f);
            Run(0.3f);
            Assert.True(near.transform.position.x > 3f && far.transform.position.x > 6f);

            // Stop zeroes the shove's velocity so she stays at x 3 while the slow is read.
            Stop(near);
            near.transform.position = new Vector3(3f, 1f);
            Run(3f);
            Assert.True(near.data.stats.slow > 0.3f);
            Run(3f);
            Assert.Equal(0f, near.data.stats.slow);
        }

        [Fact]
        public void TheElephantsImpactIsCappedAt100()
        {
            var enemy = Spawn(1, 2f);
            enemy.data.maxHealth = enemy.data.health = 500f;
            Unlock(ElephantCard.CardTitle);
            megumi.transform.position = new Vector3(0f, 40f);
            megumi.data.block.TryBlock();
            Run(1.5f);
            // Dropped from y 40, the elephant still takes exactly 100 from 500.
            Assert.Equal(400f, enemy.data.health, 3);
        }

        [Fact]
        public void RabbitsSwarmTheOwnerAndPushBackAnEnemyThatTouchesThem()
        {
            var enemy = Spawn(1, 1.5f);
            Unlock(RabbitCard.CardTitle);
            megumi.data.block.TryBlock();

            Run(0.5f);
            // 45 rabbits; each hit costs 3, so the loss is a multiple of 3.
            Assert.Equal(45, Named("Rabbit").Length);
            Assert.True(enemy.data.health < 100f);
            Assert.Equal(0f, (100f - enemy.data.health) % 3f, 3);
            Assert.True(enemy.transform.position.x > 1.5f);
            Run(5.6f);
            Assert.Empty(Out<RabbitSwarm>());
        }

        [Fact]
        public void TheOxHitsHarderTheFartherItHasRunAndStopsAtAWall()
        {
            var near = Spawn(1, 6f);
            var far = Spawn(1, 24f);
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(62f, 5f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(4f, 10f);
            Unlock(OxCard.CardTitle);
            megumi.data.block.TryBlock();
            Assert.Equal(-1.5f, Out<OxBehavior>().Single().transform.position.x, 3);

            Run(5f);
            float nearLoss = 100f - near.data.health, farLoss = 100f - far.data.health;
            // Near at x 6 loses 15 to 30, far at x 24 loses 45 to 70; the wall spans x 60 to 64.
            Assert.InRange(nearLoss, 15f, 30f);
            Assert.InRange(farLoss, 45f, 70f);
            Assert.Contains("(slammed into a wall)", Log);
        }

        [Fact]
        public void TheOxStopsAfterItsLongestCharge()
        {
            Unlock(OxCard.CardTitle);
            megumi.data.block.TryBlock();
            Run(5.2f);
            Assert.Contains("[Ox] charge over after", Log);
            Assert.DoesNotContain("slammed", Log);
        }

        [Fact]
        public void TheDeerHealsAlliesAndAlliedShadowsInItsGlowFor12Seconds()
        {
            var ally = Spawn(0, -4f);
            ally.data.health = 40f;
            megumi = Megumi(DeerCard.CardTitle);
            megumi.data.block.TryBlock();
            var dog = Out<WolfBehavior>().Single();
            Run(1f);
            dog.GetComponent<WolfHealth>().ApplyDamage(100f);
            Choose(0, 1, 2);
            megumi.data.block.TryBlock();

            Run(2f);
            // In 2 s the ally at 40 gains 20 to 30 and the half-health dog passes 0.6; the deer is
            // gone 12.1 s after its summon.
            Assert.InRange(ally.data.health, 60f, 70f);
            Assert.True(dog.GetComponent<WolfHealth>().Ratio > 0.6f);
            Run(10.1f);
            Assert.Empty(Out<DeerBehavior>());
        }
    }
}
