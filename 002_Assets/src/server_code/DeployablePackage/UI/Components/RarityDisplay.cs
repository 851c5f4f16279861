/*
 * Draws a row of rarity stars from a template image. Clones are created on demand and kept for
 * reuse, and AnimateRarity highlights the last filled star with a tween sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class RarityDisplay : MonoBehaviour
{
    public Sprite emptySprite;
    public Sprite fullSprite;

    public UnityEngine.UI.Image baseImage;
    public Color emptyColor = Color.white;
    public Color fullColor = Color.white;

    int _rarity;
    int _maxRarity;

    List<UnityEngine.UI.Image> _images = new List<Image>();

    public void SetRarity(int rarity, int maxRarity)
    {
        // The template image itself serves as the first slot in the pool.
        if (_images.Count == 0)
            _images.Add(baseImage);

        // Loops over both maxRarity and the pool size, so leftover images from a larger earlier
        // call get hidden. For example, a pool of 5 with maxRarity 3 deactivates indices 3 and 4.
        for (var ix = 0; ix < maxRarity || ix < _images.Count; ix++)
        {
            UnityEngine.UI.Image img = null;

            if (ix < _images.Count)
            {
                img = _images[ix];
            }
            else
            {
                img = UnityEngine.GameObject.Instantiate(baseImage);
                img.transform.SetParent(transform, false);
                img.transform.localScale = Vector3.one;
                _images.Add(img);
            }

            img.sprite = (rarity > ix) ? fullSprite : emptySprite;
            img.color = (rarity > ix) ? fullColor : emptyColor;
            img.gameObject.SetActive((ix < maxRarity));
        }
    }

    /// <summary>
    /// Animates the star at index rarity - 1, so rarity must be at least 1 and within the pool. The
    /// colour fade of 1.5s is joined with a 1s punch scale, so both start together.
    /// </summary>
    public Sequence AnimateRarity(int rarity, int maxRarity)
    {
        Sequence seq = DOTween.Sequence();

        SetRarity(rarity, maxRarity);
        UnityEngine.UI.Image img = _images[rarity - 1];
        img.color = emptyColor;

        seq.Append(
            img.DOColor(fullColor, 1.5f)
        );

        seq.Join( 
            img.transform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.00f), 1.0f, 1, 0.2f)
            .SetEase(Ease.InBack)
        );
        return seq;
    }
}
