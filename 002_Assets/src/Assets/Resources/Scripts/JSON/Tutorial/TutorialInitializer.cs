/*
 * Loads tutorial definitions from the server and hands them to the state-machine manager.
 * Initialize stores a callback and requests tutorial/list. The response is deserialized into this
 * object, so Serialize registers each state machine and fires each listed event before that
 * callback runs. A failed request shows the standard error panel, with FetchTutorials as the retry
 * action.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using JsonFx.Json;
using static JsonSerializable;

public class TutorialInitializer : ITutorialStateStorage, ISerializable
{
	public sealed class EventArgs : ISerializable
	{
		public Dictionary<string, string> args;

		public EventArgs() : base()
		{
		}

		public void Serialize( IStreamSerializer s )
		{
			s.SerializeDictionary("args", ref args);
		}

		public void Fire()
		{
			// Events without args are ignored.
			if ( args != null ) {
				TutorialStateMachineManager.Instance.FireEvent( args );
			}
		}
	}


	private Action _onInitialized;
	private readonly IStateMachineManager _manager;

	public TutorialInitializer() : base()
	{
		_manager = TutorialStateMachineManager.Instance;
	}

	public void Initialize( Action callback )
	{
		_onInitialized = callback;
		FetchTutorials();
	}

	#region ITutorialStateStorage implementation

	public string GetTutorialState( string tutorial )
	{
		return Account.Instance.character.GetTutorialState(tutorial, false);
	}
	
	public void SetTutorialState( string tutorial, string stateId )
	{
		// Errors are skipped and no completion handler is given, so nothing waits on the write.
		NetMsg.Send("tutorial/set_state/", skipErrors:true, args: new string[] {"symbol", tutorial, "state", stateId} );
	}

	#endregion

	private void FetchTutorials()
	{
		NetMsg.Send("tutorial/list/", onComplete: OnTutorialsFetched, onError: OnTutorialsFetchFailed);
	}

	private void OnTutorialsFetched( NetMsg.Response response )
	{
		response.DeserializeInto(this);
		if ( _onInitialized != null ) {
			_onInitialized();
		}
	}

	public void Serialize( IStreamSerializer s )
	{
		List<TutorialStateMachine> tutorials = new List<TutorialStateMachine>();
		
		if ( s.SerializeList("tutorials", ref tutorials) ) {
			for ( int i = 0; i < tutorials.Count; i++ ) {
				_manager.Register( tutorials[i] );
				// Each machine is registered first; Initialize then reads its saved state through
				// GetTutorialState and may move it forward.
				tutorials[i].Initialize( this );
			}
		}

		EventArgs[] events = new EventArgs[0];
		if ( s.SerializeArray("events", ref events ) ) {
			for ( int i = 0; i < events.Length; i++ ) {
				events[i].Fire();
			}
		}
	}

	private void OnTutorialsFetchFailed( NetMsg.Response response )
	{
		ErrorPanel.DoStandardError(response, FetchTutorials, null);
	}
}
