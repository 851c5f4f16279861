/*
 * Draws one crew equipment slot and its status badge. SetSlot reads the crew's slot definition and
 * equipped item id at an index and loads the matching archetype from the cache. From the callback
 * it calls SetStatus, which picks the badge sprite, colour, background material and the "add"
 * particle for that state. _isLocked is written by SetSlot before SetStatus reads it, so locked
 * slots show the lock sprite whatever their state.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentSlotPrefab : MonoBehaviour {
    [Header("Sprites")]
    public Sprite addSprite;
    public Sprite lockSprite;
    public Sprite getSprite;
    public Sprite buildSprite;
    public Sprite equippedSprite;
    [Header("Item")]
    public ItemDisplay itemDisplay;
    [Header("Buttons")]
    public Button button;
    public CanvasGroup buttonGroup;
    [Header("Items")]
    public CanvasGroup itemGroup;
    public Image statusImg;
    public CanvasGroup statusGroup;
    [Header("Particles")]
    public ParticleSystem addParticle;
    public ParticleSystem equipParticle;
    public Material getMaterial;
    public Material doneMaterial;
    public UnlockSlotEffect unlockSlotEffect;

    public bool smallCard;

    /// <summary>
    /// True when the slot requires a higher level than the crew has; reset at the start of every
    /// SetSlot.
    /// </summary>
    bool _isLocked = false;

    /// <summary>
    /// Resets the lock flag, alpha, button and status group first, so a reused slot carries nothing
    /// over from the crew it showed before.
    /// </summary>
    public void SetSlot(Crew crew, int index) {
        _isLocked = false;
        if (itemGroup != null) {
            itemGroup.alpha = 1;
        }

        EquipmentSlot slot = crew.equipmentSlots[index];
        int id = crew.equipment[index];

        if (button != null) {
            button.enabled = true;
            button.interactable = true;
        }
        
        if (statusGroup != null) {
            statusGroup.SetVisible(false);
        }

        // A positive id means an item is equipped: it is shown at full opacity in the EQUIPPED
        // state. Otherwise the slot's required archetype is shown dimmed with a state derived from
        // the slot.
        if (id > 0) {
            ItemArchetypeCache.Instance.WithArchetype(id, 
                (archetype) => { 
                    if (itemDisplay != null) { 
                        itemDisplay.Set (archetype, true);
                    }

                    if (buttonGroup != null) {
                       buttonGroup.SetVisible(true);                       
                    }
                    
                    if (itemGroup != null) {
                        itemGroup.alpha = 1;
                    }

                    SetStatus(EquipState.EQUIPPED);
                }
            );
        } else {
            // The state is read before the cache callback, and the callback passes it to
            // SetStatus.
            var equipState = slot.EquipState();
            int slotId = slot.archetypeId;

            ItemArchetypeCache.Instance.WithArchetype(slotId, 
                (archetype) => {
                    if (itemGroup != null) {
                        itemGroup.alpha = .3f;
                    }

                    if (itemDisplay != null) { 
                        itemDisplay.Set (archetype, false);
                    }

                    if (buttonGroup != null) {
                        buttonGroup.SetVisible(true);                       
                    }
                    
                    // Level gating sets the lock sprite here. SetStatus then keeps it in the EQUIP
                    // and BUILD cases, and in GET it skips the get sprite.
                    if (slot.level > crew.level) {
                        _isLocked = true;
                        statusImg.sprite = lockSprite;
                        statusImg.color = UIConfig.UIColor.RarityColors[(int)Rarity.COMMON];
                    }
                    SetStatus(equipState);
            });
        }
    }

    /// <summary>
    /// The status image is switched on first; only the EQUIPPED (default) case hides it again. GET,
    /// EQUIP and BUILD show the status group, and each state picks the item background material.
    /// </summary>
    void SetStatus(EquipState state) {
        statusImg.gameObject.SetActive(true);        
        switch (state) {
            case EquipState.GET: 
                // A locked GET slot keeps the lock sprite and colour that SetSlot already applied.
                if (!_isLocked) {
                    statusImg.sprite = getSprite;

                    statusImg.color = UIConfig.UIColor.BlueHighlight;
                }     
                if (statusGroup != null) {
                    statusGroup.SetVisible(true);                       
                }
                
                if (itemDisplay != null) {
                    itemDisplay.bgImg.material = doneMaterial;
                    itemDisplay.bgImg.color = UIConfig.UIColor.White;
                }   
                // Small cards hide the reward image and clear its reference in every non-equipped
                // state, and show it again only when equipped.
                if (smallCard) {                    
                    itemDisplay.imgReward.gameObject.SetActive(false);
                    itemDisplay.imgReward.ImageRef = null;
                }

                AddParticle(false);
            break;
            case EquipState.EQUIP:                
                if (_isLocked) {
                    statusImg.sprite = lockSprite;
                    statusImg.color = UIConfig.UIColor.RarityColors[(int)Rarity.COMMON];
                } else {
                    statusImg.sprite = addSprite;

                    statusImg.color = UIConfig.UIColor.Orange;
                }

                if (statusGroup != null) {
                    statusGroup.SetVisible(true);                       
                }

                if (itemDisplay != null) { 
                    itemDisplay.bgImg.material = itemDisplay.equipMaterial;
                    itemDisplay.bgImg.color = UIConfig.UIColor.White;
                }
                if (smallCard) {
                    itemDisplay.imgReward.gameObject.SetActive(false);
                    itemDisplay.imgReward.ImageRef = null;
                }
                // The add particle plays only for an equippable slot that isn't level-locked;
                // every other state stops it.
                AddParticle(!_isLocked);
            break;
            case EquipState.BUILD:
                if (_isLocked) {
                    statusImg.sprite = lockSprite;
                    statusImg.color = UIConfig.UIColor.RarityColors[(int)Rarity.COMMON];
                } else {
                    statusImg.sprite = buildSprite;

                    statusImg.color = UIConfig.UIColor.Orange;
                }

                if (statusGroup != null) {
                    statusGroup.SetVisible(true);                       
                }
                
                if (itemDisplay != null) { 
                    itemDisplay.bgImg.material = itemDisplay.equipMaterial;
                    itemDisplay.bgImg.color = UIConfig.UIColor.White;
                }

                if (smallCard) {
                    itemDisplay.imgReward.gameObject.SetActive(false);
                    itemDisplay.imgReward.ImageRef = null;
                }
                AddParticle(false);
            break;
            // Reached for EQUIPPED: the status group and image are hidden. The equipped sprite is
            // still assigned, when one is set, so the image is ready if it is shown again.
            default:
                if (statusGroup != null) {
                    statusGroup.SetVisible(false);
                }

                if (equippedSprite != null) {
                    statusImg.sprite = equippedSprite;
                    statusImg.color = UIConfig.UIColor.WhiteGray;
                }
                statusImg.gameObject.SetActive(false);
                if (smallCard) {
                    itemDisplay.bgImg.color = new Color(.7058824f, .7058824f, .7058824f);
                    itemDisplay.imgReward.gameObject.SetActive(true);
                }
                AddParticle(false);
            break;
        }
    }

    /// <summary>
    /// Does nothing when no particle system is assigned; true plays it and false stops it.
    /// </summary>
    public void AddParticle(bool test) {
        if (addParticle == null) {
            return;
        } 

        if (test) {
            addParticle.Play();
        } else {
            addParticle.Stop();
        }
    }

    public void PlayUnlock() {
        if (unlockSlotEffect != null) {
            unlockSlotEffect.Play();
        }
    }

    /// <summary>
    /// EQUIPPED has no case of its own in SetStatus and is handled by the default branch.
    /// </summary>
    public enum EquipState {
        EQUIPPED,
        EQUIP,
        BUILD,
        GET
    }    
}
