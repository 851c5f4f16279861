/*
 * Scales a loot box's particle effects and highlight to its rarity.
 */
using UnityEngine;
using UnityEngine.UI;

public class GauntletLootBoxParticle : MonoBehaviour {
    public ParticleSystem hemiParticles;
    public ParticleSystem sparkParticles;
    public UIPulse itemPulse;

    public Image radialImg;

    public Color[] qualityColors;

    public void SetRarity(int rarity) {
        Debug.Log("This box is rarity" + rarity.ToString());
        // Rarity 1 hides the whole effect. Higher rarities grow it linearly, so rarity 3 gives a
        // start size of 7.5, at most 9 sparks and the color at qualityColors[2], which means
        // qualityColors must have at least rarity entries.
        if (rarity == 1) {
            gameObject.SetActive(false);
            itemPulse.enabled = false;
            radialImg.gameObject.SetActive(false);
        } else {
            hemiParticles.startSize = 2.5f * rarity;
            sparkParticles.maxParticles = 3 * rarity;
            hemiParticles.startColor = qualityColors[rarity - 1];
            gameObject.SetActive(true);
            radialImg.color = qualityColors[rarity - 1];
            sparkParticles.startColor = qualityColors[rarity - 1];
            radialImg.gameObject.SetActive(true);
            itemPulse.enabled = true;
        }
    }
}
