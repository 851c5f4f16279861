/*
 * Holds the image, subheader and button of a cadet message card and, in Start, routes button
 * clicks to OpenCadetChallenge.
 */
using UnityEngine;
using UnityEngine.UI;
using DisruptorUnity3d;

public class MotdCadetPrefab : MonoBehaviour
{
    public WebSprite mainImage;
    public TMPro.TextMeshProUGUI subHeaderText;
    public Button goToButton;

    void Start()
    {
        goToButton.onClick.AddListener(OpenCadetChallenge);
    }

    // Update is called once per frame
    private void Update()
    {

    }

    void OpenCadetChallenge()
    {
    }
}
