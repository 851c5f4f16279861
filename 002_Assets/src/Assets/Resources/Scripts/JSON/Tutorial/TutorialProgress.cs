/*
 * Serializable pair of a tutorial symbol and its state id, read from the "symbol" and "state" keys
 * and exposed read-only. Both stay null until deserialized.
 */
using UnityEngine;
using JsonFx.Json;
using static JsonSerializable;

public class TutorialProgress : ISerializable {
	private string _tutorial = null;
	private string _state = null;

	public TutorialProgress() : base()
	{
	}

	public string Tutorial {
		get { return _tutorial; }
	}

	public string State {
		get { return _state; }
	}

	public void Serialize( IStreamSerializer s )
	{
		s.Serialize("symbol", ref _tutorial);
		s.Serialize("state", ref _state);
	}
}
