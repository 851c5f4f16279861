/*
 * UI tests for the player account. One test renames the captain through the character panel and
 * checks the HUD name label. The other creates an account through the settings and update-account
 * panels. It retries with new random emails while the error panel reports the email as taken, then
 * checks that the settings panel shows that email as logged in. SetUp waits a second and skips the
 * tutorial, and TearDown provisions and saves a guest login. Each step clicks or types, then waits
 * a fixed real time so the next panel has opened before it is searched.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TalreRia;
using TalreRia;

namespace TrilleonAutomation
{
    [TestRunnerFlag(TestFlag.DisregardTearDownGlobal)]
    [AutomationClass]
    public class AccountTests : MonoBehaviour
    {
        /// <summary>
        /// Set by Account_CanCreate and read again at its end; a retry overwrites it, so the final
        /// logged-in check compares against the last email submitted.
        /// </summary>
        string emailAccount = string.Empty;
        string password = string.Empty;

        /// <summary>
        /// Waits one real-time second, then runs the tutorial-skip command, so the account tests
        /// start from the HUD rather than the tutorial.
        /// </summary>
        [SetUp]
        public IEnumerator SetUp()
        {
            yield return StartCoroutine(Q.driver.WaitRealTime(1));
            yield return StartCoroutine(Q.game.commands.SkipTutorial());

            yield return null;
        }


        [Automation("Account")]
		public IEnumerator CaptainName_CanChange()
		{
            // The rename flow assumes a fresh account whose display name is still the default
            // "Captain".
            if (Account.Instance.character.display_name != "Captain")
            {
                Q.assert.Fail("A new account is required for these Account tests, but the current player isn't named Captain");
            }

            yield return StartCoroutine(Q.driver.WaitRealTime(1));

            string namePostText = string.Empty; //empty local string
            // The int overload of Random.Range excludes its upper bound, so the suffix is 1 to
            // 9998, giving names such as "testname42".
            int namePostTextInt = UnityEngine.Random.Range(1, 9999); //get a number from 1-9999
            namePostText = "testname" + namePostTextInt; //assign randomized number to test string

            //Open Character Panel and Rename
            GameObject parentObject = null;
            // Paired with the "After Name Change" screenshot, so the two captures bracket the
            // rename.
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("Before Name Change"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2));
            GameObject middleLevelObject = null;
            //click Avatar Button
            parentObject = Q.driver.Find(By.Name, "HUD");
            parentObject = Q.driver.Find(By.Name, "HUD");
            // The avatar button under HUD opens the character panel, and the two-second wait lets
            // CharacterPanel_canvas exist before it is looked up.
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(parentObject, By.Name, "crew_avatar_btn"), "Click object with name crew_avatar_btn"));
            yield return StartCoroutine(Q.driver.WaitRealTime(2));
            parentObject = Q.driver.Find(By.Name, "CharacterPanel_canvas");
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "CharacterPanel_container");
            //click Captain Name
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "captain_button"), "Click object with name captain_button"));
            yield return StartCoroutine(Q.driver.WaitRealTime(1));
            //type into Captain Name
            Q.driver.SendKeys((Q.driver.FindIn(parentObject, By.Name, "captain_name_input", true).GetComponent<InputField>()), namePostText);
            yield return StartCoroutine(Q.driver.WaitRealTime(1));
            // The container is looked up again from the canvas before Save is clicked, rather than
            // reusing the earlier reference.
            middleLevelObject = Q.driver.FindIn(parentObject, By.Name, "CharacterPanel_container");
            //click Save
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(middleLevelObject, By.Name, "SaveBtn"), "Click object with name SaveBtn"));
            yield return StartCoroutine(Q.driver.WaitRealTime(1));
            yield return StartCoroutine(Q.driver.Click(Q.driver.FindIn(parentObject, By.Name, "btn_close"), "Click object with name btn_close"));
            yield return StartCoroutine(Q.driver.TakeTestScreenshot("After Name Change"));
            yield return StartCoroutine(Q.driver.WaitRealTime(1));

            //verify in the game that the name was changed
            GameObject captainName = GameObject.Find("txt_playername");
            string captainNameText = string.Empty; //captain name string
            // If txt_playername or its TextMeshPro component is missing, captainNameText stays
            // empty and the equality check below fails the test.
            if (captainName != null) //make sure we found the captainname object
            {
                TMPro.TextMeshProUGUI guitext = captainName.GetComponent<TMPro.TextMeshProUGUI>();
                if (guitext != null)
                {
                    captainNameText = guitext.text; //get the captain name text
                    // Contains alone would accept a longer label; the check after this block also
                    // requires an exact match with the typed name.
                    Q.assert.IsTrue(captainNameText.Contains(namePostText), string.Format("Account Name has been changed")); //validate the text is correct
                }
            }
            if (captainNameText != namePostText)
            {
                Q.assert.Fail("The name of the captain could not be changed");
            }

            yield return null;
		}

        [Automation("Account")]
        public IEnumerator Account_CanCreate()
        {
            //Open Account Panel.
            yield return StartCoroutine(OpenAccountPanel());

            // The local part is an 8-character random string; a later retry replaces it with a new
            // random one.
            emailAccount = string.Format("{0}@fakeemail.com", Q.help.RandomTitleString(8, true));
            password = Q.help.RandomTitleString(10, false);

            yield return StartCoroutine(Q.driver.Click(SettingsPanelTestObject.button_createAccount, "Could not select option to create a new account."));

            // tries counts down once per submission, and failure is raised only when an error
            // appears with tries already at 0. From 4 that allows five submissions: 4→3, 3→2, 2→1,
            // 1→0, then the fifth error fails.
            int tries = 4;
            bool success = false;

            while (!success)
            {
                Q.driver.SendKeys(UpdateAccountPanelTestObject.input_email, emailAccount);

                Q.driver.SendKeys(UpdateAccountPanelTestObject.input_password, password);

                yield return StartCoroutine(Q.driver.Click(UpdateAccountPanelTestObject.button_createAccount, "Could not select option to finish the creation of a new account."));

                // A visible error panel after submitting means the account was not created; any
                // other outcome counts as success and ends the loop.
                if (ErrorPanelTestObject.primary != null && Q.driver.IsActiveVisibleAndInteractable(ErrorPanelTestObject.primary))
                {
                    // Only the duplicate-email message is treated as retryable; any other error
                    // text fails the test.
                    if (!ErrorPanelTestObject.string_message.Contains("The email you entered is already in use."))
                    {
                        Q.assert.Fail("An error occurred when trying to make a new account, but this error was not caused by the entered email already existing.");
                    }

                    emailAccount = string.Format("{0}@fakeemail.com", Q.help.RandomTitleString(8, false));

                    // The popup is closed before the next attempt so the email and password fields
                    // can take input again.
                    yield return StartCoroutine(Q.driver.Click(ErrorPanelTestObject.button_close, "Could not close error popup encountered when attempting to create an account."));

                    if (tries == 0)
                    {
                        Q.assert.Fail("Account creation attempt failed too many times.");
                        yield break;
                    }
                }
                else
                {
                    success = true;
                }

                tries--;
            }

            // Four seconds gives the confirmation popup time to appear before its text is read.
            yield return StartCoroutine(Q.driver.WaitRealTime(4));

            Q.assert.IsTrue(ConfirmationPopupPanelTestObject.text_confirmText.Contains("Thank you for creating a JalvoLio account!"), "Account creation confirmation popup did not appear.");

            yield return StartCoroutine(Q.driver.Click(ConfirmationPopupPanelTestObject.button_confirm, "Could not confirm popup text."));

            // The settings panel is reopened so its logged-in label reflects the newly created
            // account.
            yield return StartCoroutine(OpenAccountPanel());

            Q.assert.IsActiveVisibleAndInteractable(SettingsPanelTestObject.button_close, "Settings panel failed to open after confirming new account creation.");

            // The failure message strips the "Logged in as " prefix so the shown value can be
            // compared directly with the expected email.
            Q.assert.IsTrue(SettingsPanelTestObject.string_loggedInAccount.Contains(emailAccount), string.Format("Settings panel shows logged in account as \"{0}\", but it should be \"{1}\".", SettingsPanelTestObject.string_loggedInAccount.Replace("Logged in as ", string.Empty), emailAccount));

            yield return null;
        }

        public IEnumerator Account_Name_LeveledUser_CanModify()
        {
            yield return null;
        }

        public IEnumerator Account_Name_NewUser_CannotModify()
        {
            yield return null;
        }

        [TearDown]
        public IEnumerator TearDown()
        {
            // The yield comes first, so the guest provisioning runs only when the coroutine is
            // resumed.
            yield return null;

            //Provision and save a fresh guest login so the test client no longer stays signed in to the account created above.
            OAuth2Client oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
            // The teardown does not yield on this call, so the token is saved whenever the
            // callback runs, not necessarily before the coroutine ends.
            oauth2Client.ProvisionGuest((access_token) => { AccessToken.SaveInstance(access_token); }, null);
        }

        /// <summary>
        /// TryClick is used for both the menu button and the settings entry, and the account tests
        /// call this at the start and again after confirming the new account.
        /// </summary>
        IEnumerator OpenAccountPanel()
        {
            yield return StartCoroutine(Q.driver.TryClick(HUDTestObject.button_menu));
            yield return StartCoroutine(Q.driver.TryClick(MenuPanelTestObject.button_settings));

            yield return null;
        }
	}
}
