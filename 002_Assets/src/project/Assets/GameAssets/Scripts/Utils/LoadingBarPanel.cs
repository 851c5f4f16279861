/*
 * Shows a fading loading bar for a static list of named tasks that any code can start, update and
 * end through static methods. The newest task still in the list supplies the text and progress.
 * The panel fades in when the first task arrives and fades out when none remain, unless header
 * text is set. Because the list is static, tasks can be registered before the panel exists; the
 * screen is updated only once Awake has set the instance. Asset bundle download errors appear on a
 * separate error line.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using DG.Tweening;

public class LoadingBarPanel : MonoBehaviour
{
    public CanvasGroup panelGroup;
    public TextMeshProUGUI displayText;
    public TextMeshProUGUI errorText;
    public Slider progressSlider;
    public CanvasGroup progressGroup;
    public TextMeshProUGUI headerText;
    public UIPulse fillPulse;

    /// <summary>
    /// Whether the panel has faded in; stops the fade-in from restarting on every update and gates
    /// the fade-out.
    /// </summary>
    private bool displayed;
        
    class LoadingTask
    {
        public string id;
        public string displayText;
        public bool showProgress;
        public float progress;
    }

    private static LoadingBarPanel instance = null;
        
    /// <summary>
    /// Shared by all instances and kept across instance lifetimes.
    /// </summary>
    private static List<LoadingTask> tasks = new List<LoadingTask>();

    public static void SetHeader(string str)
    {
        instance.headerText.text = str;
        instance.UpdateDisplay();
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        AssetBundleManager.instance.OnDownloadError += SetErrorText;
        errorText.text = string.Empty;
    }

    private void OnDestroy()
    {
        // Unsubscribes only while an AssetBundleManager still exists.
        if (AssetBundleManager.exists)
        {
            AssetBundleManager.instance.OnDownloadError -= SetErrorText;
        }
    }

    /// <summary>
    /// Ids are not checked, so a repeated id adds a second task; FindTask then returns the earlier
    /// one, and EndTask removes that one first. The display text is the localized value of key, or
    /// key itself when there is no translation or localization is turned off.
    /// </summary>
    public static void StartTask(string id, string key, bool showProgress = true, bool enforceLocalization = true)
    {
        var task = new LoadingTask();
        task.id = id;
        if (enforceLocalization)
        {
            if (!LanguageManager.instance.TryGetValue(key, out task.displayText))
            {
                task.displayText = key; // fall back to the raw key requested
            }
        }
        else
        {
            task.displayText = key;
        }
        task.showProgress = showProgress;
        task.progress = 0f;
        tasks.Add(task);
        if (instance != null)
        {
            instance.UpdateDisplay();
        }
    }

    public static bool HasTask(string id)
    {
        return FindTask(id) != null;
    }

    private static LoadingTask FindTask(string id)
    {
        return tasks.Find((obj) => { return obj.id == id; });
    }

    public static void EndTask(string id)
    {
        var task = FindTask(id);
        if (task != null)
        {
            tasks.Remove(task);
            if (instance != null)
            {
                instance.UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// Unknown ids are ignored.
    /// </summary>
    public static void SetTaskProgress(string id, float r)
    {
        var task = FindTask(id);
        if (task != null)
        {
            task.progress = r;
            if (instance != null)
            {
                instance.UpdateDisplay();
            }
        }
    }

    public static void SetTaskDisplay(string id, string key, bool isLocalized = true)
    {
        var task = FindTask(id);
        if (task != null)
        {
            if (isLocalized)
            {
                if (!LanguageManager.instance.TryGetValue(key, out task.displayText))
                {
                    task.displayText = key;
                }
            }
            else
            {
                task.displayText = key;
            }
            if (instance != null)
            {
                instance.UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// Joins the two parts with a space; nothing but Start clears this text.
    /// </summary>
    private void SetErrorText( string arg0, string error )
    {
        errorText.text = arg0 + " " + error;
    }
    
    private void UpdateDisplay()
    {
        if (tasks.Count > 0)
        {
            if (!displayed)
            {
                panelGroup.DOFade(1f, 0.3f).SetDelay(0.1f).OnComplete(() => {
                    panelGroup.SetVisible(true);
                });
                displayed = true;
            }

            // The task added last wins, so nested tasks show the innermost one until it ends.
            var task = tasks[tasks.Count - 1];
            displayText.text = task.displayText;
            progressGroup.alpha = task.showProgress ? 1 : 0;
            progressSlider.value = task.progress;

            if (task.showProgress&&fillPulse!=null)
            {
                fillPulse.StartPulse();
            }
        }
        else if (displayed)
        {
            // force the loading bar to stay up if the header text is set.
            if (string.IsNullOrEmpty(headerText.text))
            {
                displayed = false;
                // Stops a fade-in that may still be running without completing it, so it cannot
                // make the panel visible after this fade-out.
                panelGroup.DOKill(false);
                panelGroup.DOFade(0f, 0.3f).OnComplete(() => {
                    panelGroup.SetVisible(false);
                });

                if (fillPulse != null)
                {
                    fillPulse.StopPulse();
                }
            }
        }
    }
}
