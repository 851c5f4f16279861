/*
 * Drives a looping pulse on this object, tweening scale, an Image or RawImage color, a material
 * float and a material color, each only when its setting is active, from min up to max and back.
 * BuildSequence nests one two-step sub-sequence per active channel, inserts each at time zero so
 * they run in parallel, adds a pause of delayBetweenPulses, and loops the result forever.
 * MasterSequence builds the sequence lazily and leaves it paused. StartPulse restarts it,
 * StopPulse pauses it at once or flags a pause for the end of the cycle, and StopImmediate or
 * OnDestroy kills it.
 */
using UnityEngine;

using DG.Tweening;
using UnityEngine.UI;

public class UIPulse : MonoBehaviour
{
	[System.Serializable]
	public class ScaleSettings
    {
		public bool active = false;
		public Vector3 min = Vector3.one;
		public Vector3 max = Vector3.one;
    }

	[System.Serializable]
	public class ImageSettings
    {
		public bool active = false;
		public Image target;
		public RawImage rawTarget;
		public Color min = Color.white;
		public Color max = Color.white;
    }

	[System.Serializable]
	public class MaterialFloatSettings
    {
		public bool active = false;
		public string name;
		public Vector2 minMax;
    }

	[System.Serializable]
	public class MaterialColorSettings
    {
		public bool active = false;
		public string name;
		public Color min = Color.white;
		public Color max = Color.white;
    }

	public ScaleSettings scale;
	public ImageSettings image;
	public MaterialFloatSettings materialFloat;
	public MaterialColorSettings materialColor;

	public bool beginOnStart;

	/// <summary>
	/// Duration of one out-and-back pulse, not counting delayBetweenPulses: each half lasts speed *
	/// 0.5, so speed 1 gives 0.5 s up and 0.5 s down.
	/// </summary>
	public float speed = 1;
	public Ease easeIn = Ease.InCubic;
	public Ease easeOut = Ease.OutCubic;
	public float delayBetweenPulses;
	public bool ignoreTimeScale;
	public LoopType loopType;

	private Sequence _masterSequence;
	/// <summary>
	/// Set by StopPulse(true) and read by the OnStepComplete callback, which pauses the sequence
	/// once the current loop finishes.
	/// </summary>
	private bool needsKill = false;

	//===========================================================================
	//= Unity methods ==---------------------------------------------------------
	//===========================================================================
	private void Start()
    {
		if (beginOnStart)
			StartPulse();
    }

	private void OnDestroy()
	{
		StopImmediate();
	}

	//===========================================================================
	//= Public methods ==--------------------------------------------------------
	//===========================================================================
	public Sequence MasterSequence
	{
		get
		{
			// Building on first access lets StartPulse and StopPulse work without an explicit
			// BuildSequence call.
			if (_masterSequence == null)
				BuildSequence();

			return _masterSequence;
		}
	}

	//===========================================================================
	public void BuildSequence()
	{
		float seconds = speed * 0.5f;

		// A rebuild kills the old sequence without completing it, so animated values stay where
		// they were instead of snapping to the end.
		if (_masterSequence != null)
        {
			_masterSequence.Kill(false);
			_masterSequence = null;
        }

		_masterSequence = DOTween.Sequence();
		_masterSequence.SetUpdate(ignoreTimeScale);
		if (scale.active)
        {
			Sequence scaleTween = DOTween.Sequence();

			scaleTween.Append(transform.DOScale(scale.max, seconds).SetEase(easeIn));
			scaleTween.Append(transform.DOScale(scale.min, seconds).SetEase(easeOut));

			// Inserting at 0 makes every active channel start together, so the master length is
			// the longest channel plus the trailing interval.
			_masterSequence.Insert(0, scaleTween);
        }

		if (image.active)
		{
			if (image.target != null)
            {
				Sequence colorTween = DOTween.Sequence();

				colorTween.Append(image.target.DOColor(image.max, seconds).SetEase(easeIn));
				colorTween.Append(image.target.DOColor(image.min, seconds).SetEase(easeOut));

				_masterSequence.Insert(0, colorTween);
			}

			if (image.rawTarget != null)
			{
				Sequence rawTween = DOTween.Sequence();

				rawTween.Append(image.rawTarget.DOColor(image.max, seconds).SetEase(easeIn));
				rawTween.Append(image.rawTarget.DOColor(image.min, seconds).SetEase(easeOut));

				_masterSequence.Insert(0, rawTween);
			}
        }

		if (materialFloat.active)
        {
			Sequence floatTween = DOTween.Sequence();
			Material mat = GetComponent<Renderer>().material;
			floatTween.Append(mat.DOFloat(materialFloat.minMax.y, materialFloat.name, seconds).SetEase(easeIn));
			floatTween.Append(mat.DOFloat(materialFloat.minMax.x, materialFloat.name, seconds).SetEase(easeOut));

			_masterSequence.Insert(0, floatTween);
        }

		if (materialColor.active)
		{
			Sequence colorTween = DOTween.Sequence();
			colorTween.SetUpdate(ignoreTimeScale);

			Material mat = GetComponent<Renderer>().material;
			colorTween.Append(mat.DOColor(materialColor.max, materialColor.name, seconds).SetEase(easeIn));
			colorTween.Append(mat.DOColor(materialColor.min, materialColor.name, seconds).SetEase(easeOut));

			_masterSequence.Insert(0, colorTween);
		}

		_masterSequence.AppendInterval(delayBetweenPulses);
		// -1 loops forever; with LoopType.Yoyo the whole cycle, trailing interval included, plays
		// backwards on alternate loops.
		_masterSequence.SetLoops(-1, loopType);

		// Runs at the end of each loop, so a deferred stop pauses exactly on a cycle boundary,
		// then clears the flag.
		_masterSequence.OnStepComplete(() =>
		{
			if (needsKill)
				_masterSequence.Pause();

			needsKill = false;
		});

		// Left paused so that building never starts playback; StartPulse's Restart begins from the
		// start.
		_masterSequence.Pause();
	}

	//===========================================================================
	public void StartPulse()
	{
		needsKill = false;
		// A sequence paused by StopPulse restarts from its beginning rather than resuming
		// mid-pulse.
		if (!MasterSequence.IsPlaying())
			MasterSequence.Restart();
	}

	//===========================================================================
	public void StopPulse(bool waitUntilComplete = true)
	{
		// true defers the pause to the next loop end through needsKill; false pauses immediately,
		// leaving values partway.
		if (waitUntilComplete)
        {
			needsKill = true;
        }
		else
        {
			MasterSequence.Pause();
		}
	}

	//===========================================================================
	public void StopImmediate()
	{
		if (_masterSequence != null)
		{
			_masterSequence.Kill(false);
			_masterSequence = null;
		}
	}

	//===========================================================================
	public bool IsPlaying()
    {
		bool playing = false;

		// Reads the field rather than MasterSequence so that a query never builds a sequence.
		if (_masterSequence != null)
			playing = MasterSequence.IsPlaying();

		return playing;
    }

}
