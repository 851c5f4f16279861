/*
 * Loads the address typed into an input field in an embedded browser and checks each page load for
 * the Facebook login redirect, copying its result fields into PlayerPrefs. Parameters after '?'
 * are read as error fields, and parameters after '#' as the state, access token and expiry; when a
 * URL has both, only the '?' part is read. Values are stored as they appear in the URL, without
 * decoding.
 */
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

[RequireComponent(typeof(Browser))]
public class EmbeddedFBLoginController : MonoBehaviour {

    Browser browser;

    public InputField urlInput; //assign in inspector

    public void Start()
    {
        browser = GetComponent<Browser>();
    }

    /// <summary>
    /// The load handler is attached before Url is set, so it already sees the first page that
    /// loads.
    /// </summary>
    public void GoToURL() // called by button's onClick event
    {
        browser.onLoad += (JSONNode loadData) => {
            string url = (string)loadData["url"];

            // An index of 0 means the loaded URL begins with the login success address.
            if (url.IndexOf("https://www.facebook.com/connect/login_success.html") == 0) {

                if (url.IndexOf("?") > -1) {
                    string paramList = url.Substring(url.IndexOf("?") + 1);
                    string[] parameters = paramList.Split('&');
                    foreach (string param in parameters) {
                        // The longer error keys are checked before "error", because "error" is a
                        // prefix of all of them and would otherwise capture e.g. error_reason.
                        if (param.IndexOf("error_description") == 0) {
                            string[] keyValue = param.Split('=');
                            // keyValue[1] is the text between the first '=' and the next one, if
                            // any.
                            PlayerPrefs.SetString("fbErrorDesc", keyValue[1]);
                        } else if (param.IndexOf("error_reason") == 0) {
                            string[] keyValue = param.Split('=');
                            PlayerPrefs.SetString("fbErrorReason", keyValue[1]);
                        } else if (param.IndexOf("error_code") == 0) {
                            string[] keyValue = param.Split('=');
                            PlayerPrefs.SetString("fbErrorCode", keyValue[1]);
                        } else if (param.IndexOf("error") == 0) {
                            string[] keyValue = param.Split('=');
                            PlayerPrefs.SetString("fbError", keyValue[1]);
                        }
                    }
                } else if (url.IndexOf("#") > -1) {
                    string paramList = url.Substring(url.IndexOf("#") + 1);
                    string[] parameters = paramList.Split('&');
                    foreach (string param in parameters) {
                        if (param.IndexOf("state") == 0) {
                            string[] keyValue = param.Split('=');
                            PlayerPrefs.SetString("fbState", keyValue[1]);
                        } else if (param.IndexOf("access_token") == 0) {
                            string[] keyValue = param.Split('=');
                            PlayerPrefs.SetString("fbAccessToken", keyValue[1]);
                        } else if (param.IndexOf("expires_in") == 0) {
                            string[] keyValue = param.Split('=');
                            PlayerPrefs.SetString("fbExpires", keyValue[1]);
                        }
                    }
                }
                // Saved after parsing whenever the success address matched, even if no parameter
                // was recognised.
                PlayerPrefs.Save();
            }
        };

        browser.Url = urlInput.text;
    }

}
