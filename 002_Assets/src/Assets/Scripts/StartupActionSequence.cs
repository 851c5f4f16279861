/*
 * Runs added actions in order. Each action gets a callback that starts the next one, so an action
 * that never calls it halts the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StartupActionSequence {
  private readonly List<Action<Action>> _actions = new List<Action<Action>>();

  public void Add(Action<Action> action) {
    _actions.Add(action);
  }

  public void Play() {
    PlayAction(0);
  }

  private void PlayAction(int index) {
    if (index < _actions.Count) {
      var action = _actions[index];
      action(() => PlayAction(index + 1));
    }
  }
}
