/*
 * Drives a ship's visuals in battle: firing weapons, receiving hits after a travel delay, status
 * and repair effects, rooms and crew bodies, and hiding the ship on death. Each shot raises
 * OnFireWeapon on the shooter; a coroutine then waits the weapon's travel time and raises
 * OnHitByWeapon on the target, if it still exists. Only one continuous-fire coroutine is tracked,
 * in _continuousFire, and Death and CleanupAfterCombat stop it. BeginBattle clears isDead and
 * shows the renderers that Death later hides, so the same model can fight again.
 */
using System;
using System.Collections;
using ShipBattle;
using UnityEngine;

namespace TelveVia
{
	public class SpaceShipModel : MonoBehaviour
	{
		public enum ShipSize
		{
			Small,
			Standard,
			Large
		}

		public class WeaponShot
		{
			public BattleWeaponType weaponType;
			public WeaponHit hit;
		}

		[Serializable]
		public class StatusFX
		{
			public UnitStatus status;
			public GameObject fx;
		}

		public const string kPoolName = "SpaceShipModel";

		public ShipSize shipSize = ShipSize.Standard;
		public Vector2 shipZoom = new Vector2(0.6f, 6f);
		public BattleWeaponType weapons = BattleWeaponType.Both;
		/// <summary>
		/// Seconds between a shot and its hit for each weapon; Deliver waits this long before
		/// raising the target's OnHitByWeapon.
		/// </summary>
		public float phaserTravelTime = 0.3f;
		public float torpedoTravelTime = 1f;
		public float continuousFireInterval = 1.5f;
		public AnimationAssistantDirector animAD;
		public StatusFX[] statusFX;
		public GameObject hullRepairFX;
		public GameObject shieldRepairFX;
		public GameObject scanFX;
		public float scanFXDuration = 3f;
		public GameObject[] rooms;
		public GameObject[] bodies;

		public bool inWarp;
		public bool inCombat;
		public bool isDead;

		public event Action<BattleWeaponType, bool> OnFireWeapon;
		public event Action<BattleWeaponType, WeaponHit, SpaceShipModel> OnHitByWeapon;

		/// <summary>
		/// Counts every shot announced, so that ChooseWeapon can alternate: an even count fires a
		/// phaser, an odd one a torpedo.
		/// </summary>
		private int _shotsFired;
		private Coroutine _continuousFire;

		public static AssetBundleLoadAssetOperation LoadModel(string modelName, bool isPlayer = false)
		{
			// The model name serves as both the bundle name and the asset name.
			return AssetBundleManager.instance.LoadAssetAsync(modelName, modelName, typeof(GameObject));
		}

		public static void UnloadModel(string modelName, bool isPlayer = false)
		{
			if (string.IsNullOrEmpty(modelName) || !AssetBundleManager.exists)
			{
				return;
			}
			// The player's bundle is unloaded at once; any other goes through the delayed unload.
			if (isPlayer)
			{
				AssetBundleManager.instance.UnloadAssetBundle(modelName);
			}
			else
			{
				AssetBundleManager.instance.UnloadAssetBundleDelayed(modelName);
			}
		}

		public void SetShip(ShipInfo ship)
		{
			if (ship != null && !string.IsNullOrEmpty(ship.name))
			{
				name = ship.name;
			}
		}

		public void ShowRooms(bool show)
		{
			SetAllActive(rooms, show);
		}

		public void BeginBattle()
		{
			inCombat = true;
			isDead = false;
			EnableAllRenderers();
		}

		public void BeginShot()
		{
			if (!isDead)
			{
				EnableAllRenderers();
			}
		}

		public void CleanupAfterCombat()
		{
			// Stopping every coroutine also cancels pending hits, effect timers, pending kills and
			// the death hide, not just continuous fire.
			StopAllCoroutines();
			_continuousFire = null;
			inCombat = false;
			SetBoarded(false);
			RemoveStatus();
			SetActive(hullRepairFX, false);
			SetActive(shieldRepairFX, false);
		}

