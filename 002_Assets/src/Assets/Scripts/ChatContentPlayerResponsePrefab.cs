using TalreRia;
using TMPro;
using UnityEngine;

// one of the player's own chat messages
public class ChatContentPlayerResponsePrefab : MonoBehaviour
{
	public TextMeshProUGUI messageTxt;
	public TextMeshProUGUI timeTxt;

	public void Set(ChatMsg chat)
	{
		messageTxt.text = chat.message;
		timeTxt.text = chat.TimeReceivedStr();
	}
}
