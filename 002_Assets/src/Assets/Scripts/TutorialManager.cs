/*
 * Runs queued tutorial commands one at a time, while commands that support immediate execution
 * start at once beside the queue. It also tracks game objects tagged with tutorial ids, so a
 * command can wait for its target to appear. When all lists empty, the next Update fires
 * CommandQueueEmptied, unless a command was queued meanwhile. Waiting target actions are retried
 * on each registration and each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : SingletonMonoBehaviour<TutorialManager, CreateOnRequest>, ITutorialManager
{
	private sealed class PendingTarget
	{
		public string id;
		public string tutorial;
		public Action<List<GameObject>> action;
	}

	private readonly List<TutorialCommand> _queue = new List<TutorialCommand>();
	private readonly List<TutorialCommand> _immediate = new List<TutorialCommand>();
	private TutorialCommand _running;
	/// <summary>
	/// The command whose Execute call is on the stack, so a target request made during it is tagged
	/// with that command's tutorial.
	/// </summary>
	private TutorialCommand _executing;
	/// <summary>
	/// Stops a command that calls back synchronously from re-entering RunNext; the outer loop
	/// starts the next command instead.
	/// </summary>
	private bool _draining;
	/// <summary>
	/// Defers the emptied event to the next Update.
	/// </summary>
	private bool _emptied;

	private readonly Dictionary<string, List<GameObject>> _tutorialObjects = new Dictionary<string, List<GameObject>>();
	private readonly List<PendingTarget> _pendingTargets = new List<PendingTarget>();

	public void QueueCommand(TutorialCommand command)
	{
		if (command == null)
		{
			return;
		}
		if (command.SupportsImmediateExecution())
		{
			// starts at once, beside whatever the queue waits on; it counts as queued until it calls back
			_immediate.Add(command);
			Execute(command, delegate
			{
				if (_immediate.Remove(command))
				{
					CheckEmptied();
				}
			});
			return;
		}
		_queue.Add(command);
		RunNext();
		CheckEmptied();
	}

	public int QueueSize()
	{
		// The running command counts as one, so the size is zero only when nothing waits or runs.
		return _queue.Count + _immediate.Count + (_running != null ? 1 : 0);
	}

	public void ClearQueuedCommands(string tutorial)
	{
		_queue.RemoveAll(command => command.Tutorial == tutorial);
		_immediate.RemoveAll(command => command.Tutorial == tutorial);
		_pendingTargets.RemoveAll(pending => pending.tutorial == tutorial);
		if (_running != null && _running.Tutorial == tutorial)
		{
			// Dropping the running command lets the next one start. A later callback from it is
			// ignored because _running no longer matches.
			_running = null;
		}
		RunNext();
	}

	public void RegisterTutorialID(string id, GameObject target)
	{
		if (string.IsNullOrEmpty(id) || target == null)
		{
			return;
		}
		List<GameObject> objects;
		if (!_tutorialObjects.TryGetValue(id, out objects))
		{
			objects = new List<GameObject>();
			_tutorialObjects[id] = objects;
		}
		if (!objects.Contains(target))
		{
			objects.Add(target);
		}
		RunPendingTargets();
	}

	public void DeregisterTutorialID(string id)
	{
		if (id != null)
		{
			_tutorialObjects.Remove(id);
		}
	}

	public List<GameObject> GetTutorialObjects(string id)
	{
		var result = new List<GameObject>();
		List<GameObject> objects;
		if (id == null || !_tutorialObjects.TryGetValue(id, out objects))
		{
			return result;
		}
		// Destroyed objects are pruned. Inactive ones stay registered but are not returned.
		objects.RemoveAll(target => target == null);
		for (int i = 0; i < objects.Count; i++)
		{
			if (objects[i].activeInHierarchy)
			{
				result.Add(objects[i]);
			}
		}
		return result;
	}

	public void ExecuteCommandOnRegister(string id, Action<List<GameObject>> action)
	{
		if (action == null)
		{
			return;
		}
		List<GameObject> targets = GetTutorialObjects(id);
		if (targets.Count > 0)
		{
			action(targets);
			return;
		}
		// With no active target yet, the action waits until one registers or a later frame finds
		// it.
		_pendingTargets.Add(new PendingTarget
		{
			id = id,
			tutorial = _executing != null ? _executing.Tutorial : null,
			action = action
		});
	}

	public void DestroySelf()
	{
		_queue.Clear();
		_immediate.Clear();
		_pendingTargets.Clear();
		_tutorialObjects.Clear();
		_running = null;
		StopAllCoroutines();
		TutorialStateMachineManager.Instance.Reset();
		Destroy(gameObject);
	}

	private void Update()
	{
		if (_pendingTargets.Count > 0)
		{
			RunPendingTargets();
		}
		if (_emptied)
		{
			_emptied = false;
			if (QueueSize() == 0)
			{
				TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "CommandQueueEmptied" } });
			}
		}
	}

	private void RunNext()
	{
		if (_draining)
		{
			return;
		}
		_draining = true;
		try
		{
			while (_running == null && _queue.Count > 0)
			{
				TutorialCommand command = _queue[0];
				_queue.RemoveAt(0);
				_running = command;
				Execute(command, delegate
				{
					// A callback from a command that was cleared or replaced meanwhile does
					// nothing.
					if (_running == command)
					{
						_running = null;
						RunNext();
						CheckEmptied();
					}
				});
			}
		}
		finally
		{
			_draining = false;
		}
	}

	private void Execute(TutorialCommand command, Action done)
	{
		bool called = false;
		// Ensures a command that calls back twice, or throws after calling back, advances the
		// queue only once.
		Action once = delegate
		{
			if (!called)
			{
				called = true;
				done();
			}
		};
		TutorialCommand outer = _executing;
		_executing = command;
		try
		{
			Debug.Log("Tutorial - Executing " + command.Info());
			command.Execute(once);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			once();
		}
		finally
		{
			// Restores the outer command when Execute calls nest, such as an immediate command
			// queued by a running one.
			_executing = outer;
		}
	}

	private void CheckEmptied()
	{
		if (QueueSize() == 0)
		{
			_emptied = true;
		}
	}

	private void RunPendingTargets()
	{
		for (int i = 0; i < _pendingTargets.Count; i++)
		{
			PendingTarget pending = _pendingTargets[i];
			List<GameObject> targets = GetTutorialObjects(pending.id);
			if (targets.Count == 0)
			{
				continue;
			}
			// Removes the entry before calling, so an action whose registration re-enters this
			// loop cannot run the same entry twice. The decrement keeps the index on the next
			// entry.
			_pendingTargets.RemoveAt(i--);
			pending.action(targets);
		}
	}
}
