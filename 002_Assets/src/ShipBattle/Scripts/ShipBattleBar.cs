/*
 * Drives a UI bar with a fill image and a delta image. The fill spans 0 to current over max, and
 * the delta strip spans between current and previous: red when the value fell, blue when it rose.
 * Update eases previous toward current each frame, so the strip shrinks away. AnimateTo sets a new
 * value and pulses the bar while it is below half of max. SetMax gives the divisor for every
 * anchor.
 */
using static UIConfig;
using UnityEngine;
using UnityEngine.UI;

public class ShipBattleBar : MonoBehaviour {
	public Image      barImg;
	public Image      deltaImg;
	public UIPulse   barPulse;
	public Color      tintColor = Color.white;
	private RectTransform _barRect;
	private RectTransform _deltaRect;
	private int           _max;
	private int           _previous;
	private int           _current;

	/// <summary>
	/// Setting both values jumps the bar with no delta strip.
	/// </summary>
	public  int   value {
		get { return _current; }
		set {
			SetCurrent(value);
			SetPrevious(value);
		}
	}
	public  int   previousValue {
		get { return _previous; }
		set { SetPrevious(value); }
	}

	private void Awake() {
		_barRect = barImg.gameObject.GetComponent<RectTransform>();
		_deltaRect = deltaImg.gameObject.GetComponent<RectTransform>();
	}

	public void SetMax(int max) {
		// An unchanged max returns early and skips the re-tint.
		if (_max == max) {
			return;
		}

		_max = max;
        if (barImg != null) barImg.color = tintColor;
        if (deltaImg != null) deltaImg.color = tintColor;
	}

	public void SetCurrent(int current) {
		_current = current;
		_barRect.anchorMax = new Vector2((float) current / _max, 1);
	}

	public void SetPrevious(int previous) {
		_previous = previous;
		int start, end;
        Color color;
		if (_current < _previous) {
			start = _current;
			end = _previous;
            color = UIColor.RedIncomplete;
		} else {
			start = _previous;
			end = _current;
            color = UIColor.BlueHighlight;
		}

		deltaImg.color = color;
		// Equal values collapse the strip to zero width at the left edge.
		if (start >= end) {
			_deltaRect.anchorMin = new Vector2(0, 0);
			_deltaRect.anchorMax = new Vector2(0, 1);
		}  else {
			_deltaRect.anchorMin = new Vector2((float) start / _max, 0);
			_deltaRect.anchorMax = new Vector2((float) end / _max, 1);
		}
	}

	public void AnimateTo(int target) {
		SetCurrent(target);
		// Re-applying previous redraws the strip against the new current.
		SetPrevious(_previous);
        if(barPulse != null) {
            // Thresholds use integer division: with max 100, values below 25 pulse fast with no
            // gap, values below 50 pulse slower, and 50 or above stops the pulse.
            if(_current < _max/4) {
                barPulse.speed = 0.65f;
                barPulse.delayBetweenPulses = 0f;
                if(!barPulse.IsPlaying()) {
                    barPulse.StartPulse();
                }
            } else if(_current < _max/2) {
                barPulse.speed = 0.75f;
                barPulse.delayBetweenPulses = 0.2f;
                if(!barPulse.IsPlaying()) {
                    barPulse.StartPulse();
                }
            } else {
                if(barPulse.IsPlaying()) {
                    barPulse.StopPulse(true);
                }
            }
        }
	}

	private void Update() {
        if(_current >= _max/2 || _current <= 0) {
            if(barPulse != null && barPulse.IsPlaying()){
                barPulse.StopPulse(true);
            }
        }
		if (_previous != _current) {
			// Rounding away from previous (ceiling when rising, floor when falling) moves it at
			// least one unit per frame, so it reaches current. Example: 100 toward 60 with t 0.033
			// gives 98.67, which floors to 98.
			float next = Mathf.Lerp(_previous, _current, Time.deltaTime * 2);
			SetPrevious(_previous < _current ? Mathf.CeilToInt(next) : Mathf.FloorToInt(next));
		}
	}
}
