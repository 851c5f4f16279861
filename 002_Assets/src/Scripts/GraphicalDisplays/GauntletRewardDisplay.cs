/*
 * Runs the end-of-gauntlet reward flow in steps. ReadyForClaim shows rank and score and wires the
 * claim button. Claiming locks the UI and sends the request, and the reply unlocks it, reads the
 * reward rarity, clears the character's gauntlets and either starts the loot box loop or resets
 * the parent panel. The loop shows the next box, removes one reward from _loot per open, and waits
 * for the reward popup's animations before showing another box or, once _loot is empty, resetting
 * the parent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class GauntletRewardDisplay : MonoBehaviour {
    public GameObject acknowledgeSubState;
    public GameObject collectSubState;
    public Button claimRewardsBtn;
    public Button openLootBoxBtn;

    public TextMeshProUGUI rankTxt;
    public TextMeshProUGUI scoreTxt;
    public TextMeshProUGUI leftToOpenTxt;
    public TextMeshProUGUI claimBtnTxt;
    public TextMeshProUGUI lootBoxNameTxt;

    public ItemDisplay rewardPreview;
    public GauntletLootBoxParticle lootBoxParticle;

    public AudioClip endClip;
    public AudioClip rewardsMusic;

    private GauntletPanel _parent;
    /// <summary>
    /// Rewards still unopened; OpenLoot removes from the front and NextLootBox checks what is left.
    /// </summary>
    private List<Reward> _loot;
    private int _rarity;

    public void ReadyForClaim(GauntletPanel parent, int rank, int score, bool hasRewards) {
        _parent = parent;
        rankTxt.text = rank.ToString();
        scoreTxt.text = score.ToString();
        if (hasRewards) {
            claimBtnTxt.text = LanguageManager.Get("ClaimReward");
        }
        else {
            claimBtnTxt.text = LanguageManager.Get("ContinueBtn");
        }
        acknowledgeSubState.SetActive(true);
        collectSubState.SetActive(false);
        claimRewardsBtn.onClick.AddListener(ClaimRankRewards);
    }

    public void ClaimRankRewards() {

        UIMgr.Instance.IsUILocked = true;
        // The listener is removed before the request so a second tap cannot send another claim.
        claimRewardsBtn.onClick.RemoveListener(ClaimRankRewards);
        GauntletMessages.ClaimRankRewards(OnClaimRankRewards, ErrorPanel.DoStandardErrorUnlockUI);
    }

    public void OnClaimRankRewards(NetMsg.Response response) {
        UIMgr.Instance.IsUILocked = false;
        Rewards.EphemeralResponse eph = new Rewards.EphemeralResponse();
        response.DeserializeInto(eph);
        Rewards.RankBracketDescription desc = new Rewards.RankBracketDescription();
        response.DeserializeInto("description", desc);
        _rarity = desc.rewardRarity;

        Account.Instance.character.gauntlets = null;
        acknowledgeSubState.SetActive(false);
        UISoundMgr.PlayClip(endClip);
        if (eph.HasRewards()) {
            _loot = eph.rewards.loot;
            DisplayLootBox();
        } else {
            // Don't have any rewards, so reset the gauntlet
            if (_parent != null) {
                _parent.ResetPanel();
            }
        }
    }

    public void DisplayLootBox() {
        openLootBoxBtn.onClick.AddListener(OpenLoot);
        collectSubState.SetActive(true);
        // Shows the count including the box about to be opened, so 3 rewards read 3, then 2 after
        // the first open.
        leftToOpenTxt.text = _loot.Count.ToString();
        rewardPreview.SetRarity(1, 1);
        rewardPreview.imgReward.ImageRef = Gauntlet.LootBox(_rarity);
        lootBoxParticle.SetRarity(_rarity);
        lootBoxNameTxt.text = Gauntlet.LootBoxName(_rarity);
    }

    public void OpenLoot() {
        openLootBoxBtn.onClick.RemoveListener(OpenLoot);
        Reward reward = _loot[0];
        _loot.RemoveAt(0);
        SpecialRewardPopup popup = SpecialRewardPopup.Get();
        // NextLootBox unsubscribes itself, so this display listens to the popup for one reward at
        // a time.
        popup.PopupAnimationsComplete += NextLootBox;
        Vector3 finalScale = new Vector3(0, 0, 0);
        Vector3 curScale = new Vector3(0, 0, 0);
        float delay = 2.0f;
        popup.ShowReward(reward, finalScale, curScale, delay, null, reward.rarity > 2);
    }

    public void NextLootBox() {
        SpecialRewardPopup popup = SpecialRewardPopup.Get();
        popup.PopupAnimationsComplete -= NextLootBox;
        if (_loot.Count > 0) {

            DisplayLootBox();
        } else {
            collectSubState.SetActive(false);
            if (_parent != null) {
                _parent.ResetPanel();
            }
        }
    }
}
