/*
 * Reads the error panel's close button, title text and message text. Each property returns null
 * when UIMgr finds no ErrorPanel, so a test can probe for an error without hitting a null
 * reference.
 */
using UnityEngine;
using UnityEngine.UI;
using NorreTra;

namespace TrilleonAutomation
{
    public class ErrorPanelTestObject : MonoBehaviour
    {
        public static ErrorPanelTestObject steps
        {
            get
            {
                ErrorPanelTestObject behaviorObj = AutomationMaster.StaticSelf.GetComponent<ErrorPanelTestObject>();

                if (behaviorObj == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<ErrorPanelTestObject>();
                }

                return behaviorObj;
            }
        }

        public static ErrorPanel primary
        {
            get { return UIMgr.Instance.FindPanel<ErrorPanel>(); }
        }

        /// <summary>
        /// Each read looks the panel up twice, once for the null check and again for the value.
        /// </summary>
        public static Button button_close
        {
            get
            {
                if (primary != null)
                {
                    return primary.CloseButton;
                }
                return null;
            }
        }

        public static string string_title
        {
            get
            {
                if (primary != null)
                {
                    return primary.Title.text;
                }
                return null;
            }
        }

        public static string string_message
        {
            get
            {
                if (primary != null)
                {
                    return primary.ErrorLabel.text;
                }
                return null;
            }
        }
    }
}
