/*
 * Star-map marker for one event. Init stores the event, positions the billboard at the event's
 * marker coordinates through the given camera, and sets the icon. A click opens the event's UI, so
 * Init must run before any click.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single event in the star map.
/// </summary>
public class EventInfoPrefab : MonoBehaviour
{
	public Button button;
	public SectorMapBillboard billboard;
	public WebSprite icon;
	
	private GameEvent _event;
	
	void Start()
	{
		button.onClick.AddListener( OnOpenEvent );
	}

	public void Init( GameEvent evt, Camera cam, MapCameraInputController cameraInputController )
	{
		_event = evt;
		billboard.UpdatePosition( new Vector2( _event.marker.x, _event.marker.y ), cam, cameraInputController );
		icon.ImageRef = _event.marker_icon;
	}
	
	private void OnOpenEvent()
	{
		_event.OpenUI( null );
	}
}
