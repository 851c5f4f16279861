/*
 * Holds scene references for a quest notification popup: two buttons, a character image and a
 * title.
 */
using UnityEngine;

using TMPro;

public class QuestNotificationPopup : MonoBehaviour
{
    public UnityEngine.UI.Button engageBtn;
    public UnityEngine.UI.Button closeBtn;
    public WebSprite characterImg;
    public TextMeshProUGUI missionTitleTxt;
}
