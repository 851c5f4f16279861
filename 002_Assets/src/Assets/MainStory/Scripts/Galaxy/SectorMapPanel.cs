/*
 * Drives the galaxy sector map. Opening or closing it switches the rendering mode, the HUD mode
 * and the mission overlay. In the sector-map view, LateUpdate rebuilds star geometry, POI
 * interfaces and overlay markers only when dirty flags ask for it; those flags are raised by
 * navigation-map and character events subscribed in Start. User camera input is handled only while
 * no scripted move is running and no map lock is set, and the camera rig is then clamped to the
 * system bounds. The static Open builder and star clicks drive ZoomAndCenterOn tweens. A
 * destination change closes the map and runs a local-travel or warp coroutine, and both end by
 * raising OnDestinationReached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelveVia;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// This is the script that manages the avaiablity and scaling of alphaElements on the sector map
/// </summary>
public class SectorMapPanel : MonoBehaviour
{
	//Changed from 4.8 due to P0 bug that truncated starmap label
	//Needs to be smaller than two lines of marker offsets
	//OTHERWISE uppper line markers label was not getting offset
	public const float MARKER_OFFSET_X = 9.0f;

	[Serializable]
	public class ScalingElement
	{
		public string elementTag;
		public float MinScale;
		public float MaxScale;
		public float YOffset;
		public float YMin;
		public float Distance;
		public Vector2 AlphaRange;
		[HideInInspector]
		public GameObject[] array;
	}
	/// <summary>
	/// Per-tag visibility rule. FindAlphaElements fills array with the objects tagged elementTag.
	/// Each frame, AlphaElements enables an object's renderer only while its distance from the
	/// camera lies in AlphaRange, with x as the minimum and y as the maximum, both inclusive.
	/// </summary>
	[Serializable]
	public class AlphaElement
	{
		public string elementTag;
		public Vector2 AlphaRange;
		[HideInInspector]
		public GameObject[] array;
	}

	#region Public Class Members

	/// <summary>
	/// The minimum and maximum zoom handed to MapCameraInputController in Start. ZoomAndCenterOn
	/// also uses their span, 13.5 with these defaults, to size its zoom-out bounce.
	/// </summary>
	public Vector2 zoomRange = new Vector2( 1.5f, 15.0f );
	public Transform ship;

	/// <summary>
	/// Created in Awake as the parent of every star object; UpdateNavMap clears it before each
	/// rebuild.
	/// </summary>
	private GameObject nodeRoot;
	[HideInInspector]
	public GameObject disputeCloudRoot;
	public Camera cam;

	[Header( "Canvas Settings" )]
	public Canvas MissionCanvas;

	public GameObject sectorMapMissionNew;
	public GameObject sectorMapStarPrefab;

	public Material lineMaterial;
	public Material sectorMaterial;
	public Material sectorLineMaterial;
	public GameObject sectorLabelPrefab;
	public GameObject factionTerritoryLabelPrefab;

	public Button closeBtn;

	[Header( "Dispute Settings" )]
	public DisputeInfoPrefab disputeInfoPrefab;

	public GameObject disputeCloudPrefab;
	public MainStoryMissionInfoPrefab mainStoryMissionPrefab;

	[Header( "Call To Action Scaling" )]
	[Range( 0, 5 )] public float minCTAScale = 1;
	[Range( 0, 5 )] public float maxCTAScale = 2;
	[Range( 0, 1 )] public float scalingStartCTA = 0.5f;
	[Range( 0, 1 )] public float scalingEndCTA = 1.0f;

	[Header( "Alpha Elements" )]
	public AlphaElement[] alphaElements;

	#region Private Class Members

	/// <summary>
	/// The dirty flags start true, so the first LateUpdate in map view builds everything. Event
	/// handlers set them and the matching rebuild method clears them.
	/// </summary>
	private bool _markersDirty = true;

	private bool _mapGeometryDirty = true;

	private bool _callsToActionDirty = true;

	#region Camera on Rails

	[Header( "Camera on Rails Settings" )]
	public float railsCameraZoomLevel;

	/// <summary>
	/// When no time is given, the zoom duration is 0.5 plus this value times the pan distance
	/// divided by 1024.
	/// </summary>
	public float railsCameraZoomTime;

	/// <summary>
	/// Multiplies the depth of the intermediate zoom-out that ZoomAndCenterOn makes on short or
	/// zoomed-in moves.
	/// </summary>
	public float railsZoomBounceDamper;

	#region Call to Action Section

	[Header( "Call to Action Settings" )]
	public MapCallToActionPrefab callToActionPrefab;

	#endregion Call to Action Section

	#endregion Camera on Rails

	#endregion Private Class Members

	#endregion Public Class Members

	#region Private Class Members

	/// <summary>
	/// True while a ZoomAndCenterOn sequence runs. LateUpdate ignores user pan and zoom until the
	/// sequence's OnComplete clears it.
	/// </summary>
	private bool cameraOnRails;
	[HideInInspector]
	public LockMapCommand.MapLock mapLock;
	public delegate void NodePressedHandler( string id );
	public NodePressedHandler OnNodePressed;
	/// <summary>
	/// Awake rebuilds this as a copy of enabledPOIMaterial with _ColorOverride set to 1.
	/// </summary>
	public Material disabledPOIMaterial;
	public Material enabledPOIMaterial;

	/// <summary>
	/// Created in Start. Anything that reads it, including Builder.ToZoom and the marker Init
	/// calls, needs Start to have run first.
	/// </summary>
	private MapCameraInputController cameraInputController;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only if it still points here. Builder reads it to
	/// reach the live panel.
	/// </summary>
	public static SectorMapPanel instance = null;

	/// <summary>
	/// Works in parallel with factionParent: factionParentList[k] names the faction whose grouping
	/// object is factionParent[k]. Both are rebuilt on each UpdateNavMap.
	/// </summary>
	private List<string> factionParentList = new List<string>();

	private List<GameObject> factionParent = new List<GameObject>();

	/// <summary>
	/// Starts false, so POI interfaces refresh only after OnAcceptedMissionsChanged asks for it.
	/// </summary>
	private bool _mapPOIsDirty = false;

	private bool _open = false;

	/// <summary>
	/// Gesture state for LateUpdate's input gate. It stays set until every touch and the mouse
	/// button are released.
	/// </summary>
	private bool isPanningOrZooming;
	private bool touchStartedOnUI;

	/// <summary>
	/// Holds (min x, max x) and, in sectorBoundsV, (min y, max y) of the qualifying systems.
	/// CalculateSectorBounds fills both once in Start.
	/// </summary>
	private Vector2 sectorBoundsH;
	private Vector2 sectorBoundsV;

	private GameObject routeParent;
	private GameObject activeParent;
	private GameObject inActiveParent;

	public bool open
	{
		get
		{
			return _open;
		}
		set
		{
			// Setting the current value again does nothing, so a repeated open does not re-run the
			// reset and fade.
			if ( value == _open )
			{
				return;
			}

			_open = value;

			if ( value )
			{
				SectorMapUIPanel mapPanel = UIMgr.Instance.FindPanel<SectorMapUIPanel>();
				mapPanel.Open();

				// reset to the beginning of the list
				CallToActionManager.instance.ResetCurrentIndex();

				// Always reset map position to default home location.
				cam.transform.parent.parent.position = ConfigFromServer.Instance.default_galaxy_map_position;

				//Reset Zoom Level
				cameraInputController.PercentZoomedOut = ConfigFromServer.Instance.default_galaxy_map_zoom;

				// The Map rendering mode is pushed and the fade-in runs only if the map is still
				// open when the half-second fade-out ends. Closing within that time skips both.
				SceneFader.FadeOut( 0.5f, Color.black, Ease.InOutCubic, delegate()
				{
					if ( open )
					{
						RenderingStack.Push( RenderingStack.Mode.Map );
						SceneFader.FadeIn( 0.5f, Color.black, Ease.InOutCubic, null );
					}
				} );

				MissionCanvas.GetComponent<CanvasGroup>().SetVisible( true );

				HUD hud = UIMgr.Instance.FindPanel<HUD>();
				if ( hud != null )
				{
					hud.ShowMapMode();
				}
			}
			else
			{
				// Closing pops the Map rendering mode, closes the map and shuttle bay panels,
				// hides the overlay and puts the HUD back in system mode.
				RenderingStack.Pop( RenderingStack.Mode.Map );
				UIMgr.Instance.ClosePanel<SectorMapUIPanel>();

				UIMgr.Instance.ClosePanel<ShuttleBayPanel>();

				MissionCanvas.GetComponent<CanvasGroup>().SetVisible( false );

				HUD hud = UIMgr.Instance.FindPanel<HUD>();
				if ( hud != null )
				{
					hud.ShowSystemMode();
				}
			}
		}
	}

	/// <summary>
	/// Moves the camera rig, which is the camera's grandparent, to the position with z left at 0,
	/// and sets the zoom percentage.
	/// </summary>
	public void InitZoom( Vector2 position, float zoom )
	{
		cameraInputController.PercentZoomedOut = zoom;
		cam.transform.parent.parent.position = new Vector3( position.x, position.y );
	}

	#region Zoom Builder Logic

	/// <summary>
	/// Fluent settings for a scripted open. A from-point of zero keeps the current rig position
	/// because OpenWithZoom skips zero. A toZoom of -1 falls back to railsCameraZoomLevel. The
	/// default time of 1 means the distance-based duration is used only when Time(0) is called.
	/// </summary>
	public class Builder
	{
		private Action _callback = null;
		private Vector2 _fromPoint = Vector2.zero;
		private Vector2 _toPoint = Vector2.zero;
		private float _initialZoom = 0.5f;
		private float _toZoom = -1f;
		private float _time = 1f;
		private float _delay = 0.5f;

		public Builder()
		{
		}

		public Builder FromPoint(Vector2 fromPoint)
		{
			_fromPoint = fromPoint;
			return this;
		}

		/// <summary>
		/// Uses the midpoint of the sector bounds. For example, H=(-100,300) and V=(0,200) give
		/// (100,100). It does nothing if no panel exists.
		/// </summary>
		public Builder FromCenter()
		{
			if (instance != null)
				_fromPoint = new Vector2((instance.sectorBoundsH.x + instance.sectorBoundsH.y)/2f, (instance.sectorBoundsV.x + instance.sectorBoundsV.y)/2f);
			return this;
		}

		public Builder ToPoint( Vector2 toPoint )
		{
			_toPoint = toPoint;
			return this;
		}

		public Builder Time( float time )
		{
			_time = time;
			return this;
		}

		public Builder OnComplete( Action callback )
		{
			_callback = callback;
			return this;
		}

		public Builder Delay( float delay )
		{
			_delay = delay;
			return this;
		}

		public Builder InitialZoom( float percentZoomedOut )
		{
			_initialZoom = percentZoomedOut;
			return this;
		}

		/// <summary>
		/// Converts the percentage into a raw zoom value immediately, so the instance and its
		/// controller must already exist. Show, by contrast, checks for null.
		/// </summary>
		public Builder ToZoom( float percentZoomedOut )
		{
			_toZoom = instance.cameraInputController.PercentZoomedOutToZoomValue( percentZoomedOut );
			return this;
		}

		public void Show()
		{
			if ( instance == null )
				return;

			instance.OpenWithZoom( _toPoint, _fromPoint, _initialZoom, _toZoom, _time, _delay, _callback );
		}
	}

	/// <summary>
	/// Entry point for scripted opens, used as in Open().ToPoint(p).Time(2).Show().
	/// </summary>
	public static Builder Open()
	{
		return new Builder();
	}

	#endregion Zoom Builder Logic

	/// <summary>
	/// Only a closed map is opened, moved to fromPoint (unless that is zero) and set to
	/// initialZoom. If the map is already open, the current view stays and only the tween runs.
	/// </summary>
	private void OpenWithZoom( Vector2 toPoint, Vector2 fromPoint, float initialZoom, float toZoom, float time, float delay, Action callback )
	{
		if ( !open )
		{
			open = true;
			if ( fromPoint != Vector2.zero )
			{
				cam.transform.parent.parent.position = fromPoint;
			}
			cameraInputController.PercentZoomedOut = initialZoom;
		}

		ZoomAndCenterOn( toPoint, toZoom, time, delay, callback );
	}

	// Use this for initialization
	void Awake()
	{
		instance = this;	
		// Places the camera 15 units back and 0.75 up from its parent and aims it at the parent,
		// which is the point the pan and zoom move around.
		cam.transform.localPosition = new Vector3( 0.0f, 0.75f, -15.0f );
		cam.transform.LookAt( cam.transform.parent.position );

		nodeRoot = new GameObject( "nodes" );
		nodeRoot.transform.parent = transform;

		disputeCloudRoot = new GameObject( "dispute_clouds" );
		disputeCloudRoot.transform.parent = transform;

		MissionCanvas.GetComponent<CanvasGroup>().SetVisible( false );	// Hide overlay

		// Rebuilds the disabled material as a copy of the enabled one with the colour override
		// switched on.
		disabledPOIMaterial = new Material( enabledPOIMaterial );
		disabledPOIMaterial.SetFloat( "_ColorOverride", 1 );
	}

	private void LateUpdate()
	{
		if ( _callsToActionDirty )
		{
			// Call-to-action sorting runs in every view mode, before the view-mode check below.
			UpdateCallsToAction();
		}

		if (GameInit.exists == false || GameInit.instance.currentViewMode != GameInit.ViewMode.SectorMap )
		{
			return;
		}

		// Geometry must be rebuilt before POI interfaces. UpdateMapSystemInterfaces reads each
		// system's starMapObj, which UpdateNavMap assigns.
		if ( _mapGeometryDirty )
		{
			UpdateNavMap();
		}

		if ( _mapPOIsDirty )
		{
			UpdateMapSystemInterfaces();
		}

		if ( _markersDirty )
		{
			CreateAllMapMarkers();
		}

		ScaleCallToAction();
		AlphaElements();

		// A press that begins over UI blocks camera input until release, even if the finger moves
		// off the UI. A pan or zoom already in progress continues even over UI. Releasing clears
		// both flags.
		if ( !cameraOnRails && mapLock == null )
		{
			bool onUi = RaycastClickable.IsPointerOverUI();
			bool containsTouch = Input.GetMouseButton( 0 ) || Input.touchCount > 0;

			if ( containsTouch && !isPanningOrZooming && onUi )
			{
				touchStartedOnUI = true;
			}
			else if ( !containsTouch )
			{
				touchStartedOnUI = false;
				isPanningOrZooming = false;
			}

			if ( !onUi || isPanningOrZooming )
			{
				if ( !touchStartedOnUI )
				{
					isPanningOrZooming = cameraInputController.ProcessInput();
				}
			}

			cameraInputController.Update();
		}

		// Make sure we stay within our bounds.
		Vector3 pos = cam.transform.parent.parent.position;
		// Keeps the rig inside the system bounds every frame, including during scripted tweens.
		pos.x = Mathf.Clamp( pos.x, sectorBoundsH.x, sectorBoundsH.y );
		pos.y = Mathf.Clamp( pos.y, sectorBoundsV.x, sectorBoundsV.y );
		cam.transform.parent.parent.position = pos;
	}

	/// <summary>
	/// With the defaults (start 0.5, end 1, scale 1 to 2), zoom 0.75 gives (0.75-0.5)/1 = 0.25 and
	/// a scale of 1.25. Zoom 1 gives 1.5, and anything below 0.5 gives 1.
	/// </summary>
	void ScaleCallToAction()
	{
		float zoomLevel = cameraInputController.PercentZoomedIn;
		float scale = Mathf.Clamp01( ( zoomLevel - scalingStartCTA ) / scalingEndCTA );
		float range = maxCTAScale - minCTAScale;

		float scaleValue = ( minCTAScale + range * scale );

		for ( int i = 0; i < MissionCanvas.transform.childCount; i++ )
		{
			Transform t = MissionCanvas.transform.GetChild( i );
			t.localScale = new Vector3( scaleValue, scaleValue, scaleValue );
		}
	}

	/// <summary>
	/// Sets every direct child active or inactive, including the node, cloud, route and star roots.
	/// </summary>
	public void ToggleChildren( bool bActive )
	{
		for ( int i = 0; i < transform.childCount; i++ )
		{
			GameObject child = transform.GetChild( i ).gameObject;
			child.SetActive( bActive );
		}
	}

	/// <summary>
	/// The minimums start very high and the maximums very low, so the first qualifying system
	/// replaces both. Only systems with a faction and a non-empty display name count. The bounds
	/// are computed once, in Start.
	/// </summary>
	private void CalculateSectorBounds()
	{
		sectorBoundsH = new Vector2( 9999999, -100000000 );
		sectorBoundsV = new Vector2( 9999999, -100000000 );

		List<NavMap.System> systems = Account.Instance.character.navMap.systems;
		for ( int j = 0; j < systems.Count; j++ )
		{
			NavMap.System system = systems[j];
			if ( system.faction != null && !string.IsNullOrEmpty( system.displayName ) )
			{
				sectorBoundsH.x = Mathf.Min( sectorBoundsH.x, system.x );
				sectorBoundsH.y = Mathf.Max( sectorBoundsH.y, system.x );
				sectorBoundsV.x = Mathf.Min( sectorBoundsV.x, system.y );
				sectorBoundsV.y = Mathf.Max( sectorBoundsV.y, system.y );
			}
		}
	}

	/// <summary>
	/// Makes a label from prefab at pos under label, showing id in upper case, centred, on the
	/// Galaxy layer.
	/// </summary>
	public GameObject InstantiateLabel( GameObject label, GameObject prefab, string id, Vector3 pos )
	{
		GameObject text = (GameObject)Instantiate( prefab );
		text.transform.position = pos;
		TextMesh txt = text.GetComponentInChildren<TextMesh>();
		if ( txt != null )
		{
			txt.text = id.ToUpper();
			txt.anchor = TextAnchor.MiddleCenter;
			txt.alignment = TextAlignment.Center;
		}

		text.transform.SetParent( label.transform );
		text.layer = LayerMask.NameToLayer( "Galaxy" );
		return text;
	}

	/// <summary>
	/// Tears down and rebuilds all star geometry. DestroyImmediate removes old objects at once, so
	/// the tag search in FindAlphaElements at the end of this call cannot find them, which it could
	/// if Destroy were used, since Destroy waits until the end of the frame.
	/// </summary>
	public void UpdateNavMap()
	{
		factionParentList.Clear();

		if ( factionParent != null )
		{
			for ( int i = 0; i < factionParent.Count; i++ )
			{
				DestroyImmediate( factionParent[i] );
			}
		}
		 
		factionParent.Clear();

		if ( routeParent != null )
		{
			DestroyImmediate( routeParent );
		}

		routeParent = new GameObject( "routes" );
		routeParent.transform.parent = transform;
		routeParent.transform.Reset();

		if ( activeParent != null )
		{
			DestroyImmediate( activeParent );
		}

		activeParent = new GameObject( "activeStars" );
		activeParent.transform.parent = transform;
		activeParent.transform.Reset();

		if ( inActiveParent != null )
		{
			DestroyImmediate( inActiveParent );
		}

		inActiveParent = new GameObject( "inActiveStars" );
		inActiveParent.transform.parent = transform;
		inActiveParent.transform.Reset();

		CallToActionManager.instance.ResetCurrentIndex();

		nodeRoot.transform.ClearChildren();

		List<NavMap.System> systems = Account.Instance.character.navMap.GetKnownSystems();
		int layer = LayerMask.NameToLayer( "Galaxy" );

		// Each known system gets a star. Setup links system.starMapObj back to it for POI updates
		// and dispute effects.
		for ( int i = 0; i < systems.Count; ++i )
		{
			GameObject obj = (GameObject)Instantiate( sectorMapStarPrefab );

			SectorMapStar starScript = obj.GetComponent<SectorMapStar>();
			systems[i].starMapObj = starScript;
			starScript.Setup( nodeRoot.transform, layer, systems[i], systems, cam, routeParent );

			//Parent star to an empty of user state for static batching.
			if ( starScript.active )
			{
				starScript.starRenderer.transform.SetParent( activeParent.transform );
			}
			else
			{
				starScript.starRenderer.transform.SetParent( inActiveParent.transform );
			}

			// One grouping object per distinct faction, named factionParent1, factionParent2 and
			// so on. A decorator moves into its group only when tagged Galaxy_Widget.
			if ( !factionParentList.Contains( starScript.faction ) )
			{
				factionParentList.Add( starScript.faction );
				GameObject parent = new GameObject();

				int count = factionParentList.Count;
				parent.name = "factionParent" + count;
				parent.transform.parent = transform;
				parent.transform.localPosition = Vector3.zero;
				factionParent.Add( parent );

				if ( starScript.decoratorGO.tag == "Galaxy_Widget" )
				{
					starScript.decoratorGO.transform.SetParent( parent.transform );
				}
			}
			else
			{
				// Finds this faction's grouping object by matching its index in the parallel
				// lists.
				for ( int j = 0; j < factionParent.Count; j++ )
				{
					if ( factionParentList[j] == starScript.faction && starScript.decoratorGO.tag == "Galaxy_Widget" )
					{
						starScript.decoratorGO.transform.SetParent( factionParent[j].transform );
					}
				}
			}
		}

		// Combines the route meshes only after every star has added its routes under routeParent.
		StaticBatchingUtility.Combine( routeParent );

		// The rebuild created new tagged objects, so the alpha groups are searched again.
		FindAlphaElements();

		_mapGeometryDirty = false;
	}

	private void MarkGeometryDirty()
	{
		_mapGeometryDirty = true;
	}

	/// <summary>
	/// FindGameObjectsWithTag returns only active objects, so groups found while children are
	/// toggled off come back empty.
	/// </summary>
	public void FindAlphaElements()
	{
		if ( alphaElements.Length > 0 )
		{
			for ( int i = 0; i < alphaElements.Length; i++ )
			{
				alphaElements[i].array = GameObject.FindGameObjectsWithTag( alphaElements[i].elementTag );
			}
		}
	}

	/// <summary>
	/// Mission changes affect both POI interfaces and markers. MarkMarkersDirty also marks calls to
	/// action dirty.
	/// </summary>
	public void OnAcceptedMissionsChanged()
	{
		_mapPOIsDirty = true;
		MarkMarkersDirty();
	}

	private void MarkMarkersDirty()
	{
		_markersDirty = true;
		MarkCallsToActionDirty();
	}

	private void MarkCallsToActionDirty()
	{
		_callsToActionDirty = true;
	}

	/// <summary>
	/// Relies on UpdateNavMap having set starMapObj for every known system.
	/// </summary>
	public void UpdateMapSystemInterfaces()
	{
		// For each star, update interface around places
		List<NavMap.System> systems = Account.Instance.character.navMap.GetKnownSystems();
		for ( int i = 0; i < systems.Count; ++i )
		{
			SectorMapStar star = systems[i].starMapObj;
			star.SetPOIInterface();
		}

		_mapPOIsDirty = false;
	}

	/// <summary>
	/// Clears the whole overlay, then creates shuttle, dispute, main-story and call-to-action
	/// markers in that order. Any marker change therefore rebuilds everything.
	/// </summary>
	public void CreateAllMapMarkers()
	{
		MissionCanvas.transform.ClearChildren();

		CreateShuttleMarkers();
		CreateDisputes();
		CreateMainStoryMissionMarkers();
		CreateMapCallsToAction();

		_markersDirty = false;
	}

	/// <summary>
	/// Adds one cloud for each known system in each dispute, skipping symbols that are not found,
	/// plus one marker per dispute. It then adds history markers for completed entries not excluded
	/// from the timeline.
	/// </summary>
	public void CreateDisputes()
	{
		List<Dispute> disputes = Account.Instance.character.GetKnownDisputes();

		disputeCloudRoot.transform.ClearChildren();

		for ( int i = 0; i < disputes.Count; i++ )
		{
			Dispute d = disputes[i];
			for ( int j = 0; j < d.systems.Count; j++ )
			{
				NavMap.System system = Account.Instance.character.navMap.FindSystem( disputes[i].systems[j] );
				if ( system != null ) 
				{
					CreateDisputeCloud( new Vector3( system.x, system.y, 0 ) );
				}
			}

			CreateDisputeMarker(d);
		}

		for ( int i = 0; i < Account.Instance.character.disputeHistories.Count; i++ )
		{
			Dispute.History h = Account.Instance.character.disputeHistories[i];
			if ( h.completed == true && !h.exclude_from_timeline )
			{
				CreateDisputeHistoryMarker( h );
			}
		}
	}

	void CreateMainStoryMissionMarkers()
	{
		List<Mission> acceptedMissions = Account.Instance.character.accepted_missions;
		for ( int i = 0; i < acceptedMissions.Count; ++i )
		{
			Mission mission = acceptedMissions[i];

			// Skip waypoints
			if ( !mission.main_story )
				continue;

			// Skip dispute prefabs for gold stars
			if ( mission.dispute_id != 0 )
				continue;

			// Skip if no episode number or not a 'timeline mission'
			if ( mission.episode_title == null )
				continue;

			// Only completed missions are skipped for the timeline exclusion. An accepted,
			// unfinished mission with the flag still gets a marker.
			if ( mission.state == Mission.State.Completed &&
				mission.exclude_from_timeline )
			{
				continue;
			}

			//Skip new missions
			if ( mission.IsStandard == false )
			{
				continue;
			}

			CreateMainStoryMissionMarker( mission );
		}
	}

	/// <summary>
	/// Creates one overlay prefab for each prioritized call to action whose external type is not
	/// None, placed at its x and y.
	/// </summary>
	void CreateMapCallsToAction()
	{
		foreach ( var callToAction in CallToActionManager.instance.prioritizedByLocation )
		{
			if ( callToAction.externalType == NavMapCallToAction.ExternalCallToActionType.None )
			{
				continue;
			}

			MapCallToActionPrefab callToActionInstance = Instantiate<MapCallToActionPrefab>( callToActionPrefab );
			callToActionInstance.transform.SetParent( MissionCanvas.transform, false );
			callToActionInstance.transform.localPosition = Vector3.zero;

			callToActionInstance.Init( new Vector2( callToAction.position.x, callToAction.position.y ), callToAction.state, cam, cameraInputController );
		}
	}

	/// <summary>
	/// Each cloud starts at _Alpha 0 and fades to 1 over one second. Reading rend.material gives
	/// the cloud its own material instance, so the fade does not change other clouds.
	/// </summary>
	public void CreateDisputeCloud( Vector3 pos )
	{
		int layer = LayerMask.NameToLayer( "Galaxy" );

		if ( disputeCloudPrefab != null )
		{
			GameObject obj = Instantiate( disputeCloudPrefab );
			obj.transform.SetParent( disputeCloudRoot.transform, false );
			obj.transform.localPosition = pos;
			Renderer rend = obj.GetComponent<Renderer>();
			rend.material.SetFloat( "_Alpha", 0.0f );
			obj.layer = layer;
			rend.material.DOFloat( 1.0f, "_Alpha", 1.0f );
		}
	}

	public void CreateDisputeMarker( Dispute dispute )
	{
		// SetParent with worldPositionStays false keeps the prefab's local layout under the
		// canvas. The same holds for the markers below.
		var marker = Instantiate<DisputeInfoPrefab>( disputeInfoPrefab );
		marker.transform.SetParent( MissionCanvas.transform, false );
		marker.Init( dispute, cam, cameraInputController );
	}

	public void CreateDisputeHistoryMarker( Dispute.History history )
	{
		var historyObj = Instantiate<DisputeInfoPrefab>( disputeInfoPrefab );
		historyObj.transform.SetParent( MissionCanvas.transform, false );
		historyObj.Init( history, cam, cameraInputController );
	}

	public void CreateMainStoryMissionMarker( Mission mission )
	{
		var mssnMarker = Instantiate<MainStoryMissionInfoPrefab>( mainStoryMissionPrefab );
		mssnMarker.transform.SetParent( MissionCanvas.transform, false );
		mssnMarker.Init( mission, cam, cameraInputController );
	}

	/// <summary>
	/// Makes one marker per shuttle. All shuttles of one adventure sit at that adventure's x and y.
	/// </summary>
	public void CreateShuttleMarkers()
	{
		Character character = Account.Instance.character;
		for ( int i = 0; i < character.shuttle_adventures.Count; ++i )
		{
			ShuttleAdventure adventure = character.shuttle_adventures[i];
			for ( int y = 0; y < adventure.shuttles.Count; ++y )
			{
				Shuttle shuttle = adventure.shuttles[y];
				CreateShuttleMarker( shuttle );
			}
		}
	}

	private GameObject CreateShuttleMarker( Shuttle shuttle )
	{
		GameObject mssnMarker = Instantiate( sectorMapMissionNew );
		mssnMarker.transform.SetParent( MissionCanvas.transform, false );
		var billboard = mssnMarker.GetComponent<SectorMapBillboard>();
		billboard.UpdatePosition( new Vector2( shuttle.shuttleAdventure.x, shuttle.shuttleAdventure.y ), cam, cameraInputController );

		var mssnMarkerInfo = mssnMarker.GetComponent<ShuttleStatusMarker>();
		mssnMarkerInfo.Set( shuttle );
		mssnMarkerInfo.gameObject.SetActive( true );
		return mssnMarker;
	}

	/// <summary>
	/// The controller is created before SetNode so the camera can be centred on the ship.
	/// currentLocation is set before the DestinationChanged subscription so the first comparison
	/// has a value. Children are hidden last, including the roots built in Awake.
	/// </summary>
	void Start()
	{
		cam.enabled = false;

		if ( cameraInputController == null )
		{
			cameraInputController = new MapCameraInputController( cam, cam.transform.parent.parent, new Plane( new Vector3( 0, 0, -1 ), 0 ), zoomRange.x, zoomRange.y );
		}

		RaycastClickableMgr.instance.OnClicked += OnRaycastClick;

		currentLocation = Account.Instance.character.location;

		CalculateSectorBounds();

		NavMap map = Account.Instance.character.navMap;
		if ( map != null )
		{
			map.OnSystemsChanged += MarkGeometryDirty;
			map.OnPlacesChanged += MarkGeometryDirty;
		}
		else
		{
			Debug.LogError( "SectorMapPanel: Unable to assign navigation map handlers" );
		}

		Account.Instance.character.DisputesChanged += MarkMarkersDirty;
		Account.Instance.character.DisputeHistoriesChanged += MarkMarkersDirty;
		Account.Instance.character.DisputeCompleted += OnDisputeCompleted;
		Account.Instance.character.ShuttlesChanged += MarkMarkersDirty;
		Account.Instance.character.MissionsChanged += OnAcceptedMissionsChanged;
		Account.Instance.character.FreestandingQuestsChanged += MarkCallsToActionDirty;
		
		SetNode( Account.Instance.character.location );
		Account.Instance.character.DestinationChanged += OnDestinationChanged;

		SectorMapUIPanel mapPanel = UIMgr.Instance.FindPanel<SectorMapUIPanel>();
		mapPanel.closeBtn.onClick.AddListener(delegate()
			{
				open = false;
			} );
		mapPanel.nextPOIBtn.onClick.AddListener( NextCallToAction );

		ToggleChildren( false );
	}

	/// <summary>
	/// Mirrors the Start subscriptions so dead handlers are not left on the character and the
	/// navigation map.
	/// </summary>
	private void OnDestroy()
	{
		if ( RaycastClickableMgr.exists )
		{
			RaycastClickableMgr.instance.OnClicked -= OnRaycastClick;
		}

		NavMap map = Account.Instance.character.navMap;
		if ( map != null )
		{
			map.OnSystemsChanged -= MarkGeometryDirty;
			map.OnPlacesChanged -= MarkGeometryDirty;
		}		

		Account.Instance.character.DisputesChanged -= MarkMarkersDirty;
		Account.Instance.character.DisputeHistoriesChanged -= MarkMarkersDirty;
		Account.Instance.character.DisputeCompleted -= OnDisputeCompleted;
		Account.Instance.character.ShuttlesChanged -= MarkMarkersDirty;
		Account.Instance.character.MissionsChanged -= OnAcceptedMissionsChanged;
		Account.Instance.character.FreestandingQuestsChanged -= MarkCallsToActionDirty;
		Account.Instance.character.DestinationChanged -= OnDestinationChanged;

		if(instance == this )
		{
			instance = null;
		}
	}

	/// <summary>
	/// Acts only on clicks raycast through this map camera. A system click centres on the star
	/// unless the lock covers it. A place click goes to the MapPlaces on the hit object's parent
	/// unless its POI is locked.
	/// </summary>
	void OnRaycastClick( RaycastClickable obj )
	{
		if ( RaycastClickable.raycastCamera == cam )
		{
			if ( obj.filterName == "map_system" )
			{
				SectorMapStar system = obj.gameObject.GetComponent<SectorMapStar>();
				if ( system != null )
				{
					if ( mapLock == null || !mapLock.StarLocked( system.system.symbol ) )
						ZoomAndCenterOn( system.transform.localPosition );
				}
			}
			else if ( obj.filterName == "map_place" )
			{
				var place = obj.gameObject.transform.parent.GetComponent<MapPlaces>();
				if ( place != null )
				{
					if ( mapLock == null || !mapLock.PoiLocked( place.place.symbol ) )
						place.Click();
				}
			}
		}
	}

	/// <summary>
	/// Runs each frame. A group with a null array triggers a search of all groups and is applied
	/// from the next frame. With AlphaRange (5,40), distances of 3 and 41 hide an object and 20
	/// shows it.
	/// </summary>
	public void AlphaElements()
	{
		if ( cam == null )
		{
			return;
		}

		if ( alphaElements == null )
			return;

		for ( int j = 0; j < alphaElements.Length; j++ )
		{
			AlphaElement s = alphaElements[j];

			if ( s.array == null )
			{
				FindAlphaElements();
			}
			else
			{
				for ( int i = 0; i < s.array.Length; i++ )
				{
					GameObject e = s.array[i];
				
					if ( e != null )
					{
						Renderer r = e.GetComponent<Renderer>();
						float dist = Vector3.Distance( cam.transform.position, e.transform.position );

						if ( dist < s.AlphaRange.x || dist > s.AlphaRange.y )
						{
							r.enabled = false;
						}
						else
						{
							r.enabled = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Pan and zoom both start at delay and run in parallel. For example, with zoom 1.5 to 15, a
	/// distance of 512 and a damper of 1: distanceMod is 0.5 and disposableRange is 6.75. If the
	/// current zoom is above 6.75, a single tween goes to the target. Otherwise the zoom eases to
	/// 6.75 over half the time and then to the target.
	/// </summary>
	private void ZoomAndCenterOn( Vector2 point, float zoomTarget = -1, float time = 0, float delay = 0, Action callback = null )
	{
		cameraOnRails = true;
		float distanceMod = Vector2.Distance( cam.transform.parent.parent.position, point ) / 1024f;
		float disposableRange = ( zoomRange.y - zoomRange.x ) * distanceMod * railsZoomBounceDamper;

		if ( time == 0 )
		{
			time = 0.5f + ( railsCameraZoomTime * distanceMod );
		}

		Sequence s = DOTween.Sequence();		
		
		// The pan tween writes a Vector2 position, so the rig's z becomes 0.
		s.Insert( delay, DOTween.To( () => {
			return cam.transform.parent.parent.position;
		} ,
		( Vector2 x ) => {
			cam.transform.parent.parent.position = x;
		} , point, time ).SetEase( Ease.OutCirc ) );

		Sequence zoomSeq = DOTween.Sequence();
		if ( zoomTarget == -1 )
			zoomTarget = railsCameraZoomLevel;

		if ( cameraInputController.CurrentZoom > disposableRange )
		{
			zoomSeq.Append( DOTween.To( () => { return cameraInputController.CurrentZoom; },
				( float x ) => { cameraInputController.SetZoom( x ); }, zoomTarget, time ).SetEase( Ease.OutCirc ) );
		}
		else
		{
			zoomSeq.Append( DOTween.To( () => { return cameraInputController.CurrentZoom; },
				( float x ) => { cameraInputController.SetZoom( x ); }, disposableRange, time / 2 ).SetEase( Ease.OutSine ) );
			zoomSeq.Append( DOTween.To( () => { return cameraInputController.CurrentZoom; },
				( float x ) => { cameraInputController.SetZoom( x ); }, zoomTarget, time / 2 ).SetEase( Ease.InSine ) );
		}

		s.Insert( delay, zoomSeq );

		// Clears the rails flag only when both tweens finish, which re-enables user input before
		// the callback runs.
		s.OnComplete( () =>
		{
			cameraOnRails = false;
			if ( callback != null )
				callback();
		} );
	}

	/// <summary>
	/// Handler for the next-POI button. The index the manager cycles through is reset whenever the
	/// map opens or the geometry is rebuilt.
	/// </summary>
	private void NextCallToAction()
	{
		NavMapCallToAction ctaLocation = CallToActionManager.instance.LocateCallToAction( CallToActionManager.Direction.Next );

		if ( ctaLocation != null )
		{
			ZoomAndCenterOn( new Vector2( ctaLocation.position.x, ctaLocation.position.y ) );
		}
	}

	/// <summary>
	/// Runs in any view mode, so the notification on the map panel stays current while the map is
	/// closed.
	/// </summary>
	private void UpdateCallsToAction()
	{
		CallToActionManager.instance.SetSortedCallsToAction();

		SectorMapUIPanel mapPanel = UIMgr.Instance.FindPanel<SectorMapUIPanel>();
		mapPanel.RefreshCallToActionNotification();

		_callsToActionDirty = false;
	}

	/// <summary>
	/// Registers a handler with NetMsg.AfterDeserialize that reads the response as an
	/// EphemeralQuestResponse. With rewards, the effects start from the resolution popup's
	/// callback; without rewards, they start at once.
	/// </summary>
	public void OnDisputeCompleted( Dispute dispute )
	{
		NetMsg.AfterDeserialize( delegate( NetMsg.Response response )
		{
			Rewards.EphemeralQuestResponse rsp = new Rewards.EphemeralQuestResponse();
			response.DeserializeInto( rsp );

			Rewards rewards = rsp.rewards;
			if ( rsp.HasRewards() == true )
			{
				DisputeResolutionPopup.Show( dispute, rewards, delegate()
				{
					BeginResolutionFX( dispute );
				} );
			}
			else
				BeginResolutionFX( dispute );
		} );
	}

	public void BeginResolutionFX( Dispute dispute )
	{
		// Goes through the static instance and opens the map first so the effects play on a
		// visible map.
		instance.open = true;
		instance.StartCoroutine( DisputeResolutionFX( dispute ) );
	}

	/// <summary>
	/// For each known system, centres at (x+8, y-5), waits 0.5 s, starts that star's DisputeFX and
	/// waits 1 s. Three systems take about 4.5 s before the final move to the marker. The 0.5 here
	/// is a raw zoom value, not a percentage.
	/// </summary>
	public IEnumerator DisputeResolutionFX( Dispute dispute )
	{
		Dispute dis = dispute;
		List<string> sys = dis.systems;
		List<NavMap.System> sysList = new List<NavMap.System>();
		for ( int i = 0; i < sys.Count; i++ )
		{
			NavMap.System s = Account.Instance.character.navMap.FindSystem( sys[i] );
			if ( s != null )
				sysList.Add( s );
		}

		for ( int i = 0; i < sysList.Count; i++ )
		{
			NavMap.System test = sysList[i];
			ZoomAndCenterOn( new Vector2( test.x + 8, test.y - 5 ), 0.5f );
			yield return new WaitForSeconds( 0.5f );
			test.starMapObj.StartCoroutine( test.starMapObj.DisputeFX() );
			yield return new WaitForSeconds( 1.0f );
		}

		ZoomAndCenterOn( new Vector2( dis.marker.x, dis.marker.y ), 0.5f );
		yield break;
	}

	/// <summary>
	/// Puts the ship on the system and centres the controller at half zoom. It logs a warning if
	/// the system or the ship is missing.
	/// </summary>
	private void SetNode( Location loc )
	{
		NavMap.System system = Account.Instance.character.navMap.FindSystem( loc.system );
		if ( system != null && ship != null )
		{
			Vector3 position = new Vector3( system.x, system.y, 0.0f );
			ship.position = position;

			if ( cameraInputController != null )
			{
				cameraInputController.SetPosition( position.x, position.y, position.z );
				cameraInputController.PercentZoomedIn = 0.5f;
			}
		}
		else
		{
			Debug.LogWarning( "Could not find node " + loc.system );
		}
	}

	public void GotoNode( Location loc, float time = 1.0f )
	{
		NavMap.System system = Account.Instance.character.navMap.FindSystem( loc.system );
		if ( system != null && ship != null )
		{
			// Kills tweens on the camera rig's parent and on the ship, then moves the ship to the
			// system over time seconds.
			DOTween.Kill( cam.transform.parent );
			DOTween.Kill( ship );
			DOTween.To( () => {
				return ship.position;
			} ,
			( Vector3 x ) => {
				ship.position = x;
			} , new Vector3( system.x, system.y, 0.0f ), time );
		}
		else
		{
			Debug.LogWarning( "Could not find node " + loc.system );
		}
	}

	/// <summary>
	/// Both branches update the location and clear the destination before travelling. If clearing
	/// the destination raises this event again, the null check ends that call. The same system
	/// means local travel; another system means warp.
	/// </summary>
	private void OnDestinationChanged()
	{
		if ( Account.Instance.character.destination != null )
		{
			Location dest = Account.Instance.character.destination;
			if ( currentLocation.system == dest.system )
			{
				open = false;
				currentLocation = dest;
				Account.Instance.character.location = dest;
				Account.Instance.character.destination = null;
				StartCoroutine( DoLocalTravel( dest ) );
			}
			else
			{
				// Show an effect on the star map in space for travel....
				GotoNode( dest, 5.0f );
				open = false;
				UIMgr.Instance.CloseLayer( UIMgr.LayerNames.Panel );
				currentLocation = dest;
				Account.Instance.character.location = dest;
				Account.Instance.character.destination = null;
				StartCoroutine( DoWarp( dest ) );
			}
		}
	}

	public delegate void DestinationReachedHandler();

	public DestinationReachedHandler OnDestinationReached;

	/// <summary>
	/// Set in Start and after each trip; compared with the new destination's system.
	/// </summary>
	Location currentLocation;

	public void OnTravelEnd()
	{
		if ( OnDestinationReached != null )
		{
			OnDestinationReached();
		}
	}

	/// <summary>
	/// The wait before the fade is the clip time minus 0.75 s, so the black fade ends as the clip
	/// ends. A 2 s clip gives a 1.25 s wait, and the 1 s fallback gives 0.25 s.
	/// </summary>
	IEnumerator DoLocalTravel( Location dest )
	{
		SpaceShip.instance.inSubspaceTravel = true;
		FeatureSetup setup = FeatureSetup.currentSetup;
		float time = 0f;
		if ( setup != null )
		{
			var aad = setup.currentAnchor != null ? setup.currentAnchor.aad : null;
			if ( aad != null && setup.currentAnchor != null )
			{
				SpaceShip.instance.transform.SetParent( setup.currentAnchor.ship, true );
				string clip = aad.RandomClipFromDesignation( "fly_out" );
				if ( string.IsNullOrEmpty( clip ) )
				{
					time = 0f;
				}
				else
				{
					time = aad.PlayClip( "fly_out", clip, 1.0f, WrapMode.ClampForever, false );
				}
			}
		}

		if ( time <= 0 )
		{
			time = 1.0f;
			SpaceShip.instance.MoveShipForTravel( true );
		}

		yield return new WaitForSeconds( Mathf.Max( 0f, time - 0.75f ) );

		Color flashColor = Color.black;
		yield return StartCoroutine( SceneFader.instance.FadeCoroutine( 0.75f, flashColor, 0f, 1f, true, Ease.InCubic, null ) );

		SpaceShip.instance.transform.SetParent( null, true );

		yield return StartCoroutine( GameInit.instance.LoadScene( dest, true ) );

		SpaceShip.instance.Goto( -1 );

		setup = FeatureSetup.currentSetup;
		// The loaded scene may not have its setup yet, so the coroutine checks each frame until
		// one appears.
		while ( setup == null )
		{
			yield return null;
			setup = FeatureSetup.currentSetup;
		}

		// Get us to the closest anchor point to our position
		setup.GetFirstShipParent( true );

		TravelAnchor anchor = setup.currentAnchor;
		// Without an anchor, time keeps its fly-out value, and that value sets the wait after the
		// fade-in.
		if ( anchor != null && setup.currentAnchor != null )
		{
			SpaceShip.instance.transform.SetParent( anchor.ship, true );
			string clip = anchor.aad.RandomClipFromDesignation( "fly_in" );
			if ( string.IsNullOrEmpty( clip ) )
			{
				time = 0f;
			}
			else
			{
				time = anchor.aad.PlayClip( "fly_in", clip, 1.0f, WrapMode.ClampForever, false );
			}
		}
		else
		{
			SpaceShip.instance.MoveShipForTravel( false );
		}

		if ( time <= 0 )
		{
			time = 1.0f;
			SpaceShip.instance.MoveShipForTravel( false );
		}

		yield return StartCoroutine( SceneFader.instance.FadeCoroutine( 0.75f, flashColor, 1f, 0f, false, Ease.InOutCubic, null ) );

		yield return new WaitForSeconds( time );

		// Turns the ship toward the postcard camera if one exists, otherwise toward the first
		// slot's item.
		if ( setup.postcardCamera != null )
		{
			SpaceShip.instance.LookAt( setup.postcardCamera, 0.5f );
		}
		else
		{
			SpaceShip.instance.LookAt( setup.slots[0].item, 0.5f );
		}

		SpaceShip.instance.transform.SetParent( null, true );
		SpaceShip.instance.inSubspaceTravel = false;

		OnTravelEnd();
	}

	/// <summary>
	/// Flash out and in around the warp switch, then load the scene. Over 1.5 s, the ship turns
	/// from its pre-warp rotation to its new parent's rotation (identity if it has none) while the
	/// background colour blends from the old scene's to the new scene's. A final flash hides the
	/// restore of warp, skybox and layers.
	/// </summary>
	IEnumerator DoWarp( Location dest )
	{
		SpaceShip.instance.inWarp = true;
		SpaceShip.instance.MoveShipForTravel( true );

		yield return Yielders.Seconds( 1.0f );

		GameObject sun = SunLight.instance.gameObject;
		Light light = sun.GetComponent<Light>();
		// Copies the sun light's settings. The copy stays disabled until the flash covers the
		// screen, lights the scene during loading and the transition, and is destroyed afterwards.
		GameObject tempSun = new GameObject( "temp sun" );
		Light tempLight = tempSun.AddComponent<Light>();
		tempLight.color = light.color;
		tempLight.intensity = light.intensity;
		tempLight.range = light.range;
		tempLight.transform.position = light.transform.position;
		tempLight.transform.rotation = light.transform.rotation;
		tempLight.type = light.type;
		tempLight.enabled = false;

		Color background = SpaceCamera.instance.cam.backgroundColor;

		SpaceShip spaceShip = SpaceShip.instance;
		Quaternion shipStartRot = spaceShip.transform.rotation;

		var flashColor = new Color( 0.9f, 0.95f, 1f );
		yield return StartCoroutine( SceneFader.instance.FadeCoroutine( 0.35f, flashColor, 0f, 1f, false, Ease.InCubic, null ) );
		SpaceCamera.instance.SetWarp( true );
		spaceShip.transform.SetLayerRecursive( 27 );
		yield return StartCoroutine( SceneFader.instance.FadeCoroutine( 0.35f, flashColor, 1f, 0f, false, Ease.InOutCubic, null ) );

		tempLight.enabled = true;

		yield return StartCoroutine( GameInit.instance.LoadScene( dest, true ) );

		Material skybox = RenderSettings.skybox;
		// The skybox is cleared for the transition and restored at the end, after the final
		// flash-in.
		RenderSettings.skybox = null;

		float fakeTransTime = 1.5f;
		spaceShip.Goto( -1 );
		Quaternion end = Quaternion.identity;

		if ( spaceShip.shipParent != null )
		{
			end = spaceShip.shipParent.rotation;
		}

		spaceShip.transform.rotation = shipStartRot;

		spaceShip.transform.DORotate( end.eulerAngles, fakeTransTime ).SetEase( Ease.InOutCubic );

		Color newBackground = SpaceCamera.instance.cam.backgroundColor;
		SpaceCamera.instance.cam.backgroundColor = background;
		SpaceCamera.instance.cam.DOColor( newBackground, fakeTransTime );

		yield return new WaitForSeconds( fakeTransTime );

		yield return StartCoroutine( SceneFader.instance.FadeCoroutine( 0.25f, flashColor, 0f, 1f, false, Ease.InOutCubic, null ) );

		DestroyImmediate( tempSun );

		SpaceCamera.instance.SetWarp( false );
		RenderSettings.skybox = skybox;
		spaceShip.transform.SetLayerRecursive( 17 );
		SpaceShip.instance.inWarp = false;
		SpaceShip.instance.MoveShipForTravel( false );

		MissionMessages.Arrive( dest.place, null, ErrorPanel.DoStandardError );

		yield return StartCoroutine( SceneFader.instance.FadeCoroutine( 0.25f, flashColor, 1f, 0f, false, Ease.InOutCubic, null ) );

		OnTravelEnd();
	}

	#endregion Private Class Members

}
