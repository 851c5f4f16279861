using System.Collections;
using UnityEngine;

public class CompositeUICommand : UICommand
{
	private MonoBehaviour monoBehaviour;
	private UICommand[] commands;
	private int commandsRunning; // storing this globally is safe do to how ui commands work

	public CompositeUICommand(MonoBehaviour monoBehaviour, params UICommand[] commands){
		this.monoBehaviour = monoBehaviour;
		this.commands = commands;
	}

	/// <summary>
	/// Starts every command at once on monoBehaviour and finishes when all have ended. An empty
	/// list finishes immediately. The counter is per instance, so a second Execute started before
	/// the first ends resets it.
	/// </summary>
	public IEnumerator Execute(){
		commandsRunning = commands.Length;
		foreach (var command in commands) {
			monoBehaviour.StartCoroutine( CompleteCommand(command) );
		}
		while (commandsRunning> 0) {
			yield return null;
		}
	}

	IEnumerator CompleteCommand( UICommand command ){
		yield return command.Execute(); // this command finishes when its sub commands do
		commandsRunning--;
	}
}
