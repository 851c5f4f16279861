using System;
using UnityEngine;

// The root of the TNG mini game's scene: it gives itself to the launcher panel, which reports each level reached.
public class TheGame : MonoBehaviour
{
	public Camera[] cameras = new Camera[0];
	public int level = 1;

	public Action<int> OnLevelUp;

	private int _camera;

	private void Start()
	{
		for (int i = 0; i < cameras.Length; i++)
		{
			cameras[i].enabled = i == _camera;
		}
		TheGameLauncherPanel launcher = UIMgr.Instance.FindPanel<TheGameLauncherPanel>();
		if (launcher != null)
		{
			launcher.SetUpTheGame(this);
			if (cameras.Length > 1)
			{
				launcher.ShowCameraButton();
			}
		}
	}

	public void ToggleCamera()
	{
		if (cameras.Length < 2)
		{
			return;
		}
		cameras[_camera].enabled = false;
		_camera = (_camera + 1) % cameras.Length;
		cameras[_camera].enabled = true;
	}

	public void CompleteLevel()
	{
		level++;
		if (OnLevelUp != null)
		{
			OnLevelUp(level);
		}
	}
}
