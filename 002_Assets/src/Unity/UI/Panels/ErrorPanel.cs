using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalreRia;
using TalreRia.Net;
using MiniJSON;
using System.Text;
using Debug = UnityEngine.Debug;
#if UNITY_5
using UnityEngine.CrashLog;
#endif

#if !UNITY_WEBGL
using System.Reflection.Emit;
#endif
using TMPro;

public class ErrorPanel : UIPanel
{
    private const string VERSION_ERROR_FORCE_UPDATE = "VERSION_ERROR_FORCE_UPDATE";

    public TextMeshProUGUI ErrorLabel;
    public TextMeshProUGUI Title;
    public Button ExitButton;
    public Button CloseButton;

    Action _onConfirm;
    Action _onCancel;
    string _errorText;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Error; }
    }
    public string ErrorText
    {
        get { return _errorText; }
    }

    void Start()
    {
        ExitButton.onClick.AddListener(() =>
        {
            Close();
            if (_onConfirm != null)
            {
                _onConfirm();
            }
        });

        CloseButton.onClick.AddListener(() =>
        {
            Close();
            if (_onCancel != null)
            {
                _onCancel();
            }
            else if (_onConfirm != null)
            {
                _onConfirm();
            }
        });
    }

    public static void DoStandardErrorUnlockUI(NetMsg.Response response)
    {
        DoStandardErrorUnlockUI(response, null);
    }

    public static void DoStandardErrorUnlockUI(NetMsg.Response response, Action onConfirm)
    {
        UIMgr.Instance.IsUILocked = false;
        DoStandardError(response, onConfirm);
    }

    public static void ExtractErrorFromResponse(NetMsg.Response response, out string title, out string text)
    {
        HttpStatusCode statusCode = HttpStatusCode.ServiceUnavailable;
        if (response != null)
        {
            statusCode = response.rawRequest.GetStatusCode();
        }

        HttpStatus status = statusCode.GetStatus();
        text = string.Empty;
        bool isGameClientErrorCode = true;

        switch (statusCode)
        {
            case HttpStatusCode.Unauthorized:
                title = LanguageManager.Get("Error401");
                text = LanguageManager.Get("Error401Text");
                break;
            case HttpStatusCode.Forbidden:
                PlayerBanStatus banStatus = PlayerBanStatus.GetBanStatusFromResponse(response.rawRequest);
                if (banStatus != null)
                {
                    ExtractErrorFromPlayerBanStatus(banStatus, out title, out text);
                }
                else
                {
                    title = LanguageManager.Get("Error403");
                    text = LanguageManager.Get("Error403Text");
                }
                break;
            case HttpStatusCode.NotFound:
                title = LanguageManager.Get("Error404");
                text = LanguageManager.Get("Error404Text");
                break;
            case HttpStatusCode.BadRequest:
                title = LanguageManager.Get("Error400");
                text = LanguageManager.Get("Error400Text");
                break;
            case HttpStatusCode.UpgradeRequired:
                title = LanguageManager.Get("Error426");
                text = LanguageManager.Get("Error426Text");
                break;
            case HttpStatusCode.RequestTimeout:
                title = LanguageManager.Get("Error408");
                text = LanguageManager.Get("Error408Text");
                break;
            case HttpStatusCode.ServiceUnavailable:
                title = LanguageManager.Get("Error503");
                text = LanguageManager.Get("Error503Text");
                // fall into generic error message
                isGameClientErrorCode = false;
                break;
            default:
                isGameClientErrorCode = false; // we'll handle different status codes
                switch (status)
                {
                    case HttpStatus.ClientError:
                        title = LanguageManager.Get("ErrorClient");
                        text = LanguageManager.Get("ErrorClientText");
                        break;
                    case HttpStatus.ServerError:
                        title = LanguageManager.Get("ErrorServer");
                        text = LanguageManager.Get("ErrorServerText");
                        break;
                    default:
                        title = LanguageManager.Get("Error");
                        text = LanguageManager.Get("ErrorText");
                        break;
                }
                break;
        }

        // check if we're in production, and have system status message available
        SystemStatusMessage message = null;
        if (Config.GetString("env") == "production" && !isGameClientErrorCode)
        {
            string lang = "en";
            if (Account.Instance.lang != null)
            {
                lang = Account.Instance.lang;
            }
            else
            {
                lang = LanguageManager.ISOCodeFromSystemLanguage(Application.systemLanguage).ToString().ToLower();
            }
            message = SystemStatus.Instance.GetSystemStatus(lang);
        }
        if (message != null)
        {
            title = message.title;
            text = message.message;
        }
        else if (response != null && !String.IsNullOrEmpty(response.rawRequest.text))
        {
            IDictionary dict = null;
            try
            {
                dict = Json.Deserialize(response.rawRequest.text) as IDictionary;
            }
            catch (Exception e)
            {
                Debug.LogError("Error parsing error response: " + e.Message);
            }
            object system;
            if (dict != null)
            {
                // use the nested system dictionary when present
                system = dict["system"] as IDictionary;

                IDictionary messageContainer = (IDictionary)system ?? dict;
                system = messageContainer["message"];
            }
            else
            {
                string responseText = response.rawRequest.text;
                if (responseText.Length > 1000)
                {
                    responseText = responseText.Substring(0, 1000);
                }
                system = responseText;
            }
            if (system != null)
            {
                text += string.Format("\n- {0}", system.ToString());
            }
            else if (dict["error"] != null)
            {
                try
                {
                    var errorMessage = TalreRia.ErrorHandlingUtil.ParseResponseErrors(response, "error");
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        text = errorMessage;
                    }
                }
                catch { }
            }
        }
    }

    public static void ExtractErrorFromPlayerBanStatus(PlayerBanStatus banStatus, out string title, out string text)
    {
        title = LanguageManager.Get("ErrorBanned");
        text = LanguageManager.Get("ErrorBannedText");
        if (banStatus.hasReason)
        {
            text += "\n" + LanguageManager.Get("ErrorBannedReason", banStatus.banReason);
        }
        if (banStatus.hasEndTime)
        {
            text += "\n" + LanguageManager.Get("ErrorBannedBanEndsIn", banStatus.banEndsIn.FormatSecondsFromNow());
        }
        else
        {
            text += "\n" + LanguageManager.Get("ErrorBannedBanNoEnd");
        }
    }

    public static void DoStandardError(NetMsg.Response response)
    {
        DoStandardError(response, null, null);
    }

    public static void DoStandardError(NetMsg.Response response, Action onConfirm, Action onCancel = null)
    {
        string title, text;
        ExtractErrorFromResponse(response, out title, out text);

        int updateIndex = text.IndexOf(VERSION_ERROR_FORCE_UPDATE);
        if (updateIndex != -1)
        {
            DoStandardError("Update Needed",
                string.Format("The game requires version {0} to run. Please update.", text.Substring(updateIndex + VERSION_ERROR_FORCE_UPDATE.Length)),
                () =>
                {
                    OpenStorePageForUpdate();
                    if (onConfirm != null)
                    {
                        onConfirm();
                    }
                },
                onCancel
            );
        }
        else
        {
            DoStandardError(title, text, onConfirm, onCancel);
        }
    }

    public static void OpenStorePageForUpdate()
    {
        Application.OpenURL("market://details?id=com.jalvolio.StarTrekTimelines");
    }

    public static void DoStandardError(string title, string explanation, Action onConfirm = null, Action onCancel = null)
    {
        var errorPanel = FindObjectOfType<ErrorPanel>();
        if (errorPanel == null)
        {
            GameObject panelObject = Instantiate(Resources.Load<GameObject>("UI/ErrorPanel"));
            errorPanel = panelObject.GetComponent<ErrorPanel>();
        }

        if (explanation.Length < 350)
        {
            errorPanel.ErrorLabel.text = explanation;
        }
        else
        {
            errorPanel.ErrorLabel.text = LanguageManager.Get("StandardErrorLabel");
        }
        errorPanel._errorText = explanation;
        errorPanel.Title.text = title;
        errorPanel._onConfirm = onConfirm;
        errorPanel._onCancel = onCancel;

        UIMgr.Instance.GotoPanel(typeof(ErrorPanel));
    }
}
