/*
 * Shows the end-of-match screen. Each ResultText gets its victory or defeat string. The ship
 * selector and mana bar fade out over 0.25 seconds while the results canvas fades in from 0 to 1
 * over 0.6 seconds using DOTween.
 */
using System;
using DG.Tweening;
using DisruptorUnity3d;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Royale
{
    public class ResultsUI : MonoBehaviour
    {
        [Header("Canvas Groups")]
        public GameObject containerObject;
        public CanvasGroup resultsCanvas;
        [Space]
        public CanvasGroup shipSelector;
        public CanvasGroup manaBar;

        [Header("Header")]
        public ResultText windowHeaderText;

        [Header("VS Block")]
        public ResultText resultText;
        public ResultText pointsText;

        [Header("Ferengi")]
        public ResultText voiceBubble;

        /// <summary>
        /// A ResultText whose label is unassigned is skipped, so optional texts can be left empty
        /// in the inspector.
        /// </summary>
        public void SetVictory(bool isVictory)
        {
            if (windowHeaderText.text != null)
            {
                windowHeaderText.SetResultString(isVictory);
            }

            if (resultText.text != null)
            {
                resultText.SetResultString(isVictory);
            }

            if (pointsText.text != null)
            {
                pointsText.SetResultString(isVictory);
            }

            if (voiceBubble.text != null)
            {
                voiceBubble.SetResultString(isVictory);
            }

            // Alpha is reset before the container is activated, so the results do not appear at
            // full opacity before the fade starts.
            resultsCanvas.alpha = 0f;
            containerObject.SetActive(true);
            shipSelector.DOFade(0f, 0.25f);
            manaBar.DOFade(0f, 0.25f);

            resultsCanvas.DOFade(1f, 0.6f);
        }

        [Serializable]
        public class ResultText
        {
            public TextMeshProUGUI text;

            [Space]
            [TextArea]
            public string victoryText;

            [TextArea]
            public string defeatText;

            public void SetResultString(bool isVictory)
            {
                text.text = isVictory ? victoryText : defeatText;
            }
        }
    }
}
