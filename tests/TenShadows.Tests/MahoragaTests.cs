/*
 * Checks Mahoraga's adaptation by wearing the card on a 100-health player and feeding it hits,
 * damage over time and statuses, then reading Adaptation.Level per AdaptType and the health or
 * status left. Hit runs a tenth of a second after the damage, so each call both lands and lets the
 * wheel update before the next assertion.
 */
using MyFirstMod;
using UnityEngine;
using Xunit;

namespace TenShadows.Tests
{
    // Mahoraga's wheel adapts to what its wearer takes.
    public class MahoragaTests : Game
    {
        private Player megumi;

        private void Wear()
        {
            megumi = Spawn(0, 0f);
            megumi.data.maxHealth = megumi.data.health = 100f;
            Pick(megumi, MahoragaCard.CardTitle);
            Run(0.1f);
        }

        private void Hit(float amount)
        {
            megumi.data.healthHandler.CallTakeDamage(Vector2.up * amount, megumi.transform.position);
            Run(0.1f);
        }

        [Fact]
        public void AFilledWheelCutsTheDamageTypeItAdaptedTo()
        {
            Wear();
            Hit(70f);
            Assert.Contains("[Mahoraga] player 0 adapted to Bullets (level 1)", Log);
            megumi.data.health = 100f;
            Hit(50f);
            // Level 1 takes 50 down to 40, a cut of a fifth.
            Assert.Equal(60f, megumi.data.health, 3);
        }

        [Fact]
        public void OnlyTheActiveTypeFillsAndStatusesAreCutByAQuarter()
        {
            Wear();
            Hit(30f);
            megumi.data.stunHandler.AddStun(2.5f);
            Run(1f);
            // Stun stays at 0 while Bullets, begun by the 30 hit, is the type filling; only after
            // Bullets reaches level 1 does a fresh stun count.
            Assert.Equal(0, Adaptation.Level(megumi, AdaptType.Stun));

            Run(20f);
            Assert.Equal(1, Adaptation.Level(megumi, AdaptType.Bullets));
            megumi.data.stunHandler.AddStun(2.5f);
            Run(0.1f);
            Assert.Equal(1, Adaptation.Level(megumi, AdaptType.Stun));
            Run(3f);
            megumi.GetComponent<SilenceHandler>().RPCA_AddSilence(2.5f);
            Run(3f);
            megumi.data.stats.RPCA_AddSlow(4f);
            Run(1f);
            // Silence feeds Dazzle and slow feeds Freeze in these checks.
            Assert.Equal(1, Adaptation.Level(megumi, AdaptType.Dazzle));
            Assert.Equal(1, Adaptation.Level(megumi, AdaptType.Freeze));

            megumi.data.stunHandler.AddStun(1f);
            // A 1 s stun cut by a quarter lasts 0.75 s: still on at 0.7, off at 0.8; a 0.4 slow
            // likewise becomes 0.3.
            Run(0.7f);
            Assert.True(megumi.data.isStunned);
            Run(0.1f);
            Assert.False(megumi.data.isStunned);
            megumi.data.stats.RPCA_AddSlow(0.4f);
            Assert.Equal(0.3f, megumi.data.stats.slow, 3);
        }

        [Fact]
        public void BurnAndPoisonAreToldApartByColourAndTheirTicksAreNotBullets()
        {
            Wear();
            // 80 over 2 s in 0.5 s steps, tinted orange; the colour alone separates this Burn from
            // the green Poison below, and the ticks don't count as Bullets.
            megumi.data.healthHandler.TakeDamageOverTime(Vector2.up * 80f, megumi.transform.position, 2f, 0.5f, new Color(1f, 0.45f, 0.1f));
            Run(2.2f);
            Assert.Equal(20f, megumi.data.health, 3);
            Assert.Equal(1, Adaptation.Level(megumi, AdaptType.Burn));
            Assert.Equal(0, Adaptation.Level(megumi, AdaptType.Bullets));

            megumi.data.health = 100f;
            megumi.data.healthHandler.TakeDamageOverTime(Vector2.up * 80f, megumi.transform.position, 2f, 0.5f, new Color(0.3f, 1f, 0.2f));
            Run(2.2f);
            Assert.Equal(20f, megumi.data.health, 3);
            Assert.Equal(1, Adaptation.Level(megumi, AdaptType.Poison));
            megumi.data.health = 100f;
            // After one Burn level, 50 of burn leaves 60, a fifth taken off as for bullets.
            megumi.data.healthHandler.TakeDamageOverTime(Vector2.up * 50f, megumi.transform.position, 2f, 0.5f, new Color(1f, 0.45f, 0.1f));
            Run(2.2f);
            Assert.Equal(60f, megumi.data.health, 3);
        }

        [Fact]
        public void AdaptationsStopAtFourLevels()
        {
            Wear();
            for (int i = 0; i < 6; i++)
            {
                megumi.data.health = 100f;
                Hit(70f);
            }
            // Six 70 hits stop Bullets at 4, and at level 4 a 50 hit costs only 10.
            Assert.Equal(4, Adaptation.Level(megumi, AdaptType.Bullets));
            megumi.data.health = 100f;
            Hit(50f);
            Assert.Equal(90f, megumi.data.health, 3);

            for (int i = 0; i < 5; i++)
            {
                megumi.data.stunHandler.AddStun(2.5f);
                Run(3f);
            }
            Assert.Equal(4, Adaptation.Level(megumi, AdaptType.Stun));
            megumi.data.stunHandler.AddStun(2.5f);
            Run(0.02f);
            // At Stun level 4, a 2.5 s stun is already over one frame later.
            Assert.False(megumi.data.isStunned);
        }

        [Fact]
        public void TheWheelsCardOnTheWheelTogglesItOff()
        {
            Wear();
            // Choose(0, 0, 1) aims straight up at the only item, the wheel's own card.
            Choose(0, 0, 1);
            Assert.Contains("[Mahoraga] wheel switched off", Log);
            Hit(70f);
            Assert.Equal(0, Adaptation.Level(megumi, AdaptType.Bullets));
            // Switched off, the full 70 lands and no level is gained.
            Assert.Equal(30f, megumi.data.health, 3);
        }
    }
}
