/*
 * One tutorial step loaded from serialized data: an id, an order, an enter condition and the
 * commands for entering and restoring. The enter condition is kept as a string map, which
 * ShouldEnter matches against fired events. It is also kept as a polled TutorialCondition, which
 * ShouldAlreadyBeEntered uses to detect a step already reached. Entering queues the enter commands
 * on the tutorial manager. Restoring first splices the enter commands in place of each
 * DoEnterStateCommand, then queues the result.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JsonFx.Json;
using static JsonSerializable;

public class TutorialState : ITutorialState, ISerializable
{
	private List<TutorialCommand> _onEnterCommands = new List<TutorialCommand>();
	private List<TutorialCommand> _onRestoreCommands = new List<TutorialCommand>();
	private Dictionary<string, string> _enterCondition = new Dictionary<string, string>();
	/// <summary>
	/// Stays null when no enter_condition was read, and ShouldAlreadyBeEntered then reports false.
	/// </summary>
	private TutorialCondition _enterConditionPoller = null;

	private ITutorialManager _tutorialManager = null;
	private string _tutorial = null;
	private string _id = null;
	private int _order = -1;
	private bool _ignoreAnalytics = false;

	public TutorialState()
		: base()
	{
	}

	/// <summary>
	/// Direct construction leaves Id null, Order at -1 and the poller null; Serialize fills these
	/// and replaces the manager.
	/// </summary>
	public TutorialState( List<TutorialCommand> onEnterCommands, List<TutorialCommand> onRestoreCommands, Dictionary<string, string> enterCondition, ITutorialManager tutorialManager )
		: base()
	{
		this._onEnterCommands = onEnterCommands;
		this._onRestoreCommands = onRestoreCommands;
		this._enterCondition = enterCondition;
		this._tutorialManager = tutorialManager;
	}

	#region ITutorialState implementation

	public string Tutorial
	{
		get { return _tutorial; }
		set { _tutorial = value; }
	}

	public string Id 
	{
		get { return _id; }
	}

	public int Order
	{
		get { return _order; }
	}

	public void Serialize( IStreamSerializer s )
	{
		s.Serialize("state_id", ref _id);
		s.Serialize("order", ref _order);

		IDictionary<string, object> enter_condition = s.GetValue("enter_condition") as IDictionary<string, object>;
		if(enter_condition != null)
		{
			_enterCondition.Clear();

			foreach(KeyValuePair<string, object> entry in enter_condition)
			{
				// Values are stored via ToString, so a number 3 must be matched by the text "3".
				_enterCondition[entry.Key] = entry.Value.ToString();
			}

			_enterConditionPoller = TutorialConditions.Process(enter_condition);
		}

		s.Serialize("ignore_analytics", ref _ignoreAnalytics);
		s.SerializePolymorphicList( "on_enter_commands", ref _onEnterCommands, TutorialCommands.Process );
		s.SerializePolymorphicList( "on_restore_commands", ref _onRestoreCommands, TutorialCommands.Process );

		// After deserialization the manager is always the TutorialManager singleton.
		_tutorialManager = TutorialManager.instance;
	}

	public bool ShouldEnter( Dictionary<string, string> condition )
	{
		return DoesContainEnterCondition( condition );
	}

	public void ShouldAlreadyBeEntered( System.Action<bool> callback )
	{
		if ( _enterConditionPoller != null ) {
			_enterConditionPoller.Poll( callback );
		} else {
			callback( false );
		}
	}

	/// <summary>
	/// Skip in TutorialStateMachine passes false, which enters the state without queueing its
	/// commands.
	/// </summary>
	public void EnteredState(bool processCommands = true)
	{
		if (processCommands)
		{
			ExecuteCommands(_onEnterCommands);
		}
	}
	
	public void RestoreState()
	{
		ReplaceEnterStateCommandWithRange( _onRestoreCommands, _onEnterCommands );
		ExecuteCommands( _onRestoreCommands );
	}

	/// <summary>
	/// Edits replaceIn in place, so a later RestoreState call starts from the already expanded
	/// list.
	/// </summary>
	private void ReplaceEnterStateCommandWithRange( List<TutorialCommand> replaceIn, List<TutorialCommand> replaceWith )
	{
		List<int> doEnterStateCommandRanges = new List<int>();

		for ( int i = 0; i < replaceIn.Count; i++ ) {
			if ( !(replaceIn[i] is DoEnterStateCommand) ) {
				continue;
			}
			doEnterStateCommandRanges.Add( i );
		}

		if ( doEnterStateCommandRanges.Any() ) {
			// Traverse backwards to allow for easier replacement.
			for ( int i = doEnterStateCommandRanges.Count - 1; i >= 0; i-- ) {
				// Example: the restore list [a, D, b, D] with enter commands [e1, e2] becomes [a,
				// D, b, e1, e2], then [a, e1, e2, b, e1, e2].
				replaceIn.RemoveAt( doEnterStateCommandRanges[i] );
				replaceIn.InsertRange( doEnterStateCommandRanges[i], replaceWith );
			}
		}
	}

	/// <summary>
	/// Null lists and null entries are skipped. Each command is stamped with this state's tutorial,
	/// id and order, then only queued, not run here.
	/// </summary>
	private void ExecuteCommands( List<TutorialCommand> commands )
	{
		if ( commands == null ) {
			return;
		}

		for ( int i = 0; i < commands.Count; i++ ) {
			if ( commands[i] == null ) {
				continue;
			}
			commands[i].Tutorial = this.Tutorial;
			commands[i].State = this.Id;
			commands[i].StateOrder = this.Order;
			_tutorialManager.QueueCommand(commands[i]);
		}
	}

	/// <summary>
	/// Each key of this state's enter condition must appear in other with an ordinal-equal value;
	/// extra keys in other are ignored. Example: {event: Tap} matches {event: Tap, target: X} but
	/// not {event: tap}. An empty enter condition matches any non-null map.
	/// </summary>
	public bool DoesContainEnterCondition(Dictionary< string, string > other)
	{
		if(other == null)
			return false;
		
		foreach(KeyValuePair<string, string> kvp in _enterCondition)
		{
			string value;
			if(!other.TryGetValue(kvp.Key, out value))
				return false;
			if(!kvp.Value.Equals(value, StringComparison.Ordinal))
				return false;
		}

		return true;
	}

	/// <summary>
	/// Builds multi-line text listing this state's id, its enter conditions and then the event's
	/// conditions, one key and value per line.
	/// </summary>
	private string SpewConditions( Dictionary<string, string> eventConditions, Dictionary<string, string> enterConditions )
	{
		StringBuilder spew = new StringBuilder();

		spew.AppendLine( string.Format( "Tutorial - Next State: {0}", this._id ) );
		spew.AppendLine( "Tutorial - Event Fired" );
		spew.AppendLine( "Tutorial - - Next State Enter Conditions:" );
		foreach ( KeyValuePair<string, string> kp in enterConditions ) {
			spew.AppendLine( string.Format( "Tutorial - - - Key: {0} ,Value: {1}", kp.Key, kp.Value ) );
		}

		spew.AppendLine( "Tutorial - - Event conditions:" );
		foreach ( KeyValuePair<string, string> kp in eventConditions ) {
			spew.AppendLine( string.Format( "Tutorial - - - Key: {0} ,Value: {1}", kp.Key, kp.Value ) );
		}
		return spew.ToString();
	}
	
	#endregion
}
