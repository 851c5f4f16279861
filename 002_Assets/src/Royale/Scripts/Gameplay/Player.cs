/*
 * Runs one player in the lockstep match: it tracks mana, the card deck and hand, and the units the
 * player owns. SimEnter subscribes to the ready and spawn events and the sim tick, numbers every
 * card by its array index, and shuffles a copy of the deck into a queue. For the local non-replay
 * player it also deals three cards. A left click on the ground plane pays mana, shows a ghost
 * preview and sends an EvtSpawnPlayable. OnSpawnPlayable, subscribed to that event, swaps the
 * ghost for real units and cycles the played card to the back of the deck. StartGame must set
 * enemy and isPlaying before ticks and spawns do anything.
 */
using SimLog;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using Matchmaking;



namespace Royale
{
    public class Player : SimBehavior
    {
        /// <summary>
        /// Mana rises by one point each time this many ticks pass; at 10, going from 0 to MAX_MANA
        /// takes 1000 ticks. The field is static and writable, so all players share it.
        /// </summary>
        public static int TICKS_TO_MANA = 10;
        public static int MAX_MANA = 100;

        /// <summary>
        /// The front of the queue is the next card to deal, and played cards are enqueued at the
        /// back, so the deck cycles.
        /// </summary>
        public Queue<Card> deck = new Queue<Card>();
        /// <summary>
        /// Cards in the local player's hand; OnSpawnPlayable cycles a card only if it is found
        /// here.
        /// </summary>
        public List<Card> delt = new List<Card>();


        [Header("Scene Prefabs")]
        public Station PREFAB_STATION;
        [Header("UI Pointers")]
        public ShipSelector shipSelector;
        [Space]
        public GameObject ui;
        public ResultsUI resultsUI;

        [Space]
        public TextMeshProUGUI warningLabel;
        public Image warningBackground;
        private DG.Tweening.Sequence warningBackgroundSeq;
        /// <summary>
        /// Handle of the coroutine that clears the warning, kept so that a new warning can stop it
        /// and restart the one-second timer.
        /// </summary>
        private Coroutine warningRoutine;

        [Header("Mana Bar")]
        public GameObject UIManaBar;

        [Header("Audio")]
        public AudioClip gameOverSound;

        [Header("Card Decks")]
        public CardDeck allCards;
        public CardDeck myDeck;

        [Header("Game State")]
        public List<Playable> myPlayables = new List<Playable>();
        /// <summary>
        /// Every unit of both players, because each RegisterPlayable also adds to the enemy's list.
        /// </summary>
        public List<Playable> allPlayables = new List<Playable>();
        /// <summary>
        /// Spent on deploys; OnSimTick refills it up to MAX_MANA.
        /// </summary>
        public int mana = 50;
        /// <summary>
        /// Countdown to the next mana point, reset to TICKS_TO_MANA each time it reaches zero.
        /// </summary>
        public int ticksToMana = TICKS_TO_MANA;

        public bool isSelf;
        public int playerNum;
        public Station station;
        public Player enemy;

        public bool isDummy;
        public bool isPlaying;
        public bool isReplay;

        /// <summary>
        /// Local preview of a pending deploy; while it is non-null, Update ignores clicks, so only
        /// one deploy can be in flight.
        /// </summary>
        public Playable nextGhost;

        /// <summary>
        /// Reused scale for the mana bar: x holds the fill fraction and y and z stay 1.
        /// </summary>
        private Vector3 _uiManaBarScale = new Vector3(0, 1, 1);
        /// <summary>
        /// Horizontal plane at y = 0 with an upward normal; mouse rays are cast onto it to find the
        /// deploy point.
        /// </summary>
        private Plane plane = new Plane(Vector3.up, Vector3.zero);

