/*
 * Loads the login scene additively but holds back its activation while checking for a server
 * launch message, trying a platform-specific one first when a platform is reported. If a message
 * is found it is shown as an error, and the scene activates only when that error is dismissed;
 * otherwise it activates at once. When loading finishes this object destroys itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Async scene loading
/// </summary>
public class LoadLoginScene : MonoBehaviour
{
	AsyncOperation mAsyncOperation;

	public string levelName = "Login";

	void Start()
	{
		StartCoroutine(StartLoadAsync());
	}
	
	IEnumerator StartLoadAsync()
	{
		mAsyncOperation = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
		// Unity keeps the loaded scene inactive, and the operation unfinished, until this is set
		// back to true.
		mAsyncOperation.allowSceneActivation = false;
		TalreRia.ServerLaunchMessageStatus serverLaunchStatus = new TalreRia.ServerLaunchMessageStatus();
		// The general message request starts now and runs beside the platform request; it is
		// awaited only if the platform request gives no message.
		Coroutine serverCoroutine = StartCoroutine(serverLaunchStatus.RequestMessageDataAsCoroutine());
		TalreRia.ServerLaunchMessage message = null;

		string platform = TalreRia.ServerLaunchMessageStatus.GetMessagePlatform();

		if (platform != null)
		{
			TalreRia.ServerLaunchMessageStatus platformLaunchStatus = new TalreRia.ServerLaunchMessageStatus();
			yield return StartCoroutine(platformLaunchStatus.RequestMessageDataAsCoroutine(platform));
			message = platformLaunchStatus.GetMessage();
		}
		if (message == null)
		{
			yield return serverCoroutine;
			message = serverLaunchStatus.GetMessage();
		}
		if(message != null)
		{
			ErrorPanel.DoStandardError(message.title, message.text, () => {
				mAsyncOperation.allowSceneActivation = true;
			});
		}
		else
		{
			mAsyncOperation.allowSceneActivation = true;
		}
		
		// Waits until the scene has loaded and activated, which in the error case is after the
		// user dismisses the error.
		yield return mAsyncOperation;
		Destroy(gameObject);

	}
}
