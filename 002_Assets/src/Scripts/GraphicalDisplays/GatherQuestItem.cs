/*
 * Shows one gather adventure as a quest card. Set fills the title, description and victory-point
 * reward, then Populate fetches the item archetypes the adventure demands, hands each one to a
 * GatherQuestSlot and hides slots beyond the demand count. Populate reruns whenever the
 * character's item count changes, through a subscription that Set adds and OnDestroy removes.
 * Start tints the highlight images by the golden_octopus flag, so Set has to run before Unity
 * calls Start. The complete button shrinks the card, locks the UI and sends the completion; on
 * reply it unlocks the UI, grows the card back and may show a single loot reward.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using TMPro;
using UnityEngine.UI;

public class GatherQuestItem : MonoBehaviour {

    public TextMeshProUGUI questTitleText;
    public TextMeshProUGUI questDescriptionText;
    public GatherQuestSlot[] questItemSlots;
    public TextMeshProUGUI vpRewardAmountText;
    public Button completeButton;
    public GameObject questItemAnimator;
    public Image[] goldenOctopusHighlight;
    public Color defaultItemColor;
    public Color goldenOctopusColor;

    /// <summary>
    /// Cleared in OnDestroy so that an archetype lookup still pending compares unequal to the
    /// adventure it started with and bails.
    /// </summary>
    private GatherAdventure _adventure = null;
    private GatherPanelContext _context;
    /// <summary>
    /// Tween currently animating questItemAnimator; OnSequenceComplete resets it to null when it
    /// finishes.
    /// </summary>
    private Sequence _sequence = null;

    //////////////////////////////////////////////////////////////////////////////////

    void Start() {
        //Enable buttons
        completeButton.onClick.AddListener(CompleteAdventure);

        if (_adventure.golden_octopus) {
            for (int i = 0; i < goldenOctopusHighlight.Length; i++) {
                goldenOctopusHighlight[i].color = goldenOctopusColor;
            }
        }
        else {
            for (int i = 0; i < goldenOctopusHighlight.Length; i++) {
                goldenOctopusHighlight[i].color = defaultItemColor;
            }
        }
    }

    public void Set(GatherAdventure adventure, GatherPanelContext context) {
        _adventure = adventure;
        _context = context;

        questTitleText.text = _adventure.name;
        questDescriptionText.text = _adventure.description;
        vpRewardAmountText.text = _adventure.VictoryPointReward().ToString();

        var character = Account.Instance.character;
        character.ItemCountChanged += Populate;

        Populate();
    }

    void OnDestroy() {
        var character = Account.Instance.character;
        character.ItemCountChanged -= Populate;

        _adventure = null;
    }

    private void Populate() {
        if (completeButton != null) {
            // Visible only while the adventure's demands are met, and re-evaluated on each item
            // count change.
            completeButton.gameObject.SetActive(_adventure.Satisfied);

            var wanted = new List<int>();
            // Only ids for slots that exist and demands that exist are requested, so with 3 slots
            // and 2 demands two ids go into wanted.
            for (int index = 0; index < questItemSlots.Length && index < _adventure.demands.Length; index++) {
                wanted.Add(_adventure.demands[index].archetypeId);
            }

            GatherAdventure adventureBefore = _adventure;
            // The lookup may answer later, so the adventure is captured to detect that Set or
            // OnDestroy replaced it in the meantime.
            ItemArchetypeCache.Instance.WithArchetypes(wanted, (EquipmentArchetype[] archetypes) => {
                if (adventureBefore != _adventure) return; // If this is stale, bail

                for (int index = 0; index < questItemSlots.Length; index++) {
                    if (index >= _adventure.demands.Length) {
                        questItemSlots[index].gameObject.SetActive(false);
                    } else {
                        questItemSlots[index].gameObject.SetActive(true);

                        var context = new SpecialistCraftPanelContext {
                            breadcrumbs = new EquipmentArchetype[] { archetypes[index] },
                            gatherPanelContext = _context,
                            adventure = _adventure,
                            slotIndex = index
                        };

                        // archetypes[index] is taken to line up with the id added at the same
                        // position in wanted.
                        questItemSlots[index].Set(context, archetypes[index]);
                    }
                }
            });
        }
    }

    private void CompleteAdventure() {
        // Finishing an earlier tween first keeps two sequences from scaling the same transform at
        // once.
        if (_sequence != null) {
            TweenExtensions.Complete(_sequence);
            _sequence = null;
        }

        _sequence = DOTween.Sequence();
        _sequence.Append(questItemAnimator.transform.DOScale(0.01f, 0.5f));
        _sequence.OnComplete(OnSequenceComplete);

        UIMgr.Instance.IsUILocked = true;

        // The UI stays locked until the server replies; the reply callback then finishes the
        // shrink tween early before scaling back to full size over one second.
        _adventure.Complete(delegate (NetMsg.Response response) {
            UIMgr.Instance.IsUILocked = false;

            if (_sequence != null) {
                TweenExtensions.Complete(_sequence);
            }
            _sequence = DOTween.Sequence();
            _sequence.OnComplete(OnSequenceComplete);
            _sequence.Append(questItemAnimator.transform.DOScale(1f, 1f));

            Rewards.EphemeralResponse eph = new Rewards.EphemeralResponse();
            response.DeserializeInto(eph);

            // The popup is shown only when exactly one loot reward came back; none or several show
            // nothing here.
            if (eph.rewards.loot.Count > 0 && eph.rewards.loot.Count == 1) {
                SpecialRewardPopup.Get().ShowReward(eph.rewards.loot[0], new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), 1.0f);
            }
        });
    }

    private void OnSequenceComplete() {
        _sequence = null;
    }
}
