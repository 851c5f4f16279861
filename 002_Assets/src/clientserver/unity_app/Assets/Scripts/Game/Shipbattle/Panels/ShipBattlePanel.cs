/*
 * Runs a timed, real-time ship battle as a fullscreen panel and reports the result to the server.
 * Open stores the battle and quest context and opens the panel. OnEnter resets the displays and
 * starts Load, which prepares the battle shot setup and hooks OnShipHit and OnIntroComplete onto
 * the BattleShotManager. When the intro ends, OnIntroComplete builds the two ShipBattleUnits and
 * sets the state to Ongoing. From then on Update drives the units, the enemy AI, the timer and
 * camera advantage until Complete records the outcome. After a delay SendComplete posts it, and
 * BuildRewards closes the panel and opens the matching rewards screen.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ShipBattle;
using ShipBattle.Behaviors;
using ShipBattle.Log;
using ShipBattle.Stats;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using TelveVia;
using ElsaTo;
using static Quest;
using DG.Tweening;

/// <summary>
/// Per-battle fields are set by Open, OnEnter and OnIntroComplete, and are cleared in OnExit so a
/// reopened panel starts fresh.
/// </summary>
public class ShipBattlePanel : UIPanel {
    /// <summary>
    /// Unstarted lasts until the intro ends. Ongoing gates Update, OnShipHit and UpdateTimer. The
    /// three end states are set only by Complete and are turned into server strings by
    /// ResultForState.
    /// </summary>
    public enum State {
        Unstarted,
        Ongoing,
        PlayerWon,
        EnemyWon,
        Timeout
    }

    public AudioClip[] battleMusic;
    public AudioClip shieldDeactivateClip;
    public ShipBattleAbilityPopover playerAbilityConfirm;
    public ShipBattleAbilityPopover opponentAbilityConfirm;
    public RectTransform shakeRect;
    public NewShipBattleUnitDisplay playerDisplay;
    public NewShipBattleUnitDisplay enemyDisplay;
    public Button closeBtn;
    public CrewAvatarDisplay opponentAvatar;
    public CrewAvatarDisplay playerAvatar;
    public ShipBattleCrewActor playerCrewActor;
    public ShipBattleCrewActor opponentCrewActor;

    public ShipBattleCrewActor playerAvatarActor;
    public ShipBattleCrewActor opponentAvatarActor;
    public CanvasGroup playerCrit;
    public CanvasGroup opponentCrit;
    public CanvasGroup shieldGrp;
    /// <summary>
    /// One entry is picked at random 3.5 seconds after the battle ends, depending on who won; a
    /// timeout plays neither list.
    /// </summary>
    public string[] playerWinDialogues;
    public string[] opponentWinDialogues;
    public ShipBattleActionButton[] actionButtons;
    public ShipBattleAttackTextManager attackTextManager;

    public TextMeshProUGUI timerText;
    public UIPulse timerPulse;


    /// <summary>
    /// These buttons mirror the enemy unit's actions. InitButtons gives them no tap handler, and
    /// ChooseEnemyAction animates them by action index.
    /// </summary>
    public ShipBattleActionButton[] enemyActions;
    
    
    

    private ShipBattle.Battle _battle;
    private State _state = State.Unstarted;
    private Quest.ShipBattleQuest _quest;
    private BattleLog _log;
    private ShipBattleUnit _playerUnit;
    private ShipBattleUnit _enemyUnit;
    private IBehavior _enemyBehavior;
    private BattleStatistics _finalStats;
    /// <summary>
    /// This is compared with a fresh calculation every frame, so ChangeAdvantage is called only
    /// when the advantage actually changes.
    /// </summary>
    private BattleAdvantage _lastAdvantage = BattleAdvantage.None;
    /// <summary>
    /// This is an absolute Time.time deadline, set by InitTimer.
    /// </summary>
    private float _endTime = 0f;
    /// <summary>
    /// This holds the whole seconds currently shown. SendComplete also uses it to work out the
    /// elapsed battle time.
    /// </summary>
    private int _lastSecondsRemaining = 0;
    private Sequence _sequence;
    private QuestContext _context;
    /// <summary>
    /// It keeps the player unit's Shields value from the previous hit reported with isPlayer true.
    /// Comparing against it makes the shield-down effect fire only on the hit that changes shields
    /// to zero, not on later hits while they stay at zero.
    /// </summary>
    private int prevShieldInt;
    
    public override UIMgr.LayerNames Layer {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    /// <summary>
    /// It returns null when no panel is found; it also returns null after OnExit, because that
    /// clears _battle.
    /// </summary>
    public static ShipBattle.Battle ActiveBattle() {
        ShipBattlePanel panel = UIMgr.Instance.FindPanel<ShipBattlePanel>();
        return (panel!=null) ? panel._battle : null;
    }

    public static void Open(ShipBattle.Battle battle) {
        Open(battle, NullQuestContext.INSTANCE);
    }

    public static void Open(ShipBattle.Battle battle, QuestContext context) {
        // The callback sets _battle and _context before calling Open, so OnEnter can read both.
        UIMgr.Instance.EnsurePanel<ShipBattlePanel>(delegate(ShipBattlePanel panel) {
            panel._battle = battle;
            panel._context = context;
            panel.Open();
        });
    }

    void Start() {
        closeBtn.onClick.AddListener(OnCloseClick);
    }

    protected override void OnEnter() {
        // A new random track starts only when no music is already playing.
        if(!UISoundMgr.IsMusicPlaying()) {
            int i = UnityEngine.Random.Range(0, battleMusic.Length);
            UISoundMgr.PlayMusic(battleMusic[i], true, true);
        }
        Character character = Account.Instance.character;
        _quest = character.FindQuestById(_battle.questId) as ShipBattleQuest;
        playerAvatar.crewAvatar = character.crewAvatar;
        opponentAvatar.portrait.ImageRef = _battle.opponentIcon;

        playerDisplay.SetName(character.display_name);
        enemyDisplay.SetName(_battle.opponentName);
        playerDisplay.Set(_battle.player, _battle.config);
        enemyDisplay.Set(_battle.enemy, _battle.config);
        // Resetting the state keeps Update idle until the new intro completes, even when the panel
        // is reopened.
        _state = State.Unstarted;
        timerText.text = null;
        ClearButtons(actionButtons);
        ClearButtons(enemyActions);
        playerDisplay.gameObject.SetActive(false);
        enemyDisplay.gameObject.SetActive(false);
        closeBtn.gameObject.SetActive(false);
        shieldGrp.alpha = 0;

        // The UI stays locked while the setup loads; Load unlocks it afterwards.
        UIMgr.Instance.IsUILocked = true;
        StartCoroutine(Load());
    }
    
    IEnumerator Load() {
        // Battles flagged as preloaded skip LoadSetup and go straight to wiring the callbacks.
        if(!_battle.preloaded) {
            yield return StartCoroutine(BattleShotManager.LoadSetup(_battle, FeatureSetup.currentSetup));
        }

        UIMgr.Instance.IsUILocked = false;
        BattleShotManager shotManager = SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.instance;
        // These callbacks link the shot scene to the panel. The battle does not start until the
        // shot manager reports the end of the intro.
        shotManager.OnShipHit = OnShipHit;
        shotManager.OnIntroEnd = OnIntroComplete;
    }

    protected override void OnExit() {
        if(SingletonMonoBehaviour<UISoundMgr, CreateOnRequest>.exists) {
            UISoundMgr.StopMusic(true);
        }

        if(SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.exists) {
            SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.instance.Cleanup();
        }
        // This uses _battle, so it must run before _battle is set to null below.
        BattleShotManager.UnloadSetup(_battle);
        UIMgr.Instance.ClosePanel<ActionPreviewPopup>();
        attackTextManager.RemoveDamageText();
        playerAvatar.crewAvatar = null;
        opponentAvatar.portrait.ImageRef = null;
        _log = null;
        _playerUnit = _enemyUnit = null;
        _enemyBehavior = null;
        playerDisplay.Clear();
        enemyDisplay.Clear();
        ClearButtons(actionButtons);
        ClearButtons(enemyActions);
        _battle = null;
        _context = null;
        // Stopping coroutines cancels a pending Load, dialogue or delayed SendComplete if the
        // panel exits early.
        StopAllCoroutines();
    }

    public bool IsActionReady(int index) {
        // This returns false before OnIntroComplete has built the units, and after OnExit.
        if(!Entered || _playerUnit == null) return false;
        ActionState action = _playerUnit.actions[index];
        return action.Ready;
    }

    /// <summary>
    /// The units advance first, so enemy action choice, the death checks and the advantage all see
    /// this frame's values. If CheckForComplete ends the battle, UpdateTimer returns early in the
    /// same frame.
    /// </summary>
    void Update() {
        if(!Entered || !IsOngoing()) return;
        if(_playerUnit != null)
            _playerUnit.Update();
        if(_enemyUnit != null)
            _enemyUnit.Update();

        ChooseEnemyAction();
        CheckForComplete();
        UpdateTimer();
        CheckForNewShot();
    }

    private void CheckForNewShot() {
        BattleAdvantage newAdvantage = CalculateAdvantage();
        if(_lastAdvantage != newAdvantage) {
            if(SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.exists) {
                SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.instance.ChangeAdvantage(newAdvantage);
            }
            _lastAdvantage = newAdvantage;
        }
    }

    private void OnShipHit(BattleWeaponType weaponType, bool isPlayer, WeaponHit hit) {
        // Hits that land after the battle has ended are ignored, and so are hits that ProcessHit
        // rejects.
        if(!IsOngoing()) return;
        ShipBattleUnit attacker = isPlayer ? _playerUnit : _enemyUnit;
        BattleShotController controller = SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.instance.controller;
        BattleShotController.BattleShip shooter = isPlayer ? controller.ship1 : controller.ship2;
        if(!attacker.ProcessHit(hit)) return;
        if(shooter.model != null)
        {
            Vector3 coord = WorldToGuiPoint(shooter.model.transform.position);

            if (hit != null)
            {
                attackTextManager.GenerateTextFromHit(hit, coord);
            }
        }
        if(isPlayer) {
            if (hit.critical) CritAnim(playerCrit, true);

            // For example, if shields go from 2 to 0, prevShieldInt is 2 and the effect plays. On
            // the next hit both values are 0, so it does not play again.
            if(_playerUnit.Shields == 0 && _playerUnit.Shields != prevShieldInt) {
                UISoundMgr.PlayPitchedClip(shieldDeactivateClip, .5f);
                shakeRect.DOShakePosition(1,30,10,90);
                _sequence = DOTween.Sequence();
                // Three 0.3-second fades to random alpha values make the shield overlay flicker,
                // and it then fades out over 0.5 seconds, about 1.4 seconds in total.
                _sequence.Append(shieldGrp.DOFade(UnityEngine.Random.value, .3f));
                _sequence.Append(shieldGrp.DOFade(UnityEngine.Random.value, .3f));
                _sequence.Append(shieldGrp.DOFade(UnityEngine.Random.value, .3f));
                _sequence.Append(shieldGrp.DOFade(0f, .5f));

            }
            prevShieldInt = _playerUnit.Shields;

        } else {
            if(hit.critical) CritAnim(opponentCrit, false);
        }
    }

    /// <summary>
    /// The flash rises to full alpha in 0.05 seconds, holds for 0.2 seconds and fades out over 1
    /// second. Only player crits shake the screen.
    /// </summary>
    private void CritAnim(CanvasGroup c, bool shake) {
        if(shake) shakeRect.DOShakePosition(.2f, 5, 1, 10f);
        _sequence = DOTween.Sequence();
        _sequence.Append(c.DOFade(1, .05f));
        _sequence.AppendInterval(.2f);
        _sequence.Append(c.DOFade(0, 1));
    }
    
    private void OnIntroComplete() {
        BattleShotManager shotManager = SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.instance;
        // Clearing the callback means the intro end starts the battle only once.
        shotManager.OnIntroEnd = null;
        BattleShotController controller = shotManager.controller;
        playerDisplay.gameObject.SetActive(true);
        enemyDisplay.gameObject.SetActive(true);

        // The close button uses the same npe_complete check as OnCloseClick.
        closeBtn.gameObject.SetActive(Account.Instance.npe_complete);
        _log = new BattleLog();
        // ship1 belongs to the player and ship2 to the enemy, which matches how OnShipHit chooses
        // the shooter. Each unit logs through its own actor-tagged logger.
        _playerUnit = new ShipBattleUnit(_battle.player, controller.ship1.model, _battle.config, _log.MakeLogger(ActorType.Player), playerDisplay);
        _enemyUnit = new ShipBattleUnit(_battle.enemy, controller.ship2.model, _battle.config, _log.MakeLogger(ActorType.Enemy), enemyDisplay);
        // Each unit needs the other as its enemy before any action can resolve.
        _playerUnit.SetEnemy(_enemyUnit);
        _enemyUnit.SetEnemy(_playerUnit);
        _enemyBehavior = BehaviorFactory.Create(_battle.opponentBehavior, _enemyUnit);
        InitButtons(_playerUnit, actionButtons);
        InitButtons(_enemyUnit, enemyActions);
        InitTimer();
        // Setting the baseline here stops the first frame from reporting an advantage change.
        _lastAdvantage = CalculateAdvantage();
        attackTextManager.SetupDamageText(ParticleCamera.transform);
        
        
        // The state is set last, so Update only touches the units once they are fully built.
        _state = State.Ongoing;   
    }

    /// <summary>
    /// Actions are paired with buttons up to the shorter of the two arrays. For example, with 3
    /// actions and 4 buttons, buttons 0 to 2 are set up and button 3 is hidden.
    /// </summary>
    private void InitButtons(ShipBattleUnit unit, ShipBattleActionButton[] buttons) {
        ActionState[] actions = unit.actions;
        int max = Mathf.Min(actions.Length, buttons.Length);
        for(int i = 0; i < max; i++) {
            // A fresh copy of the index is captured for each button; the lambda would otherwise
            // share the single loop variable i.
            int index = i;
            ShipBattleActionButton button = buttons[i];
            LongPressEventTrigger trigger = button.GetComponent<LongPressEventTrigger>();
            button.Set(actions[i], unit);
            button.gameObject.SetActive(true);
            // Removing old listeners stops handlers from piling up when the panel is reopened.
            trigger.onShortPress.RemoveAllListeners();

            // Only the player's buttons respond to taps; the comparison is by reference.
            if((object)unit != (object)_enemyUnit){
                trigger.onShortPress.AddListener(() => OnActionClick(index));
            }
        }

        for(int i = max; i < buttons.Length; i++) {
            ShipBattleActionButton button = buttons[i];
            button.gameObject.SetActive(false);
        }
    }

    private void ClearButtons(ShipBattleActionButton[] buttons) {
        for(int i = 0; i < buttons.Length; i++) {
            ShipBattleActionButton button = buttons[i];
            button.Clear();
            button.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A side has the advantage when the other side's shields are down or it holds Position status.
    /// For example, if enemy shields are 0, player shields are 5 and neither side has Position, the
    /// result is Player1. Boss fights always return None.
    /// </summary>
    private BattleAdvantage CalculateAdvantage() {
        if(_battle.bossFight) return BattleAdvantage.None;
        bool player1 = (_enemyUnit.Shields <= 0 || _playerUnit.HasStatus(UnitStatus.Position));
        bool player2 = (_playerUnit.Shields <= 0 || _enemyUnit.HasStatus(UnitStatus.Position));
        if(player1 && !player2) return BattleAdvantage.Player1;
        if(!player1 && player2) return BattleAdvantage.Player2;
        if(player1 && player2) return BattleAdvantage.Both;
        return BattleAdvantage.None;
    }

    private void OnActionClick(int index) {
        ActionState action = _playerUnit.actions[index];
        // Taps on actions that are not ready are ignored.
        if(!action.Ready) return;
        UnitAction def = _battle.player.actions[index];
        
        CondensedStatType bonusType = def.bonusType;
        // The bonus stat display is frozen before StartAction and thawed only when the button's
        // stat animation from that display finishes.
        playerDisplay.FreezeStat(bonusType);
        _playerUnit.StartAction(index);
        Vector3 from = playerDisplay.DisplayForStat(bonusType).transform.position;
        actionButtons[index].AnimateStats(from,
                () => playerDisplay.ThawStat(bonusType)
        );

        // Crew actions play the crew member's full-body actor and voice clip, but only when the
        // character owns that crew.
        if(def.isCrew) {
            Crew crew = Account.Instance.character.FindCrew(def.crewId);
            if (crew != null) {
                playerCrewActor.PlayCrewAction(crew.full_body, "Firing escape pods!");
                crew.PlayVOClip("action");
            }
        }

        if(playerAbilityConfirm != null) {
            playerAbilityConfirm.Show(def);
        }

        // The camera cuts only for actions that ask for it, using the advantage at the moment of
        // the tap.
        if(action.ShouldCutCamera() && SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.exists) {
            BattleAdvantage advantage = CalculateAdvantage();
            SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest>.instance.StartCombatShot(advantage);
        }

        // The tutorial is given the quest id and the button index of the chosen action.
        TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>{
            {"event", "ShipBattleAction"},
            {"id", _battle.questId.ToString()},
            {"index", index.ToString()}
        });

        new TalreRia.CustomEvent(this, "action_select")
            .Category("ship_battle")
            .Subcategory(_battle.contextId.ToString())
            .Value(def.symbol)
            .Send();
    }
    
    /// <summary>
    /// It builds an UnownedCrew whose only field set is the archetype's full-body art.
    /// </summary>
    public Crew MockCrew(CrewAvatar archetype) {
        return new UnownedCrew {
           full_body = archetype.fullBody

        };
    

    }
    
    private void ChooseEnemyAction() {
        // A null result means the behaviour chose nothing this frame. A chosen action that is not
        // ready is dropped, and selection runs again next frame.
        ActionState action = _enemyBehavior.SelectAction();
        if(action != null) {
            if(!action.Ready) return;
            UnitAction def = _battle.enemy.actions[action.Index];
            _enemyUnit.StartAction(action.Index);
            // action.Index indexes both the enemy's action definitions and the enemyActions
            // buttons.
            enemyActions[action.Index].AnimateEnemyAction();
            if(def.isCrew)
            {
            }

            if(opponentAbilityConfirm != null) {
                opponentAbilityConfirm.Show(action.Action);
            }
        }
    }

    private bool IsOngoing() {
        return _state == State.Ongoing;
    }

    private void CheckForComplete() {
        // Player death is checked first, so if both units die in the same frame the enemy wins.
        if(_playerUnit.Dead) {
            Complete(State.EnemyWon);
        } else if(_enemyUnit.Dead) {
            Complete(State.PlayerWon);
        }
    }

    private void InitTimer() {
        // For example, with timeLimit 90 the deadline is now plus 90 and the display starts at 90.
        _endTime = Time.time + _battle.timeLimit;
        _lastSecondsRemaining = _battle.timeLimit;
        timerPulse.StopPulse(true);
        timerText.color = Color.white;
        DisplayTimer();
    }

    private void DisplayTimer() {
        timerText.text = _lastSecondsRemaining.ToString();
        // This uses integer division: with timeLimit 90, the text turns red and pulses from 29
        // seconds onwards. The IsPlaying check starts the pulse only once.
        if(_lastSecondsRemaining < _battle.timeLimit / 3 && !timerPulse.IsPlaying()) {
            timerText.color = UIConfig.UIColor.RedIncomplete;
            timerPulse.StartPulse();
        }
    }

    private void UpdateTimer() {
        if(!IsOngoing()) return;
        // Rounding up keeps 90 on screen until a full second has passed, for example 89.2 seconds
        // left still shows 90. The value reaches 0 only at the deadline, and a long frame that
        // jumps past it gives a negative value, which the check below also catches.
        int nextSeconds = Mathf.CeilToInt(_endTime - Time.time);
        if(nextSeconds != _lastSecondsRemaining) {
            _lastSecondsRemaining = nextSeconds;
            DisplayTimer();
            if(nextSeconds <= 0) {
                Complete(State.Timeout);
            }
        }
    }

    private void Complete(State state) {
        // The state is set first, so Update and OnShipHit stop at once.
        _state = state;
        playerDisplay.gameObject.SetActive(false);
        closeBtn.gameObject.SetActive(false);
        enemyDisplay.gameObject.SetActive(false);
        ClearButtons(actionButtons);
        ClearButtons(enemyActions);
        StartCoroutine(PlayAvatarDialogues());
        timerText.text = string.Empty;
        // Stats are collected before the log is completed; BuildRewards later reads _finalStats.
        _finalStats = new BattleStatistics {
            player = _playerUnit.CollectStats(),
            enemy = _enemyUnit.CollectStats()
        };
        _log.Complete();

        // ClientTest battles never contact the server; they only play the end dialogue.
        if (_battle.type != BattleType.ClientTest) {
            StartCoroutine(SendCompleteInABit());
        }
    }

    /// <summary>
    /// Both outcomes speak through opponentAvatarActor, after a 3.5-second pause.
    /// </summary>
    IEnumerator PlayAvatarDialogues() {
        yield return new WaitForSeconds(3.5f);
        if (_state== State.PlayerWon) {
            int pick = UnityEngine.Random.Range(0, playerWinDialogues.Length);
            opponentAvatarActor.PlayCrewAction(null, playerWinDialogues[pick]);
        }
        if(_state == State.EnemyWon) {
            int pick = UnityEngine.Random.Range(0, opponentWinDialogues.Length);
            opponentAvatarActor.PlayCrewAction(null, opponentWinDialogues[pick]);
        }
    }

    IEnumerator SendCompleteInABit() {
        yield return Yielders.Seconds(5.5f);
        SendComplete();
    }

    /// <summary>
    /// The default "invalid" only covers Unstarted and Ongoing, which Complete never passes in.
    /// </summary>
    private string ResultForState() {
        switch (_state) {
            case State.PlayerWon:
                return "player_won";
            case State.EnemyWon:
                return "enemy_won";
            case State.Timeout:
                return "timeout";
            default:
                return "invalid";
        }
    }

    private void SendComplete() {

        // The UI stays locked until the server reply reaches BuildRewards or the error handler.
        UIMgr.Instance.IsUILocked = true;

        // For example, with timeLimit 90 and 37 seconds left, the reported time is 53. A timeout
        // shows 0 or less, so the time is at least the full limit.
        int time = _battle.timeLimit - _lastSecondsRemaining;

        ShipBattleMessages.Complete(ResultForState(), _log.Build(), time, (response)=> {
            // The arguments are read when SendComplete runs, so BuildRewards does not depend on
            // fields that OnExit clears. _finalStats is not cleared there.
            BuildRewards(response, _quest, _battle, _state, _context);
        }, OnCompleteError);
    }

    private void BuildRewards(NetMsg.Response response, Quest.ShipBattleQuest quest, ShipBattle.Battle battle, State state, QuestContext context) {
        UIMgr.Instance.IsUILocked = false;
        Close();
        // Skirmishes use their own response type and open the event rewards panel. A null rewards
        // block means no loot is passed on.
        if(battle.type == BattleType.Skirmish) {
            Rewards.EphemeralResponse deserialized = Ephemeral.DeserializeResponse<Rewards.EphemeralResponse>(response);
            if(deserialized.rewards == null) {
                EventRewardsPanel.OpenForSkirmish(state == State.PlayerWon, null);
            } else {
                EventRewardsPanel.OpenForSkirmish(state == State.PlayerWon, deserialized.rewards.loot);
            }
            return;
        }

        // PvP results and the division lookup are read for every non-skirmish type.
        Rewards.EphemeralQuestResponse deserializedResponse = Ephemeral.DeserializeResponse<Rewards.EphemeralQuestResponse>(response);
        Pvp.Results pvpResults = Ephemeral.DeserializeResponse<Pvp.Results>("pvp", response);
        Pvp.Division division = Account.Instance.character.FindPvpDivision(pvpResults.divisionId);
        string narrativeText = deserializedResponse.rewards != null ? deserializedResponse.rewards.text : string.Empty;
        
        RewardsPanel.Builder build = RewardsPanel.Build()
            .Success(state == State.PlayerWon)
            .Crew(Account.Instance.character.battleStations.ToArray())
            .FromQuestType(QuestType.ShipBattleQuest)
            .BattleStats(_finalStats)
            .Rewards(deserializedResponse.rewards)
            .NarrativeText(narrativeText)
            .LevelRewards(deserializedResponse.levelUpRewards);
        switch (battle.type) {
            case BattleType.Pvp:
                build
                    .PvpResults(pvpResults)
                    .OnConfirm(delegate() {
                        PVPMatchPanel.Open(division);
                    });
                break;
            case BattleType.Skirmish:
                break;
            case BattleType.Quest:
            case BattleType.Event:
                build.OnConfirm(context.Resume);
                build.QuestId(battle.questId);
                // Only a win offers mastery progress. An unlocked mastery level replays at that
                // level, while the secondary button replays at the battle's current level.
                if(state == State.PlayerWon) {
                    build.MasteryProgress(deserializedResponse.masteryProgress, delegate(Quest.MasteryLevel unlockedMastery) {
                        ReplayAtMastery(quest, battle, context, unlockedMastery);
                    });
                    build.OnSecondaryConfirm(() => {
                        ReplayAtMastery(quest, battle, context, battle.masteryLevel);
                    });
                }
                break;
            default:
                build
                    .OnConfirm(context.Resume)
                    .OnSecondaryConfirm(() => {
                        ReplayAtMastery(quest, battle, context, battle.masteryLevel);
                    });
                break;
        }
        build.Show();
    }

    /// <summary>
    /// This fetches a fresh replay description, fills a new ShipBattleQuest from it and opens the
    /// start panel at the chosen mastery level. The UI is unlocked on success, and the error
    /// handler unlocks it on failure.
    /// </summary>
    void ReplayAtMastery(ShipBattleQuest quest, ShipBattle.Battle battle, QuestContext context, MasteryLevel masteryLevel) {
        UIMgr.Instance.IsUILocked = true;
        ShipBattleMessages.ReplayDescription(battle.questId, delegate(NetMsg.Response replayDescResponse) {
            UIMgr.Instance.IsUILocked = false;
            ShipBattleQuest shipBattleQuest = new ShipBattleQuest();
            replayDescResponse.DeserializeInto(shipBattleQuest);
            ShipBattleStartPanel.OpenForQuest(shipBattleQuest, context, false, masteryLevel);
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void OnCompleteError(NetMsg.Response response) {
        TalreRia.Net.HttpStatusCode statusCode = TalreRia.WebRequestUtil.GetStatusCode(response.rawRequest);
        // A Forbidden status gives up and closes the panel. Any other error is shown with
        // SendComplete as the retry action.
        if(statusCode == TalreRia.Net.HttpStatusCode.Forbidden) {
            ErrorPanel.DoStandardErrorUnlockUI(response);
            Close();
        } else {
            ErrorPanel.DoStandardErrorUnlockUI(response, SendComplete);
        }
    }

    public Vector3 WorldToGuiPoint(Vector3 position) {
        // The z value from WorldToScreenPoint is the depth from the main camera. ParticleCamera
        // uses it as the distance, so damage text appears over where the ship is drawn.
        Vector3 start = Camera.main.WorldToScreenPoint( position );

        Vector3 final = ParticleCamera.ScreenToWorldPoint(start);
        
        return  final;

    }

    private void OnCloseClick() {
        // Resigning is blocked until the new-player flow is complete. Skirmishes use a different
        // localized message.
        if(!Account.Instance.npe_complete) return;
        if(_battle.type == BattleType.Skirmish) {
            ConfirmationPopupPanel.Build()
                .TTitle("Resign")
                .TMessage("ResignSkirmishShipBattle")
                .OnConfirm(new System.Action(Resign))
                .Show();
        } else {
            ConfirmationPopupPanel.Build()
                .TTitle("Resign")
                .TMessage("ResignShipBattle")
                .OnConfirm(new System.Action(Resign))
                .Show();            
        }
    }

    private void Resign() {
        // The context is copied to a local so the server callback can still call OnCancel after
        // OnExit has cleared _context.
        QuestContext context = _context;
        if(_battle.type != BattleType.ClientTest) {
            ShipBattleMessages.Resign(delegate(NetMsg.Response r) {
                context.OnCancel();
            }, ErrorPanel.DoStandardError);
        }
        // The panel closes straight away without waiting for the resign reply; ClientTest battles
        // only close.
        Close();
    }

}