        public override void SimEnter()
        {
            On<EvtPlayerReady>(OnReady);
            On<EvtSpawnPlayable>(OnSpawnPlayable);
            OnTick(OnSimTick);

            // The OR keeps a true value set earlier, as test mode does for player 1; otherwise the
            // player is local when its sim id matches this client's id.
            isSelf = isSelf || this.SimId == SimClient.ClientId;

            // Initialize the deck.
            for (int i = 0; i < allCards.cards.Length; i++)
            {
                // Card ids equal their index in allCards, so an event's shipId can index the array
                // directly in OnSpawnPlayable.
                allCards.cards[i].id = i;
            }
            // The deck is shuffled as a copy, so the asset's own card order is not changed.
            List<Card> somecards = new List<Card>();
            somecards.AddRange(myDeck.cards);
            somecards.Shuffle();
            this.deck = new Queue<Card>(somecards);

            // Each DealCard dequeues a card, so the deck must hold at least three cards here or
            // Dequeue throws on the empty queue.
            if (isSelf && !isReplay)
            {
                ui.SetActive(true);
                DealCard(firstTime: true);
                DealCard(firstTime: true);
                DealCard(firstTime: true);
            }
        }


        #region Match Start / End
        /// <summary>
        /// Clears the stat records and, for the local player, shows the results and plays the end
        /// sound; on a loss, deals 99999 damage to each owned Ship.
        /// </summary>
        public void EndGame(bool win)
        {
            StatManager.Instance.modifiedStatRecords.Clear();
            if (isSelf && resultsUI != null)
            {
                resultsUI.SetVictory(win);
            }

            if (isSelf)
            {
                AudioSource.PlayClipAtPoint(gameOverSound, Vector3.zero);
            }


            if (!win)
            {
                // The count is read once, before the loop starts.
                for (int i = this.myPlayables.Count, j = 0; j < i; j++)
                {
                    Ship ship = this.myPlayables[j] as Ship;
                    if (ship != null)
                    {
                        ship.Damage(null, 99999);
                    }
                }
            }

            isPlaying = false;
        }

        /// <summary>
        /// Must run on both players before play: OnSpawnPlayable and OnSimTick return early until
        /// isPlaying is set, and RegisterPlayable needs enemy.
        /// </summary>
        public void StartGame(Player enemy)
        {
            this.enemy = enemy;
            isPlaying = true;

            station = Spawn<Station>(PREFAB_STATION, string.Empty);
            station.owner = this;
            station.ResetStats();
            station.SetTeamColor(!this.isDummy);
            // Player 1's station sits 10 grid divisions to the positive x side, and any other
            // player mirrors it to the negative side.
            if (playerNum == 1)
                station.SetPosition(MapVector.gridDiv * 10, 0);
            else
                station.SetPosition(-MapVector.gridDiv * 10, 0);
        }
        #endregion


        void OnReady(EvtPlayerReady evt)
        {
        }

        /// <summary>
        /// Spawns the units for a card at the event's map location; for the local player it also
        /// cycles the hand.
        /// </summary>
        void OnSpawnPlayable(EvtSpawnPlayable evt)
        {
            if (!isPlaying)
                return;

            // Re-enables card selection, which Update turned off when it sent the event.
            shipSelector.canSelect = true;

            Card shipcard = allCards.cards[evt.shipId];
            // The real units replace the ghost preview.
            if (nextGhost != null)
            {
                nextGhost.Destroy();
                nextGhost = null;
            }

            // Units are spread 200000 apart along y. For example, spawnCount 3 gives 3 / 2 *
            // -200000 = -200000, so units land at y - 200000, y and y + 200000; spawnCount 2 gives
            // y - 200000 and y.
            int offset = shipcard.spawnCount / 2 * -200000;
            for (int i = 0; i < shipcard.spawnCount; i++)
            {
                Playable instance = Spawn<Playable>(shipcard.playablePrefab, string.Empty);
                instance.owner = this;
                int offsetY = evt.loc.y + offset;
                instance.SpawnAt(evt.loc.x, offsetY, GetSpawnRotation(), shipcard);
                offset += 200000;
            }

            // Only a card held in the local hand is cycled. The next-card preview is taken from
            // the queue's front before the played card goes to the back, and DealCard then draws
            // that front card. For example, deck [A, B] with C played becomes [A, B, C], A is
            // dealt, and the preview shows B.
            if (isSelf && delt.Contains(shipcard))
            {
                delt.Remove(shipcard);
                if (deck.Count > 0)
                {
                    shipSelector.next.sprite = deck.Peek().sprite;
                }
                deck.Enqueue(shipcard);
                shipSelector.PlaySelected(shipcard);
                DealCard(firstTime: false);
            }
        }

