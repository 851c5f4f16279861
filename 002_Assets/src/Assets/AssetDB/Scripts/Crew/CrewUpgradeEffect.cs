/*
 * Plays a floating label for a crew upgrade: Create clones a prototype, parents it under a root
 * with new text, and returns a sequence that fades it in as particles start, then fades it out
 * while it rises.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class CrewUpgradeEffect : MonoBehaviour
{
    public RectTransform effect;
    public TextMeshProUGUI effectText;
    public CanvasGroup effectGroup;
    public ParticleSystem particles;
    public ParticleSystem subEmitter;

    void Start()
    {
        particles.Stop();
        subEmitter.Stop();
    }

    public void Set(RectTransform root, string effectText)
    {
        // The parameter hides the field of the same name, hence this.
        this.effectText.text = effectText;
        transform.SetParent(root);
        transform.Reset();
    }

    public Sequence AnimateFloat()
    {
        var seq = DOTween.Sequence();
        seq.Append(effectGroup.DOFade(1, 0.2f)
            .SetEase(Ease.OutSine)
            .OnStart(() =>
            {
                particles.Play();
                subEmitter.Play();
            }));
        // Taken once here, so the rise is 1.5 world units above where the text sits now.
        var endPos = effectText.rectTransform.position + new Vector3(0, 1.5f, 0);
        seq.Append(effectGroup.DOFade(0, 1.5f).SetEase(Ease.OutSine));
        seq.Join(effectText.rectTransform.DOMove(endPos, 1.5f).SetEase(Ease.OutSine));

        return seq;
    }

    private void Cleanup()
    {
        this.transform.SetParent(null);
        GameObject.Destroy(this.gameObject);
    }

    public static Sequence Create(CrewUpgradeEffect prototype, RectTransform root, string text)
    {
        var inst = GameObject.Instantiate(prototype);
        inst.Set(root, text);
        return inst.AnimateFloat();
    }
}
