/*
 * Each frame, forwards an Escape key release to UIMgr.Instance.OnEscapeKeyPressed.
 */
using UnityEngine;

public class AndroidBackButton : SingletonMonoBehaviour<AndroidBackButton, CreateOnRequest> {
  void Update () {
    if (Input.GetKeyUp(KeyCode.Escape)) {
      UIMgr.Instance.OnEscapeKeyPressed();
    }
  }
}