        /// <summary>
        /// Local units face -90 degrees of yaw and opponent units face +90 degrees, so each side
        /// faces the other.
        /// </summary>
        public Vector3 GetSpawnRotation()
        {
            float yRotation = isSelf ? -90 : 90;
            Vector3 rotationEuler = new Vector3(0, yRotation, 0);
            return rotationEuler;
        }


        /// <summary>
        /// For example, ticksToMana counts down 10, 9, …, 1, and on the tick it reaches 0 it resets
        /// and mana rises by one, unless mana is already at MAX_MANA.
        /// </summary>
        void OnSimTick(long tick)
        {
            if (!isPlaying)
                return;

            ticksToMana -= 1;
            if (ticksToMana <= 0)
            {
                ticksToMana = TICKS_TO_MANA;
                if (this.mana < MAX_MANA)
                {
                    this.mana++;
                }
            }

            if (isSelf)
            {
                // For example, mana 50 gives a bar scale x of 0.5.
                _uiManaBarScale.x = (((float)this.mana) / ((float)MAX_MANA));
                UIManaBar.transform.localScale = _uiManaBarScale;
                shipSelector.UpdateButtonStates(mana);
            }

            // A dummy tries one random card per tick once its mana is above 30.
            if (isDummy)
            {
                if (mana > 30)
                {
                    DummyTurn();
                }
            }
        }

        /// <summary>
        /// Picks a random card from myDeck, since the int Range excludes its upper bound. A Ship
        /// deploys at its station's x with y within ±5 grid divisions; any other playable deploys
        /// with x within ±8 and y within ±5. The spawn is applied directly rather than sent as an
        /// event, and mana is charged only when the card is affordable.
        /// </summary>
        private void DummyTurn()
        {
            Card shipcard = myDeck.cards[UnityEngine.Random.Range(0, myDeck.cards.Length)];
            if (shipcard.manaCost <= mana)
            {
                var deployData = new EvtSpawnPlayable();
                deployData.shipId = shipcard.id;
                Ship iship = shipcard.playablePrefab as Ship;
                if (iship != null)
                {
                    deployData.loc = new MapVector(this.station.position.x, UnityEngine.Random.Range(-MapVector.gridDiv * 5, MapVector.gridDiv * 5));
                }
                else
                {
                    deployData.loc = new MapVector(UnityEngine.Random.Range(-MapVector.gridDiv * 8, MapVector.gridDiv * 8), UnityEngine.Random.Range(-MapVector.gridDiv * 5, MapVector.gridDiv * 5));
                }
                OnSpawnPlayable(deployData);
                this.mana -= shipcard.manaCost;
            }
        }

        /// <summary>
        /// The enemy must already be set by StartGame. The playable is added to this player's lists
        /// and to the enemy's shared list.
        /// </summary>
        public void RegisterPlayable(Playable playable)
        {
            myPlayables.Add(playable);
            allPlayables.Add(playable);
            enemy.allPlayables.Add(playable);
        }

        public void UnregisterPlayable(Playable playable)
        {
            myPlayables.Remove(playable);
            allPlayables.Remove(playable);
            enemy.allPlayables.Remove(playable);
        }

        /// <summary>
        /// Stopping the earlier coroutine first keeps it from clearing the new text too early; the
        /// coroutine runs on the label's component.
        /// </summary>
        void SetWarningMessage(string text)
        {
            warningLabel.text = text;
            if (warningRoutine != null)
                warningLabel.StopCoroutine(warningRoutine);
            warningRoutine = warningLabel.StartCoroutine(ShowWarning());
        }

        IEnumerator ShowWarning()
        {
            // Scaled time, so the warning stays up for one game second.
            yield return new WaitForSeconds(1);
            warningLabel.text = null;
        }

