/*
 * A per-player component that lets the owning client summon a wolf on a key or button press, with
 * an 8-second cooldown. Each frame, Update first checks whether the player still holds the card,
 * then reads input. The card check runs every 0.5 s, only after a 2 s grace period, and is skipped
 * when keepWithoutCard is set. Each summon gets a numeric id and is passed to WolfNet.SummonDog,
 * and wolves registered through Track are destroyed along with the component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyFirstMod
{
    public class WolfSummoner : MonoBehaviour
    {
        private readonly List<GameObject> wolves = new List<GameObject>();
        public const float Cooldown = 8f;
        /// <summary>
        /// Starting at 0 lets the first press summon at once.
        /// </summary>
        private float nextAllowed = 0f;
        private const float GracePeriod = 2f;
        private const float CheckInterval = 0.5f;
        /// <summary>
        /// Until this time the ownership check does not run, so a new summoner survives its first 2
        /// s even if currentCards does not list the card yet.
        /// </summary>
        private float graceUntil;
        private float nextCheck;
        // true when the wolf mode should stay even without a Shadow Wolf card
        public bool keepWithoutCard = false;
        private int wolfCounter = 0;
        private Player player;

        private void Awake()
        {
            player = GetComponent<Player>();
            graceUntil = Time.time + GracePeriod;
        }

        private void Update()
        {
            if (player == null) return;

            // leftover wolf mode remover: if the player doesn't own a Shadow Wolf
            // card anymore (after the grace period), remove the wolf mode
            if (!keepWithoutCard && Time.time >= graceUntil && Time.time >= nextCheck)
            {
                // This throttles the card scan to once per 0.5 s. Because nextCheck starts at 0,
                // the first scan runs as soon as the grace period ends.
                nextCheck = Time.time + CheckInterval;
                if (!PlayerHasWolfCard())
                {
                    Debug.Log("[Wolf] card no longer owned, removing ability. Current cards: " + DescribeCards());
                    // This removes only the component; OnDestroy then destroys the tracked wolves.
                    // The return stops this frame from also handling a summon.
                    Destroy(this);
                    return;
                }
            }

            // Dead players and copies of the player not owned by this client never read input, so
            // each summon starts only on the owning client.
            if (player.data.dead || !player.data.view.IsMine) return;

            if (SummonPressed() && Time.time >= nextAllowed)
            {
                // The cooldown is set before spawning: a press at t=10 blocks further summons
                // until t=18.
                nextAllowed = Time.time + Cooldown;
                SpawnWolf();
            }
        }

        private bool SummonPressed()
        {
            // When a device is attached, only its Action4 is read and the H key is ignored.
            PlayerActions actions = player.data.playerActions;
            // Y button on an actual controller
            if (actions != null && actions.Device != null)
                return actions.Device.Action4.WasPressed;
            // keyboard
            return Input.GetKeyDown(KeyCode.H);
        }

        public void Track(GameObject wolf)
        {
            // Destroyed Unity objects compare equal to null, so pruning them here keeps the list
            // from growing with dead entries.
            wolves.RemoveAll(w => w == null);
            wolves.Add(wolf);
        }

        private void OnDestroy()
        {
            // remove this player's wolves when the mode is removed
            foreach (GameObject wolf in wolves)
            {
                if (wolf != null) Destroy(wolf);
            }
            wolves.Clear();
        }

        private bool PlayerHasWolfCard()
        {
            List<CardInfo> cards = player.data.currentCards;
            // A missing card list counts as not owning the card, which removes the summoner once
            // the grace period is over.
            if (cards == null) return false;
            foreach (CardInfo card in cards)
            {
                if (card != null && card.cardName == WolfCard.CardTitle)
                    return true;
            }
            return false;
        }

        private string DescribeCards()
        {
            List<CardInfo> cards = player.data.currentCards;
            if (cards == null || cards.Count == 0) return "(none)";
            List<string> names = new List<string>();
            foreach (CardInfo card in cards)
                names.Add(card == null ? "null" : card.cardName);
            return string.Join(", ", names.ToArray());
        }

        private void SpawnWolf()
        {
            wolfCounter++;
            // For player 1's third wolf this gives 1 * 100000 + 3 = 100003. Ids stay distinct
            // across players while the counter is below 100000.
            int id = player.playerID * 100000 + wolfCounter; // unique per wolf
            // The wolf appears 2.5 units left of and 1.1 units above the player.
            Vector2 pos = transform.position + new Vector3(-2.5f, 1.1f, 0f);

            WolfNet.SummonDog(player, id, pos);
        }
    }
}
