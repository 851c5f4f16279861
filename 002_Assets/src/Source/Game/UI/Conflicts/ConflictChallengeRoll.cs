/*
 * Plays an animated roll that settles on a preset result. Show stores the range, result, slider
 * and callback, and shows the first tick. Update then counts down per frame, and each tick picks a
 * value, moves the arrow marker in proportion within the range and plays a tick sound. After the
 * last tick, which always shows actualValue, a DOTween sequence moves, shrinks and fades the final
 * value. The slider then animates by sliderValueToAdd and the callback runs. Skip jumps straight
 * to the end state.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ConflictChallengeRoll : MonoBehaviour {
    public delegate void CompletionHandler();

    public CanvasGroup group;
    public GameObject arrows;
    public float minArrowY;
    public float maxArrowY;
    public TextMeshProUGUI topRangeText;
    public TextMeshProUGUI bottomRangeText;
    public CanvasGroup finalValueGroup;
    public Transform finalValueTargetPosition;
    public float finalValueDelayDuration;
    public float finalValueDisappearDuration;
    public TextMeshProUGUI value;
    public float blipTime = 0.2f;
    public int numberOfBlips = 10;
    public float endDelayTime = 1f;
    public AudioClip rollTickSound;

    [Header("Roll Particles")]
    public ParticleSystem rollingParticle;
    public ParticleSystem resultParticle;
    private bool rollParticle;

    private int minValue;
    private int maxValue;
    private int actualValue;
    private float startingArrowY;
    private int blipIndex;
    private float nextBlipTime;
    private float previousBlip;
    private AnimatedSlider slider;
    private float sliderValueToAdd;
    private Vector3 finalValueStartPosition;
    private Vector3 finalValueStartScale;
    private Sequence finalValueSequence;
    private CompletionHandler onComplete;

    private void Start() {
        startingArrowY = arrows.transform.localPosition.y;
        // An index above numberOfBlips means idle, so Update does nothing until Show resets it to
        // 0.
        blipIndex = numberOfBlips + 1;
        finalValueStartPosition = finalValueGroup.transform.localPosition;
        finalValueStartScale = finalValueGroup.transform.localScale;

    }

    private void Update() {
        if (blipIndex > numberOfBlips) {
            return;
        }
        nextBlipTime -= Time.deltaTime;
        if (nextBlipTime <= 0f) {
            blipIndex++;
            if (blipIndex > numberOfBlips) {
                ShowFinalValue();
            }
            else {
                ShowNextBlip();
                // With numberOfBlips 10, ticks 1 to 9 wait blipTime. Tick 10 shows actualValue and
                // waits endDelayTime, and index 11 then starts ShowFinalValue.
                if (blipIndex < numberOfBlips) {
                    nextBlipTime = blipTime;
                }
                else {
                    nextBlipTime = endDelayTime;
                }
            }
        }
    }

    public void Show(int minValue, int maxValue, int actualValue, AnimatedSlider slider, float sliderValueToAdd, CompletionHandler callback) {
        this.minValue = minValue;
        this.maxValue = maxValue;
        this.actualValue = actualValue;
        this.slider = slider;
        this.sliderValueToAdd = sliderValueToAdd;
        this.onComplete = callback;
        finalValueGroup.transform.localPosition = finalValueStartPosition;
        finalValueGroup.transform.localScale = finalValueStartScale;
        finalValueGroup.alpha = 1f;
        blipIndex = 0;
        group.alpha = 1f;
        group.blocksRaycasts = group.interactable = false;
        bottomRangeText.text = minValue.ToString();
        topRangeText.text = maxValue.ToString();
        ShowNextBlip();
    }

    public void Skip() {
        // Pushing the index past the end stops Update from ticking. Killing the sequence keeps
        // OnFinalValueSequenceComplete from calling onComplete a second time.
        blipIndex = numberOfBlips + 1;
        if (finalValueSequence != null) {
            finalValueSequence.Kill();
            finalValueSequence = null;
        }
        slider.SkipAnimation();
        // Applies the same target as the animated path, but immediately.
        slider.SetValue(slider.value + sliderValueToAdd);
        group.SetVisible(false);
        onComplete();

        StartCoroutine(StopRollingParticle());
    }

    private void ShowNextBlip() {
        if (!rollParticle)
        {
            rollParticle = true;
            if (rollingParticle != null)
            {
                rollingParticle.Play();
            }
        }
        float nextBlip = previousBlip;
        // Random values appear only before the last tick and only when the range has more than one
        // value; otherwise actualValue is shown.
        if (blipIndex < numberOfBlips && minValue != maxValue) {
            // Up to five draws try to avoid repeating the previous value. The integer Range
            // overload excludes its upper bound, hence maxValue + 1.
            for (int i = 0; i < 5 && nextBlip == previousBlip; ++i) {
                nextBlip = UnityEngine.Random.Range(minValue, maxValue + 1);
            }
        }
        else {
            nextBlip = actualValue;
        }
        previousBlip = nextBlip;
        float offset;
        if (minValue != maxValue) {
            // nextBlip is a float, so the division is fractional: min 2, max 12 and blip 7 give
            // 0.5, which puts the arrow midway between minArrowY and maxArrowY above its starting
            // Y.
            offset = (nextBlip - minValue) / (maxValue - minValue);
        }
        else {
            // A single-value range centres the arrow and avoids dividing by zero.
            offset = 0.5f;
        }
        arrows.transform.localPosition = new Vector3(arrows.transform.localPosition.x, startingArrowY + minArrowY + (maxArrowY - minArrowY) * offset, arrows.transform.localPosition.z);
        value.text = ((int)nextBlip).ToString();

        UISoundMgr.PlayClip(rollTickSound);
    }

    private void ShowFinalValue() {
        finalValueSequence = DOTween.Sequence();
        finalValueSequence.AppendInterval(finalValueDelayDuration);

        // Rolling particles stop at 30% of the delay, and result particles start at 20% of it.
        StartCoroutine(StopRollingParticle(finalValueDelayDuration * 0.3f));
        StartCoroutine(PlayResultParticle(finalValueDelayDuration * 0.2f));
        

        finalValueSequence.Append(finalValueGroup.transform.DOMoveY(finalValueTargetPosition.position.y, finalValueDisappearDuration));
        finalValueSequence.Join(finalValueGroup.transform.DOScale(Vector3.zero, finalValueDisappearDuration));
        // The fade starts halfway through the move and shrink and lasts half as long, so all three
        // end together.
        finalValueSequence.Insert(finalValueDelayDuration + (finalValueDisappearDuration / 2f), finalValueGroup.DOFade(0f, finalValueDisappearDuration / 2f));
        finalValueSequence.OnComplete(() => {
            OnFinalValueSequenceComplete();
        });
    }
    public System.Collections.IEnumerator StopRollingParticle(float delay = 0f)
    {
        yield return (new WaitForSeconds(delay));
        // The flag makes Stop run once and lets the next roll's first tick restart the particles.
        if (rollParticle && rollingParticle != null)
        {
            rollingParticle.Stop();
            rollParticle = false;
        }
    }

    public System.Collections.IEnumerator PlayResultParticle(float delay = 0f)
    {
        yield return (new WaitForSeconds(delay));

        if (resultParticle != null)
        {
            resultParticle.Play();
        }
    }

    private void OnFinalValueSequenceComplete() {
        // Cleared so a later Skip does not kill a sequence that has already finished.
        finalValueSequence = null;

        group.SetVisible(false);
        // onComplete runs only once the slider animation ends.
        slider.AnimateToValue(slider.value + sliderValueToAdd, () => onComplete(), null);
    }
}
