/*
 * Holds the title and description labels that VipBenefitsItemLg fills per heading.
 */
using UnityEngine;
using TMPro;

public class VipBenefitsItemSm : MonoBehaviour
{
	public TextMeshProUGUI benefitsTitleTxt;
	public TextMeshProUGUI benefitsDescTxt;

	public void Set()
	{

	}
}
