/*
 * Turns the public firing flags into one-shot events. Update compares each flag with its last seen
 * value and raises the matching event only when the flag goes from false to true. BeginShot clears
 * both flags and their history.
 */
using UnityEngine;

public class BattleShipState : MonoBehaviour
{
	public event UnityEngine.Events.UnityAction OnFirePhasers;
	public event UnityEngine.Events.UnityAction OnFireTorpedos;

	public bool firingPhasers = false;
	public bool firingTorpedos = false;

	private bool oldFiringPhasers = false;
	private bool oldFiringTorpedos = false;

	public void BeginShot()
	{
		firingPhasers = false;
		firingTorpedos = false;
		oldFiringPhasers = false;
		oldFiringTorpedos = false;
	}

	void Update()
	{
		if(firingPhasers != oldFiringPhasers)
		{
			oldFiringPhasers = firingPhasers;
			if(firingPhasers && OnFirePhasers != null)
			{
				OnFirePhasers();
			}
		}

		if(firingTorpedos != oldFiringTorpedos)
		{
			oldFiringTorpedos = firingTorpedos;
			if(firingTorpedos && OnFireTorpedos != null)
			{
				OnFireTorpedos();
			}
		}
	}
}
