/*
 * Exercises the sword, domain, shadow swim and shadow clones end to end through the Game base
 * class. Each test gives player 0 the cards it needs, selects the item, then shoots or parries and
 * runs simulated time. Each check reads the outcome from health, energy, positions, renderer
 * visibility and the log lines the mod writes. Expected values are written as the sums that
 * produce them, so the damage, cost and regeneration figures can be traced by hand.
 */
using System.Linq;
using MyFirstMod;
using UnityEngine;
using Xunit;

namespace TenShadows.Tests
{
    // The Black-Bladed Sword, Chimera Shadow Garden, Shadow Swim and Shadow Clones.
    public class AbilityTests : Game
    {
        private Player megumi;

        /// <summary>
        /// Replaces megumi on each call; every test calls Learn once before it uses the field.
        /// </summary>
        private void Learn(params string[] cards) => megumi = Megumi(cards);

        /// <summary>
        /// The gun's renderer shows whether the gun is out: the tests expect it disabled while the
        /// sword is equipped or during a shadow swim, and enabled again afterwards.
        /// </summary>
        private Renderer GunLook => megumi.data.weaponHandler.gun.GetComponent<Renderer>();

        private void Shoot(Vector2 aim)
        {
            megumi.data.input.aimDirection = aim;
            megumi.data.input.shootIsPressed = true;
            // The trigger is held for a single 0.02 s step and then released, so a later Run does
            // not keep firing or swinging.
            Run(0.02f);
            megumi.data.input.shootIsPressed = false;
        }

        [Fact]
        public void TheEquippedSwordSwingsInsteadOfShootingAndCutsPlayersAndShadows()
        {
            var enemy = Spawn(1, 2f);
            Pick(enemy, UnlockTenShadowsCard.CardTitle);
            Learn(SwordCard.CardTitle);
            Run(0.5f);
            enemy.data.block.TryBlock();
            Run(0.4f);
            // The enemy's parry, 0.9 s after it picked its card, produced a Divine Dog; the dog is
            // moved to x 2.5, next to the enemy at x 2, so one swing to the right can reach both.
            var dog = Out<WolfBehavior>().Single();
            dog.transform.position = new Vector3(2.5f, 1f);
            Choose(1, 0, 1);
            Assert.Contains("[Weapons] player 1 equipped Black-Bladed Sword", Log);
            Assert.False(GunLook.enabled);

            Shoot(Vector2.right);
            // One swing takes 45 x 1.1 = 49.5 from the enemy's 115, leaving 65.5, and the same
            // 49.5 from a dog with 200 health, leaving a ratio of 0.7525; no shot is counted.
            Assert.Equal(115f - 45f * 1.1f, enemy.data.health, 3);
            Assert.Equal(1f - 45f * 1.1f / 200f, dog.GetComponent<WolfHealth>().Ratio, 3);
            Assert.Equal(0, megumi.data.weaponHandler.gun.shotsFired);
            Run(0.5f);
            // A swing to the left, away from the enemy, must leave its health unchanged.
            Shoot(-Vector2.right);
            Assert.Equal(115f - 45f * 1.1f, enemy.data.health, 3);
        }

        [Fact]
        public void TheSwordIsPutAwayWhenItsCardIsGone()
        {
            Learn(SwordCard.CardTitle);
            Choose(1, 0, 1);
            megumi.data.currentCards.RemoveAll(c => c.cardName == SwordCard.CardTitle);
            // After the card is removed the sword stays out until a check within 0.6 s puts it
            // away; the next shot then fires the gun.
            Run(0.6f);
            Assert.Contains("[Weapons] player 0 put the weapon away", Log);
            Assert.True(GunLook.enabled);
            Shoot(Vector2.right);
            Assert.Equal(1, megumi.data.weaponHandler.gun.shotsFired);
        }

        [Fact]
        public void SwitchingStraightToAnotherWeaponStillBringsTheGunBack()
        {
            Learn(SwordCard.CardTitle);
            Choose(1, 0, 1);
            // The first toggle goes straight from the sword to another blade and the second
            // toggles that blade off; the gun must be visible again at the end.
            WeaponWielder.RequestToggle(megumi, "Other Blade");
            WeaponWielder.RequestToggle(megumi, "Other Blade");
            Assert.True(GunLook.enabled);
        }

