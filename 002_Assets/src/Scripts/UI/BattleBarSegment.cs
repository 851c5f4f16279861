/*
 * One segment of a segmented bar. Its width scales with its capacity, and its fill and delta
 * strips are placed by anchors as fractions of that capacity.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleBarSegment : MonoBehaviour
{
    public RectTransform fill;
    public Image fillImg;

    public RectTransform bg;
    public Image bgImg;

    public RectTransform deltaFill;
    public Image deltaFillImg;
    
    int _max;

    public LayoutElement _layout { get; private set; }
    public float _defaultWidth { get; private set; }

    void Awake()
    {
        _layout = GetComponent<LayoutElement>();
        // SetMax scales from this cached width, so Awake must have run before SetMax is called.
        _defaultWidth = _layout.preferredWidth;
    }

    public int Max
    {
        get { return _max; }
    }

    public void SetColor(Color c)
    {
        fillImg.color = c;
    }

    public void SetMax(int max, int potentialMax)
    {
        _max = max;
        // Example: max 50 out of a potential 100 gives half the default width.
        _layout.preferredWidth = _defaultWidth * ((float) max/potentialMax);
    }

    public void SetCurrent(int current)
    {
        // A current value of 40 in a segment of 100 anchors the fill to 0.4 of the width.
        fill.anchorMax = new Vector2((float)current / _max, 1);
    }

    public void SetDeltaColor(Color c)
    {
        deltaFillImg.color = c;
    }

    public void SetDelta(int min, int max)
    {
        // An empty or reversed range collapses the strip to zero width at the left edge.
        if (min >= max)
        {
            deltaFill.anchorMin = new Vector2(0, 0);
            deltaFill.anchorMax = new Vector2(0, 1);
            return;
        }

        deltaFill.anchorMin = new Vector2((float)min / _max, 0);
        deltaFill.anchorMax = new Vector2((float)max / _max, 1);
    }
}
