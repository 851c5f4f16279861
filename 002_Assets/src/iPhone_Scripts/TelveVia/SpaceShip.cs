/*
 * Controls the player's ship as a singleton. It loads the current ship model from an asset bundle,
 * places it at a slot of the current FeatureSetup, and drives an orbiting back-shot camera plus
 * per-room feature shots. A model load runs as a coroutine, started by LoadModelAsync or by the
 * character's CurrentShipChanged event that GetModelName subscribes to. It ends in CameraStart,
 * which creates the static zoom states that CameraLateUpdate needs before it does anything. On
 * each LateUpdate with a model, drags become damped rotation velocity with limited pitch, and the
 * back shot and all room shots are positioned.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace TelveVia {
	[ExecuteInEditMode]
	public class SpaceShip : MonoBehaviour {
		#region Camera
		Vector2 lastMousePos = Vector2.zero;
		Vector2 rotateVelocity = Vector2.zero;
		Quaternion curRot = Quaternion.identity;

		static Vector2 sMinMaxRotationVelocity = new Vector2(-3.0f, 3.0f);
		/// <summary>
		/// Pitch limits in degrees. CameraLateUpdate blocks further pitch once the x Euler angle
		/// passes 55, or falls below -55, which reads as 180 to 305.
		/// </summary>
		static Vector2 sMinMaxRotationAngle = new Vector2(-55.0f, 55.0f);
		/// <summary>
		/// Accumulated velocity is multiplied by this every frame, so one impulse of 1 decays as 1,
		/// 0.8, 0.64, and so on.
		/// </summary>
		static float sRotateDampening = 0.8f;

		/// <summary>
		/// Applied per pixel of mouse movement. It also serves as the lowest drift amplitude in
		/// CameraLateUpdate.
		/// </summary>
		const float mouseScale = 0.1f;
		const float touchScale = 2.0f;

		public ReflectionProbe probe;

		private Character character;
		private bool _showRooms;
		private string _loadedModelName;

		public static SpaceShip instance{get; private set;}
		public SpaceShipModel model{get; private set;}
		#endregion

		#region Camera Settings
		Vector3 backShotPosition = new Vector3(0.0f, 0.0f, -1.6f);
		Vector2 backShotZoom = new Vector2(0.6f, 6.0f);

		Vector3 featurePosition = new Vector3(0.0f, 0.0f, -1.0f);
		Vector2 featureZoom = new Vector2(0.6f, 2.0f);

		/// <summary>
		/// Both stay null until CameraStart runs. Until then CameraLateUpdate returns at once.
		/// </summary>
		static ZoomCamState sBackShotState;
		static ZoomCamState sFeatureShotState;


		public LayeredCamShot backShot;
		private LayeredCamShot currentCam;
		private LayeredCamShot nextCam;
		#endregion


		// Required for postcard front page
		void Start() {
			UpdateFriends();
			Account.Instance.locationInfo.OnChanged += UpdateFriends;
		}

		void UpdateFriends() {
			FeatureSetup.UpdateFriends();
		}

		public bool inWarp
		{
			get
			{
				// With no model loaded the ship reports being in warp, so canPlayCinematics stays
				// false until a model exists.
				if(model == null)
				{
					return true;
				}
				return model.inWarp;
			}
			set
			{
				if(value != model.inWarp)
				{
					model.inWarp = value;
				}

				// The cinematic bars panel is opened or closed on every assignment, even when the
				// value already matches the model.
				if(value)
				{
					UIMgr.Instance.GotoPanel (typeof(CinematicBarsPanel));
				}
				else
				{
					UIMgr.Instance.ClosePanel<CinematicBarsPanel>();
				}
			}
		}

		public void MoveShipForTravel(bool value)
		{
			//the parent being null is what breaks the ship at postcards
			instance.transform.SetParent(null, true);

			if(value)
			{
				//Move forward 200 units over 1.5 seconds
				var dir = transform.forward;
				transform.DOMove(transform.position + dir * 200f, 1.5f).SetEase(Ease.InCubic);
			}
			else
			{
				//Before traveling back, move to the same position as when it left
				var dir = transform.forward;
				var setup = FeatureSetup.currentSetup;
				if(setup != null && setup.currentAnchor != null)
				{
					// Placing the ship 200 units behind the anchor along its forward axis makes
					// the one-second tween below end exactly on the anchor's ship position.
					transform.position = setup.currentAnchor.ship.position - dir * 200;
				}
				else
				{
					Debug.LogError("ship parent is null for some reason: investigate", this);
				}
				
				//Move forward to the current position
				transform.DOMove(transform.position + dir * 200f, 1.0f).SetEase(Ease.OutCubic);
			}
		}

		public bool inSubspaceTravel {get;set;}

		public bool canPlayCinematics{
			get{
				return !inSubspaceTravel && !inWarp;
			}
		}

		public string GetModelName()
		{
			character = Account.Instance.character;
			if(character != null)
			{
				// Removing the handler before adding it keeps a single subscription however often
				// GetModelName is called.
				character.CurrentShipChanged -= OnShipChanged;
				character.CurrentShipChanged += OnShipChanged;
			}

			string id = "model_fed_galaxyclass_1701d";
			if(character != null && character.CurrentShip != null)
			{
				id = character.CurrentShip.model;
			}

			return id;
		}

		public Coroutine LoadModelAsync()
		{
			return StartCoroutine(DoModelLoadAsync(GetModelName()));
		}

		public void UnloadModel()
		{
			if(model != null)
			{
				model.transform.parent = null;
				Destroy(model.gameObject);
				model = null;
			}

			if(_loadedModelName != null)
			{
				SpaceShipModel.UnloadModel(_loadedModelName, true);
			}
			_loadedModelName = null;
		}

		IEnumerator DoModelLoadAsync(string modelName)
		{
			AssetBundleLoadAssetOperation op = SpaceShipModel.LoadModel(modelName, true);
			// A null operation ends the wait at once. Otherwise the coroutine waits one frame at a
			// time until the bundle load finishes.
			while(op != null && !op.IsDone())
			{
				yield return null;
			}

			// The previous model is destroyed only after the new asset is ready, so the old ship
			// stays visible while loading.
			UnloadModel();

			_loadedModelName = modelName;

			var go = (GameObject)GameObject.Instantiate(op.GetAsset() as GameObject);
			model = go.GetComponent<SpaceShipModel>();

			bool itemMatchesSize = CompareShipToModelSize();

			Transform target;
			// If the slot accepts this ship size, the ship takes the slot item's pose. Otherwise
			// it takes the setup's first ship parent.
			if(itemMatchesSize)
			{
				target = FeatureSetup.currentSetup.currentSlot.item;
			}
			else
			{
				target = FeatureSetup.currentSetup.GetFirstShipParent(true);
			}
			transform.position = target.position;
			transform.rotation = target.rotation;

			model.transform.parent = transform;
			model.transform.localPosition = Vector3.zero;
			model.transform.localRotation = Quaternion.identity;
			if(character != null)
			{
				model.SetShip(character.CurrentShip);
			}
			model.ShowRooms(_showRooms);
			// Runs last because CameraStart reads model.shipZoom.
			CameraStart();
		}

		/// <summary>
		/// A Large slot always matches. A Standard slot rejects a Large model and accepts a Small
		/// one. A Small slot rejects any non-Small model. Every other combination matches. The
		/// error at the end is reached only for a Standard slot whose model size is none of
		/// Standard, Large or Small.
		/// </summary>
		public bool CompareShipToModelSize()
		{
			if(FeatureSetup.currentSetup.currentSlot.contentType == FeatureSetup.Slot.ContentType.Ship_Large)
			{
				//Always match this
				return true;
			}
			else if(FeatureSetup.currentSetup.currentSlot.contentType == FeatureSetup.Slot.ContentType.Ship_Standard && model.shipSize != SpaceShipModel.ShipSize.Standard)
			{
				if(model.shipSize == SpaceShipModel.ShipSize.Large)
				{
					return false;
				}
				else if(model.shipSize == SpaceShipModel.ShipSize.Small)
				{
					return true;
				}
			}
			else if(FeatureSetup.currentSetup.currentSlot.contentType == FeatureSetup.Slot.ContentType.Ship_Small && model.shipSize != SpaceShipModel.ShipSize.Small)
			{
				return false;
			}
			else
			{
				return true;
			}
			Debug.LogError("Unable to match CurrentSetup and ShipSize");
			return false;
		}

		void OnShipChanged()
		{
			StartCoroutine(DoModelLoadAsync(character.CurrentShip.model));
		}

		void OnDestroy() {
			Account.Instance.locationInfo.OnChanged -= UpdateFriends;
			if(character != null)
			{
				character.CurrentShipChanged -= OnShipChanged;
				character = null;
			}

			// The static instance is cleared only if it still points to this object.
			if(instance == this)
			{
				instance = null;
			}
		}

		void Awake() {
			instance = this;
		}

		#region ModelShow
		public void ShowRooms(bool showRooms)
		{
			_showRooms = showRooms;
			if(model != null)
			{
				model.ShowRooms(_showRooms);
			}
		}
		#endregion


		#region CamSwitch
		void LateUpdate()
		{
			if(model != null)
			{
				CameraLateUpdate();
			}
		}

		public bool ShouldAutoRotateCamera{get;set;}

		void CameraStart()
		{
			// Taking the zoom range from the model makes LookAt zoom within the current ship's
			// limits.
			backShotZoom = model.shipZoom;

			sBackShotState = new ZoomCamState(backShotPosition, backShotZoom, 0.85f, mouseScale);
			sFeatureShotState = new ZoomCamState(featurePosition, featureZoom, 0.85f, mouseScale);

			ReInit();
		}

		public void ReInit()
		{
			if(backShot != null)
			{			
				backShot.weight = 1.0f;

				if(SpaceCamera.exists)
				{
					var cam = SpaceCamera.instance.cam;
					cam.transform.position = backShot.transform.position;
					cam.transform.rotation = backShot.transform.rotation;
					cam.fieldOfView = backShot.cam.fieldOfView;
				}
			}

			currentCam = backShot;

			// Resetting the last mouse position stops the first mouse frame after a reset from
			// producing a large jump.
			lastMousePos = Input.mousePosition;
		}
		
		void CameraLateUpdate() {
			if(sBackShotState == null){
				return;
			}

			// A transition finishes when the incoming shot's weight reaches 1. After that it
			// becomes the current shot and input is accepted again.
			if(nextCam != null && nextCam.weight >= 1.0f) {
				currentCam = nextCam;
				nextCam = null;
			}

			Vector2 rotVelocity = Vector2.zero;

			// Input.mouseSpeed is not stable; track mousespeed ourselves
			// If the next cam is not nil (transitioning)
			//  or if any of the GUI is also being manipulated
			//  ignore Input
			if(nextCam == null && GUIUtility.hotControl == 0){
				if(GameInit.instance == null || GameInit.instance.currentViewMode == GameInit.ViewMode.Space)
				{
					if(!UIMgr.Instance.IsWorldBlocked()){
						if(currentCam == backShot) {
							//Mobile Input controller
							if (Input.touchCount == 1)
							{
								Touch touch = Input.GetTouch(0);
								if(touch.phase == TouchPhase.Moved)
								{

									float dpi = ScreenUtl.ScreenSizeInches;

									// Touch movement is divided by the screen size in inches: 10
									// pixels times 2 on a 5-inch screen gives 4. Vertical is
									// inverted.
									rotVelocity = touch.deltaPosition * touchScale * 1f / dpi;
									rotVelocity.y *= -1;

									KillTweens();
								}
							}
							//Standalone Input controller
							else if(Input.GetMouseButton(0) && Input.touchCount == 0)
							{
								// The mouse uses last minus current position, so moving 20 pixels
								// right gives x = -2. The y component uses the negated scale.
								rotVelocity.x = (lastMousePos.x - Input.mousePosition.x) * mouseScale;
								rotVelocity.y = (lastMousePos.y - Input.mousePosition.y) * -mouseScale;

								KillTweens();
							}


							// Auto-rotation replaces any drag this frame with a tiny constant
							// velocity along the normalized (50, 3) direction, about (0.998,
							// 0.060) times 0.001.
							if(ShouldAutoRotateCamera)
							{
								var dir = new Vector2(50.0f, 3.0f).normalized;
								float speed = 0.001f;
								rotVelocity = speed * dir;
							}

							rotVelocity.y = Mathf.Clamp(rotVelocity.y, sMinMaxRotationVelocity.x, sMinMaxRotationVelocity.y);

						}

						// Standard Zooms for currently viewable shots
						sBackShotState.DoStandardInput();

						sFeatureShotState.DoStandardInput();

					}
				}
			}

			// Slerping to goal rotation makes mouse rotation very strange
			// So, do not use a goal rotation with rotating shots
			rotateVelocity = rotateVelocity + rotVelocity;
			
			lastMousePos = Input.mousePosition;
			
			float curXRot = curRot.eulerAngles.x;
			// An angle of 300 (that is, -60) lies in 180..305, so negative pitch velocity is
			// zeroed. An angle of 60 lies in 55..180, so positive pitch velocity is zeroed.
			if(curXRot > 180.0f && curXRot < (360.0f + sMinMaxRotationAngle.x)) {
				if(rotateVelocity.y < 0) {
					rotateVelocity.y = 0;
				}
			}
			else if(curXRot < 180.0f && curXRot > sMinMaxRotationAngle.y) {
				if(rotateVelocity.y > 0) {
					rotateVelocity.y = 0;
				}
			}
			
			Vector3 rot = curRot.eulerAngles;
			// Velocity y drives pitch and velocity x drives yaw.
			rot.x += rotateVelocity.y;
			rot.y += rotateVelocity.x;
			curRot = Quaternion.Euler(rot);

			backShot.transform.parent.rotation = curRot;

			//This moves the camera according to the range and the zoom and puts it the right distance away
			sBackShotState.ComputePosition (backShot.transform, 1.0f);

			float zoom = sBackShotState.Zoom;

			if(LayeredCamMgr.Instance != null){
				var drift = LayeredCamMgr.Instance.GetComponent<LayeredCamShot_Drift>();
				if(drift != null){
					// Zoom is normalized to the range. With a range of (0.6, 6) and zoom 3.3 this
					// gives 0.5, and the drift amplitude becomes Lerp(0.1, 1.25, 0.5) = 0.675.
					var atLeast01 = (zoom - sBackShotState.ZoomRange.x) / (sBackShotState.ZoomRange.y - sBackShotState.ZoomRange.x);
					drift.globalAmplitudeScale = Mathf.Lerp(mouseScale, 1.25f, atLeast01);
				}
			}

			for(int i = 0; i < SpaceShipRoom.sAllRooms.Count; i++)
			{
				var room = SpaceShipRoom.sAllRooms[i];
				if(room.camShot != null && room.camShot.transform.parent != null)
				{
					// Each room shot is placed with the room's x scale as its distance factor.
					sFeatureShotState.ComputePosition (room.camShot.transform, room.transform.localScale.x);
				}
			}

			rotateVelocity *= sRotateDampening;

		}

		public void GotoCameraForRoom(SpaceShipRoom room) {
			if(room == null || room.camShot == null) {
				return;
			}

			var cam = room.camShot;
			nextCam = cam;

			if(currentCam != null){
				currentCam.RampWeight(1.0f, 0.0f, Ease.InOutCubic);
			}
			// The outgoing shot is ramped with 0 and the incoming one with 1. CameraLateUpdate
			// promotes nextCam once its weight reaches 1.
			nextCam.RampWeight(1.0f, 1.0f, Ease.InOutCubic);

			if(nextCam == backShot){
				sBackShotState.Zoom = 1.0f;
			}
		}

		public void ReturnFromRoomCamera() {
			nextCam = backShot;

			if(currentCam != null){
				currentCam.RampWeight(1.0f, 0.0f, Ease.InOutCubic);
			}
			nextCam.RampWeight(1.0f, 1.0f, Ease.InOutCubic);
			sBackShotState.Zoom = 1.0f;
		}

		Tween tweenRot;
		/// <summary>
		/// Rotate towards target, zooming to zoomPercent
		/// between 0-min and 1-max zoom values
		/// </summary>
		/// <param name="target">Transform to rotate to</param>
		/// <param name="zoomPercent">Zoom within limits, 0 = min 1 = max</param>
		public void LookAt(Transform target, float zoomPercent = 0.5f)
		{
			// With a zoom range of (0.6, 6), the default 0.5 gives a zoom of 3.3.
			var zoom = Mathf.Lerp(backShotZoom.x, backShotZoom.y, zoomPercent);

			var dir = (target.position - transform.position).normalized;
			var endRot = Quaternion.LookRotation(dir);
			var eRot = endRot.eulerAngles;
			eRot.y = Mathf.Clamp(eRot.y, -30f, 30f);

			// curRot is tweened for 3 seconds. Because CameraLateUpdate applies curRot to the back
			// shot's parent every frame, the camera follows the tween. Any drag stops it through
			// KillTweens.
			tweenRot = DOTween
				.To(()=>curRot, x=>curRot = x, endRot.eulerAngles, 3f)
					.SetOptions(true)
					.SetEase(Ease.InOutSine);
			sBackShotState.Return (zoom, 3.0f, Ease.OutCirc);
		}

		void KillTweens()
		{
			if(tweenRot != null)
			{
				tweenRot.Kill();
				tweenRot = null;
			}
		}

		/// <summary>
		/// Goto backshot at zoom value 0-min and 1-max
		/// </summary>
		/// <param name="value"></param>
		public void GotoBackshot(float value = 1f, float time = 0.5f)
		{
			// The back shot becomes the next shot only when no transition is pending and its
			// weight is exactly 0.
			if(nextCam == null && backShot.weight == 0){
				nextCam = backShot;
			}
			// The zoom tween is skipped when the zoom already equals the requested value.
			if(sBackShotState.Zoom != value)
			{
				sBackShotState.Return(value, time, Ease.OutCirc);
			}
		}

		public Transform shipParent{get; private set;}

		/// <summary>
		/// Picks a random or specific position for setup.
		/// Look at the targeted transform in the setup.
		/// </summary>
		/// <param name="positionIdx"></param>
		public void Goto(int positionIdx = -1)
		{
			var setup = FeatureSetup.currentSetup;
			if(setup != null)
			{
				setup.InitAvailableFriends(false);

				var parents = setup.GetShipParents();
				// The default of -1, or any index outside the array, picks a random parent.
				// Random.Range on integers excludes the upper bound, so the pick is always a valid
				// index.
				if(positionIdx >= 0 && positionIdx < parents.Length)
				{
					shipParent = parents[positionIdx];
				}
				else
				{
					shipParent = parents[UnityEngine.Random.Range(0, parents.Length)];
				}

				transform.position = shipParent.transform.position;
				transform.rotation = shipParent.transform.rotation;

				if(setup.postcardCamera != null)
				{
					LookAt(setup.postcardCamera, 0.5f);
				}
				else
				{
					// Without a postcard camera, the view turns toward the first slot's item.
					LookAt(setup.slots[0].item, 0.5f);
				}
			}
			else
			{
				Debug.LogError("Cannot goto setup, setup is null");
			}
		}
		#endregion

	}






}
