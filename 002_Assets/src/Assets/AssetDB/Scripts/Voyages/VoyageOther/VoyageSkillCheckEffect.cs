/*
 * DoEffect shows an alert icon and punches its scale for one second; StopEffect hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class VoyageSkillCheckEffect : MonoBehaviour
{
    public Image alertImg;

    public void DoEffect()
    {
        alertImg.gameObject.SetActive(true);
        alertImg.GetComponent<RectTransform>().DOPunchScale(new Vector3(1.3f, 1.3f, 1), 1, 0, 0f);
    }

    public void StopEffect()
    {
        alertImg.gameObject.SetActive(false);
    }
}
