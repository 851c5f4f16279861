/*
 * Plays the shuttle deployment effect on the Popup layer. Entering the panel starts a coroutine
 * that shows the shuttle, plays its particles and animation clip, waits for the clip's length,
 * then stops the particles and closes the panel.
 */
using UnityEngine;
using System.Collections;

public class DeployShuttlePanel : UIPanel 
{
	public GameObject deployShuttleGB;
	public ParticleSystem flashParticles;
	public Animation deployShuttleAnimation;
	
	
	public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Popup; }
    }

	void Start()
	{
		
	}
	
	protected override void OnEnter()
	{
		base.OnEnter();
		StartCoroutine(DeployEvent());
	}
	
	
	IEnumerator DeployEvent()
	{
		deployShuttleGB.SetActive(true);
		flashParticles.Play();
		deployShuttleAnimation.Play(deployShuttleAnimation.clip.name);
		
		float temp = deployShuttleAnimation.clip.length;
		
		yield return new WaitForSeconds(temp);
		
		StopShuttle();
		
		yield break;
	}
	
	void StopShuttle()
	{
		
		flashParticles.Stop();		
		Close();
	}
}
