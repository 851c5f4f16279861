using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Handles deeplink callback from android and provides the given data to the running unity process
/// </summary>
public class UnityDeeplinks : MonoBehaviour {
    private static string _DEFAULT = "Not Initialized. No Value Set";
    private static readonly System.Text.StringBuilder _deepLinkHistory = new System.Text.StringBuilder(string.Empty);

    /// <summary>
    /// Adds a string to the deeplink history, useful for troubleshooting.
    /// </summary>
    /// <param name="logs">The information being logged in the deep link history.</param>
    public static void AppendToHistory(string logs) {
        _deepLinkHistory.Append(logs);
    }


    /// <summary>
    /// Adds a formatted string of information to the deeplink history for later review (useful for QA)
    /// </summary>
    /// <param name="format">The format of the string.</param>
    /// <param name="args">Any additional parameters to the string.</param>
    public static void AppendFormatToHistory(string format, params object[] args) {
        _deepLinkHistory.AppendFormat(format, args);
    }

    public static UnityDeeplinks Instance;
    void Start() {
        AppendFormatToHistory("init {0}\r\n", Time.realtimeSinceStartup);
        // Instance stays null until this object's Start has run.
        Instance = this;
    }

    public static string GetDeepLinkHistory() {
        return _deepLinkHistory.ToString();
    }

    /// <summary>
    /// Sets the open URL value to the URL the app was opened with, if any; otherwise leaves it unchanged.
    /// </summary>
    public static void EnsureInitialUrl() {
        string url = FetchUrl();

        if (url != null) {
            AppendFormatToHistory("set : {0} {1}\r\n", url, Time.realtimeSinceStartup);
            openUrlValue = url;
        }
    }

    /// <summary>
    /// Accesses the Android Unity Activity as a Unity API to provide the opened data if deeplinked, returns null otherwise.
    /// </summary>
    private static string FetchUrl() {
        // The using blocks dispose each Java reference once the URL has been read.
        using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject curActivity = cls.GetStatic<AndroidJavaObject>("currentActivity")) {

                using (AndroidJavaObject intent = curActivity.Call<AndroidJavaObject>("getIntent")) {
                    string action = intent.Call<string>("getAction");

                    // Only a VIEW intent counts as a deeplink. Any other launch, such as from the
                    // home screen, yields null and keeps the current value.
                    if ("android.intent.action.VIEW" == action) {
                        return intent.Call<string>("getDataString");
                    }
                }
            }

            return null;
        }
    }

    public static event UnityAction<bool> OnSet;
    public static event UnityAction<string> OnDeepLink;
    public void onDeeplink(string deeplink) {
        // This is set and OnSet fires with true even when the link is null. Only OnDeepLink and
        // openUrlValue are limited to non-null links.
        wasSet = true;
        if (null == deeplink) {
            AppendFormatToHistory("set null {0}\r\n", Time.realtimeSinceStartup);
        } else {
            AppendFormatToHistory("set : {0} {1}\r\n", deeplink, Time.realtimeSinceStartup);
            openUrlValue = deeplink;

            Debug.Log("Checking OnDeepLink");
            if (null != OnDeepLink) {
                Debug.Log("Invoking OnDeepLink");
                OnDeepLink(deeplink);
            }
        }
        if (null != OnSet) {
            OnSet(true);
        }
    }

    public static string openUrlValue = _DEFAULT;
    public static bool wasSet = false;

    /// <summary>
    /// Retrieves a parameter from the open deepLink URL value.
    /// </summary>
    /// <param name="name">The name of the parameter to retrieve.</param>
    /// <returns>
    /// the parameter that matched the provided name as a string, empty string if no parameter was found, or if no url was opened (If this is always happening, try not to request the parameter so early in the app)
    /// </returns>
    public static string GetParameter(string name) {
        AppendFormatToHistory("request {0} {1}\r\n", name, Time.realtimeSinceStartup);

        // Before any link is set, this returns empty rather than parsing the placeholder text.
        if (openUrlValue == _DEFAULT)
            return string.Empty;

        var splitURL = openUrlValue.Split('?');

        // Query must have the form ?x=y, cannot process if it does not
        if (splitURL.Length != 2) {
            return string.Empty;
        }
        var query = splitURL[1];
        var queryParameterSets = query.Split('&');

        foreach (string split in queryParameterSets) {

            string[] pair = split.Split('=');

            // Names are compared case-insensitively, the first match wins, and the value comes
            // back as written, not URL-decoded. A part with no '=' is skipped, and a value holding
            // '=' is cut at it: "a=1=2" gives "1".
            if (pair[0].ToLower() == name.ToLower()) {
                if (pair.Length > 1) {
                    return pair[1];
                }
            }
        }

        return string.Empty;
    }
}