		public void SetStatusFX(UnitStatus status)
		{
			if (statusFX == null)
			{
				return;
			}
			for (int i = 0; i < statusFX.Length; i++)
			{
				StatusFX entry = statusFX[i];
				if (entry != null && entry.status != UnitStatus.None)
				{
					// Each effect shows only when all of its status flags are set. Entries flagged
					// None are left untouched, and passing None hides all the rest.
					SetActive(entry.fx, (status & entry.status) == entry.status);
				}
			}
		}

		public void RemoveStatus()
		{
			SetStatusFX(UnitStatus.None);
		}

		public void SetBoarded(bool boarded)
		{
			SetAllActive(bodies, boarded);
		}

		public void HideBodies()
		{
			SetAllActive(bodies, false);
		}

		public void EnableAllRenderers()
		{
			SetRenderersEnabled(true);
		}

		public void RepairHullFor(float seconds)
		{
			ShowFor(hullRepairFX, seconds);
		}

		public void RepairShieldsFor(float seconds)
		{
			ShowFor(shieldRepairFX, seconds);
		}

		public void PlayScanFX()
		{
			ShowFor(scanFX, scanFXDuration);
		}

		public void Death(float delay)
		{
			// isDead blocks further firing and ends KeepFiring at its next check. BeginShot will
			// not show the renderers again until BeginBattle runs.
			isDead = true;
			StopFireContinuously();
			StartCoroutine(HideAfter(delay));
		}

		public void FireWeapon(SpaceShipModel target, WeaponShot shot)
		{
			if (isDead || target == null || shot == null)
			{
				return;
			}
			Fire(target, ChooseWeapon(shot.weaponType), shot.hit);
		}

		public void FireSuperWeapons(SpaceShipModel target, WeaponShot shot)
		{
			if (isDead || target == null || shot == null)
			{
				return;
			}
			// When both the shot and this ship allow both weapons, the phaser is only announced
			// and the torpedo alone delivers the hit. RaiseFire runs twice, so the alternation
			// count moves by two.
			if (shot.weaponType == BattleWeaponType.Both && weapons == BattleWeaponType.Both)
			{
				RaiseFire(BattleWeaponType.Phaser, shot.hit);
				Fire(target, BattleWeaponType.Torpedo, shot.hit);
			}
			else
			{
				Fire(target, ChooseWeapon(shot.weaponType), shot.hit);
			}
		}

		public void FireContinuously(SpaceShipModel target)
		{
			StopFireContinuously();
			if (target != null)
			{
				// float.MaxValue means the end time is never reached, so firing lasts until it is
				// stopped, the target is gone or this ship dies.
				_continuousFire = StartCoroutine(KeepFiring(target, float.MaxValue));
			}
		}

		public void StopFireContinuously()
		{
			if (_continuousFire != null)
			{
				StopCoroutine(_continuousFire);
				_continuousFire = null;
			}
		}

		public void CreateBackgroundShots(SpaceShipModel target, float duration, bool destroyTarget, bool fightEndsInKill)
		{
			if (target == null || isDead)
			{
				return;
			}
			StopFireContinuously();
			_continuousFire = StartCoroutine(KeepFiring(target, duration));
			// With destroyTarget, the target dies once duration has passed. fightEndsInKill alone
			// instead stops whatever continuous fire is running at that moment, including one
			// started later.
			if (destroyTarget)
			{
				StartCoroutine(KillAfter(target, duration));
			}
			else if (fightEndsInKill)
			{
				StartCoroutine(StopFiringAfter(duration));
			}
		}

		private void Fire(SpaceShipModel target, BattleWeaponType weapon, WeaponHit hit)
		{
			RaiseFire(weapon, hit);
			float travel = weapon == BattleWeaponType.Torpedo ? torpedoTravelTime : phaserTravelTime;
			StartCoroutine(Deliver(target, weapon, hit, travel));
		}

