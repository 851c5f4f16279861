/*
 * Shows a popup that announces a dispute's winning faction and the rewards earned, then runs a
 * caller-supplied callback when it closes. Show fills the title, subtitle and faction icon from
 * the dispute and builds a reward list, putting a captain XP entry first when character XP is
 * positive. It then starts the effect, opens the popup and starts a coroutine that presents crew
 * and ship loot one at a time in a special reward popup.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class DisputeResolutionPopup : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }

    public Button continueBtn;
    public TextMeshProUGUI titleTxt;
    public TextMeshProUGUI subtitleTxt;
    public TextMeshProUGUI narrativeTxt;
    public WebSprite factionImg;
    public RewardScrollView rewardScroller;
    public CanvasGroup canvas;

    /// <summary>
    /// Replaced on every Show, so only the latest caller's callback runs when the popup closes.
    /// </summary>
    public System.Action onContinue;
    public GameObject effectObj;
    public ParticleSystem effectParticles; 

    void Start()
    {
        continueBtn.onClick.AddListener(Close);
    }

    public static IPanelFuture Show(Dispute dispute, Rewards rewards, System.Action onContinue = null)
    {
        return UIMgr.Instance.EnsurePanel<DisputeResolutionPopup>(popup =>
        {
            if (dispute != null)
            {
                var winner = dispute.GetWinner();
                // A positive episode number gives the numbered episode-complete text; zero or
                // below gives the prologue text.
                string episode = dispute.episode > 0 ? LanguageManager.Get("EpisodeNComplete", dispute.episode) : LanguageManager.Get("PrologueComplete");
                popup.titleTxt.text = LanguageManager.Get("DisputeFactionVictory", winner.name);
                popup.subtitleTxt.text = episode;
                popup.factionImg.ImageRef = winner.icon;
            }

            if (rewards != null)
            {
                var displayRewards = new List<Reward>();
                if (rewards.character_xp > 0)
                {
                    // The XP entry carries only a type, a name and an icon; the XP amount itself
                    // is not copied into it.
                    var reward = new Reward();
                    reward.type = Reward.Type.currency;
                    reward.name = LanguageManager.instance.GetValue("CaptainXP");
                    reward.icon = new ImageRef("captain_xp_icon", "atlas_stt_icons_info");
                    displayRewards.Add(reward);
                }
                displayRewards.AddRange(rewards.loot);
                popup.rewardScroller.Set(displayRewards.ToArray(), true, false);
                popup.narrativeTxt.text = rewards.text ?? string.Empty;
            }

            popup.onContinue = onContinue;

            popup.effectObj.SetActive(true);
            popup.effectParticles.Play();

            popup.Open();
            popup.StartCoroutine(popup.AnimateSpecialRewards(rewards));
        });
    }


    IEnumerator AnimateSpecialRewards(Rewards rewards)
    {
        
        // Waits one second, then 0.2 s per loot item, plus 2 s more for each crew or ship item it
        // shows; e.g. loot [item, crew] takes 1 + 0.2 + 2.2 = 3.4 s. Start and exit positions are
        // both the scroller's position.
        if(rewards != null && rewards.loot != null && rewards.loot.Count > 0)
        {
            yield return new WaitForSeconds(1.0f);

            Vector3 startPos = rewardScroller.transform.position;
            Vector3 exitPos = rewardScroller.transform.position;
            foreach (var rewardItem in rewards.loot)
            {
                float waitTime = 0.2f;
                if (rewardItem.type == Reward.Type.crew || rewardItem.type == Reward.Type.ship)
                {
                    SpecialRewardPopup.Get().ShowReward(rewardItem, startPos, exitPos, 1.0f, null, false);
                    waitTime += 2.0f;
               }
                yield return new WaitForSeconds(waitTime);
            }
        }
    }

    protected override void OnExit()
    {
        // Runs the stored continuation after the base exit and then hides the effect object.
        base.OnExit();
        if(onContinue != null)
        {
            onContinue();
        }
        effectObj.SetActive(false);
    }
}
