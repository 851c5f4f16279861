/*
 * Opens the privacy policy web page through Application.OpenURL.
 */
using UnityEngine;

public static class PrivacyPolicy {
	public static void GoTo() {
		Application.OpenURL("http://www.game-studio.example/privacy/");
	}
}
