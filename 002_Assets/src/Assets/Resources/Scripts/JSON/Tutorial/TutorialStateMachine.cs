/*
 * Drives one tutorial through an ordered list of states and persists the current state's id
 * through an ITutorialStateStorage. Initialize restores the saved state, polls ahead to catch up
 * on steps already satisfied, and runs the current state's restore commands. After that, FireEvent
 * either skips the tutorial on a matching TutorialSkipped event or advances one step when the next
 * state's condition matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalreRia.Analytics;
using JsonFx.Json;
using static JsonSerializable;
using UnityEngine;

public class TutorialStateMachine : ITutorialStateMachine, ISerializable
{
	private bool _isNPE = false;
	private string _symbol = "not deserialized";
	private List<ITutorialState> _states = new List<ITutorialState>();
	private ITutorialStateStorage _storage = null;
	private ITutorialState _currentState = null;
	private List<TutorialCommand> _skipCommands = new List<TutorialCommand>();
	
	private IStateMachineManager _manager = null;

	private IAnalyticsTracker _analyticsTracker = null;

	public TutorialStateMachine()
		: base()
	{
	}
	
	public TutorialStateMachine(List<ITutorialState> states, ITutorialStateStorage storage, IStateMachineManager manager, IAnalyticsTracker analyticsTracker)
		: this(states, storage, manager, analyticsTracker, new List<TutorialCommand>())
	{
	}

	public TutorialStateMachine(List<ITutorialState> states, ITutorialStateStorage storage, IStateMachineManager manager, IAnalyticsTracker analyticsTracker, List<TutorialCommand> skipCommands)
		: base()
	{
		this._states = states;
		this._manager = manager;
		this._analyticsTracker = analyticsTracker;
		this._skipCommands = skipCommands;
		Initialize( storage );
	}

	#region ITutorialStateMachine implementation

	public string Symbol
	{
		get { return _symbol; }
	}

	public bool IsNPE 
	{ 
		get { return _isNPE; } 
	}

	public bool IsCompleted
	{
		// False with no current state. Otherwise true for id "completed" or for the last state,
		// e.g. index 2 of 3 gives 2 + 1 >= 3.
		get { return CurrentState == null ? false : CurrentState.Id == "completed" || _states.IndexOf(CurrentState) + 1 >= _states.Count; }
	}
	
	public ITutorialState CurrentState
	{
		get { return _currentState; }
		// A non-null state is persisted at once under this machine's symbol. Initialize writes the
		// field directly, so a loaded id is not sent back.
		set {
			_currentState = value;
			if ( _currentState != null ) {
				_storage.SetTutorialState( _symbol, _currentState.Id );
			}
		}
	}

	/// <summary>
	/// Gives the first state when there is no current state, otherwise the one after it, and null
	/// past the end. A current state missing from the list also yields the first state.
	/// </summary>
	public ITutorialState NextState
	{
		get {
			if ( _states != null ) {
				int index = 0;
				if ( _currentState != null ) {
					index = _states.IndexOf( _currentState ) + 1;
				}
				if ( index < _states.Count ) {
					return _states[index];
				}
			}
			return null;
		}
	}

	#endregion

	#region ISerializable implementation

	public void Serialize( IStreamSerializer s )
	{
		s.Serialize("symbol", ref _symbol);
		s.Serialize("is_npe", ref _isNPE);

		List<TutorialState> tutorialStates = new List<TutorialState>();
		s.SerializeList<List<TutorialState>>( "states", ref tutorialStates );
		foreach( TutorialState state in tutorialStates ) {
			state.Tutorial = Symbol;
			_states.Add( state );
		}

		s.SerializePolymorphicList( "skip_commands", ref _skipCommands, TutorialCommands.Process );

		_analyticsTracker = AnalyticsTracker.Instance;
	}

	#endregion

	/// <summary>
	/// Any manager supplied by the constructor is kept. A saved id matching no state leaves the
	/// current state null, so catch-up starts at the first state.
	/// </summary>
	public void Initialize( ITutorialStateStorage storage )
	{
		_storage = storage;
		if ( _manager == null ) {
			_manager = TutorialStateMachineManager.Instance;
		}

		if ( _states == null || !_states.Any() ) {
			return;
		}

		string stateId = storage.GetTutorialState(this._symbol);
		if ( !string.IsNullOrEmpty( stateId ) ) {
			_currentState = _states.Find(delegate( ITutorialState state ) {
				return state.Id.Equals( stateId, StringComparison.Ordinal );
			});

			if ( CurrentState == null ) {
				Debug.LogWarning( string.Format("Could not find state {0} in tutorial {1}.", stateId, _symbol) );
			}

		}

		var nextState = NextState;
		if ( nextState != null ) {
			nextState.ShouldAlreadyBeEntered( OnOutOfSyncCheckComplete );
		} else if ( CurrentState != null ) {
			CurrentState.RestoreState();
		}
	}

	/// <summary>
	/// Each ready next state becomes current, persisted but without its enter commands, and the
	/// following state is polled. When one is not ready or none is left, the current state's
	/// restore commands run. Example: saved at the first of four states, with the second and third
	/// satisfied, it stops on the third.
	/// </summary>
	protected void OnOutOfSyncCheckComplete( bool nextStateReady )
	{
		if ( nextStateReady ) {
			this.CurrentState = NextState;
			var nextState = NextState;
			if ( nextState != null ) {
				nextState.ShouldAlreadyBeEntered( OnOutOfSyncCheckComplete );
				return;
			}
		}
		
		if ( CurrentState != null ) {
			CurrentState.RestoreState();
		}
	}

	public bool FireEvent( Dictionary<string, string> condition )
	{
		// condition needs an "event" key, plus "symbol" for TutorialSkipped, since the indexer
		// throws KeyNotFoundException on a missing key. Only the immediate next state is tested,
		// so one event advances one step at most.
		if( condition["event"] == "TutorialSkipped" ) {
			if( condition["symbol"] == Symbol ) {
				Skip();
				return true;
			} else {
				return false;
			}
		} else {
			var nextState = NextState;
			if ( nextState != null && nextState.ShouldEnter( condition ) ) {
				ChangeState( nextState );
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// newState must be non-null. The state is persisted, entered and tracked in analytics, and
	/// completion then deactivates the machine.
	/// </summary>
	public void ChangeState( ITutorialState newState, bool processCommands = true )
	{
		CurrentState = newState;
		CurrentState.EnteredState(processCommands);
		_analyticsTracker.TrackEvent(Account.Instance.dbid, new TutorialEvent(Symbol, Symbol, IsCompleted, CurrentState.Id, CurrentState.Order), true);

		if ( IsCompleted ) {
			TutorialCompleted();
		}
	}

	/// <summary>
	/// Ignored once complete. Otherwise it deactivates the machine, drops its queued commands and
	/// queues the skip commands as state "skip". It then enters the last state without its enter
	/// commands.
	/// </summary>
	public void Skip()
	{
		if ( IsCompleted ) {
			return;
		}

		TutorialStateMachineManager.Instance.RemoveActiveStateMachine( this );
		TutorialManager.instance.ClearQueuedCommands( Symbol );
		if ( _skipCommands != null ) {
			for ( int i = 0; i < _skipCommands.Count; i++ ) {
				if ( _skipCommands[i] == null ) {
					continue;
				}
				_skipCommands[i].Tutorial = Symbol;
				_skipCommands[i].State = "skip";
				TutorialManager.instance.QueueCommand(_skipCommands[i]);
			}
		}

		if ( _states != null ) {
			ITutorialState lastState = _states.Last();
			if ( lastState != null ) {
				ChangeState( lastState, false );
			}
		}
	}

	private void TutorialCompleted()
	{
		_manager.RemoveActiveStateMachine( this );
	}
}
