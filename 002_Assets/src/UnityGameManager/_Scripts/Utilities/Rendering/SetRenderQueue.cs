using UnityEngine;
using System.Collections;

public class SetRenderQueue : MonoBehaviour {
	/// <summary>
	/// Higher Values are more likely to be deraw later.
	/// </summary>
	[Tooltip("The Render Queue number; higher is later, 3000+ is transparent objects")] 
	public int  value = 2000;
	[Tooltip("Should we apply this to the shared materal, or force creation of a unique material instance per part?")]
	public bool shared = true;
	void Start () {
		Set ();
	}
	
	public void Set () {
		
		Renderer renderer = GetComponent<Renderer>();
		// In edit mode, or when shared, this changes the shared material and so every renderer
		// using it. In play mode renderer.material gives this renderer its own copy.
		if(Application.isPlaying && !shared)
		{
			// Yes, this silly statement is necessary since Unity always makes material on first access
			// It is not null checkable on first access
			if(renderer.material != null){
				renderer.material.renderQueue = value;
			}
		}
		else 
		{
			if(renderer.sharedMaterial != null){
				renderer.sharedMaterial.renderQueue = value;
			}
		}
	}
}
