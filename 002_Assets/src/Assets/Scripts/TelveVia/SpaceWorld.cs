using UnityEngine;

namespace TelveVia
{
	public class SpaceWorld : SingletonMonoBehaviour<SpaceWorld, DontCreateOnRequest>
	{
		private bool _rendering = true;

		// The space scene is hidden, not stopped: its renderers and the space camera go dark while another view (the sector map) shows.
		public bool rendering
		{
			get { return _rendering; }
			set
			{
				_rendering = value;
				// Inactive children are included, so renderers on disabled objects are switched
				// too and come back in the matching state when reactivated.
				Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
				for (int i = 0; i < renderers.Length; i++)
				{
					renderers[i].enabled = value;
				}
				if (SpaceCamera.exists)
				{
					SpaceCamera.instance.cam.enabled = value;
				}
			}
		}

		// The player's ship waits in the space that loads; one without its model yet (a new game) loads it here, as after a battle.
		void Start()
		{
			if (SpaceShip.instance != null && SpaceShip.instance.model == null)
			{
				SpaceShip.instance.LoadModelAsync();
			}
		}

		/// <summary>
		/// Kept where the scene places it and destroyed with that scene.
		/// </summary>
		protected override bool IsOrganizedInHierarchy()
		{
			return false;
		}

		protected override bool IsDontDestroyOnLoad()
		{
			return false;
		}
	}
}
