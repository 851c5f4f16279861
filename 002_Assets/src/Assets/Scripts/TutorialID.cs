using UnityEngine;

public class TutorialID : MonoBehaviour
{
	public string tutorial_id;

	private void OnEnable()
	{
		Register();
	}

	// a component made in code gets its id after OnEnable has run
	private void Start()
	{
		Register();
	}

	private void Register()
	{
		if (!string.IsNullOrEmpty(tutorial_id))
		{
			TutorialManager.instance.RegisterTutorialID(tutorial_id, gameObject);
		}
	}
}
