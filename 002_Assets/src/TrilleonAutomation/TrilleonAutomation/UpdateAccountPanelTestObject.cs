/*
 * Exposes the update-account panel's email and password fields and submit button to tests, each
 * read from the panel that UIMgr finds at access time. Account creation types into both fields,
 * then clicks the submit button. steps returns this component from AutomationMaster.StaticSelf,
 * adding one when absent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TrilleonAutomation
{
    public class UpdateAccountPanelTestObject : MonoBehaviour
    {
        public static UpdateAccountPanelTestObject steps
        {
            get
            {
                var self = AutomationMaster.StaticSelf.GetComponent<UpdateAccountPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<UpdateAccountPanelTestObject>();
                }
                else
                {
                    return self;
                }
            }
        }

        public static UpdateAccountPanel primary
        {
            get
            {
                return UIMgr.Instance.FindPanel<UpdateAccountPanel>();
            }
        }

        /// <summary>
        /// Named for account creation, but it returns the panel's general submit button.
        /// </summary>
        public static Button button_createAccount
        {
            get
            {
                return primary.submitBtn;
            }
        }

        public static InputField input_email
        {
            get
            {
                return primary.emailField;
            }
        }

        public static InputField input_password
        {
            get
            {
                return primary.passwordField;
            }
        }
    }
}