        [Fact]
        public void TheDomainAmbushesEnemiesInsideAndFavoursItsOwner()
        {
            var enemy = Spawn(1, 5f);
            Learn(DomainCard.CardTitle);
            Choose(2, 0, 1);
            var energy = megumi.GetComponent<CursedEnergy>();
            megumi.data.block.TryBlock();
            Assert.Contains("[Domain] Domain Expansion: Chimera Shadow Garden, player 1", Log);
            // The domain costs 60 of the full 100 energy, leaving 40.
            Assert.Equal(40f, energy.Current, 0);

            Run(1.1f);
            Assert.Equal(86f, enemy.data.health, 3);
            Assert.True(enemy.transform.position.y > 1f);
            // After 1.1 s the enemy has lost 14 and been thrown up. Energy has grown by 7 x 2.5 x
            // 1.1 = 19.25, and the first ability's cooldown has fallen by 2 x 1.1 = 2.2, twice the
            // normal rate. Precision 0 rounds both sides to whole numbers.
            Assert.Equal(40f + 7f * 2.5f * 1.1f, energy.Current, 0);
            var caster = megumi.GetComponent<ShadowCaster>();
            Assert.Equal(40f - 2f * 1.1f, caster.CooldownLeft(Shadows.Abilities[0]), 0);
            // Inside the domain the first shikigami costs 10; by the end of the test, 12.1 s in,
            // it costs its usual 20 again.
            Assert.Equal(10f, caster.CostOf(Shadows.All[0]));
            var decoys = Named("Decoy").Select(t => t.GetComponent<SpriteRenderer>()).ToArray();
            Assert.Equal(3, decoys.Length);
            // Three decoys exist, each visible and within 5 units of the owner.
            Assert.All(decoys, d => Assert.True(d.color.a > 0f && Vector2.Distance(d.transform.position, megumi.transform.position) < 5f));

            Run(11f);
            Assert.Equal(20f, caster.CostOf(Shadows.All[0]));
        }

        [Fact]
        public void ShadowSwimGlidesUnseenAndUntouchedThenThrowsUpEnemiesNearby()
        {
            var enemy = Spawn(1, 27f);
            Learn(ShadowSwimCard.CardTitle);
            Choose(2, 0, 1);
            megumi.data.input.direction = Vector2.right;
            megumi.data.block.TryBlock();
            Run(0.5f);
            Assert.False(GunLook.enabled);
            // Damage taken mid-swim must leave health at 115.
            megumi.data.healthHandler.CallTakeDamage(Vector2.up * 50f, megumi.transform.position, null, enemy);
            Assert.Equal(115f, megumi.data.health);

            Run(0.62f);
            // At 1.12 s the player has surfaced 25 to 28 units to the right, beside the enemy at
            // 27, which has lost 12 and is thrown up within the next 0.2 s.
            Assert.InRange(megumi.transform.position.x, 25f, 28f);
            Assert.Equal(88f, enemy.data.health);
            Run(0.2f);
            Assert.True(enemy.transform.position.y > 1.5f);
            Assert.True(GunLook.enabled);
        }

        [Fact]
        public void ShadowSwimGoesTheWayThePlayerAimsWhenNotMoving()
        {
            Learn(ShadowSwimCard.CardTitle);
            Choose(2, 0, 1);
            // With no move direction the swim follows aimDirection, here to the left.
            megumi.data.aimDirection = -Vector2.right;
            megumi.data.block.TryBlock();
            Run(1f);
            Assert.True(megumi.transform.position.x < -20f);
        }

        [Fact]
        public void ThreeClonesRushTheNearestEnemiesAndStrikeOnceWithTheGun()
        {
            var near = Spawn(1, 6f);
            var far = Spawn(1, -8f);
            Learn(ShadowClonesCard.CardTitle);
            Choose(2, 0, 1);
            megumi.data.block.TryBlock();
            Assert.Equal(3, Out<ShadowClone>().Count);
            Run(1.5f);
            // Each clone strike deals 55 x 1.1 x 0.6 = 36.3. The nearer enemy takes two, 100 -
            // 72.6 = 27.4, and the farther one takes one, 100 - 36.3 = 63.7. Every clone is gone
            // after 1.5 s.
            Assert.Equal(100f - 2f * 55f * 1.1f * 0.6f, near.data.health, 3);
            Assert.Equal(100f - 55f * 1.1f * 0.6f, far.data.health, 3);
            Assert.Empty(Out<ShadowClone>());
        }

        [Fact]
        public void ClonesCarryTheEquippedSword()
        {
            var enemy = Spawn(1, 6f);
            enemy.data.maxHealth = enemy.data.health = 500f;
            Learn(SwordCard.CardTitle, ShadowClonesCard.CardTitle);
            Choose(1, 0, 1);
            Choose(1, 0, 1);
            megumi.data.block.TryBlock();
            Run(1.5f);
            // With the sword equipped, all three clones hit the one enemy for the sword's 49.5
            // each: 500 - 148.5 = 351.5. The 500 health keeps the enemy alive through all three
            // strikes.
            Assert.Equal(500f - 3f * 45f * 1.1f, enemy.data.health, 3);
        }
    }
}
