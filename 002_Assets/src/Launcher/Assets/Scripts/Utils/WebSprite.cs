/*
 * Shows a sprite on a UI Image, loaded asynchronously from an asset bundle derived from an
 * ImageRef. Setting ImageRef or enabling the component calls LoadImage, which cancels any earlier
 * load, shows the loading image and starts DownloadTexture. That coroutine works out the bundle
 * and asset names, loads either a texture or a sprite from an atlas, and hands the result to
 * SetSprite. Low-priority instances share static throttle counters so only throttleMax of them
 * load at once. Disabling releases the bundle and destroys any sprite this component created.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof (UnityEngine.UI.Image))]
public class WebSprite : MonoBehaviour {

	[Tooltip("Image to use while loading, if any")]
	public Sprite loadingImage;
	[Tooltip("Image to use when there is an error loading the image")]
	public Sprite errorImage;
	[Tooltip("Low Priority images will load one at a time after other images.")]
	public bool lowPriority;

	private UnityEngine.UI.Image _imageCom;
	public UnityEngine.UI.Image ImageCom {
		get {
			if(_imageCom == null) {
				_imageCom = GetComponent<UnityEngine.UI.Image>();
			}
			return _imageCom;
		}
	}

	/// <summary>
	/// Hides the image and frees the current sprite's texture with Resources.UnloadAsset.
	/// </summary>
	public void UnloadAssetNow () {
		if(_currentSprite != null 
		   && _currentSprite.texture != null) {
			GetComponent<CanvasRenderer> ().SetAlpha (0);
			Resources.UnloadAsset(_currentSprite.texture);
		}
	}


	private Sprite _currentSprite;
	private string _file;
	private ImageRef _ref;
	private string _loadingBundleName;
	/// <summary>
	/// While true, every new download waits before it starts.
	/// </summary>
	public static bool PauseImageHandling = false;
	/// <summary>
	/// Number of low-priority downloads running across all instances; a throttleMax of 0 lets them
	/// all run at once.
	/// </summary>
	public static int throttle = 0;
	public static int throttleMax = 1;
	/// <summary>
	/// Records whether this instance holds a throttle slot, so it is counted at most once.
	/// </summary>
	bool isRunning;




	public ImageRef ImageRef {
		get { return _ref; }
		set {
			// When both are null there is nothing to do. Otherwise the image reloads only when the
			// reference or file changes, and only in play mode.
			if (_ref == value
			    && value == null) {
				return;
			}

			if (!ImageRef.Equivalent (_ref, value)
			    || _file != value.file) {
				_ref = value;
				_file = value != null ? value.file : string.Empty;

				if (Application.isPlaying) {
					LoadImage ();
				}
			}
		}
	}

	void Awake() {
		// Without a loading image, the component stays fully transparent until a sprite arrives.
		if(loadingImage == null) {
			GetComponent<CanvasRenderer>().SetAlpha(0);
		}
	}
	void UnloadSprite() {
		// Only sprites this component made are destroyed; the loading and error sprites are left
		// alone.
		if(_currentSprite != null
		   && _currentSprite != loadingImage
		   && _currentSprite != errorImage) {
			DestroyImmediate(_currentSprite);
			_currentSprite = null;
		}
	}

	void UnloadAsset() {
		SetLoadingAssetBundle(null);
	}

	void SetSprite(Sprite sprite) {
		if(sprite == null) {
			GetComponent<CanvasRenderer> ().SetAlpha (0);
			UnloadSprite ();
			return;
		}

		if(sprite == _currentSprite) {
			// No Op
			return;
		}

		// Fades in only when nothing was visible before. At time scale 0 a scaled-time cross-fade
		// would not move, so alpha is set directly instead.
		bool fadein = (_currentSprite == null || _currentSprite.texture == null) && sprite != null;

		UnloadSprite ();

		_currentSprite = sprite;
		ImageCom.sprite = sprite;

		if (fadein) {
			if(Time.timeScale > 0) {
				ImageCom.CrossFadeAlpha(1, 0.25f, false);
			} else {
				GetComponent<CanvasRenderer> ().SetAlpha (1);
			}
		}
	}

	void OnEnable () {
		if(Application.isPlaying) {
			LoadImage();
		} else {
			SetSprite(loadingImage);
		}
	}
	void OnDisable () {
		StopAllCoroutines ();
		_endThrottle ();
		UnloadAsset ();

		UnloadSprite ();
	}

	public void LoadImage () {
		// Stopping coroutines first keeps an older download from overwriting the new image.
		StopAllCoroutines ();
		UnloadAsset ();
		SetSprite (loadingImage);

		if(!isActiveAndEnabled) {
			return;
		}
		if(_ref != null
		   && !string.IsNullOrEmpty(_ref.file)) {
			StartCoroutine(DownloadTexture());
		}
	}

	/// <summary>
	/// Without atlas info, the names come from the file path: "/crew/portrait.png" gives asset
	/// "portrait" and bundle "images_crew_portrait". With atlas info, both names are the atlas
	/// value.
	/// </summary>
	void GetAssetBundleNames(out string assetName, out string assetBundleName) {
		if(string.IsNullOrEmpty(_ref.spriteAtlasInfo)) {
			assetBundleName = _ref.file;
			if(assetBundleName.Contains(".")) {
				assetBundleName = assetBundleName.Substring(0, assetBundleName.IndexOf("."));
			}
			assetName = assetBundleName;
			if(assetName.Contains("/")) {
				assetName = assetName.Substring(assetName.LastIndexOf("/") + 1);
			}
			if(assetBundleName[0] == '/') {
				assetBundleName = assetBundleName.Substring(1);
			}
			assetBundleName = assetBundleName.Replace("/", "_");
			assetBundleName = "images_" + assetBundleName;
		} else {
			assetName = _ref.spriteAtlasInfo;
			assetBundleName = _ref.spriteAtlasInfo;
		}
	}

	void SetLoadingAssetBundle (string bundle) {
		if(!string.IsNullOrEmpty(_loadingBundleName)
		   && SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.exists) {
			// The previous bundle is released before the new name is stored; passing null just
			// releases it.
			SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.UnloadAssetBundleDelayed(_loadingBundleName);
		}
		_loadingBundleName = bundle;
	}
	IEnumerator DownloadTexture() {
		while(PauseImageHandling) {
			yield return null;
		}
		// Releases any slot this instance still holds from an interrupted load before it queues
		// again.
		_endThrottle ();
		// Only low-priority loads wait here and take a slot; others start at once.
		while(throttle >= throttleMax
		      && throttleMax != 0
		      && lowPriority) {
			yield return null;
		}
		_startThrottle ();


		string assetName;
		string assetBundleName;

		GetAssetBundleNames (out assetName, out assetBundleName);


		SetLoadingAssetBundle(assetBundleName);

		AssetBundleLoadAssetOperation op = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.LoadAssetAsync(assetBundleName, assetName);
		if(op == null) {
			Debug.LogError("Could not find " + assetName + " in " + assetBundleName);
			UnloadAsset();
			SetSprite(errorImage);
			_endThrottle();
			yield break;
		}

		while(!op.IsDone()) {
			yield return null;
		}

		Sprite sprite = null;
		if(!string.IsNullOrEmpty(_ref.spriteAtlasInfo)) {
			SpriteAtlasInfo sai = op.GetAsset() as SpriteAtlasInfo;

			if(sai != null) {
				Sprite s = sai.Find(_ref.file);

				if(s == null) {
					Debug.LogError("Could not find " + assetName + " in " + assetBundleName);
					UnloadAsset();
					SetSprite(errorImage);
					_endThrottle();
					yield break;
				}
				
				sprite = Instantiate<Sprite>(s);
			} else {
				Debug.LogError("SpriteAtlasInfo not found trying to find " + assetName + " in " + assetBundleName);
				_endThrottle ();
				yield break;
			}
		} else {
			Texture2D tex = op.GetAsset() as Texture2D;
			
			if(tex == null) {
				UnloadAsset();
				SetSprite(errorImage);
				
				Debug.LogError("Could not find " + assetName + " in " + assetBundleName);
				_endThrottle();
				yield break;
			}
			
			// Pivot at the bottom-left corner, 100 pixels per unit.
			sprite = Sprite.Create(tex, new Rect(0,0, tex.width, tex.height), Vector3.zero, 100);
			sprite.name = assetName;
		}

		SetSprite(sprite);
		// The slot is held for one more frame after the sprite is shown.
		yield return null;
		_endThrottle ();
	}

	void _endThrottle() {
		if(isRunning && lowPriority) {
			throttle--;
		}
		isRunning = false;
	}
	void _startThrottle() {
		if(!isRunning && lowPriority) {
			throttle++;
		}
		isRunning = true;
	}
}
