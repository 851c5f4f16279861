using System;
using UnityEngine;
using TMPro;
using UI.Extensions;
using UI.Lib;
using UnityEngine.UI;
using static TalreRia.Notification;

public class PlanetHUDItem : MonoBehaviour
{
	public Button 			planetBtn;
	public WebSprite		discoveredImg;
	public CanvasGroup		discoveredCanvas;
	public CanvasGroup		undiscoveredCanvas;
	public CanvasGroup		statusCanvas;
	public Material			statusMaterial;
	public NotificationIcon	questNotification;
	public TextMeshProUGUI	completionStatus;

	private Int32			questCount;
	private NavMap.Place	_place;
	
	public NavMap.Place Place { get { return _place; } }
	
	// We might not actually be displaying when this is called (e.g. landed on a planet), so delay setup until we're
	// displayed the next time.
	
	void OnEnable()
	{
		Populate();
	}
	
	void OnDisable()
	{
		// The image reference is dropped while hidden. Populate in OnEnable sets it again if the
		// bundle exists.
		discoveredImg.ImageRef = null;
	}
	
	/// <summary>
	/// If we are the player's current planet.
	/// </summary>
	public Boolean IsCurrent()
	{
		var character = Account.Instance.character;
		// A null place is never current.
		return _place != null && _place.symbol == character.location.place;
	}

	public void Set( NavMap.Place place )
	{
		_place = place;
		
		// While inactive, population waits until OnEnable.
		if ( gameObject.activeInHierarchy )
		{
			Populate();
		}
	}
	
	private void Populate()
	{
		questNotification.SetCount( questCount );

		discoveredCanvas.SetVisible( _place != null );
		// The image is only assigned when its map bundle exists. Otherwise the previous ImageRef
		// stays, or null after OnDisable.
		if ( _place != null && SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.AssetBundleExists( _place.clientAsset.mapFile ) )
		{
			discoveredImg.ImageRef = new ImageRef( _place.clientAsset.mapImage );
		}
		
		undiscoveredCanvas.SetVisible( _place == null );
		
		statusCanvas.SetVisible( IsCurrent() );

		UpdateCompletionStatus();
	}

	public void UpdateCompletionStatus()
	{
		if ( completionStatus != null )
		{
			completionStatus.text = "N/A";
		}
	}
}
