/*
 * Gives a player a parry-triggered summoning ability with a held selection wheel. Every half
 * second Update rebuilds three lists of owned entries (shadows, weapons, abilities) from the
 * player's cards, and it removes the component once none of those cards are held. Each frame it
 * opens, changes the page of, aims or closes the wheel from J, K and mouse input, or from the
 * controller D-pad and stick. Releasing the wheel either runs a toggle entry or changes the
 * selected entry. The block handler then checks the limit, the cooldown and the cursed energy
 * before calling the selected entry's summon delegate. Summons registered through Track are
 * destroyed together with this component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyFirstMod
{
    /// <summary>
    /// The shadow belly: hold J (controller: D-pad Up) to open the wheel of owned shadows, aim and release J over
    /// one to choose it; a parry summons the chosen shadow. Each shadow has its own mana cost and cooldown.
    /// </summary>
    public class ShadowCaster : MonoBehaviour
    {
        /// <summary>
        /// Rebuilt on each check by RefreshOwned, in the order the matching cards appear in the
        /// player's hand and with no duplicates.
        /// </summary>
        private readonly List<ShadowDef> owned = new(); // all owned shadows in order
        /// <summary>
        /// Filled in Shadows.Weapons order from held cards; the wheel never preselects an entry
        /// from this column.
        /// </summary>
        private readonly List<ShadowDef> ownedWeapons = new(); // the Weapons column
        /// <summary>
        /// Filled in Shadows.Abilities order; a non-toggle entry here can become the selection when
        /// owned has none.
        /// </summary>
        private readonly List<ShadowDef> ownedAbilities = new(); // the Abilities column
        /// <summary>
        /// Absolute Time.time at which each entry may be summoned again; an entry with no key has
        /// no cooldown. Only TrySummon writes keys, and Update shifts the values while the player
        /// is inside a Chimera domain.
        /// </summary>
        private readonly Dictionary<ShadowDef, float> readyAt = new();
        /// <summary>
        /// Summons handed over through Track; destroyed ones are pruned on each new registration
        /// and the rest are destroyed in OnDestroy.
        /// </summary>
        private readonly List<GameObject> summons = new();

        /// <summary>
        /// When set, RefreshOwned fills every list with all entries and Update never removes the
        /// component.
        /// </summary>
        public bool keepWithoutCard; // demo flag: keep every shadow without holding the cards
        private Player player;
        /// <summary>
        /// Time before which Update will not remove the component, even if no cards are found.
        /// </summary>
        private float graceUntil;
        /// <summary>
        /// Next Time.time at which Update rescans the cards, so the scan runs at most once every
        /// CheckInterval seconds.
        /// </summary>
        private float nextCheck;
        /// <summary>
        /// Incremented on each successful summon and combined with the player ID into the summon
        /// id.
        /// </summary>
        private int summonCounter;
        private int page; // wheel column shown while held: 0 shadows, 1 weapons, 2 abilities

        private const int PageCount = 3;
        private const float GracePeriod = 2f; // let the card UI finish registering before checking for cards
        private const float CheckInterval = 0.5f;
        private const float StickDeadZone = 0.5f;

        private CursedEnergy energy;
        /// <summary>
        /// Entry a parry will summon. RefreshOwned keeps it only while it is an owned, non-toggle
        /// shadow or ability, so it is either null or a non-toggle entry.
        /// </summary>
        private ShadowDef selected;
        /// <summary>
        /// Live wheel UI while the key is held, null when closed; it is destroyed and nulled on a
        /// page change and on close.
        /// </summary>
        private ShadowWheel wheel;

        private void Awake()
        {
            player = GetComponent<Player>();
            // Starts the grace window: if the component is added at Time.time 30, no removal can
            // happen before 32.
            graceUntil = Time.time + GracePeriod;
            energy = GetComponent<CursedEnergy>();
            // Reuses an existing CursedEnergy component so the player keeps one energy pool, and
            // adds one only when absent.
            if (energy == null)
            {
                energy = gameObject.AddComponent<CursedEnergy>();
            }
        }

        private void Start()
        {
            // If block is null at this point, the parry handler is never attached.
            if (player != null && player.data.block != null)
            {
                player.data.block.BlockAction += OnBlock;
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger) // a parry summons the chosen shadow
        {
            // Only the default block trigger summons; other trigger types are ignored.
            if (trigger != BlockTrigger.BlockTriggerType.Default)
            {
                return;
            }
            // Only the local owner of the player's view summons, and a dead player never does.
            if (player == null || player.data.dead || !player.data.view.IsMine)
            {
                return;
            }

            TrySummon();
        }

        private void Update()
        {
            if (player == null)
            {
                return;
            }

            // Throttled rescan: with CheckInterval 0.5, a rescan at 10.2 s means the next one
            // waits until 10.7 s.
            if (Time.time >= nextCheck)
            {
                nextCheck = Time.time + CheckInterval;
                RefreshOwned();

                // Drop the ability when none of the shadow cards are held anymore.
                if (!keepWithoutCard && Time.time >= graceUntil && owned.Count == 0 && ownedWeapons.Count == 0
                    && ownedAbilities.Count == 0 && !Shadows.HasCard(player, UnlockTenShadowsCard.CardTitle))
                {
                    Debug.Log("[TenShadows] no Ten Shadows cards left, removing ability");
                    // Destroy triggers OnDestroy, which unsubscribes, closes the wheel and
                    // destroys tracked summons; the return keeps this frame from using the removed
                    // component.
                    Destroy(this);
                    return;
                }
            }

            // Dead or remote players lose the wheel without confirming, so dying with it open
            // neither toggles nor selects anything.
            if (player.data.dead || !player.data.view.IsMine)
            {
                CloseWheel(false);
                return;
            }

            // Subtracting deltaTime from absolute ready times moves each one earlier by a frame's
            // length, so a 10 s cooldown ends after about 5 s spent inside.
            if (ChimeraDomain.Inside(player))
            {
                var keys = new List<ShadowDef>(readyAt.Keys);
                foreach (var key in keys)
                {
                    readyAt[key] -= Time.deltaTime; // cooldowns run twice as fast
                }
            }

            // The wheel exists only while the key is held. A page press destroys it, and the same
            // frame reopens it on the next page.
            if (WheelHeld())
            {
                if (wheel != null && PagePressed())
                {
                    // From page 2 this wraps back to 0.
                    page = (page + 1) % PageCount; // rebuild the wheel for the next column
                    Destroy(wheel.gameObject);
                    wheel = null;
                }
                if (wheel == null)
                {
                    wheel = OpenWheel();
                }
                // While the aim stays below its threshold, the previous hover is left unchanged.
                if (AimDirection(out var aim))
                {
                    wheel.Hover(aim);
                }
            }
            else
            {
                // Releasing confirms the hovered entry; when no wheel is open, CloseWheel returns
                // at once.
                CloseWheel(true);
            }
        }

        /// <summary>Shadows register their summons so they are cleaned up with the caster.</summary>
        public void Track(GameObject summon)
        {
            // RemoveAll uses Unity's overloaded null check, so destroyed summons are dropped and
            // the list does not keep growing.
            summons.RemoveAll(s => s == null);
            summons.Add(summon);
        }

        public int ActiveCount(ShadowDef shadow)
        {
            // An entry without a counter reports 0, so it only hits its limit if MaxActive is 0 or
            // less.
            return shadow.ActiveCount == null ? 0 : shadow.ActiveCount(player);
        }

        public int MaxActive(ShadowDef shadow)
        {
            // Entries without a limit delegate default to one active at a time.
            return shadow.MaxActive == null ? 1 : shadow.MaxActive(player);
        }

        public string NameOf(ShadowDef shadow)
        {
            return shadow.Name(player);
        }

        public Sprite IconOf(ShadowDef shadow)
        {
            return shadow.Icon(player);
        }

        public float CostOf(ShadowDef shadow) // half price inside a Chimera domain
        {
            float cost = shadow.Cost;
            // For example, a cost of 40 becomes 20 inside a domain, and TrySummon spends this same
            // reduced value.
            if (ChimeraDomain.Inside(player))
            {
                cost *= 0.5f;
            }
            return cost;
        }

        public bool CanAfford(ShadowDef shadow)
        {
            // Without a CursedEnergy component everything is affordable. The 0.01 slack lets, for
            // example, 19.995 energy pay a cost of 20.
            return energy == null || energy.Current + 0.01f >= CostOf(shadow);
        }

        private ShadowWheel OpenWheel() // column names across the top, the current one highlighted
        {
            // The index in names matches page: the current column keeps its capitals inside a
            // highlight color tag, and the others are lowercased in a dim tag.
            string[] names = { "SHIKIGAMI", "WEAPONS", "ABILITIES" };
            string header = "";
            for (int i = 0; i < names.Length; i++)
            {
                header += (i > 0 ? "   " : "") + (i == page ? "<color=#ffe08a>" + names[i] + "</color>" : "<color=#8a86a0>" + names[i].ToLower() + "</color>");
            }
            header += "\n<size=60%><color=#8a86a0>K / scroll: next page</color></size>";

            // The Weapons column opens with nothing preselected. The other two preselect the
            // current selection only if it belongs to that column.
            if (page == 1)
            {
                return ShadowWheel.Open(player, ownedWeapons, null, this, header, "No weapons yet - pick weapon cards");
            }
            if (page == 2)
            {
                return ShadowWheel.Open(player, ownedAbilities, ownedAbilities.Contains(selected) ? selected : null,
                    this, header, "No abilities yet - pick ability cards");
            }
            return ShadowWheel.Open(player, owned, owned.Contains(selected) ? selected : null,
                this, header, "No shadows yet - pick shadow cards");
        }

        public float CooldownLeft(ShadowDef shadow)
        {
            // A ready time in the past is clamped to 0, and an entry never summoned has no key and
            // also reports 0.
            return readyAt.TryGetValue(shadow, out var ready) ? Mathf.Max(0f, ready - Time.time) : 0f;
        }

        private void OnDestroy()
        {
            // This unsubscribe matches the subscription in Start, so a removed component is not
            // called on later parries.
            if (player != null && player.data != null && player.data.block != null)
            {
                player.data.block.BlockAction -= OnBlock;
            }
            // Closed without confirming, so removal neither toggles nor selects anything.
            CloseWheel(false);
            foreach (var summon in summons)
            {
                if (summon != null)
                {
                    Destroy(summon);
                }
            }
            summons.Clear();
        }

        private void RefreshOwned() // the player's current shadow cards, recomputed each check
        {
            // Only owned is cleared here; the weapon and ability lists are cleared just before
            // their own refills below.
            owned.Clear();
            var cards = player.data.currentCards;
            if (cards != null)
            {
                // A card matching several entries adds each of them once. The Contains check stops
                // a card held twice from adding a duplicate.
                foreach (var card in cards)
                {
                    if (card == null)
                    {
                        continue;
                    }
                    foreach (var shadow in Shadows.All)
                    {
                        if (card.cardName == shadow.CardTitle && !owned.Contains(shadow))
                        {
                            owned.Add(shadow);
                        }
                    }
                }
            }
            // Appends every entry not already added, in Shadows.All order, after the ones found
            // from cards.
            if (keepWithoutCard)
            {
                foreach (var shadow in Shadows.All)
                {
                    if (!owned.Contains(shadow))
                    {
                        owned.Add(shadow);
                    }
                }
            }

            ownedWeapons.Clear(); // the Weapons column
            foreach (var weapon in Shadows.Weapons)
            {
                if (keepWithoutCard || Shadows.HasCard(player, weapon.CardTitle))
                {
                    ownedWeapons.Add(weapon);
                }
            }

            ownedAbilities.Clear(); // the Abilities column
            foreach (var ability in Shadows.Abilities)
            {
                if (keepWithoutCard || Shadows.HasCard(player, ability.CardTitle))
                {
                    ownedAbilities.Add(ability);
                }
            }

            // Keeps the selection only if it is still owned in the shadows or abilities column and
            // is not a toggle. Otherwise it picks the first non-toggle shadow, then the first
            // non-toggle ability, or null when neither exists.
            if (selected == null || !((owned.Contains(selected) || ownedAbilities.Contains(selected)) && selected.Toggle == null))
            {
                selected = owned.Find(s => s.Toggle == null) ?? ownedAbilities.Find(s => s.Toggle == null);
            }
        }

        private void TrySummon()
        {
            // Toggle entries and entries without a Summon delegate are never summoned by a parry.
            if (selected == null || selected.Toggle != null || selected.Summon == null)
            {
                return;
            }

            // For example, Divine Dogs with Totality destroyed report MaxActive 0, so 0 >= 0
            // blocks every summon.
            if (ActiveCount(selected) >= MaxActive(selected))
            {
                Debug.Log($"[TenShadows] already have {MaxActive(selected)} {NameOf(selected)} out");
                return;
            }

            // The checks run in the order limit, cooldown, then energy, so energy is spent only
            // after the other two pass.
            if (CooldownLeft(selected) > 0f)
            {
                Debug.Log($"[TenShadows] {NameOf(selected)} on cooldown ({CooldownLeft(selected):F1}s)");
                return;
            }
            // TrySpend receives the halved cost inside a domain; with no CursedEnergy component
            // the summon costs nothing.
            if (energy != null && !energy.TrySpend(CostOf(selected)))
            {
                Debug.Log($"[TenShadows] not enough cursed energy for {NameOf(selected)}");
                return;
            }

            // The cooldown counts from this summon: at Time.time 12 with a Cooldown of 8, the
            // entry is ready again at 20.
            readyAt[selected] = Time.time + selected.Cooldown;
            summonCounter++;

            // For example, playerID 2 and the seventh summon give 200007. Ids from different
            // players stay apart while the counter is below 100000.
            int summonId = player.playerID * 100000 + summonCounter;
            // The spawn point is 2.5 units left of and 1.1 units above the caster.
            var pos = (Vector2)(transform.position + new Vector3(-2.5f, 1.1f, 0f));
            selected.Summon(player, summonId, pos);
        }

        private void CloseWheel(bool confirm)
        {
            if (wheel == null)
            {
                return;
            }

            // A hovered toggle runs its toggle and leaves the selection alone, while a hovered
            // summonable entry becomes the selection. Releasing over nothing changes neither.
            if (confirm && wheel.Hovered != null)
            {
                if (wheel.Hovered.Toggle != null)
                {
                    wheel.Hovered.Toggle(player);
                }
                else if (!ReferenceEquals(wheel.Hovered, selected))
                {
                    selected = wheel.Hovered;
                    Debug.Log($"[TenShadows] selected {NameOf(selected)}");
                }
            }

            Destroy(wheel.gameObject);
            wheel = null;
        }

        private bool UsesController()
        {
            var actions = player.data.playerActions;
            // A non-null device on the player's actions means controller input; otherwise the
            // keyboard and mouse are read.
            return actions != null && actions.Device != null;
        }

        private bool PagePressed() // controller: d-pad left/right; keyboard: K / mouse scroll
        {
            if (UsesController())
            {
                var dev = player.data.playerActions.Device;
                return dev.DPadLeft.WasPressed || dev.DPadRight.WasPressed;
            }
            // A scroll of more than 0.1 in either direction advances the page, the same as K.
            return Input.GetKeyDown(KeyCode.K) || Mathf.Abs(Input.mouseScrollDelta.y) > 0.1f;
        }

        private bool WheelHeld()
        {
            // This checks held state rather than a single press, so the wheel stays open as long
            // as the input is down.
            return UsesController() ? player.data.playerActions.Device.DPadUp.IsPressed : Input.GetKey(KeyCode.J);
        }

        /// <summary>Direction from the screen center to the held input; the stick needs to be pushed.</summary>
        private bool AimDirection(out Vector2 dir)
        {
            if (UsesController())
            {
                dir = player.data.playerActions.Aim.Value;
                // A stick push of 0.5 or less counts as no aim.
                return dir.magnitude > StickDeadZone;
            }
            // This is the mouse offset from the screen center in pixels. It counts only beyond a
            // fixed fraction of the screen height, so a cursor resting near the center leaves the
            // hover unchanged.
            dir = (Vector2)Input.mousePosition - new Vector2(Screen.width / 2f, Screen.height / 2f);
            return dir.magnitude > Screen.height * 0.064687505f;
        }

    }
}
