/*
 * Shows queued toast notifications one at a time, each with a title, an icon and an optional click
 * action. Builder gathers one entry, and Show loads the panel and enqueues the entry, which opens
 * the panel. Entering dequeues the first entry and runs a fade-in, hold and fade-out sequence.
 * When that sequence ends, or when the toast is clicked, the next entry starts, or the panel
 * closes if the queue is empty.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationPopupPanel : UIPanel {
	public override UIMgr.LayerNames Layer {
		get {
			return UIMgr.LayerNames.PopupInner;
		}
	}

    public TextMeshProUGUI titleTxt;
    public WebSprite icon;
    public Button button;
    public CanvasGroup canvas;

    private Action _onClick;
    private Sequence _tween;
    /// <summary>
    /// First-in, first-out; entries are removed from index 0.
    /// </summary>
    private readonly List<NotificationInfo> _queue = new List<NotificationInfo>();

    private void Start() {
        button.onClick.AddListener(OnClick);
    }

    protected override void OnEnter() {
        base.OnEnter();

        // Relies on EnqueueInternal adding the entry before it calls Open.
        OpenNextNotification();
    }

    protected override void OnExit() {
        base.OnExit();

        CancelTween();

        _onClick = null;
        titleTxt.text = null;
        icon.ImageRef = null;
    }

    private void OnTweenComplete() {
        _tween = null;
        if (_queue.Count == 0) {
            Close();
        } else {
            OpenNextNotification();
        }
    }

    /// <summary>
    /// Requires a non-empty queue; callers check Count or have just added an entry.
    /// </summary>
    private void OpenNextNotification() {
        NotificationInfo info = _queue[0];
        _queue.RemoveAt(0);

        _onClick = info.onClick;
        titleTxt.text = info.title;
        icon.ImageRef = info.icon;
        // Alpha starts at zero so the sequence fades in from invisible.
        canvas.alpha = 0;

        // Each toast lasts 5 seconds: a 1 s fade in, a 3 s hold and a 1 s fade out.
        _tween = DOTween.Sequence();
        _tween.Append(canvas.DOFade(1, 1).SetEase(Ease.InSine));
        _tween.AppendInterval(3);
        _tween.Append(canvas.DOFade(0, 1).SetEase(Ease.OutSine));
        _tween.AppendCallback(OnTweenComplete);
    }

    private void CancelTween() {
        if (_tween != null) {
            _tween.Kill();
            _tween = null;
        }
    }

    /// <summary>
    /// Killing the tween first stops its completion callback from advancing a second time; the
    /// click then moves straight to the next entry.
    /// </summary>
    private void OnClick() {
        CancelTween();

        if (_onClick != null) {
            _onClick();
        }

        OnTweenComplete();
    }

    private class NotificationInfo {
        public Action onClick;
        public ImageRef icon;
        public string title;
    }

    public static Builder Build() {
        return new Builder();
    }

    private void EnqueueInternal(NotificationInfo info) {
        // The entry is queued before Open so OnEnter has something to dequeue.
        _queue.Add(info);
        Open();
    }

    public class Builder {

        private readonly NotificationInfo _info = new NotificationInfo();

        public Builder Title(string title) {
            _info.title = title;
            return this;
        }

        public Builder OnClick(Action onClick) {
            _info.onClick = onClick;
            return this;
        }

        public Builder Icon(ImageRef icon) {
            _info.icon = icon;
            return this;
        }

        public void Show() {
            // If the panel cannot be navigated to, the entry is dropped with only a logged error.
            if (!UIMgr.Instance.CanGotoPanel<NotificationPopupPanel>()) {
                Debug.LogError("trying to show notification popup when it is not loaded");
            } else {
                UIMgr.Instance.LoadPanel(typeof(NotificationPopupPanel)).Then(
                    uiPanel => {
                        NotificationPopupPanel panel = (NotificationPopupPanel)uiPanel;
                        panel.EnqueueInternal(_info);
                    }
                );
            }
        }
    }
}