		private void RaiseFire(BattleWeaponType weapon, WeaponHit hit)
		{
			_shotsFired++;
			if (OnFireWeapon != null)
			{
				// The flag reports whether the shot deals any shield or hull damage; continuous
				// fire passes no hit, so it reports false.
				OnFireWeapon(weapon, hit != null && hit.shieldDamage + hit.hullDamage > 0);
			}
		}

		private BattleWeaponType ChooseWeapon(BattleWeaponType requested)
		{
			// A specific request wins, and Both defers to this ship's weapons. Example: a request
			// for Both on a ship with Torpedo gives Torpedo; with Both on both sides and three
			// shots already fired, the result is Torpedo.
			BattleWeaponType available = requested == BattleWeaponType.Both ? weapons : requested;
			if (available != BattleWeaponType.Both)
			{
				return available;
			}
			return _shotsFired % 2 == 0 ? BattleWeaponType.Phaser : BattleWeaponType.Torpedo;
		}

		private void TakeHit(BattleWeaponType weapon, WeaponHit hit)
		{
			if (OnHitByWeapon != null)
			{
				OnHitByWeapon(weapon, hit, this);
			}
		}

		private IEnumerator Deliver(SpaceShipModel target, BattleWeaponType weapon, WeaponHit hit, float travel)
		{
			yield return new WaitForSeconds(travel);
			// A target destroyed during travel gets no hit.
			if (target != null)
			{
				target.TakeHit(weapon, hit);
			}
		}

		private IEnumerator KeepFiring(SpaceShipModel target, float duration)
		{
			float end = Time.time + duration;
			// Fires at once, then again each continuousFireInterval; time is checked only after
			// each wait. Example: duration 4 and interval 1.5 fire at 0, 1.5 and 3 seconds, and
			// the loop ends at 4.5.
			while (Time.time < end && target != null && !isDead)
			{
				Fire(target, ChooseWeapon(BattleWeaponType.Both), null);
				yield return new WaitForSeconds(continuousFireInterval);
			}
			// Cleared when the loop ends by itself; when it is stopped from outside,
			// StopFireContinuously clears it instead.
			_continuousFire = null;
		}

		private IEnumerator KillAfter(SpaceShipModel target, float delay)
		{
			yield return new WaitForSeconds(delay);
			if (target != null && !target.isDead)
			{
				target.Death(0f);
			}
		}

		private IEnumerator StopFiringAfter(float delay)
		{
			yield return new WaitForSeconds(delay);
			StopFireContinuously();
		}

		private IEnumerator HideAfter(float delay)
		{
			yield return new WaitForSeconds(delay);
			// Checked again after the wait, so a ship revived by BeginBattle in the meantime stays
			// visible.
			if (isDead)
			{
				SetRenderersEnabled(false);
			}
		}

		private void ShowFor(GameObject fx, float seconds)
		{
			if (fx == null)
			{
				return;
			}
			fx.SetActive(true);
			// Each call starts its own hide timer, and the first timer to expire hides the effect.
			StartCoroutine(HideFXAfter(fx, seconds));
		}

		private IEnumerator HideFXAfter(GameObject fx, float seconds)
		{
			yield return new WaitForSeconds(seconds);
			SetActive(fx, false);
		}

		private void SetRenderersEnabled(bool enable)
		{
			// Includes inactive children, so renderers on hidden parts are switched too.
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < renderers.Length; i++)
			{
				renderers[i].enabled = enable;
			}
		}

		private static void SetAllActive(GameObject[] objects, bool active)
		{
			if (objects == null)
			{
				return;
			}
			for (int i = 0; i < objects.Length; i++)
			{
				SetActive(objects[i], active);
			}
		}

		private static void SetActive(GameObject go, bool active)
		{
			// Skips SetActive when the object is already in that state.
			if (go != null && go.activeSelf != active)
			{
				go.SetActive(active);
			}
		}
	}
}
