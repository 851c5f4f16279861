/*
 * Gives tests static access to the tutorial tooltip panel. Each property looks up the
 * TutorialTooltipPanel through UIMgr on every access. It then returns the tooltip, instruction or
 * character text, the continue button, or a child named root. Each string_ property returns the
 * text of the matching gui_ component. steps returns this component from
 * AutomationMaster.StaticSelf, adding one when none is attached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TrilleonAutomation
{
    public class TutorialToolTipPanelTestObject : MonoBehaviour
    {
        public static TutorialToolTipPanelTestObject steps
        {
            get
            {
                var self = AutomationMaster.StaticSelf.GetComponent<TutorialToolTipPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<TutorialToolTipPanelTestObject>();
                }
                else
                {
                    return self;
                }
            }
        }

        public static TutorialTooltipPanel primary
        {
            get
            {
                return UIMgr.Instance.FindPanel<TutorialTooltipPanel>();
            }
        }

        public static GameObject obj_root
        {
            get
            {
                // Searches inside the panel for a child named root.
                return Q.driver.FindIn(primary, By.Name, "root", true);
            }
        }

        public static string string_text
        {
            get
            {
                return primary.tooltipTxt.text;
            }
        }

        public static TMPro.TextMeshProUGUI gui_text
        {
            get
            {
                return primary.tooltipTxt;
            }
        }

        public static string string_instruction
        {
            get
            {
                // Reads the panel's tooltipIntructionTxt field, spelled as it stands, which
                // gui_instruction also returns.
                return primary.tooltipIntructionTxt.text;
            }
        }

        public static TMPro.TextMeshProUGUI gui_instruction
        {
            get
            {
                return primary.tooltipIntructionTxt;
            }
        }

        public static string string_character
        {
            get
            {
                return primary.characterTxt.text;
            }
        }

        public static TMPro.TextMeshProUGUI gui_character
        {
            get
            {
                return primary.characterTxt;
            }
        }

        public static Button button_continue
        {
            get
            {
                return primary.characterContinueBtn;
            }
        }
    }
}
