/*
 * Shows one gauntlet opponent as a selectable card. SetData stores the opponent's player id and
 * fills the crew icon, name, squad, rank, points, crit chance and up to two contest skills from
 * the active gauntlet's view of that opponent's crew. The select button, wired once in Start,
 * picks that id on the active gauntlet and then moves to ContestPanel, so SetData has to run
 * before a click.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GauntletOpponentPrefab : MonoBehaviour {
    public Button selectButton;
    public SkillDisplay skillOne;
    public SkillDisplay skillTwo;
    public TextMeshProUGUI noSkillTxt;
    public TextMeshProUGUI opponentNameTxt;
    public TextMeshProUGUI squadNameTxt;
    public TextMeshProUGUI critChanceTxt;
    public TextMeshProUGUI rankTxt;
    public TextMeshProUGUI gauntletPointsTxt;
    public WebSprite crewIcon;
    public CrewAvatarDisplay characterAvatar;

    private int opponentId;

    private void Start() {
        selectButton.onClick.AddListener(() => {
            Account.Instance.character.ActiveGauntlet().ChooseOpponent(opponentId);
            SelectContestOpponent();
        });
    }

    public void SetData(GauntletOpponent opponent) {
        opponentId = opponent.playerId;
        ContestCrew crew = opponent.contestData.GetContestCrew();
        CrewAvatar crewAvatar = crew.GetAvatar();

        ContestCrewSkill[] contestSkills = Account.Instance.character.ActiveGauntlet().contestData.GetContestSkillsForCrew(crew, false);
        // Both skills start hidden with the no-skill text shown, and each is revealed only if that
        // many skills exist: one skill shows skillOne alone, and none leaves the text.
        skillTwo.gameObject.SetActive(false);
        skillOne.gameObject.SetActive(false);
        noSkillTxt.gameObject.SetActive(true);

        if (contestSkills.Length > 0) {
            skillOne.Set(contestSkills[0].skill);
            skillOne.MaxProficiency = contestSkills[0].max;
            skillOne.MinProficiency = contestSkills[0].min;
            skillOne.gameObject.SetActive(true);
            noSkillTxt.gameObject.SetActive(false);
        }
        if (contestSkills.Length > 1) {
            skillTwo.Set(contestSkills[1].skill);
            skillTwo.MaxProficiency = contestSkills[1].max;
            skillTwo.MinProficiency = contestSkills[1].min;
            skillTwo.gameObject.SetActive(true);
        }

        crewIcon.ImageRef = crewAvatar.fullBody;
        opponentNameTxt.text = opponent.name;
        squadNameTxt.text = opponent.squad;
        rankTxt.text = opponent.rank.ToString();
        gauntletPointsTxt.text = "+" + opponent.value.ToString();
        critChanceTxt.text = crew.critChance.ToString() + "%";

        // Without an icon the portrait and inspect button are left as they were, but the level is
        // always written.
        if (opponent.icon != null) {
            characterAvatar.portrait.ImageRef = opponent.icon;
            characterAvatar.AddInspectButton(opponent.playerId);
        }

        characterAvatar.levelTxt.text = opponent.level.ToString();
    }

    public void SelectContestOpponent() {
        UIMgr.Instance.GotoPanel(typeof(ContestPanel));
    }
}
