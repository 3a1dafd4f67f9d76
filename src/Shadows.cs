/*
 * Holds the static catalog that the shadow caster reads: the Weapons, Abilities and shikigami
 * (All) lists of ShadowDef. Each entry ties a card title to name, icon, cost, cooldown,
 * active-count and limit delegates, plus either a summon or a toggle delegate. The name, icon and
 * limit delegates take the player, so wheel labels and limits follow that player's current state
 * each time they are read. CardIcon loads and caches card-art sprites, and IsShadowCard and
 * HasCard match held cards against these lists by title.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>Summon-card art and the shadow cards themselves.</summary>
    public static class Shadows
    {
        /// <summary>
        /// Keyed by file name. The fallback sprite is stored as well, so a missing texture is not
        /// loaded again on the next call.
        /// </summary>
        private static readonly Dictionary<string, Sprite> cardIcons = new();

        public static Sprite CardIcon(string file)
        {
            // A cached sprite that Unity has destroyed compares equal to null here, so it is
            // rebuilt instead of returned.
            if (cardIcons.TryGetValue(file, out var icon) && icon != null)
            {
                return icon;
            }

            var tex = WolfSprite.LoadTexture(file);
            // Setting pixels per unit to the texture width makes the sprite one world unit wide,
            // with its pivot at the center.
            icon = tex != null
                ? Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), tex.width)
                : ElephantSprites.Disc();
            cardIcons[file] = icon;
            return icon;
        }

        /// <summary>A weapon card in the Weapons column.</summary>
        public static readonly List<ShadowDef> Weapons = new()
        {
            // Black-Bladed Sword: equip/unequip toggle.
            new ShadowDef
            {
                // The label reads the equipped state each time it is asked for, so it switches
                // between the equip and put-away text. With Toggle set and no Summon, picking this
                // on the wheel equips or unequips and never changes the parry selection.
                Name = p => "Black-Bladed Sword" + (WeaponWielder.Equipped(p) == "Black-Bladed Sword" ? " (equipped - pick to put away)" : " (pick to equip)"),
                CardTitle = SwordCard.CardTitle, Cooldown = 0f, MaxActive = _ => 1,
                Icon = p => WeaponWielder.SwordSprite(),
                ActiveCount = _ => 0,
                Toggle = p => WeaponWielder.RequestToggle(p, "Black-Bladed Sword")
            },
        };

        /// <summary>A skill unlocked by its own card, shown in the Abilities column.</summary>
        public static readonly List<ShadowDef> Abilities = new()
        {
            // Chimera Shadow Garden: a domain that halves shadow cursed-energy costs.
            new ShadowDef
            {
                // Casting this creates the domain that ShadowCaster detects with
                // ChimeraDomain.Inside to halve costs and speed up cooldowns. MaxActive 1 against
                // the domain's active count allows one domain at a time.
                Name = p => "Chimera Shadow Garden",
                CardTitle = DomainCard.CardTitle, Cooldown = ChimeraDomain.Cooldown, Cost = ChimeraDomain.CostCE, MaxActive = _ => 1,
                Icon = p => ChimeraDomain.Icon(),
                Summon = ChimeraDomain.Cast, ActiveCount = ChimeraDomain.ActiveCount
            },
            // Shadow Swim: one swim at a time.
            new ShadowDef
            {
                Name = p => "Shadow Swim",
                CardTitle = ShadowSwimCard.CardTitle, Cooldown = ShadowSwim.Cooldown, Cost = ShadowSwim.CostCE, MaxActive = _ => 1,
                Icon = p => CardIcon("swim_cardart.png"),
                Summon = ShadowSwim.Cast, ActiveCount = p => ShadowSwim.IsSwimming(p) ? 1 : 0
            },
            // Shadow Clones: they carry your sword or your gun.
            new ShadowDef
            {
                Name = p => "Shadow Clones" + (WeaponWielder.IsEquipped(p) ? " (with your sword)" : " (with your gun)"),
                CardTitle = ShadowClonesCard.CardTitle, Cooldown = ShadowClone.Cooldown, Cost = ShadowClone.CostCE, MaxActive = _ => 1,
                Icon = p => CardIcon("clones_cardart.png"),
                Summon = ShadowClone.Cast, ActiveCount = ShadowClone.ActiveCount
            }
        };

        /// <summary>The shadows shown in the shikigami column of the wheel.</summary>
        public static readonly List<ShadowDef> All = new()
        {
            // Divine Dogs: Totality replaces the pair
            new ShadowDef
            {
                // Divine Dogs use the unlock card's title, so holding that card alone grants this
                // entry. The name, limit and icon share one state check: the limit is 0 once
                // Totality is destroyed (which blocks further summons), 1 while Totality is held,
                // and WolfBehavior.MaxDogs otherwise.
                Name = p => DivineDogs.TotalityDestroyed(p) ? "Divine Dog: Totality (destroyed)"
                          : DivineDogs.HasTotality(p) ? "Divine Dog: Totality" : "Divine Dogs",
                CardTitle = UnlockTenShadowsCard.CardTitle, Cooldown = WolfBehavior.SummonCooldown, Cost = 20f,
                MaxActive = p => DivineDogs.TotalityDestroyed(p) ? 0 : DivineDogs.HasTotality(p) ? 1 : WolfBehavior.MaxDogs,
                Icon = p => WolfSprite.Get(DivineDogs.HasTotality(p) ? DivineDogs.Totality : DivineDogs.Black),
                Summon = WolfNet.SummonDog, ActiveCount = WolfNet.ActiveCount
            },

            new ShadowDef
            {
                Name = _ => "Nue",
                CardTitle = NueCard.CardTitle, Cooldown = NueBehavior.SummonCooldown, Cost = 30f, MaxActive = _ => 1,
                Icon = p => NueSprites.Get(NueSprites.Up),
                Summon = WolfNet.SummonNue, ActiveCount = WolfNet.NueCount
            },

            new ShadowDef
            {
                Name = _ => "Toad",
                CardTitle = ToadCard.CardTitle, Cooldown = ToadBehavior.SummonCooldown, Cost = 25f, MaxActive = _ => 1,
                Icon = p => ToadSprites.Get(ToadSprites.Closed),
                Summon = WolfNet.SummonToad, ActiveCount = WolfNet.ToadCount
            },

            new ShadowDef
            {
                Name = _ => "Great Serpent",
                CardTitle = SerpentCard.CardTitle, Cooldown = SerpentBehavior.SummonCooldown, Cost = 35f, MaxActive = _ => 1,
                Icon = p => SerpentSprites.Body(),
                Summon = WolfNet.SummonSerpent, ActiveCount = WolfNet.SerpentCount
            },

            new ShadowDef
            {
                Name = _ => "Max Elephant",
                CardTitle = ElephantCard.CardTitle, Cooldown = ElephantBehavior.SummonCooldown, Cost = 45f, MaxActive = _ => 1,
                Icon = p => ElephantSprites.Get(ElephantSprites.Idle),
                Summon = WolfNet.SummonElephant, ActiveCount = WolfNet.ElephantCount
            },

            new ShadowDef
            {
                Name = _ => "Rabbit Escape",
                CardTitle = RabbitCard.CardTitle, Cooldown = RabbitSwarm.SummonCooldown, Cost = 25f, MaxActive = _ => 1,
                Icon = p => RabbitSprites.Get(),
                Summon = WolfNet.SummonRabbits, ActiveCount = WolfNet.RabbitCount
            },

            new ShadowDef
            {
                Name = _ => "Piercing Ox",
                CardTitle = OxCard.CardTitle, Cooldown = OxBehavior.SummonCooldown, Cost = 35f, MaxActive = _ => 1,
                Icon = p => OxSprites.Get(OxSprites.Run),
                Summon = WolfNet.SummonOx, ActiveCount = WolfNet.OxCount
            },

            new ShadowDef
            {
                Name = _ => "Round Deer",
                CardTitle = DeerCard.CardTitle, Cooldown = DeerBehavior.SummonCooldown, Cost = 40f, MaxActive = _ => 1,
                Icon = p => DeerSprites.Get(),
                Summon = WolfNet.SummonDeer, ActiveCount = WolfNet.DeerCount
            },

            new ShadowDef
            {
                Name = _ => "Tiger Funeral",
                CardTitle = TigerCard.CardTitle, Cooldown = TigerFuneral.SummonCooldown, Cost = 55f, MaxActive = _ => 1,
                Icon = p => WolfSprite.Get(DivineDogs.Tiger),
                Summon = WolfNet.SummonTiger, ActiveCount = WolfNet.TigerCount
            },

            // cards that toggle instead of summoning
            new ShadowDef
            {
                Name = p => "Mahoraga's wheel: " + (MahoragaWheel.IsOn(p) ? "ON" : "OFF") + " (pick to toggle)",
                CardTitle = MahoragaCard.CardTitle, Cooldown = 0f, MaxActive = _ => 1,
                Icon = p => MahoragaWheel.Icon(),
                ActiveCount = _ => 0,
                Toggle = MahoragaWheel.RequestToggle
            }
        };

        /// <summary>
        /// Matches a card by title against the Weapons, Abilities and All lists in that order,
        /// returning true on the first match. Null cards and the unlock card give false, even
        /// though the Divine Dogs entry in All uses the unlock card's title.
        /// </summary>
        public static bool IsShadowCard(CardInfo card)
        {
            if (card == null || card.cardName == UnlockTenShadowsCard.CardTitle)
            {
                return false;
            }

            // Mahoraga's card is accepted before any list is searched.
            if (card.cardName == MahoragaCard.CardTitle)
            {
                return true;
            }

            foreach (var weapon in Weapons)
            {
                if (card.cardName == weapon.CardTitle)
                {
                    return true;
                }
            }

            foreach (var ability in Abilities)
            {
                if (card.cardName == ability.CardTitle)
                {
                    return true;
                }
            }

            foreach (var shadow in All)
            {
                if (card.cardName == shadow.CardTitle)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Whether the player holds a card with the given title.</summary>
        public static bool HasCard(Player player, string cardTitle)
        {
            // A null card list counts as holding nothing.
            var cards = player.data.currentCards;
            if (cards == null)
            {
                return false;
            }

            foreach (var card in cards)
            {
                // Null entries are skipped, and titles must match exactly, including case.
                if (card != null && card.cardName == cardTitle)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
