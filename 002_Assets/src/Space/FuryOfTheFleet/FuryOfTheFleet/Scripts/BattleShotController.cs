/*
 * Runs a two-ship battle scene: it binds two ship models to their scene state holders, plays
 * camera shot animations (one clip or a timed sequence), and fills named background slots with
 * extra ships on every shot. The Init coroutine parents the ships and starts their battle over
 * several frames; PlayShot then plays clips and rearranges the background ships, Update steps any
 * queued clip sequence, and EndBattle tears everything down. Hits that deal damage pass back
 * through the nested ship wrapper into camera shake and screen-effect punches. backgroundShips and
 * deadShips are shared state: pairs killed in a background exchange move to deadShips and are
 * hidden on later shots.
 */
using TelveVia.ExtensionMethods;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace TelveVia
{
	/// <summary>
	/// Awake, Start and Update also run in edit mode, so CheckForNextClip counts down with
	/// Time.deltaTime outside play mode too.
	/// </summary>
	[ExecuteInEditMode]
	public class BattleShotController : MonoBehaviour {

		/// <summary>
		/// Wraps one combatant: the scene-side BattleShipState whose transform hosts the model, the
		/// model itself, and a back-reference to the controller used for hit shake.
		/// </summary>
		[System.Serializable]
		public class BattleShip
		{
			public SpaceShipModel model { get; private set; }
			public BattleShipState state;
			public BattleShotController controller;

			public void Init(SpaceShipModel gfx, BattleShotController control)
			{
				// Returns silently when state or gfx is null, leaving model and controller
				// unassigned.
				if (state == null)
				{
					return;
				}
				
				if (gfx == null)
				{
					return;
				}

				controller = control;
				model = gfx;
				// Existing children are cleared before the new model is parented, so the new model
				// is the only child of the state transform.
				state.transform.ClearChildren();
				model.transform.parent = state.transform;
				model.transform.Reset();

				// Cleanup removes this same handler, so each Init needs a matching Cleanup or a
				// reused model would shake the camera once per subscription.
				model.OnHitByWeapon += DoCamShake;
			}

			/// <summary>
			/// Passing true also resets the status effect and re-enables renderers; false only
			/// unhooks the handler, clears isDead and runs the model's combat cleanup.
			/// </summary>
			public void Cleanup(bool ifPlayer)
			{
				model.OnHitByWeapon -= DoCamShake;
				model.isDead = false;
				model.CleanupAfterCombat();

				if (ifPlayer)
				{
					model.SetStatusFX(ShipBattle.UnitStatus.None);
					model.EnableAllRenderers();
				}
			}

			/// <summary>
			/// Only hits with positive shield or hull damage shake the camera; null and zero-damage
			/// hits are ignored. Distance is measured to this wrapper's model, not to the model
			/// passed in.
			/// </summary>
			void DoCamShake (BattleWeaponType obj, WeaponHit hit, SpaceShipModel model)
			{
				if (hit != null)
				{
					if (hit.shieldDamage > 0 || hit.hullDamage > 0)
					{
						controller.DoHitCamShake(obj, this);
					}
				}
			}
		}

		/// <summary>
		/// EndBattle treats ship1 as the player ship; ship2 is the target of boss background fire.
		/// </summary>
		public BattleShip ship1 = new BattleShip();
		public BattleShip ship2 = new BattleShip();

		public Transform rootRotation;
		public Animation animCtrl;
		public LayeredCamShot cam;

		public bool bossFight;

		public Transform npc1;
		public Transform npc2;

		public Transform background1_1;
		public Transform background1_2;
		public Transform background2_1;
		public Transform background2_2;
		public Transform background3_1;
		public Transform background3_2;

		public List<SpaceShipModel> backgroundShips;
		public List<SpaceShipModel> deadShips;

		/// <summary>
		/// Cached in Start; any that stay null cause DoHitCamShake to skip that effect.
		/// </summary>
		LayeredCamShot_Drift camDrift;
		UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration camVignette;
		LensDirtiness camLensDirtiness;

		/// <summary>
		/// _pendingClips is null when no sequence is queued; _pendingClipIndex is the next clip to
		/// play and _timeToNextClip counts down the current clip's length.
		/// </summary>
		AnimationClip[] _pendingClips;
		int _pendingClipIndex;
		float _timeToNextClip;

		void Awake()
		{
			// Replaces any inspector assignment with the Animation component on this GameObject.
			animCtrl = GetComponent<Animation>();
		}

		void Start()
		{
			// if we've started from the editor, only go further if we actually have models loaded.
			if (Application.isPlaying && ((ship1.state == null) || (ship2.state == null)))
			{
				// Returning here leaves the camera components uncached, so hit shakes then do
				// nothing.
				return;
			}

			camDrift = cam.GetComponent<LayeredCamShot_Drift>();

			var spaceCam = SpaceCamera.instance;
			if (spaceCam != null)
			{
				camVignette = spaceCam.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
				camLensDirtiness = spaceCam.GetComponent<LensDirtiness>();
			}
		}

		/// <summary>
		/// Example: a ship 5 units from the camera gives 1 - 0.5 = 0.5, squared to 0.25, and a
		/// torpedo raises it to 0.625. At 10 units or more the amount is 0 and no effect runs.
		/// </summary>
		public void DoHitCamShake(BattleWeaponType weaponType, BattleShip ship)
		{
			float dist = Vector3.Distance(cam.transform.position, ship.model.transform.position);//active shooter
			float shakeAmount = 1 - Mathf.Clamp01(dist / 10);//shaking gets more intense the closer we are to the source
			shakeAmount *= shakeAmount;//exponential falloff

			if (weaponType == BattleWeaponType.Torpedo)
			{	//more powerful shaking for bigger weapons
				shakeAmount *= 2.5f;
			}

			if (shakeAmount > 0)
			{
				//ship rocking
				if (camDrift != null)
				{
					PropertyModifierTweener.Punch(camDrift, "globalAmplitudeScale", 
					                               () => camDrift.globalAmplitudeScale, 
					                               (x) => camDrift.globalAmplitudeScale = x,
					                               PropertyEntry.EvalMode.Greatest,
					                               shakeAmount, 0.8f);
				}

				//Unity's screen effects
				if (camVignette != null && camVignette.enabled)
				{
					// Amplitudes scale with shakeAmount: at 0.25, chromatic aberration is punched
					// by 2.5 and vignette intensity by 0.5.
					PropertyModifierTweener.Punch(camVignette, "chromaticAberration", 
					                              		() => camVignette.chromaticAberration, 
					                              		(x) => camVignette.chromaticAberration = x,
					                              		PropertyEntry.EvalMode.Greatest,
					                              		shakeAmount * 10, 0.8f);

					PropertyModifierTweener.Punch(camVignette, "intensity", 
					                              () => camVignette.intensity, 
					                              (x) => camVignette.intensity = x,
					                              PropertyEntry.EvalMode.Greatest,
					                              shakeAmount * 2, 0.8f);
				}

				//ISP's screen effects
				if (camLensDirtiness != null && camLensDirtiness.enabled)
				{
					// Dirtiness scales with shakeAmount, but bloom intensity (5) and threshold
					// (1.5) use fixed amplitudes once any shake occurs, and the threshold punch
					// uses EvalMode.Least where every other punch uses Greatest.
					PropertyModifierTweener.Punch(camLensDirtiness, "chromaticAberration", 
					                              () => camLensDirtiness.Dirtiness, 
					                              (x) => camLensDirtiness.Dirtiness = x,
					                              PropertyEntry.EvalMode.Greatest,
					                              shakeAmount * 3, 3.5f);
					
					PropertyModifierTweener.Punch(camLensDirtiness, "intensity", 
					                              () => camLensDirtiness.BloomIntensity * 2, 
					                              (x) => camLensDirtiness.BloomIntensity = x,
					                              PropertyEntry.EvalMode.Greatest,
					                              5, 1.5f);

					PropertyModifierTweener.Punch(camLensDirtiness, "threshold", 
					                              () => camLensDirtiness.threshold * 2, 
					                              (x) => camLensDirtiness.threshold = x,
					                              PropertyEntry.EvalMode.Least,
					                              1.5f, 1.5f);
				}
			}
		}
	
		void Update() {
			CheckForNextClip();
		}

		/// <summary>
		/// Must run as a coroutine. BeginBattle is spread across frames: ship1, then ship2 on the
		/// next frame, then one background ship per frame. deadShips is created only at the end, so
		/// shots should start after the coroutine finishes.
		/// </summary>
		public IEnumerator Init(SpaceShipModel s1, SpaceShipModel s2, List<SpaceShipModel> bgModels)
		{
			ship1.Init(s1, this);
			ship2.Init(s2, this);

			var cl = cam.gameObject.GetComponentInChildren<CameraLerp>();
			// The camera's Z offset comes from the player ship's zoom X value.
			cl.offset = cl.CalculateZOffset(s1.shipZoom.x);

			s1.BeginBattle();
			s1.animAD.PlayClip("combat", "enter", 1, WrapMode.Once, false);
			yield return null;
			s2.BeginBattle();
			s2.animAD.PlayClip("combat", "enter", 1, WrapMode.Once, false);
			yield return null;

			backgroundShips = bgModels;
			for (int i = 0; i < bgModels.Count; ++i)
			{
				bgModels[i].BeginBattle();
				yield return null;
			}
			
			deadShips = new List<SpaceShipModel>();
		}

		/// <summary>
		/// Clearing the queued sequence first stops Update from starting another clip mid-teardown.
		/// ship2 is always destroyed; ship1 is destroyed only when destroyPlayerShip is true,
		/// otherwise it gets the player cleanup and is kept.
		/// </summary>
		public void EndBattle(bool destroyPlayerShip)
		{
			_pendingClips = null;

			ship1.Cleanup(!destroyPlayerShip);
			ship1.model.animAD.PlayClip("combat", "exit", 1, WrapMode.Once, false);
			ship2.Cleanup(false);
			ship2.model.animAD.PlayClip("combat", "exit", 1, WrapMode.Once, false);

			ObjectPool.DestroyByGroupName(SpaceShipModel.kPoolName, true);
			//these will be pooled by objectpool
			GameObject.DestroyObject(ship2.model.gameObject);
			if (destroyPlayerShip)
			{
				GameObject.DestroyObject(ship1.model.gameObject);
			}

			for (int i = 0; i < backgroundShips.Count; ++i)
			{
				GameObject.DestroyObject(backgroundShips[i]);
			}
			backgroundShips.Clear();

			for(int i = 0; i < deadShips.Count; ++i)
			{
				GameObject.DestroyObject(deadShips[i]);
			}
			deadShips.Clear();
		}

		/// <summary>
		/// Both ship states begin the shot before the clip starts and both models after it; StopAll
		/// halts any other clip on this Animation.
		/// </summary>
		void PlayClip(AnimationClip clip)
		{
			ship1.state.BeginShot();
			ship2.state.BeginShot();
			animCtrl.clip = clip;
			animCtrl.wrapMode = WrapMode.Once;
			clip.wrapMode = WrapMode.Once;
			animCtrl.Play(PlayMode.StopAll);
			ship1.model.BeginShot();
			ship2.model.BeginShot();
		}

		//wrapper for playing an animation so that anything in the clip isn't missed
		public void PlayShot(AnimationClip clip, bool npcInShot, bool allowFire)
		{
			// Dropping the queue keeps Update from cutting this single clip short with a later
			// sequence clip.
			_pendingClips = null;
			PlayClip(clip);
			SetupNpcsForShot(npcInShot, allowFire, clip.length);
		}

		public void PlayShot(AnimationClip[] clips, bool npcInShot, bool allowFire)
		{
			// clips must be non-empty because PlayNextPendingClip reads the first element
			// directly; the background exchange lasts for TotalClipLength over the whole array.
			_pendingClips = clips;
			_pendingClipIndex = 0;
			PlayNextPendingClip();

			SetupNpcsForShot(npcInShot, allowFire, clips.TotalClipLength());
		}

		/// <summary>
		/// Each call adds the root's local Y angle to this transform's rotation, so rotations build
		/// up across shots.
		/// </summary>
		void SetupNpcsForShot(bool npcInShot, bool allowFire, float duration)
		{
			//store the local rotation of the root object (chosen du jour by animators)
			float rY = rootRotation.localRotation.eulerAngles.y;
			//move shots and models so that their new position is where they should begin to be viewed from
			//(in the now rotated frame of reference)
			transform.Rotate(0, rY, 0);
			//clear the local rotation
			rootRotation.localRotation = Quaternion.identity;

			//set remaining models to inactive
			for (int i = 0; i < deadShips.Count; ++i)
			{
				deadShips[i].gameObject.SetActive(false);
			}
			// A copy lets the placement methods remove entries without changing backgroundShips;
			// whatever is left is hidden below.
			var availableBackgroundShips = new List<SpaceShipModel>(backgroundShips);
			if (bossFight)
			{
				PlaceBossBackgroundShips(availableBackgroundShips, allowFire);

			}
			else
			{
				PlaceRegularBackgroundShips(availableBackgroundShips, duration, npcInShot);
			}

			//remove any that we didn't get to place
			for (int i = 0; i < availableBackgroundShips.Count; ++i)
			{
				availableBackgroundShips[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Example with clips of 2, 3 and 4 seconds: clip 0 plays and the timer is set to 2; then
		/// clip 1 plays with a timer of 3; then clip 2 plays, the index reaches 3 and the queue is
		/// cleared, so the last clip finishes with no timer. Any overshoot past zero is dropped
		/// when the timer is reset.
		/// </summary>
		void PlayNextPendingClip()
		{
			var playing = _pendingClips[_pendingClipIndex];

			PlayClip(playing);
			++_pendingClipIndex;
			if (_pendingClipIndex < _pendingClips.Length)
			{
				_timeToNextClip = playing.length;
			}
			else
			{
				_pendingClips = null;
				_pendingClipIndex = 0;
			}
		}

		void CheckForNextClip()
		{
			if (_pendingClips == null || _pendingClips.Length == 0)
			{
				return;
			}

			_timeToNextClip -= Time.deltaTime;
			if (_timeToNextClip <= 0)
			{
				PlayNextPendingClip();
			}
		}

		/// <summary>
		/// Each pair slot needs two free ships. With 5 available and an NPC in shot, the NPC pair
		/// and background1 take 4 ships, and background2 and background3 are skipped.
		/// </summary>
		void PlaceRegularBackgroundShips(List<SpaceShipModel> available, float shotLength, bool npcInShot)
		{
			if (npcInShot)
			{
				SetBackgroundShipPair(available, npc1, npc2, shotLength);
			}

			SetBackgroundShipPair(available, background1_1, background1_2, shotLength);
			SetBackgroundShipPair(available, background2_1, background2_2, shotLength);
			SetBackgroundShipPair(available, background3_1, background3_2, shotLength);
		}

		/// <summary>
		/// The NPC slots always take the first remaining entry, not a random one. With fire set,
		/// every placed ship fires continuously at ship2's model.
		/// </summary>
		void PlaceBossBackgroundShips(List<SpaceShipModel> available, bool fire)
		{
			//put one at each npc ship location
			SetBackgroundShip(available, 0, npc1, fire);
			SetBackgroundShip(available, 0, npc2, fire);

			//the rest are random
			SetRandomBackgroundShip(available, background1_1, fire);
			SetRandomBackgroundShip(available, background1_2, fire);
			SetRandomBackgroundShip(available, background2_1, fire);
			SetRandomBackgroundShip(available, background2_2, fire);
			SetRandomBackgroundShip(available, background3_1, fire);
			SetRandomBackgroundShip(available, background3_2, fire);
		}

		void SetBackgroundShip(List<SpaceShipModel> available, int index, Transform parent, bool fire)
		{
			// An out-of-range index or null slot places nothing, and the ship stays available and
			// ends up hidden.
			if (index < available.Count && parent != null)
			{
				var model = available[index];

				available.RemoveAt(index);
				PlaceBackgroundShip(model, parent);

				if (fire)
				{
					model.FireContinuously(ship2.model);
				}
			}
		}

		void SetRandomBackgroundShip(List<SpaceShipModel> available, Transform parent, bool fire)
		{
			if (available.Count > 0)
			{
				int random = UnityEngine.Random.Range(0, available.Count);
				SetBackgroundShip(available, random, parent, fire);
			}
		}

		void PlaceBackgroundShip(SpaceShipModel model, Transform parent)
		{
			// The ship is activated first because an earlier shot may have hidden it; parenting
			// ignores world position so the model takes the slot's local frame.
			model.gameObject.SetActive(true);
			model.transform.SetParent(parent, false);
			model.transform.Reset();
			model.BeginShot();
		}

		void ShootAtEachOther(SpaceShipModel npcModel1, SpaceShipModel npcModel2, float shotLength)
		{
			// There is a 10% chance the exchange kills a ship and a 50% chance of which side fires
			// the killing shot. On a kill, both ships of the pair move to deadShips, so they are
			// hidden on later shots and destroyed by EndBattle.
			bool npcShotKillsTarget = UnityEngine.Random.Range(0, 10) < 1;
			bool npc1ShotFires = UnityEngine.Random.Range(0, 10) < 5;

			npcModel1.CreateBackgroundShots(npcModel2, shotLength, npc1ShotFires && npcShotKillsTarget, npcShotKillsTarget);
			npcModel2.CreateBackgroundShots(npcModel1, shotLength, !npc1ShotFires && npcShotKillsTarget, npcShotKillsTarget);

			if (npcShotKillsTarget)
			{
				backgroundShips.Remove(npcModel1);
				backgroundShips.Remove(npcModel2);

				deadShips.Add(npcModel1);
				deadShips.Add(npcModel2);
			}
		}

		void SetBackgroundShipPair(List<SpaceShipModel> available, Transform parent1, Transform parent2, float shotLength)
		{
			//need at least two availables
			if (available.Count > 1 && parent1 != null && parent2 != null)
			{
				// The exclusive upper bound leaves room for random + 1. Example: with 5 ships the
				// roll is 0–3, which rounds to 0 or 2, selecting pair (0,1) or (2,3).
				int random = UnityEngine.Random.Range(0, available.Count - 1);
				//force even index
				random = (random / 2) * 2;

				var model = available[random];
				var npcModel = available[random + 1];

				//remove from available list
				available.RemoveRange(random, 2);

				//place
				PlaceBackgroundShip(model, parent1);
				PlaceBackgroundShip(npcModel, parent2);

				ShootAtEachOther(model, npcModel, shotLength);
			}
		}
	}
}
