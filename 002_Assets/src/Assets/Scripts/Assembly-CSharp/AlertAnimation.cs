using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Used to animate alert on Voyage Dilemma 
/// </summary>
public class AlertAnimation : MonoBehaviour
{
    ///<summary> gameObject references </summary>
    public GameObject alertGraphic;
    public GameObject alertTri;
    public Material triMaterial;
    public GameObject transform1;
    public GameObject transform2;
    public List<Image> strokes;
    public Image scanlines;
    public GameObject Text1;
    public GameObject Text2;

    /// <summary> Sequences to animate Scanlines, Alert panel scaling and position, and alert resolution change </summary>
    private Sequence scanlinesSequence;
    private Sequence moveScaleSequence;
    private Sequence resolvedSequence;

    private float alphaTo = 0.7f;
    private float DurationTo = 2;

    /// <summary> set up alert and scanlines </summary>
    public void AnimSetup()
    {
        // Reparenting under transform1 and zeroing local position and scale puts the alert back at
        // full size in the first slot. This undoes the move and half scale left by MoveScaleAlert.
        alertGraphic.transform.parent = transform1.transform;
        alertGraphic.transform.localPosition = Vector3.zero;
        alertGraphic.transform.localScale = new Vector3(1, 1, 1);

        var alphaScanlines = new Color();
        alphaScanlines = scanlines.color;
        alphaScanlines.a = 0f;
        scanlines.color = alphaScanlines;

        Text1.gameObject.SetActive(true);
        Text2.gameObject.SetActive(true);
    }

    /// <summary> animate Scanlines </summary>
    public void AminateScanlines()
    {
        alertGraphic.transform.parent = transform1.transform;
        alertGraphic.transform.localPosition = Vector3.zero;

        scanlinesSequence = DOTween.Sequence();
        // The string id lets AnimCleanup kill this sequence through DOTween.Kill even after the
        // field has been set to null.
        scanlinesSequence.SetId("scanlinesSeqID");
        // SetLoops(-1) with Yoyo keeps fading the scanlines up to alphaTo and back until the
        // sequence is killed by id.
        scanlinesSequence.Append(scanlines.DOFade(alphaTo, DurationTo)).SetLoops(-1, LoopType.Yoyo).SetSpeedBased();
    }

    /// <summary>
    /// move and scale alert to small position
    /// </summary>
    public void MoveScaleAlert()
    {
        Text1.gameObject.SetActive(false);
        Text2.gameObject.SetActive(false);

        // Only the parent changes here, not the local position, so the tween below starts from
        // wherever the alert lands under transform2.
        alertGraphic.transform.parent = transform2.transform;

        moveScaleSequence = DOTween.Sequence();
        moveScaleSequence.SetId("moveScaleSeqID");
        // Join on an empty sequence makes the move and the scale run together, both over 1 second.
        moveScaleSequence.Join(alertGraphic.transform.DOLocalMove(new Vector3(0, 0, 0), 1));
        moveScaleSequence.Join(alertGraphic.transform.DOScale(0.5f, 1));
    }

    /// <summary>
    /// animates alert color on resolution 
    /// </summary>
    public void AlertResolutionAmin()
    {

        moveScaleSequence = null;

        resolvedSequence = DOTween.Sequence();
        resolvedSequence.SetId("resolvedSeqID");
        // Green is (0, 1, about 0.09), and the current alpha is kept. The material fades over 5
        // seconds starting at 0.
        resolvedSequence.Join(triMaterial.DOColor(new Vector4(0, 255 / 255f, 23 / 255f, triMaterial.color.a), 5));
        foreach (Image stroke in strokes)
        {
            // Append queues each stroke after the previous one. With 3 strokes the material runs
            // from 0 to 5 s and the strokes run 5–10, 10–15 and 15–20 s.
            resolvedSequence.Append(stroke.DOColor(new Vector4(0, 255 / 255f, 23 / 255f, stroke.color.a), 5));
        }
    }

    /// <summary>
    /// kills all tweens
    /// </summary>
    public void AnimCleanup()
    {
        resolvedSequence = null;
        scanlinesSequence = null;
        moveScaleSequence = null;

        DOTween.ClearCachedTweens();

        // These ids must match the ones set when each sequence is built.
        DOTween.Kill("scanlinesSeqID");
        DOTween.Kill("moveScaleSeqID");
        DOTween.Kill("resolvedSeqID");

        moveScaleSequence.Complete();
    }
}
