/*
 * Draws a value as a row of segments that each hold up to segmentSize units, plus a delta strip
 * marking the gap between a lagging previous value and the current one. SetMax builds the
 * segments, SetCurrent spreads the current value across them, and SetPrevious spreads the gap
 * range. Update then moves the previous value toward the current one each frame, so the gap
 * shrinks. Setting value snaps both together, while AnimateTo changes only the current value so
 * the gap animates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleBar : MonoBehaviour
{
    public Image barImg;
    public Image barImg2;
    public RectTransform segmentRoot;
    public BattleBarSegment segmentPrefab;
    public TextMeshProUGUI txtPercent;

    public Color tintColor = Color.white;
    public bool showPercent = true;
    public int segmentSize = 100;
    public int maxBars = 20;
    
    int _max;
    int _previous;
    int _current;

    float _defaultBarWidth;

    void Awake()
    {
        // Cached before any SetAbsoluteMax call resizes the root, so later widths are always
        // scaled from the original width.
        _defaultBarWidth = segmentRoot.sizeDelta.x;
    }

    public int value
    {
        get { return _current; }
        set
        {
            SetCurrent(value);
            SetPrevious(value);
        }
    }

    public int previousValue
    {
        get { return _previous; }
        set { SetPrevious(value); }
    }

    public void SetSegmented(int segSize, int max)
    {
        segmentSize = segSize;
        SetMax(max);
    }

    public void SetAbsoluteMax(int max)
    {
        // Example: max 1000 with 20 bars of 100 gives 0.5, so the root becomes half its original
        // width.
        float barFillPercentage = max / ((float)maxBars * segmentSize);
        segmentRoot.sizeDelta = new Vector2(_defaultBarWidth * barFillPercentage, segmentRoot.sizeDelta.y);
    }

    public void SetMax(int max)
    {
        // Returns early when max is unchanged; since _max starts at 0, a first call with 0 builds
        // nothing.
        if (_max == max) return;
        _max = max;

        // Generate the segments
        segmentRoot.ClearChildren();
        _segments.Clear();
        int ii = _max;
        // Example: max 250 with segmentSize 100 builds segments of 100, 100 and 50, and the last
        // one is drawn at half width.
        while (ii > 0)
        {
            int fill = Mathf.Min(ii, segmentSize);

            var segment = Instantiate(segmentPrefab);
            segment.SetMax(fill, segmentSize);
            
            segment.transform.SetParent(segmentRoot, false);

            segment.fillImg.color =
                new Color(tintColor.r, tintColor.g, tintColor.b, 0.8039216f);

            _segments.Add(segment);

            ii -= fill;
        }

        if (barImg != null)
        {
            barImg.color = tintColor;
        }

        if (barImg2 != null)
        {
            barImg2.color = tintColor;
        }
        if (!showPercent && txtPercent != null)
        {
            txtPercent.color = UIConfig.UIColor.Transparent;
        }

    }

    private readonly System.Collections.Generic.List<BattleBarSegment> _segments = new System.Collections.Generic.List<BattleBarSegment>();

    public void SetCurrent(int current)
    {
        _current = current;

        int count = _segments.Count;
        int fill = _current;
        // Fills the segments in order, so 180 over segments of 100, 100 and 50 gives 100, 80 and
        // 0.
        for (int ii = 0; ii < count; ii++)
        {
            var segment = _segments[ii];
            int val = Mathf.Min(fill, segment.Max);
            segment.SetCurrent(val);

            segment.fillImg.color =
                new Color(tintColor.r, tintColor.g, tintColor.b, 0.8039216f);

            fill -= val;
        }

        if (txtPercent != null)
        {
            float level = ((float) _current / _max) * 100;
            txtPercent.text = string.Format("{0}%", Mathf.Round(level));
        }
    }

    public void SetPrevious(int previous)
    {
        _previous = previous;

        int min;
        int max;
        Color color;
        // The gap is red when the value fell and blue when it rose; min and max are its lower and
        // upper bounds.
        if (_current < _previous)
        {
            min = _current;
            max = _previous;
            color = UIConfig.UIColor.RedIncomplete;
        }
        else
        {
            min = _previous;
            max = _current;
            color = UIConfig.UIColor.BlueHighlight;
        }

        int count = _segments.Count;
        // Each segment takes its share of the range and passes the rest on. With min 120, max 180
        // and segments of 100, 100 and 50, the first gets an empty delta, the second gets 20 to
        // 80, and the third gets nothing.
        for (int ii = 0; ii < count; ii++)
        {
            var segment = _segments[ii];
            int segMin = Mathf.Clamp(min, 0, segment.Max);
            int segMax = Mathf.Clamp(max, 0, segment.Max);
            segment.SetDeltaColor(color);
            segment.SetDelta(segMin, segMax);

            min -= segMin;
            max -= segMax;
        }
    }

    public void AnimateTo(int target)
    {
        SetCurrent(target);
        // Previous is left unchanged, so this call only redraws the delta against the new current
        // value.
        SetPrevious(_previous);
    }

    void Update()
    {
        if (_previous != _current)
        {
            // Rounding up when rising and down when falling moves previous by at least one each
            // frame, so it lands exactly on current instead of approaching it forever.
            float next = Mathf.Lerp(_previous, _current, Time.deltaTime * 2);
            SetPrevious(_current > _previous ? Mathf.CeilToInt(next) : Mathf.FloorToInt(next));
        }
    }
}
