/*
 * Runs an automated travel loop. WarpEngineInitiator creates a single persistent WarpEngine on
 * first use, and its Init and End start and stop travel. While travel is on, the engine visits
 * shuffled nav-map locations in turn. For each one it flashes the screen to hide the switch and
 * loads the target scene through GameInit.LoadScene under a temporary copy of the sun light. It
 * then rotates the ship into place over a random warp time and waits a random time in the system.
 * EndTravel only clears the flag, so the current warp and wait finish before the loop ends.
 */
using UnityEngine;
using TelveVia;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Excursion
{
	public static class WarpEngineInitiator
	{
        
        private static WarpEngine _engine;
        private static SpaceShip _ship;
        /// <summary>
        /// Created on first access and marked DontDestroyOnLoad, so the engine and its coroutine
        /// survive the scene loads that each warp performs.
        /// </summary>
        private static WarpEngine Engine
        {
            get
            {
                if (_engine == null)
                {
	                GameObject engineGO = new GameObject();
	                Object.DontDestroyOnLoad(engineGO);

	                engineGO.name = "__WarpEngine";

	                _engine = engineGO.AddComponent<WarpEngine>();

                }
                return _engine;
            }
        }

        public static void Init()
        {
            Engine.BeginTravel();
        }

        public static void End()
        {
            Engine.EndTravel();
        }

	}


	public class WarpEngine : MonoBehaviour
	{

		[SerializeField]
		private float _warpFlashTime = 0.25f;

		[SerializeField]
		private Color _flashColor = new Color(0.9f, 0.95f, 1f);

		[SerializeField]
		private float _minWarpTime = 1.5f;
		[SerializeField]
		private float _maxWarpTime = 20;

		[SerializeField]
		private float _minTimeInSystem = 10;
		[SerializeField]
		private float _maxTimeInSystem = 20;

		private List<Location> _locations;
		private int _locationIndex;
		private bool ShouldTravel { get; set; }
		private Coroutine _travelRoutine;

		private SpaceShip Ship
		{
			get
			{
				return SpaceShip.instance;
			}
		}

		private SpaceCamera SpaceCam
		{
			get
			{
				return SpaceCamera.instance;
			}
		}

        private static HUD _hud;
        /// <summary>
        /// Found once and cached in a static field.
        /// </summary>
        private static HUD Hud
        {
            get
            {
                if (_hud == null)
                {
                    _hud = UIMgr.Instance.FindPanel<HUD>();
                }
                return _hud;
            }
        }

		/// <summary>
		/// Built once from the nav map, leaving out two maps and then shuffled; later changes to
		/// the nav map are not picked up.
		/// </summary>
		private List<Location> Locations
		{
			get
			{
				if (_locations == null)
				{
					_locations = Account.Instance.character.navMap.AllLocations.Where(loc => loc.FindMapFile() != "map_testsystem_testplace" && loc.FindMapFile() != "map_cytherion_blackhole").ToList();
					_locations.Shuffle();
				}

				return _locations;
			}
		}

		private Location NextLocation()
		{
			// Wraps around after the last location: with 5 locations, the call after index 4
			// returns the first one again.
			if (_locationIndex == Locations.Count)
			{
				_locationIndex = 0;
			}

			Location loc = Locations[_locationIndex];
			++_locationIndex;
			return loc;
		}

		public void BeginTravel()
		{
            Hud.gameObject.SetActive(false);
			Ship.ShouldAutoRotateCamera = true;

			ShouldTravel = true;
			// A second BeginTravel while the loop is running only sets the flag again, so one
			// Travel coroutine runs at a time.
			if (_travelRoutine == null)
			{
				_travelRoutine = StartCoroutine(Travel());
			}
		}

		public void EndTravel()
		{
			Hud.gameObject.SetActive(true);
			Ship.ShouldAutoRotateCamera = false;

			ShouldTravel = false;
		}

		private IEnumerator Travel()
		{
			while (ShouldTravel)
			{
				float warpTime = Random.Range(_minWarpTime, _maxWarpTime);

				Location newLoc = NextLocation();

				yield return WarpToLocation(newLoc, warpTime);
				
				float nextWaitTime = Random.Range(_minTimeInSystem, _maxTimeInSystem);
				yield return new WaitForSeconds(nextWaitTime);
			}
			// Cleared so a later BeginTravel starts a new loop.
			_travelRoutine = null;
		}

		private IEnumerator WarpToLocation(Location location, float warpTime)
		{
			Ship.inWarp = true;
			Ship.MoveShipForTravel(true);

			yield return Yielders.Seconds(1f);

			// Saved so the ship can start from its pre-warp rotation after the new scene loads.
			var shipStartRot = Ship.transform.rotation;

			// flash to hide warp
            yield return StartCoroutine(SceneFader.instance.FadeCoroutine(_warpFlashTime + 0.1f, _flashColor, 0f, 1, false, Ease.InCubic));

			// Warp camera mode and the layer change happen while the flash covers the screen.
			SpaceCam.SetWarp(true);
			Ship.transform.SetLayerRecursive(27);

			yield return StartCoroutine(SceneFader.instance.FadeCoroutine(_warpFlashTime + 0.1f, _flashColor, 1, 0));
			
			GameObject sun = SunLight.instance.gameObject;
			// The copy carries the sun's settings in a separate object, so the lighting does not
			// rely on the original sun surviving LoadScene.
			GameObject tempSun = GenerateTempSun(sun);
			tempSun.GetComponent<Light>().enabled = true;

			yield return StartCoroutine(GameInit.instance.LoadScene(location, true));

			Material skybox = RenderSettings.skybox;
			// The skybox is removed for the warp and put back during cleanup.
			RenderSettings.skybox = null;
			
			Ship.Goto(-1);

			Quaternion end = Quaternion.identity;
			if (Ship.shipParent != null)
			{
				end = Ship.shipParent.rotation;
			}

			// The ship turns from its old rotation to shipParent's rotation over warpTime, or to
			// identity if there is no parent.
			Ship.transform.rotation = shipStartRot;
			Ship.transform.DORotate(end.eulerAngles, warpTime).SetEase(Ease.InOutCubic);

	
			Color newBackground = SpaceCam.cam.backgroundColor;
			SpaceCam.cam.DOColor(newBackground, warpTime);

			yield return new WaitForSeconds(warpTime);

			// flash again back to normal
			yield return StartCoroutine(SceneFader.instance.FadeCoroutine(_warpFlashTime, _flashColor, 0, 1));

			// cleanup / end
			UnityEngine.Object.DestroyImmediate(tempSun);
			SpaceCam.SetWarp(false);
			RenderSettings.skybox = skybox;

			// Moves the ship back from layer 27 to layer 17.
			Ship.transform.SetLayerRecursive(17);
			Ship.inWarp = false;
			Ship.MoveShipForTravel(false);

			yield return StartCoroutine(SceneFader.instance.FadeCoroutine(_warpFlashTime, _flashColor, 1, 0));
		}

		private GameObject GenerateTempSun(GameObject sun)
		{
			// The light is created disabled; WarpToLocation enables it.
			GameObject go = new GameObject("temp sun");
			
			Light sunLight = sun.GetComponent<Light>();
			Light li = go.AddComponent<Light>();
			li.color = sunLight.color;
			li.intensity = sunLight.intensity;
			li.range = sunLight.range;
			li.transform.position = sunLight.transform.position;
			li.transform.rotation = sunLight.transform.rotation;
			li.type = sunLight.type;
			li.enabled = false;

			return go;
		}
	}
}
