/*
 * Runs the camera shots of a ship-versus-ship battle. The static LoadSetup coroutine counts and
 * loads the battle bundle, the opponent, an optional non-default player ship and any background
 * ships, and waits until all of them finish. It then instantiates a manager from the loaded
 * prefab, instantiates the models and runs InitShips on that new instance. From then on, Update
 * counts down the playing shot, picks a bucket by shot type, advantage and an alternating angle,
 * plays its clip or clip sequence through the controller, and reapplies any move queued by
 * StartCombatShot or ChangeAdvantage. In fleet battles a BossBattleSimulation drives the scene
 * instead of the shot loop, and Cleanup and UnloadSetup undo the setup in reverse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelveVia;

namespace TelveVia
{
    public class BattleShotManager : SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>
    {
        /// <summary>
        /// Plays the chosen shots, and holds ship1 (the player, given the handlers Cleanup removes
        /// from it), ship2 (the opponent) and the camera used by the fleet simulation.
        /// </summary>
        public BattleShotController controller;

        [Serializable]
        public class Filter
        {
            /// <summary>
            /// Matched exactly against the manager's curAngle, which only ever takes the values 1
            /// and 2.
            /// </summary>
            public int angle;
            public BattleAdvantage currentAdvantage;

            public BattleAdvantage nextAdvantage;

            public BattleShotType shotType = BattleShotType.Combat;

            public Filter(BattleShotType type, BattleAdvantage cur, BattleAdvantage next, int _angle)
            {
                this.shotType = type;
                this.currentAdvantage = cur;
                this.nextAdvantage = next;
                this.angle = _angle;
            }
        }

        [Serializable]
        public class HackyClipSequence
        {
            /// <summary>
            /// Played together as one shot, and its duration is taken from TotalClipLength.
            /// </summary>
            public AnimationClip[] sequence;
            public HackyClipSequence()
            {
            }
        }

        [Serializable]
        public class Bucket
        {
            /// <summary>
            /// The clips and hackyClipSequences arrays are left unassigned, so buckets built by
            /// InitBuckets have no clips until these arrays are filled.
            /// </summary>
            public Bucket(string n, Filter f)
            {
                this.name = n;
                this.filter = f;
            }

            [HideInInspector]
            public string name;

            [HideInInspector]
            public Filter filter;

            public AnimationClip[] clips;

            public HackyClipSequence[] hackyClipSequences;

            /// <summary>
            /// Kept across calls as the per-bucket state handed to the Jukebox extension, so each
            /// bucket tracks its own picks.
            /// </summary>
            List<AnimationClip> jukebox = new List<AnimationClip>();
            public AnimationClip GetNextClip()
            {
                // Recreated when null so the Jukebox call never receives a null list.
                if(jukebox == null) {
                    jukebox = new List<AnimationClip>();
                }
                return jukebox.Jukebox(clips);
            }

            public AnimationClip[] GetNextHackyAnimationSequence()
            {

                // Returning null makes PlayShotFromBucket fall back to a single clip from the
                // clips array.
                if(hackyClipSequences == null || hackyClipSequences.Length == 0)
                {
                    return null;
                }
                var seq = hackyClipSequences.SelectRandom();

                return seq.sequence;
            }

            /// <summary>
            /// For an Intro request the next advantage is forced to None, so any advantage the
            /// caller passes still matches intro buckets, whose next advantage is always None. Four
            /// exact comparisons follow. For example, Combat with current Player1, next Player2 and
            /// angle 2 matches only "combat_p1_p2_angle2" among the buckets built by InitBuckets.
            /// </summary>
            public bool Qualifies(BattleShotType shotType, BattleAdvantage currentAdvantage, BattleAdvantage nextAdvantage, int curAngle)
            {

                if (shotType == BattleShotType.Intro)
                {
                    nextAdvantage = BattleAdvantage.None;
                }

                bool nextAdvantageMatches = this.filter.currentAdvantage == currentAdvantage;
                bool advantageMatches = this.filter.nextAdvantage == nextAdvantage;
                bool shotMatches = this.filter.shotType == shotType;
                bool angleMatches = filter.angle == curAngle;

                return advantageMatches && nextAdvantageMatches && shotMatches && angleMatches;
            }
        }


        /// <summary>
        /// Scanned in full on every shot selection, and every qualifying bucket is a candidate for
        /// a random pick.
        /// </summary>
        public Bucket[] buckets;

        /// <summary>
        /// The advantage the battle is in now, compared with each bucket's filter.currentAdvantage
        /// on every selection, and also used as the next advantage for idle shots.
        /// </summary>
        private BattleAdvantage currentAdvantage;

        /// <summary>
        /// Seconds left in the playing shot. Update picks a new shot once this reaches zero or
        /// below, so setting it to 0 cuts the current shot on the next frame.
        /// </summary>
        private float timeLeft;

        /// <summary>
        /// Seconds since the last shot was selected. TryStartShot compares it with minimumIdleTime
        /// to decide whether a request may interrupt the current shot.
        /// </summary>
        private float timePassed;

        public float minimumIdleTime = 1f;

        /// <summary>
        /// Set to Intro by InitShips so that the first expiry in Update raises OnIntroEnd. It is
        /// then overwritten with each selected shot type.
        /// </summary>
        private BattleShotType _lastShotType;

        public CombatShotStartHandler OnCombatShotStart;

        public CombatShotFireHandler OnShipFire;

        public CombatShotHitHandler OnShipHit;

        /// <summary>
        /// Raised from Update when the intro shot's time runs out, but only outside fleet mode or
        /// while the simulation is paused.
        /// </summary>
        public Action OnIntroEnd;

        /// <summary>
        /// Set by LoadSetup on the instantiated manager before InitShips runs, because InitShips
        /// and Update branch on it.
        /// </summary>
        bool _fleetBattle;

        BossBattleSimulation sim;

        /// <summary>
        /// Simulation ship count. The loops below fill indices 2 up to 14 with copies of the player
        /// ship.
        /// </summary>
        int _fleetShipCount = 15;

        /// <summary>
        /// Static so that DoProgress, a static download handler, can advance it. LoadSetup resets
        /// it at the start of each load.
        /// </summary>
        static int curFile;

        public delegate void CombatShotEndHandler();
        public delegate void CombatShotStartHandler(float shotTime);
        public delegate void CombatShotFireHandler(BattleWeaponType weaponType, bool willHit, bool isPlayer);
        public delegate void CombatShotHitHandler(BattleWeaponType weaponType, bool isPlayer, WeaponHit hit);

        /// <summary>
        /// Denominator of the progress ratio, rebuilt by each LoadSetup call.
        /// </summary>
        private static int fileCount = 0;

        protected override bool IsOrganizedInHierarchy()
        {
            return false;
        }

        protected override bool IsDontDestroyOnLoad()
        {
            return false;
        }

        public static void UnloadSetup(ShipBattle.Battle battle)
        {
            UnloadSetup(battle.bossFight,
                battle.player.model,
                battle.enemy.model,
                battle.backgroundBattles);
        }
        /// <summary>
        /// Releases what LoadSetup loaded. The player ship is unloaded only when it differs from
        /// the current SpaceShip model, which mirrors the condition under which LoadSetup loaded
        /// it. Background entries with a null ship are skipped.
        /// </summary>
        public static void UnloadSetup(bool bossFight, string playerShip, string opponentShip, ShipBattle.BackgroundBattle[] background = null)
        {
            if(AssetBundleManager.exists) {
                AssetBundleManager.instance.UnloadAssetBundle(bossFight ? "s_boss_battle" : "s_battle");
            }

            SpaceShipModel.UnloadModel(opponentShip, false);

            if (playerShip != SpaceShip.instance.GetModelName())
            {
                SpaceShipModel.UnloadModel(playerShip, true);
            }

            if(background != null) {
                for(int i = 0; i < background.Length; i++) {
                    if(background[i].ship0 != null) {
                        SpaceShipModel.UnloadModel(background[i].ship0, false);
                    }
                    if(background[i].ship1 != null) {
                        SpaceShipModel.UnloadModel(background[i].ship1, false);
                    }
                }
            }
        }

        /// <summary>
        /// Counts one finished file per download event. For example, with fileCount 8 the third
        /// call shows 3/8 = 0.375. With fileCount 0 the ratio is infinite and Clamp01 turns it into
        /// 1.
        /// </summary>
        static void DoProgress(string a, string b)
        {
            curFile++;

            LoadingBarPanel.SetTaskProgress("loadingBattle", Mathf.Clamp01((float)curFile / (float)fileCount));
            LoadingBarPanel.SetTaskDisplay("loadingBattle", a, false);
        }

        public static IEnumerator LoadSetup(ShipBattle.Battle battle, FeatureSetup setup)
        {
            return LoadSetup(battle.player.model, battle.enemy.model, setup, battle.bossFight, battle.fleetBattle, battle.backgroundBattles);
        }
        /// <summary>
        /// Must be run as a coroutine. It yields every frame until every load operation reports
        /// IsDone, so one operation that never completes keeps it waiting indefinitely.
        /// </summary>
        public static IEnumerator LoadSetup(string playerShip, string opponentShip, FeatureSetup setup, bool bossFight, bool fleetBattle, ShipBattle.BackgroundBattle[] background = null)
        {
            // Paired with OnBattleEnd in Cleanup.
            if(FeatureSetup.currentSetup != null) {
                FeatureSetup.currentSetup.OnBattleStart();
            }

            // Reset so progress from an earlier load does not carry into this one.
            curFile = 0;

            var abm = AssetBundleManager.instance;
            // The total is the file count of the s_battle bundle plus the opponent ship plus every
            // non-null background ship.
            fileCount = abm.FileCount("s_battle");
            fileCount += abm.FileCount(opponentShip);
            if (background != null)
            {
                for (int it = 0; it < background.Length; it++)
                {
                    if (background[it].ship0 != null)
                    {
                        fileCount += abm.FileCount(background[it].ship0);
                    }
                    if (background[it].ship1 != null)
                    {
                        fileCount += abm.FileCount(background[it].ship1);
                    }
                }
            }

            // The progress UI and its download handler exist only in the development environment,
            // and the handler is removed again once loading finishes.
            if(Config.GetString("env") == "development") {
                LoadingBarPanel.SetHeader("Loading Battle");
                LoadingBarPanel.StartTask("loadingBattle", "Loading Battle", true, false);
                abm.OnDownloadFinished += DoProgress;
            }

            AssetBundleLoadAssetOperation setupOp;
		    // Boss and fleet battles both take their shot manager prefab from the boss bundle, and
		    // all other battles use the regular one.
		    if(bossFight || fleetBattle)
		    {
                setupOp = AssetBundleManager.instance.LoadAssetAsync("s_boss_battle", "BossShotManager");
		    }
		    else
		    {
                setupOp = AssetBundleManager.instance.LoadAssetAsync("s_battle", "ShotManager");
		    }

            // Load the opponent ship
		    AssetBundleLoadAssetOperation shipOp = SpaceShipModel.LoadModel(opponentShip, false);
			
            // Order matters: the setup op, the opponent op and the optional player op come first,
            // and the background ops follow.
            List<AssetBundleLoadAssetOperation> ops = new List<AssetBundleLoadAssetOperation>();

			ops.Add(setupOp);
			ops.Add(shipOp);

            // Stays null when the requested player ship is already SpaceShip's model. Later code
            // uses that to reuse SpaceShip.instance.model instead of instantiating a copy.
            AssetBundleLoadAssetOperation playerShipOp = null;
            if (playerShip != SpaceShip.instance.GetModelName())
            {
                // Load the player ship (if it's not the default)
                playerShipOp = SpaceShipModel.LoadModel(playerShip, true);
                ops.Add(playerShipOp);

                // Unload default player ship (if it's not our default)
                SpaceShip.instance.UnloadModel();
            }

            // Marks where background operations start (index 2, or 3 when a player ship was added)
            // so the instantiation loop below takes only those.
            int backgroundStartIndex = ops.Count;
            if(background != null) {
                for(int i = 0; i < background.Length; i++) {
                    if(background[i].ship0 != null) {
				        ops.Add(SpaceShipModel.LoadModel(background[i].ship0, false));
                    }
                    if(background[i].ship1 != null) {
				        ops.Add(SpaceShipModel.LoadModel(background[i].ship1, false));
                    }
                }
            }

            {
                // Wait for all of the operations to complete
                bool waiting = true;
                // Polls each operation once per frame and stops only after a pass finds none still
                // pending.
                while (waiting)
                {
                    var numWaiting = 0;
                    for (int i = 0; i < ops.Count; i++)
                    {
                        if(!ops[i].IsDone()) {
                            numWaiting++;
                        }
                    }

                    if (numWaiting > 0)
                    {
                        yield return null;
                    }
                    else
                    {
                        waiting = false;
                    }
                }
            }

            if(Config.GetString("env") == "development") {
                abm.OnDownloadFinished -= DoProgress;
            }

            // Captured before instantiation so the bar can later show the midpoint between this
            // ratio and 1. For example, 0.6 gives (0.6 + 1) * 0.5 = 0.8.
            var curR = Mathf.Clamp01((float)curFile / (float)fileCount);

            // This is a fresh clone from the prefab, so the remaining setup targets mgr and not
            // any existing instance. _fleetBattle must be assigned before InitShips runs.
            var mgr = (GameObject.Instantiate(setupOp.GetAsset()) as GameObject).GetComponent<BattleShotManager>();
            mgr._fleetBattle = fleetBattle;
			mgr.transform.position = setup.pvpArea.position;

			GameObject iModel = GameObject.Instantiate(shipOp.GetAsset()) as GameObject;
			SpaceShipModel opponent = iModel.GetComponent<SpaceShipModel>();

			SpaceShipModel playerModel;
            if (playerShipOp != null)
            {
                GameObject playerGo = GameObject.Instantiate(playerShipOp.GetAsset()) as GameObject;
                playerModel = playerGo.GetComponent<SpaceShipModel>();
            }
            else
            {
                playerModel = SpaceShip.instance.model;
            }

            List<SpaceShipModel> backgroundModels = new List<SpaceShipModel>();
            {
                // Every background asset is instantiated, but only objects that carry a
                // SpaceShipModel are passed to InitShips.
                for(int i = backgroundStartIndex; i < ops.Count; i++) {
				    GameObject go = GameObject.Instantiate(ops[i].GetAsset()) as GameObject;
                    var bgm = go.GetComponent<SpaceShipModel>();
                    if(bgm != null) {
                        backgroundModels.Add(bgm);
                    }
                }
            }

			// Runs on the new manager so the coroutine lives as long as that object does.
			yield return mgr.StartCoroutine(mgr.InitShips(playerModel, opponent, backgroundModels));

            if(Config.GetString("env") == "development") {
                LoadingBarPanel.SetTaskProgress("loadingBattle", (curR + 1.0f) * 0.5f);
            }

            // Waits one frame before the loading task is closed.
            yield return null;

            if(Config.GetString("env") == "development") {
                LoadingBarPanel.EndTask("loadingBattle");
                LoadingBarPanel.SetHeader(String.Empty);
            }
        }

        /// <summary>
        /// Reverses InitShips and LoadSetup in order. It removes the four event handlers, ends the
        /// battle, returns or reloads the player's model, signals the feature setup, and finally
        /// destroys this manager.
        /// </summary>
        public void Cleanup()
        {
            // Computed before EndBattle runs. EndBattle receives the negation, so it is told
            // whether the player model is missing.
            bool playerModelExists = SpaceShip.instance != null && SpaceShip.instance.model != null;

			// Cleanup
			if (controller != null)
			{
				controller.ship1.model.OnFireWeapon -= InvokePlayerShipFire;
				controller.ship2.model.OnFireWeapon -= InvokeOpponentShipFire;

				controller.ship1.model.OnHitByWeapon -= InvokePlayerShipHit;
				controller.ship2.model.OnHitByWeapon -= InvokeOpponentShipHit;

				controller.EndBattle(!playerModelExists);
			}
			
			if (playerModelExists)
			{
                // !!!!!!! EXTREMELY IMPORTANT !!!!!!!
                // Unset the parent transform of the model otherwise it will be unloaded by the configuration manager!

                SpaceShip.instance.model.transform.parent = SpaceShip.instance.transform;
                SpaceShip.instance.model.transform.Reset();

                // Clears the combat flag that InitShips set.
                SpaceShip.instance.model.inCombat = false;
                SpaceShip.instance.model.RemoveStatus();
                SpaceShip.instance.model.HideBodies();
			}
            else
            {
                if(SpaceShip.instance != null) {
                    // With no model present, SpaceShip is asked to load its own model again.
                    SpaceShip.instance.LoadModelAsync();
                }
            }

            if(FeatureSetup.currentSetup != null) {
                FeatureSetup.currentSetup.OnBattleEnd();
            }

            DestroySelf();
		}

        /// <summary>
        /// Replaces buckets with 48 entries: for each of the two angles, one intro, four idle (one
        /// per current advantage), sixteen combat (every current and next pair) and three outro
        /// buckets. Their clip arrays are left unassigned.
        /// </summary>
        public void InitBuckets()
        {
            this.buckets = new Bucket[]
            {
                new Bucket("intro_angle1", new Filter(BattleShotType.Intro, BattleAdvantage.None, BattleAdvantage.None,1)),
                new Bucket("idle_none_none_angle1", new Filter(BattleShotType.Idle, BattleAdvantage.None, BattleAdvantage.None,1)),
                new Bucket("idle_p1_none_angle1", new Filter(BattleShotType.Idle, BattleAdvantage.Player1, BattleAdvantage.None,1)),
                new Bucket("idle_p2_none_angle1", new Filter(BattleShotType.Idle, BattleAdvantage.Player2, BattleAdvantage.None,1)),
                new Bucket("idle_both_none_angle1", new Filter(BattleShotType.Idle, BattleAdvantage.Both, BattleAdvantage.None,1)),
                new Bucket("combat_none_none_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.None,1)),
                new Bucket("combat_none_p1_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Player1,1)),
                new Bucket("combat_none_p2_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Player2,1)),
                new Bucket("combat_none_both_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Both,1)),
                new Bucket("combat_p1_none_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.None,1)),
                new Bucket("combat_p1_p1_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Player1,1)),
                new Bucket("combat_p1_p2_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Player2,1)),
                new Bucket("combat_p1_both_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Both,1)),
                new Bucket("combat_p2_none_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.None,1)),
                new Bucket("combat_p2_p1_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Player1,1)),
                new Bucket("combat_p2_p2_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Player2,1)),
                new Bucket("combat_p2_both_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Both,1)),
                new Bucket("combat_both_none_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.None,1)),
                new Bucket("combat_both_p1_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Player1,1)),
                new Bucket("combat_both_p2_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Player2,1)),
                new Bucket("combat_both_both_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Both,1)),
                new Bucket("outro_none_angle1", new Filter(BattleShotType.Outro, BattleAdvantage.None, BattleAdvantage.None,1)),
                new Bucket("outro_p1win_angle1", new Filter(BattleShotType.Outro, BattleAdvantage.Player1, BattleAdvantage.None,1)),
                new Bucket("outro_p2win_angle1", new Filter(BattleShotType.Outro, BattleAdvantage.Player2, BattleAdvantage.None,1)),

                new Bucket("intro_angle2", new Filter(BattleShotType.Intro, BattleAdvantage.None, BattleAdvantage.None,2)),
                new Bucket("idle_none_none_angle2", new Filter(BattleShotType.Idle, BattleAdvantage.None, BattleAdvantage.None,2)),
                new Bucket("idle_p1_none_angle2", new Filter(BattleShotType.Idle, BattleAdvantage.Player1, BattleAdvantage.None,2)),
                new Bucket("idle_p2_none_angle2", new Filter(BattleShotType.Idle, BattleAdvantage.Player2, BattleAdvantage.None,2)),
                new Bucket("idle_both_none_angle2", new Filter(BattleShotType.Idle, BattleAdvantage.Both, BattleAdvantage.None,2)),
                new Bucket("combat_none_none_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.None,2)),
                new Bucket("combat_none_p1_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Player1,2)),
                new Bucket("combat_none_p2_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Player2,2)),
                new Bucket("combat_none_both_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Both,2)),
                new Bucket("combat_p1_none_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.None,2)),
                new Bucket("combat_p1_p1_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Player1,2)),
                new Bucket("combat_p1_p2_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Player2,2)),
                new Bucket("combat_p1_both_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Both,2)),
                new Bucket("combat_p2_none_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.None,2)),
                new Bucket("combat_p2_p1_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Player1,2)),
                new Bucket("combat_p2_p2_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Player2,2)),
                new Bucket("combat_p2_both_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Both,2)),
                new Bucket("combat_both_none_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.None,2)),
                new Bucket("combat_both_p1_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Player1,2)),
                new Bucket("combat_both_p2_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Player2,2)),
                new Bucket("combat_both_both_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Both,2)),
                new Bucket("outro_none_angle2", new Filter(BattleShotType.Outro, BattleAdvantage.None, BattleAdvantage.None,2)),
                new Bucket("outro_p1win_angle2", new Filter(BattleShotType.Outro, BattleAdvantage.Player1, BattleAdvantage.None,2)),
                new Bucket("outro_p2win_angle2", new Filter(BattleShotType.Outro, BattleAdvantage.Player2, BattleAdvantage.None,2))
            };
        }

        /// <summary>
        /// These four handlers forward ship events to the manager's events and add the
        /// player/opponent flag. The hit handlers drop the model argument. Nothing is raised when
        /// no one has subscribed.
        /// </summary>
        public void InvokePlayerShipFire(BattleWeaponType weaponType, bool willHit)
        {
            if (OnShipFire != null)
            {
                OnShipFire(weaponType, willHit, true);
            }
        }

        public void InvokeOpponentShipFire(BattleWeaponType weaponType, bool willHit)
        {
            if (OnShipFire != null)
            {
                OnShipFire(weaponType, willHit, false);
            }
        }

        public void InvokePlayerShipHit(BattleWeaponType weaponType, WeaponHit hit, SpaceShipModel model)
        {
            if (OnShipHit != null)
            {
                OnShipHit(weaponType, true, hit);
            }
        }

        public void InvokeOpponentShipHit(BattleWeaponType weaponType, WeaponHit hit, SpaceShipModel model)
        {
            if (OnShipHit != null)
            {
                OnShipHit(weaponType, false, hit);
            }
        }

        /// <summary>
        /// Subscribes to both ships before controller.Init, so no fire or hit events from setup are
        /// missed. The non-fleet branch needs at least one intro bucket for the angle that
        /// FindQualifyingBuckets switches to. Because curAngle starts at 1, the first selection
        /// uses angle 2.
        /// </summary>
        public IEnumerator InitShips(SpaceShipModel player, SpaceShipModel opponent, List<SpaceShipModel> bgModels, bool startSim = false)
        {
            // Start Listening to events
            player.OnFireWeapon += InvokePlayerShipFire;
            opponent.OnFireWeapon += InvokeOpponentShipFire;

            player.OnHitByWeapon += InvokePlayerShipHit;
            opponent.OnHitByWeapon += InvokeOpponentShipHit;

            yield return StartCoroutine(controller.Init(player, opponent, bgModels));
            _lastShotType = BattleShotType.Intro;

            if (_fleetBattle)
            {
                sim = new BossBattleSimulation();
                sim.staticCam = true;
                sim.init(_fleetShipCount);
                sim.camera = controller.cam.gameObject;
                sim.player_ship.rep = controller.ship1.state.gameObject;
                sim.boss_ship.rep = controller.ship2.state.gameObject;
                // The boss representation is doubled in size relative to its loaded scale.
                sim.boss_ship.rep.transform.localScale *= 2;

                controller.ship1.model.FireContinuously(controller.ship2.model);
                controller.ship2.model.FireContinuously(controller.ship1.model);

                // Clones the player representation under the same parent for ships 2 to 14, and
                // each clone fires continuously at the opponent.
                for (int i = 2; i < _fleetShipCount; i++)
                {
                    sim.ships[i].rep = GameObject.Instantiate(sim.player_ship.rep);
                    sim.ships[i].rep.transform.parent = sim.player_ship.rep.transform.parent;

                    var model = sim.ships[i].rep.gameObject.GetComponentInChildren<SpaceShipModel>();
                    model.FireContinuously(controller.ship2.model);
                }

                // Zero lets Update's timer check pass right away, but shots are chosen there only
                // when the simulation is paused.
                timeLeft = 0.0f;
            }
            else
            {
                var buckets = FindQualifyingBuckets(BattleShotType.Intro, BattleAdvantage.None);
                timeLeft = PlayShotFromBucket(buckets[UnityEngine.Random.Range(0, buckets.Length)]);
            }

            timePassed = 0.0f;

            player.inCombat = true;
            opponent.inCombat = true;
        }

        bool _pauseSim;
        /// <summary>
        /// Releases the fixed camera and stops both main ships' continuous fire. Momentum points
        /// from the player ship's position back toward the origin, plus a random offset of length
        /// 10. For example, at (30,0,0) the base momentum is (-30,0,0).
        /// </summary>
        public void JoinFleetBattle()
        {
            sim.staticCam = false;

            controller.ship2.model.StopFireContinuously();
            controller.ship1.model.StopFireContinuously();

            sim.player_ship.momentum = -sim.player_ship.position + UnityEngine.Random.onUnitSphere * 10.0f;
        }

        /// <summary>
        /// Locks the camera again and makes the player ship visible and alive.
        /// </summary>
        public void Observe()
        {
            sim.staticCam = true;
            controller.ship1.model.EnableAllRenderers();
            controller.ship1.model.isDead = false;
        }

        /// <summary>
        /// Unpauses the simulation and reactivates every cloned ship from index 2 to 14.
        /// </summary>
        private void _restoreSim()
        {
            _pauseSim = false;
            sim.staticCam = false;
            for (int i = 2; i < _fleetShipCount; i++)
            {
                sim.ships[i].rep.SetActive(true);
            }
        }

        /// <summary>
        /// High priority: this interrupts an idle shot at once, or any other shot once
        /// minimumIdleTime has passed.
        /// </summary>
        public void StartCombatShot(BattleAdvantage advantage)
        {
            TryStartShot(BattleShotType.Combat, advantage, true);
        }

        /// <summary>
        /// Low priority: this interrupts only an idle shot that has already run for
        /// minimumIdleTime. Otherwise it just records the advantage.
        /// </summary>
        public void ChangeAdvantage(BattleAdvantage advantage)
        {
            TryStartShot(BattleShotType.Combat, advantage, false);
        }

        public ShotQueue queuedMove;

        /// <summary>
        /// A move is queued when the last shot was Idle and the request is high priority or old
        /// enough, or when it is high priority and old enough after any other shot. For example,
        /// with minimumIdleTime 1, after a Combat shot that has run 0.4 s, a high-priority request
        /// only records the advantage.
        /// </summary>
        private void TryStartShot(BattleShotType type, BattleAdvantage advantage, bool highPriority)
        {
            bool minIdleTimePassed = this.timePassed >= minimumIdleTime;
            bool wasIdle = _lastShotType == BattleShotType.Idle;

            if ((wasIdle && (highPriority || minIdleTimePassed)) || ((highPriority && minIdleTimePassed)))
            {
                // Zeroing the timer makes the next Update replace the current shot with the queued
                // one.
                this.timeLeft = 0.0f;
                queuedMove = new ShotQueue();
                queuedMove.shotType = type;
                queuedMove.advantage = advantage;
            }
            else
            {
                // With no queued move, the stored advantage takes effect in the next idle
                // selection once the current shot expires.
                this.currentAdvantage = advantage;
            }
        }

        void Update()
        {
            // Nothing advances, not even timers, unless GameInit exists.
            if(GameInit.exists) {
                this.timeLeft -= Time.deltaTime;
                this.timePassed += Time.deltaTime;

                if (this.timeLeft <= 0f)
                {
                    // The shot loop runs only outside fleet mode, or while the simulation is
                    // paused.
                    if(!_fleetBattle || _pauseSim) {
                        if (_lastShotType == BattleShotType.Intro && OnIntroEnd != null)
                        {
                            OnIntroEnd();

                            // In paused fleet mode the end of the intro restores the simulation
                            // and skips choosing a shot this frame.
                            if (_pauseSim)
                            {
                                _restoreSim();
                                return;
                            }
                        }

                        var shotType = BattleShotType.Idle;
                        var nextAdvantage = this.currentAdvantage;
                        if (queuedMove != null)
                        {
                            shotType = queuedMove.shotType;
                            nextAdvantage = queuedMove.advantage;
                        }

                        _lastShotType = shotType;
                        var qualifyingBuckets = this.FindQualifyingBuckets(shotType, nextAdvantage);

                        // When no bucket qualifies, timeLeft stays at or below zero, so selection
                        // is tried again next frame with the other angle.
                        if (qualifyingBuckets.Length >= 1)
                        {
                            this.timeLeft = this.PlayShotFromBucket(qualifyingBuckets[UnityEngine.Random.Range(0, qualifyingBuckets.Length)]);
                        }

                        // The queued advantage is applied only after the buckets were matched, so
                        // the shot plays the transition from the old state. For example, current
                        // None with a queued Player2 picks combat_none_p2, and the current
                        // advantage then becomes Player2.
                        if (queuedMove != null)
                        {
                            currentAdvantage = queuedMove.advantage;
                        }

                        timePassed = 0f;
                        queuedMove = null;
                    }
                }

                if(_fleetBattle) {
                    if(sim != null) {
                        if(!_pauseSim) {
                            // The simulation runs at one fifth of real time, so a 0.02 s frame
                            // advances it by 0.004 s.
                            sim.update(Time.deltaTime / 5.0f);
                        }
                    }
                }
            }
        }

        int curAngle = 1;
        /// <summary>
        /// Switches the angle on every call, including calls that find nothing, so consecutive
        /// selections alternate between angles 2 and 1.
        /// </summary>
        private Bucket[] FindQualifyingBuckets(BattleShotType shotType, BattleAdvantage nextAdvantage)
        {
            curAngle = (curAngle == 1) ? 2 : 1;

            List<Bucket> results = new List<Bucket>();
            for (int i = 0; i < this.buckets.Length; i++)
            {
                Bucket bucket = this.buckets[i];
                if (bucket.Qualifies(shotType, currentAdvantage, nextAdvantage, curAngle))
                {
                    results.Add(bucket);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Prefers a clip sequence over a single clip and returns the duration used as the next
        /// timeLeft. Only intro shots get false as the last PlayShot argument. Combat and Outro
        /// shots both count as combat and raise OnCombatShotStart with that duration.
        /// </summary>
        private float PlayShotFromBucket(Bucket b)
        {
            BattleShotType bst = b.filter.shotType; 

            bool isCombat = bst != BattleShotType.Intro && bst != BattleShotType.Idle;
            bool isIntro = bst == BattleShotType.Intro;
            
            float ac;
            
            
            var hackySequence = b.GetNextHackyAnimationSequence();
            if(hackySequence != null) {
                controller.PlayShot(hackySequence, isCombat, !isIntro);

                ac = hackySequence.TotalClipLength();
            }
            else {
                var ag = b.GetNextClip();
                controller.PlayShot(ag, isCombat, !isIntro);

                ac = ag.length;
            }

            if (bst == BattleShotType.Combat || bst == BattleShotType.Outro)
            {
                if (OnCombatShotStart != null)
                {
                    OnCombatShotStart(ac);
                }
            }

            return ac;
        }

        /// <summary>
        /// Holds one pending shot request until the next expired-shot pass in Update consumes it
        /// and clears queuedMove.
        /// </summary>
        public class ShotQueue
        {
            public BattleShotType shotType;
            public BattleAdvantage advantage;
        }

        private void Start()
        {
        }
    }
}
