/*
 * Exposes the Dabo wheel panel's spin, expedite and close buttons and summarizes its reward tiles.
 * keyvals_allRewards builds on itemDisplay_allRewards, turning each tile into its image texture
 * name paired with a flag that marks crew portraits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NorreTra;

namespace TrilleonAutomation
{
    public class DaboWheelPanelTestObject : MonoBehaviour
    {
        public static DaboWheelPanelTestObject steps
        {
            get
            {
                DaboWheelPanelTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<DaboWheelPanelTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<DaboWheelPanelTestObject>();
                }

                return behaviorObj;
            }
        }

        public static DaboWheelPanel primary
        {
            get { return UIMgr.Instance.FindPanel<DaboWheelPanel>(); }
        }

        public static Button button_spin
        {
            get { return primary.spinBtn.button; }
        }

        public static Button button_spinExpedite
        {
            get { return primary.expediteAnimationBtn; }
        }

        public static Button button_close
        {
            get { return primary.closeBtn; }
        }

        /// <summary>
        /// Gathers "item_display_other(Clone)" objects first and appends
        /// "item_display_jackpot(Clone)", so jackpot tiles come last.
        /// </summary>
        public static List<ItemDisplay> itemDisplay_allRewards
        {
            get
            {
                List<GameObject> others = Q.driver.FindAllIn(primary, By.Name, "item_display_other(Clone)", true);
                others.AddRange(Q.driver.FindAllIn(primary, By.Name, "item_display_jackpot(Clone)", true));
                return others.ToComponenentList<ItemDisplay>();
            }
        }

        /// <summary>
        /// Skips tiles whose imgReward has no Image, so the result can be shorter than
        /// itemDisplay_allRewards. A texture name starting with "cm_" is flagged true and loses
        /// every "_icon", so "cm_abc_icon" becomes "cm_abc"; any other name passes through
        /// unchanged with false.
        /// </summary>
        public static List<KeyValuePair<string, bool>> keyvals_allRewards
        {
            get
            {
                List<ItemDisplay> rewards = itemDisplay_allRewards;
                List<KeyValuePair<string, bool>> retVal = new List<KeyValuePair<string, bool>>();
                for (int i = 0; i < rewards.Count; i++)
                {
                    if (rewards[i].imgReward.gameObject.GetComponent<Image>() != null)
                    {
                        string itemImage = rewards[i].imgReward.gameObject.GetComponent<Image>().mainTexture.name;
                        bool isCrewPortrait = itemImage.StartsWith("cm_");
                        if (isCrewPortrait)
                        {
                            itemImage = itemImage.Replace("_icon", string.Empty);
                        }

                        retVal.Add(new KeyValuePair<string, bool>(itemImage, isCrewPortrait));
                    }
                }

                return retVal;
            }
        }
    }
}
