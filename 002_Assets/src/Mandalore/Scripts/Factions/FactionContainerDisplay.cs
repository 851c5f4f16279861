/*
 * Switches between three stacked panels (faction, mission, event) by crossfading their
 * CanvasGroups and scaling the target container up from 0.75. Init puts the faction panel in front
 * and hides the other two. Each TransitionPanels call builds one DOTween sequence, killing a
 * running one first. The groups faded out are deactivated in their tween's OnComplete, so hidden
 * panels are no longer rendered.
 */
using DG.Tweening;
using UnityEngine;

public class FactionContainerDisplay : MonoBehaviour {
    public RectTransform _factionContainer;
    public CanvasGroup _factionFade;
    public RectTransform _missionContainer;
    public CanvasGroup _missionFade;
    public RectTransform _eventContainer;
    public CanvasGroup _eventFade;

    public float _transitionTime = 0.35f;

    private int currentPanel = 0;

    // Used to animate the Panels
    private Sequence anim;

    void Start() {
        Init();
    }

    public void Init() {
        _missionContainer.localScale = Vector2.one * 0.75f;
        _eventContainer.localScale = Vector2.one * 0.75f;

        _factionFade.alpha = 1;
        _missionFade.alpha = 0;
        _eventFade.alpha = 0;

        _missionFade.gameObject.SetActive(false);
        _eventFade.gameObject.SetActive(false);
    }

    /// <summary>
    /// _id picks the target: 0 for faction, 1 for mission, 2 for event; any other value builds no
    /// animation. With _goInstant every tween gets a duration of 0.
    /// </summary>
    public void TransitionPanels(int _id = 0, bool _goInstant = false) {
        // Only a playing sequence is killed, but the reference is dropped either way.
        if (anim != null && anim.IsPlaying())
            anim.Kill();
        anim = null;

        float speed = _transitionTime;
        if (_goInstant)
            speed = 0;

        switch (_id) {
            case 0:
                // Reactivated before fading in, because an earlier transition's OnComplete may
                // have deactivated it.
                _factionFade.gameObject.SetActive(true);
                _factionContainer.localScale = Vector2.one * 0.75f;

                anim = DOTween.Sequence();
                // Append starts the scale tween and each Join runs alongside it, so all four
                // tweens share one duration.
                anim.Append(_factionContainer.DOScale(1, speed))
                    .Join(_factionFade.DOFade(1, speed))
                    .Join(_missionFade.DOFade(0, speed).OnComplete(() => {
                            _missionFade.gameObject.SetActive(false);
                    }))
                    .Join(_eventFade.DOFade(0, speed).OnComplete(() => {
                            _eventFade.gameObject.SetActive(false);
                    }));
                break;
            case 1:
                _missionContainer.gameObject.SetActive(true);
                _missionContainer.localScale = Vector2.one * 0.75f;

                anim = DOTween.Sequence();
                anim.Append(_missionContainer.DOScale(1, speed))
                    .Join(_factionFade.DOFade(0, speed).OnComplete(() => {
                        _factionFade.gameObject.SetActive(false);
                    }))
                    .Join(_missionFade.DOFade(1, speed))
                    .Join(_eventFade.DOFade(0, speed).OnComplete(() => {
                            _eventFade.gameObject.SetActive(false);
                    }));
                break;
            case 2:
                _eventContainer.gameObject.SetActive(true);
                _eventContainer.localScale = Vector2.one * 0.75f;

                anim = DOTween.Sequence();
                anim.Append(_eventContainer.DOScale(1, speed))
                    .Join(_factionFade.DOFade(0, speed).OnComplete(() => {
                        _factionFade.gameObject.SetActive(false);
                    }))
                    .Join(_eventFade.DOFade(1, speed))
                    .Join(_missionFade.DOFade(0, speed).OnComplete(() => {
                        _missionFade.gameObject.SetActive(false);
                    }));
                break;
        }
    }
}
