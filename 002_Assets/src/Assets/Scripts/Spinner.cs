/*
 * Spins a set of transforms together. Each frame it adds the per-axis rates, scaled by
 * smoothDeltaTime, into one shared Euler angle and assigns that as each target's local rotation.
 * StartSpin and StopSpin ramp the rates with DOTween.
 */
using UnityEngine;
using DG.Tweening;

public class Spinner : MonoBehaviour {	

	public Transform[] stuffToSpin;
	public float Xrate;
	public float Yrate;
	public float Zrate;
	public bool spinOnStart=true;

	
	private bool _isSpinning;
		
	private Vector3 _rot=Vector3.zero;
	
	public void StartSpin(Vector3 targetRate,float time) {

		// Kills tweens whose id is this component, which are the StopSpin ramps, so a pending stop
		// cannot clear _isSpinning after the restart.
		DOTween.Kill(this);
		Xrate = 0;
		Yrate = 0;
		Zrate = 0;
		_isSpinning=true;
		DOTween.To(()=>Xrate, x=> Xrate = x, targetRate.x, time).SetEase(Ease.InSine);
		DOTween.To(()=>Yrate, y=> Yrate = y, targetRate.y, time).SetEase(Ease.InSine);
		DOTween.To(()=>Zrate, z=> Zrate = z, targetRate.z, time).SetEase(Ease.InSine);
	}
	
	public void StopSpin(float time) {
		DOTween.To(()=>Xrate, x=> Xrate = x, 0, time).SetEase(Ease.OutSine).SetId(this);
		DOTween.To(()=>Yrate, y=> Yrate = y, 0, time).SetEase(Ease.OutSine).SetId(this);
		// _rot keeps its last value when spinning stops, so a later start continues from the same
		// angle.
		DOTween.To(()=>Zrate, z=> Zrate = z, 0, time).SetEase(Ease.OutSine).SetId(this).OnComplete(() => {	
			Xrate = 0;
			Yrate = 0;
			Zrate = 0;			
			_isSpinning=false;
		});

	}
	
	void Start() {
		_isSpinning = spinOnStart;
	}
	
	void Update () {
		if(_isSpinning) {
			_rot.x += Time.smoothDeltaTime*Xrate;
			_rot.y += Time.smoothDeltaTime*Yrate;
			_rot.z += Time.smoothDeltaTime*Zrate;
			for(int i= 0;i<stuffToSpin.Length;i++) {
				if(stuffToSpin[i] != null) {
					stuffToSpin[i].localRotation = Quaternion.Euler(_rot);
				}
			}
		}
	}
}
