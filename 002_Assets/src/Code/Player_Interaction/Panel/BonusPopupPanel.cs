/*
 * Declares a popup panel on the PopupInner layer holding header, sub-header, close button and
 * bonus prefab references; RequireComponent makes Unity add a CanvasGroup to any object that
 * carries it.
 */
using UnityEngine;
using Code.Player.Bonus;
using UnityEngine.UI;
using Code.Player.Level;
using TMPro;




[RequireComponent(typeof(CanvasGroup))]
public class BonusPopupPanel : UIPanel
{
  public TextMeshProUGUI headerTxt;
  public TextMeshProUGUI subHeaderTxt;
  public Button closeBtn;
  public GameObject root;

  public BonusPrefab bonusPrefab;
  public Material shaderMaterial;

  Image bgImg;

  CanvasGroup canvasGrp;


  public override UIMgr.LayerNames Layer
  {
    get { return UIMgr.LayerNames.PopupInner; }
  }


  public void Set(bool activeBuff, bool newlyAcquired = false)
  {
    if (activeBuff)
    {
    }

  }

}
