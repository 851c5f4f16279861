/*
 * Holds references to a shuttle slot's buttons, image, progress meter and header and timer texts.
 * Start and Update are empty, so this script has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShuttleSlot : MonoBehaviour
{
	public Button slotBtn;
	public Button addBtn;
	
	public Image slotBtnImage;
	
	public CanvasGroup progressMeterGroup;
	public GameObject progressControl;
	
	public TextMeshProUGUI headerText;
	public TextMeshProUGUI timerText;
	
	public Image shuttleImage;
	
	void Start()
	{
	}
	
	// Update is called once per frame
	 void Update()
	{
	}
}
