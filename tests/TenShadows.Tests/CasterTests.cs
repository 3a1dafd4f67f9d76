/*
 * Drives the caster through simulated keyboard, mouse and controller input and checks the wheel's
 * text, its drawing order, summoning by parry, refusals, the caster's removal and the energy bar.
 * A key, button or scroll set before Run takes effect on the following frame, so every input is
 * followed by a Run before anything is asserted. The wheel is read back through every
 * TextMeshProUGUI in the scene, and its hierarchy through the transforms' private children lists.
 * Energy figures start from a full 100 and regenerate 7 per second, as the last test shows.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using InControl;
using MyFirstMod;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TenShadows.Tests
{
    // The wheel, summoning by parry, and cursed energy.
    public class CasterTests : Game
    {
        /// <summary>
        /// An empty result means no wheel labels exist, which is how a closed wheel is detected.
        /// </summary>
        private static string[] Texts() =>
            Object.FindObjectsOfType<TextMeshProUGUI>().Select(t => t.text).ToArray();

        /// <summary>
        /// Reads a transform's private "children" list through a Harmony field reference.
        /// </summary>
        private static readonly AccessTools.FieldRef<Transform, List<Transform>> Children =
            AccessTools.FieldRefAccess<Transform, List<Transform>>("children");

        /// <summary>
        /// Depth-first pre-order: a transform, then each child's whole subtree in list order, the
        /// order the mark-under-icon check compares.
        /// </summary>
        private static IEnumerable<Transform> DrawOrder(Transform t) => new[] { t }.Concat(Children(t).SelectMany(DrawOrder));

        [Fact]
        public void HoldingJOpensTheWheelAndReleasingSelectsTheHoveredShadow()
        {
            var megumi = Megumi(NueCard.CardTitle);

            Input.SetKey(KeyCode.J, true);
            // The mouse 300 pixels below screen centre aims straight down; with two items on the
            // page, that is the second, bottom slot, which here is Nue.
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f - 300f);
            Run(0.1f);
            var texts = Texts();
            Assert.Contains(texts, t => t.Contains("<color=#ffe08a>SHIKIGAMI</color>"));
            Assert.Contains(texts, t => t.StartsWith("Divine Dogs\n") && t.Contains("20 CE") && t.Contains("0/2 out"));
            Assert.Contains(texts, t => t.StartsWith("Nue\n") && t.Contains("30 CE"));
            // Unity draws a parent, then its children in order: the selected mark goes under its icon
            var mark = Assert.Single(Named("Selected"));
            var drawn = DrawOrder(mark.parent).ToList();
            var icon = drawn.Single(t => t != mark && t.GetComponent<Image>() != null);
            // The mark must come before its sibling icon in draw order, so the icon is drawn on
            // top.
            Assert.True(drawn.IndexOf(mark) < drawn.IndexOf(icon));

            // With K held the wheel shows the weapons page, which is empty for this player.
            Input.SetKey(KeyCode.K, true);
            Run(0.1f);
            Assert.Contains(Texts(), t => t.Contains("No weapons yet - pick weapon cards"));
            Input.SetKey(KeyCode.K, false);
            // A scroll lasts one frame only; one step up shows the empty abilities page, and
            // another brings back the page holding Nue, still hovered by the downward aim.
            Input.mouseScrollDelta = Vector2.up;
            Run(0.04f);
            Assert.Contains(Texts(), t => t.Contains("No abilities yet - pick ability cards"));
            Input.mouseScrollDelta = Vector2.up;
            Run(0.04f);
            Input.SetKey(KeyCode.J, false);
            Run(0.04f);
            Assert.Contains("[TenShadows] selected Nue", Log);
            // Releasing J selects the hovered item and closes the wheel, leaving no labels; the
            // next parry summons that item.
            Assert.Empty(Texts());

            megumi.data.block.TryBlock();
            Assert.Single(Out<NueBehavior>());
        }

        [Fact]
        public void AControllerUsesTheDPadAndTheStick()
        {
            var megumi = Megumi(ToadCard.CardTitle);
            var pad = new InputDevice();
            // With a device attached, the test holds DPadUp where the keyboard test held J and
            // aims with the stick's value.
            megumi.data.playerActions.Device = pad;

            pad.DPadUp.IsPressed = true;
            megumi.data.playerActions.Aim.Value = Vector2.down;
            Run(0.1f);
            pad.DPadRight.IsPressed = true;
            Run(0.04f);
            Assert.Contains(Texts(), t => t.Contains("No weapons yet"));
            pad.DPadRight.IsPressed = false;
            pad.DPadLeft.IsPressed = true;
            Run(0.04f);
            pad.DPadLeft.IsPressed = false;
            // Each D-pad button is released before the next is pressed, so every press registers
            // as new on the following frame.
            pad.DPadRight.IsPressed = true;
            Run(0.04f);
            Assert.Contains(Texts(), t => t.Contains("<color=#ffe08a>SHIKIGAMI</color>"));
            pad.DPadUp.IsPressed = false;
            Run(0.04f);
            // The downward aim picks the second slot, here Toad.
            Assert.Contains("[TenShadows] selected Toad", Log);
        }

        [Fact]
        public void AParrySummonsTheSelectedShadowBesideThePlayerForItsCost()
        {
            var megumi = Megumi();
            megumi.transform.position = new Vector3(3f, 1f);

            megumi.data.block.TryBlock();
            var dog = Assert.Single(Out<WolfBehavior>());
            // The dog appears 2.5 units to the left of and 1.1 units above the player at (3, 1).
            Assert.Equal(new Vector2(0.5f, 2.1f), (Vector2)dog.transform.position);
            // A Divine Dog costs 20, so energy falls from 100 to 80.
            Assert.Equal(80f, megumi.GetComponent<CursedEnergy>().Current, 1);
            Assert.Contains("[Wolf] spawned DivineDog_Black", Log);
        }

        [Fact]
        public void ASummonIsRefusedOnCooldownShortOfEnergyOrAtItsMax()
        {
            var megumi = Megumi();
            var energy = megumi.GetComponent<CursedEnergy>();

            megumi.data.block.TryBlock();
            megumi.data.block.TryBlock();
            // The second parry comes straight after the first, inside the 8 s cooldown.
            Assert.Contains("[TenShadows] Divine Dogs on cooldown (8.0s)", Log);

            Run(8.1f);
            // Leaves exactly 10 energy, short of the dog's cost of 20.
            energy.TrySpend(energy.Current - 10f);
            megumi.data.block.TryBlock();
            Assert.Contains("[TenShadows] not enough cursed energy for Divine Dogs", Log);
            Assert.Single(Out<WolfBehavior>());

            // Two seconds regenerate 14, giving 24, enough for the second dog.
            Run(2f);
            megumi.data.block.TryBlock();
            Assert.Equal(2, Out<WolfBehavior>().Count);
            Run(8.1f);
            megumi.data.block.TryBlock();
            // After another cooldown the third attempt is refused at the maximum of 2.
            Assert.Contains("[TenShadows] already have 2 Divine Dogs out", Log);
            Assert.Equal(2, Out<WolfBehavior>().Count);
        }

        [Fact]
        public void TheCasterGoesWithTheLastTenShadowsCardAfterItsGrace()
        {
            var megumi = Spawn(0, 0f);
            Pick(megumi, NueCard.CardTitle);
            megumi.data.currentCards.Clear();
            // 1.5 s after the cards are cleared the caster is still there; by 2.5 s it has been
            // removed.
            Run(1.5f);
            Assert.NotNull(megumi.GetComponent<ShadowCaster>());
            Run(1f);
            Assert.Null(megumi.GetComponent<ShadowCaster>());
            Assert.Contains("[TenShadows] no Ten Shadows cards left, removing ability", Log);
        }

        [Fact]
        public void EnergyRegeneratesRefillsAfterDeathAndShowsABar()
        {
            var megumi = Megumi();
            var energy = megumi.GetComponent<CursedEnergy>();
            energy.TrySpend(50f);
            Run(1f);
            // 50 left after spending, plus 7 over one second.
            Assert.Equal(57f, energy.Current, 0);

            var bar = Assert.Single(Named("CursedEnergyBar"));
            Assert.True(bar.position.y < megumi.transform.position.y);
            // The fill's width follows the energy fraction: 1.6 x 0.57 = 0.912, checked to one
            // decimal.
            Assert.Equal(1.6f * 57f / 100f, bar.Find("Fill").localScale.x, 1);

            // Death refills energy to 100 and hides the bar within 0.1 s.
            megumi.data.dead = true;
            Run(0.1f);
            Assert.Equal(100f, energy.Current);
            Assert.False(bar.gameObject.activeSelf);
        }
    }
}
