/*
 * Builds the shared SimClient from the static ROOM_ID, pumps it every frame, and spawns a Player
 * for each connecting client. A null ROOM_ID, or one containing "local", starts test mode with a
 * random room and a dummy opponent. "restore", in any case, replays a snapshot stored in
 * PlayerPrefs over a local network. Any other value joins that room over the network. Once two
 * players exist, each is started with the other as its enemy.
 */
using SimLog;
using UnityEngine;

namespace Royale
{
    public class RoyaleGameSession : MonoBehaviour
    {
        /// <summary>
        /// Static so that the static SaveReplay can take a snapshot of the running sim.
        /// </summary>
        private static SimClient _sim;
        /// <summary>
        /// Must be set before this component's Start runs, since ConfigureSim reads it to choose
        /// the mode.
        /// </summary>
        public static string ROOM_ID;

        public Player Prefab_Player;

        #region Sim Stuff
        private Player player1;
        private Player player2;

        private bool testMode;
        private bool replayMode;

        /// <summary>
        /// The sim must be created before callbacks are registered on it, so ConfigureSim runs
        /// before StartSim.
        /// </summary>
        private void Start()
        {
            ConfigureSim();
            StartSim();

            //initialize audio listener
            Vector3 startPoint = Vector3.zero;

            // The audio listener is moved to the origin; in test mode, ConfigureSim has just added
            // one.
            SingletonMonoBehaviour<GameAudioListener, DontCreateOnRequest>.instance.transform.position = startPoint;
        }

        private void Update()
        {
            _sim.Update();
        }

        private void ConfigureSim()
        {
            if (ROOM_ID == null || ROOM_ID.Contains("local"))
            {
                UnityEngine.Debug.Log("TEST MODE");
                testMode = true;
                // Random room id in the range 0 to int.MaxValue - 1, because the int Range
                // excludes its upper bound.
                ROOM_ID = UnityEngine.Random.Range(0, int.MaxValue).ToString();
                TalreRia.AccessToken.LoadInstance();
                GameObject go = new GameObject("AutoListener");
                go.AddComponent<GameAudioListener>();
                _sim = new SimClient(new SimNetworkEventStream(ROOM_ID), 20, 4);
            }
            else if (ROOM_ID.ToLower() == "restore")
            {
                UnityEngine.Debug.Log("REPLAY MODE");
                replayMode = true;
                // Replays run on a local network and rebuild the sim state from the snapshot saved
                // by SaveReplay under the same key.
                _sim = new SimClient(new SimNetworkLocal(true), 20, 4);
                string json = PlayerPrefs.GetString("royalesnapshot");
                UnityEngine.Debug.Log(json);
                var snap = JsonUtility.FromJson<Snapshot>(json);
                _sim.RestoreSnapshot(snap);
            }
            else
            {
                _sim = new SimClient(new SimNetworkEventStream(ROOM_ID), 20, 4);
            }
        }

        private void StartSim()
        {
            _sim.OnInit(OnInit);
            _sim.OnConnect(OnConnect);
            _sim.OnDisconnect(OnDisconnect);
        }

        /// <summary>
        /// Serializes the current sim snapshot to JSON and stores it under the key that the restore
        /// mode reads.
        /// </summary>
        public static void SaveReplay()
        {
            Snapshot snap = _sim.TakeSnapshot();
            string json = JsonUtility.ToJson(snap);
            UnityEngine.Debug.Log(json);
            PlayerPrefs.SetString("royalesnapshot", json);
        }


        /// <summary>
        /// Announces the local character to the sim once it initializes.
        /// </summary>
        private void OnInit(string seed)
        {
            _sim.SendEvent(new Player.EvtPlayerReady(Account.Instance.character));
        }

        private void OnDisconnect(string clientId)
        {
            UnityEngine.Debug.Log("DISCONNECTED: " + clientId);
        }

        /// <summary>
        /// The first client becomes player 1, and in test mode a dummy with id "dummy" becomes
        /// player 2 and player 1 is marked local, so the game starts on the first connect.
        /// Otherwise the second client becomes player 2. Clients that connect after both slots are
        /// filled are only logged.
        /// </summary>
        private void OnConnect(string clientId)
        {
            UnityEngine.Debug.Log("CONNECTED: " + clientId);

            if (player1 == null || player2 == null)
            {
                Player player = _sim.Spawn<Player>(Prefab_Player, clientId);
                player.isReplay = replayMode;

                if (player1 == null)
                {
                    player.playerNum = 1;
                    player1 = player;

                    if (testMode)
                    {
                        Player dummy = _sim.Spawn<Player>(Prefab_Player, "dummy");
                        player2 = dummy;
                        dummy.isDummy = true;
                        player1.isSelf = true;
                    }
                }
                else
                {
                    player.playerNum = 2;
                    player2 = player;
                }

                if (player1 != null && player2 != null)
                {
                    // Both calls are needed so that each player has its enemy set before any units
                    // register.
                    player1.StartGame(player2);
                    player2.StartGame(player1);
                }
            }
        }
    }
}
#endregion
