/*
 * Opens and closes a mini chat from one button by firing the Animator triggers "openMiniChat" or
 * "closeMiniChat", tracking the state in isOpen.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SocialHUD : MonoBehaviour {

	public Button expandButton;

    private bool isOpen;

	private Animator ani;

	// Use this for initialization
	void Start () {
        expandButton.onClick.AddListener(OnExpandClick);
		ani = GetComponent<Animator>();
	}

    void OnExpandClick() {
        if (isOpen) {
            CloseMiniChat();
        } else {
            OpenMiniChat();
        }
        // isOpen flips only after the trigger fires, so the first click opens.
        isOpen = !isOpen;
    }

	void OpenMiniChat() {
		ani.SetTrigger("openMiniChat");
    }

    void CloseMiniChat() {
		ani.SetTrigger("closeMiniChat");
    }
}
