using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Processes the commandQueue to control the UI.
/// Hold back up to but no more than one command execution until all commands are done. 
/// </summary>
public class UICommandQueueProcessor
{
	private MonoBehaviour monoBehaviour;
	private Queue<UICommand> queue;
	private Coroutine processor;

	public UICommandQueueProcessor (MonoBehaviour monoBehaviour)
	{
		this.monoBehaviour = monoBehaviour;
		queue = new Queue<UICommand> ();

	}
	/// <summary>
	/// Call once. Stop halts only the coroutine from the latest Start.
	/// </summary>
	public void Start(){
		processor = monoBehaviour.StartCoroutine (ProcessQueue ());
	}
	public void Stop(){
		monoBehaviour.StopCoroutine (processor);
	}
	public void Clear(){
		// Drops only the waiting commands; one already executing runs on.
		queue.Clear ();
	}
	private IEnumerator ProcessQueue(){
		while (true) {
			if(queue.Count > 0){
				UICommand command = queue.Dequeue();
				// Commands run one at a time; the next is not dequeued until this Execute
				// finishes.
				yield return command.Execute();
			}

			// At most one command starts per frame, even when several are queued.
			yield return null; // delay until next update
		}
	}

	public void Enqueue(UICommand command){
		queue.Enqueue (command);
	}
}
