/*
 * Gives automation tests static access to game UI panels and the controls inside them. SceneMaster
 * gathers GameObjects from scenes through a GetChildren extension. Each *TestObject class finds
 * its panel through UIMgr.Instance.FindPanel and reads fields from that panel, or searches within
 * it through Q.driver. Nothing is cached, so every property read searches again and reflects the
 * UI as it is at that moment. The `steps` properties attach the test object as a component on
 * AutomationMaster.StaticSelf the first time they are read.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TrilleonAutomation
{
    /// <summary>
    /// Helpers that collect candidate GameObjects from scenes, either one scene by name or every
    /// loaded scene.
    /// </summary>
    public class SceneMaster
    {
        /// <summary>
        /// Takes the root objects of the named scene and expands them with GetChildren(false); the
        /// scene comes from SceneManager.GetSceneByName.
        /// </summary>
        public static List<GameObject> GetObjectPool(string sceneName)
        {
            return SceneManager.GetSceneByName(sceneName).GetRootGameObjects().ToList().GetChildren(false);
        }    
        /// <summary>
        /// Builds one combined list across all scenes currently open in SceneManager, in scene
        /// index order.
        /// </summary>
        public static List<GameObject> GetObjectPool()
        {
            List<GameObject> objPool = new List<GameObject>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                // Scenes that are still loading or unloading are skipped, because
                // GetRootGameObjects needs a loaded scene.
                if (SceneManager.GetSceneAt(i).isLoaded)
                {
                    objPool.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects().ToList().GetChildren(false));
                }
            }
            return objPool;
        }
    }

    /// <summary>
    /// Test object for the AddMultiplePopupPanel; it exposes only the panel itself.
    /// </summary>
    public class AddMultiplePopupPanelTestObject : MonoBehaviour
    {
        public static AddMultiplePopupPanelTestObject steps
        {
            get
            {
                // Get-or-add: the component is reused if it is already on
                // AutomationMaster.StaticSelf, so repeated reads return the same instance rather
                // than stacking duplicates.
                AddMultiplePopupPanelTestObject self = AutomationMaster.StaticSelf.GetComponent<AddMultiplePopupPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<AddMultiplePopupPanelTestObject>();
                }
                return self;
            }
        }

        // UI Elements
        public static UIPanel primary => UIMgr.Instance.FindPanel<AddMultiplePopupPanel>();
    }

        /// <summary>
        /// Test object for the cadet challenge panel, covering its buttons, schedule entries,
        /// timers, narrator details and ticket count.
        /// </summary>
        public class CadetChallengePanelTestObject : MonoBehaviour
    {
        public static CadetChallengePanelTestObject steps
        {
            get
            {
                // Same get-or-add pattern as the other `steps` properties, keyed on this class's
                // type.
                CadetChallengePanelTestObject self = AutomationMaster.StaticSelf.GetComponent<CadetChallengePanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<CadetChallengePanelTestObject>();
                }
                return self;
            }
        }
        public static CadetChallengePanel primary => UIMgr.Instance.FindPanel<CadetChallengePanel>(); 
        
        // UI elements
        public static Button button_close => primary.btnClose; 
        public static Button button_engage => primary.engageBtn; 
        public static Button button_schedule => primary.scheduleBtn;
        public static Button button_scheduleBack => primary.backBtn;
        /// <summary>
        /// Searches only under primary.scheduleGrp, by name, so schedule info buttons elsewhere on
        /// the panel are not included.
        /// </summary>
        public static List<GameObject> buttons_scheduleInfo => Q.driver.FindAllIn(primary.scheduleGrp, By.Name, "btn_info");
        public static List<GameObject> objs_infoTextOverlays => Q.driver.FindAllIn(primary.scheduleGrp, By.Name, "info_txt", false);

        public static GameObject obj_bonusRewardImage => primary.currentChallenge.img.gameObject;
        public static TextMeshProUGUI gui_durationTimer => primary.challengeResetTxt;
        public static TextMeshProUGUI gui_nextAttemptTime => primary.attemptTimeTxt;
        public static List<GameObject> objs_dailyChallengeName => Q.driver.FindAllIn(primary.scheduleGrp, By.Name, "txt_challenge_name");
        /// <summary>
        /// Turns the challenge-name objects into their TextMeshProUGUI components for text checks.
        /// </summary>
        public static List<TextMeshProUGUI> gui_dailyChallengeNames 
        {
            get 
            {
                // The list is taken once to fix the loop bound, because each read of
                // objs_dailyChallengeName runs a new search.
                List<GameObject> textObjs = objs_dailyChallengeName; 
                List<TextMeshProUGUI> names = new List<TextMeshProUGUI>();    
                for(int i = 0; i < textObjs.Count; i++)
                {
                    // Each found object's TextMeshProUGUI is passed to AddIfNotDefault rather than
                    // added directly.
                    names.AddIfNotDefault(objs_dailyChallengeName[i].GetComponent<TextMeshProUGUI>());
                }
                return names;
            }
        }

        /// <summary>
        /// Returns the whole attempt group's GameObject, not a Button component, so tests click the
        /// group object.
        /// </summary>
        public static GameObject button_nextAttempt => primary.attemptGrp.gameObject;
        public static GameObject button_tickets => primary.topHudBar.ticketBtn.gameObject;

        // Challenge Title And Description
        public static TextMeshProUGUI gui_challengeTitle => primary.currentChallenge.title; 
        public static TextMeshProUGUI gui_challengeDescription => primary.currentChallenge.infoTxt; 

        // Narrator Info
        public static string string_narratorImageFileName => primary.narratorImg.ImageRef.file;
        public static string string_narratorName => primary.narratorName.text;

        // Ticket / Energy  Info
        public static int number_currentTickets => primary.topHudBar.ticketBtn.currentEnergy.text.Length > 0 ? int.Parse(primary.topHudBar.ticketBtn.currentEnergy.text) : 0;

        // Mission Type Name
        public static string string_missionTypeName => primary.currentChallenge.title.text; 
    }

    /// <summary>
    /// Test object for the character panel, covering name editing, saving, closing and the captain
    /// name label.
    /// </summary>
    public class CharacterPanelTestObject : MonoBehaviour
    {
        public static CharacterPanelTestObject steps
        {
            get
            {
                CharacterPanelTestObject self = AutomationMaster.StaticSelf.GetComponent<CharacterPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<CharacterPanelTestObject>();
                }
                return self;
            }
        }

        // UI Elements
        public static CharacterPanel primary => UIMgr.Instance.FindPanel<CharacterPanel>();
        public static Button button_editNameBtn => primary.editNameBtn;
        public static Button button_saveName => primary.nameSubmitBtn;
        public static Button button_close => primary.closePanelButton;
        public static InputField input_characterName => primary.characterNameInput;
        public static TextMeshProUGUI gui_captainName => primary.captainName;
    }
    
    /// <summary>
    /// Test object for the chat panel; primary is typed as UIPanel, so only base panel members are
    /// reachable through it.
    /// </summary>
    public class ChatPanelTestObject : MonoBehaviour
    {
        public static ChatPanelTestObject steps
        {
            get
            {
                ChatPanelTestObject self = AutomationMaster.StaticSelf.GetComponent<ChatPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<ChatPanelTestObject>();
                }
                return self;
            }
        }
        
        public static UIPanel primary => UIMgr.Instance.FindPanel<ChatPanel>();
    }

    /// <summary>
    /// Test object for the cinematic bars panel, covering its play and fast-forward controls.
    /// </summary>
    public class CinematicBarsPanelTestObject : MonoBehaviour
    {
        public static CinematicBarsPanelTestObject steps
        {
            get
            {
                CinematicBarsPanelTestObject self = AutomationMaster.StaticSelf.GetComponent<CinematicBarsPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<CinematicBarsPanelTestObject>();
                }
                return self;
            }
        }

        // UI Elements
        public static CinematicBarsPanel primary => UIMgr.Instance.FindPanel<CinematicBarsPanel>();
        /// <summary>
        /// Takes the first direct or nested child named exactly "Play". First() throws
        /// InvalidOperationException when no child has that name.
        /// </summary>
        public static GameObject button_play => primary.gameObject.GetChildren().FindAll(x => x.name == "Play").First();
        /// <summary>
        /// Returns null when the panel or its fastForward field is missing. Unity's == also counts
        /// destroyed objects as null here.
        /// </summary>
        public static GameObject button_fastForward => primary != null && primary.fastForward != null ? primary.fastForward.gameObject : null;
        /// <summary>
        /// When the panel or fastForward is missing, a newly constructed TextMeshProUGUI is
        /// returned in place of null.
        /// </summary>
        public static TextMeshProUGUI gui_fastForwardButton => primary != null && primary.fastForward != null ? primary.fastForward.displayTxt : new TextMeshProUGUI();
    }

    /// <summary>
    /// Test object for the confirmation popup, covering its large and small confirm/cancel button
    /// pairs, close button and text fields.
    /// </summary>
    public class ConfirmationPopupPanelTestObject : MonoBehaviour
    {
        public static ConfirmationPopupPanelTestObject steps
        {
            get
            {
                ConfirmationPopupPanelTestObject self = AutomationMaster.StaticSelf.GetComponent<ConfirmationPopupPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<ConfirmationPopupPanelTestObject>();
                }
                return self;
            }
        }

        // UI Elements
        public static ConfirmationPopupPanel primary => UIMgr.Instance.FindPanel<ConfirmationPopupPanel>();
        public static string text_confirmText => primary.messageTxt.text;
        /// <summary>
        /// button_confirm and button_big_confirm both return bigConfirm.confirmBtn; the small
        /// variant is reached only through button_small_confirm.
        /// </summary>
        public static Button button_confirm => primary.bigConfirm.confirmBtn;
        public static Button button_big_confirm => primary.bigConfirm.confirmBtn;
        public static Button button_big_cancel => primary.bigConfirm.cancelBtn;
        public static Button button_small_confirm => primary.normalConfirm.confirmBtn;
        public static Button button_small_cancel => primary.normalConfirm.cancelBtn;
        public static Button button_close => primary.EscapeButton;
        public static TextMeshProUGUI gui_confirmText => primary.messageTxt;
        public static TextMeshProUGUI gui_titleText => primary.titleTxt;
    }

    /// <summary>
    /// Test object for selecting crew before a conflict, covering crew slots, crew cards, the
    /// energize button and its cost text.
    /// </summary>
    public class ConflictCrewSelectPanelTestObject : MonoBehaviour
    {
        public static ConflictCrewSelectPanelTestObject steps
        {
            get
            {
                ConflictCrewSelectPanelTestObject self = AutomationMaster.StaticSelf.GetComponent<ConflictCrewSelectPanelTestObject>();
                if (self == null)
                {
                    return AutomationMaster.StaticSelf.AddComponent<ConflictCrewSelectPanelTestObject>();
                }
                return self;
            }
        }

        // UI Elements
        public static ConflictCrewSelectPanel primary => UIMgr.Instance.FindPanel<ConflictCrewSelectPanel>();
        /// <summary>
        /// Searches the whole panel by name, so every matching slot object in the panel's hierarchy
        /// is returned.
        /// </summary>
        public static List<GameObject> items_crewSlots => Q.driver.FindAllIn(primary, By.Name, "crewslot_container");
        public static List<GameObject> items_crewCards => Q.driver.FindAllIn(primary, By.Name, "crew_card_lg_skills_traits");
        /// <summary>
        /// Reuses the card search above and converts the found objects to CrewCard components
        /// through ToComponenentList.
        /// </summary>
        public static List<CrewCard> crewCards_all => items_crewCards.ToComponenentList<CrewCard>();
        public static Button button_close => primary.EscapeButton;
        /// <summary>
        /// The energize button lives on primary.ui.startButton, which also holds the cost text read
        /// by string_chronitonCost.
        /// </summary>
        public static Button button_energize => primary.ui.startButton.button;

        // Text
        public static string string_chronitonCost => primary.ui.startButton.costTxt.text;

        // Data
        public static List<Crew> crew_all
        {
            get
            {
                List<Crew> allCrew = new List<Crew>();

                // The child is located by its name "select_crew_panel", not by component type.
                GameObject selectCrewPanel = Q.driver.FindIn(primary, By.Name, "select_crew_panel");
                if (selectCrewPanel == null)
                {
                    // When the child is missing, the test is failed with this message; if control
                    // comes back, the empty list created above is returned.
                    Q.assert.Fail("Could not find SelectCrewPanel script to retrieve full crew list.");
                }
                else
                {
                    // Returns the AllCrew list of the SelectCrewPanel component on the found
                    // child.
                    allCrew = selectCrewPanel.GetComponent<SelectCrewPanel>().AllCrew;
                }
                return allCrew;
            }
        }
    }
}