        /// <summary>
        /// Linear search by id that returns null when no card matches.
        /// </summary>
        Card FindCard(int id)
        {
            for (int i = this.allCards.cards.Length, j = 0; j < i; j++)
            {
                if (this.allCards.cards[j].id == id)
                {
                    return this.allCards.cards[j];
                }
            }
            return null;
        }


        #region Input handling

        /// <summary>
        /// Handles deploy clicks for the local player when no ghost is pending. The pointer must
        /// not be over UI, and the ray must hit the ground plane; Raycast returns false when the
        /// ray is parallel to the plane or points away from it.
        /// </summary>
        void Update()
        {
            if (isSelf && nextGhost == null)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    if (!EventSystem.current.IsPointerOverGameObject())
                    {
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        float distance = 0f;
                        if (plane.Raycast(ray, out distance))
                        {
                            if (shipSelector.selectedCard != null)
                            {
                                var worldPos = ray.GetPoint(distance);

                                Card shipcard = shipSelector.selectedCard;
                                if (this.mana < shipcard.manaCost)
                                {
                                    SetWarningMessage("Not enough Mana");
                                }
                                else
                                {
                                    // Mana is charged here, at click time, so OnSpawnPlayable does
                                    // not charge the local player again.
                                    this.mana -= shipcard.manaCost;

                                    var deployData = new EvtSpawnPlayable(shipcard.id, worldPos);
                                    nextGhost = Spawn<Playable>(shipcard.playablePrefab, string.Empty);
                                    nextGhost.ghost = true;
                                    nextGhost.owner = this;
                                    nextGhost.SpawnAt(deployData.loc.x, deployData.loc.y, GetSpawnRotation(), shipcard);
                                    SimClient.SendEvent(deployData);
                                    // Selection stays locked until OnSpawnPlayable handles the
                                    // returning event.
                                    shipSelector.canSelect = false;
                                }
                            }
                            else
                            {
                                SetWarningMessage("No card selected!");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For the local player, spawns a ghost and sends the event like a click does, but without
        /// checking or charging mana and without locking selection. For any other player, it
        /// applies the spawn at once through OnSpawnPlayable without sending an event.
        /// </summary>
        public void DoSpawn(Vector3 pos, Card c)
        {
            if (isSelf)
            {
                var deployData = new EvtSpawnPlayable(c.id, pos);
                nextGhost = this.Spawn<Playable>(c.playablePrefab, string.Empty);
                nextGhost.ghost = true;
                nextGhost.owner = this;
                nextGhost.SpawnAt(deployData.loc.x, deployData.loc.y, GetSpawnRotation(), c);
                this.SimClient.SendEvent(deployData);
            }
            else
            {
                var deployData = new EvtSpawnPlayable();
                deployData.shipId = c.id;
                deployData.loc = new MapVector(pos);
                OnSpawnPlayable(deployData);
            }
        }
        #endregion


        #region Card Stuff
        /// <summary>
        /// Moves the deck's front card into the hand and slots it in the selector, then previews
        /// the new front card; Dequeue throws if the deck is empty.
        /// </summary>
        void DealCard(bool firstTime = false)
        {
            if (isSelf)
            {
                var card = deck.Dequeue();
                delt.Add(card);
                shipSelector.SlotCard(card, firstTime);
                if (deck.Count > 0)
                {
                    shipSelector.next.sprite = deck.Peek().sprite;
                }
            }
        }
        #endregion


        #region Simstuff
        [Serializable]
        public struct EvtPlayerReady
        {
            public string name;
            public int level;

            public EvtPlayerReady(Character character)
            {
                this.name = character.display_name;
                this.level = character.level;
            }

            public override string ToString()
            {
                return string.Format("{0}: {1}", this.name, this.level);
            }
        }

        [Serializable]
        public struct EvtSpawnPlayable
        {
            public int shipId;
            public MapVector loc;

            public EvtSpawnPlayable(int id, Vector3 worldPos)
            {
                this.loc = new MapVector(worldPos);
                this.shipId = id;
            }
        }
        #endregion
    }
}
