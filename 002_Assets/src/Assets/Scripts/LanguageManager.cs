/*
 * Holds the active language and its LanguageTable, and answers string lookups from it. The
 * singleton is created lazily by the instance getter, and its constructor restores the language
 * saved in PlayerPrefs or derives one from the system language. Setting CurrentLanguage checks
 * that a Resources table exists for the language and falls back to English if not. LoadLanguage
 * then saves the choice, loads the Resources table and starts a coroutine on a temporary
 * LanguageLoader object, which may replace that table with one from an asset bundle. Each switch
 * reaches DoLanguageChange, which raises OnLanguageChanged, rewrites the LocalizedText labels and
 * sets voice-over muting.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LanguageManager
{
	public enum ISOLanguage
	{
		AF,
		AR,
		EU,
		BY,
		BG,
		CA,
		ZH,
		CS,
		DA,
		NL,
		EN,
		ET,
		FO,
		FI,
		FR,
		DE,
		EL,
		IW,
		HU,
		IS,
		IN,
		IT,
		JA,
		KO,
		LV,
		LT,
		NO,
		PL,
		PT,
		RO,
		RU,
		SH,
		SK,
		SL,
		ES,
		SV,
		TH,
		TR,
		UK,
		VI
	}
	
	public delegate void LanguageChangedHandler();
	public LanguageChangedHandler OnLanguageChanged;

	private LanguageTable table;
	
	/// <summary>
	/// _instance is assigned first so that the CurrentLanguage setter, which goes through instance,
	/// reaches this object instead of constructing another one. Enum.Parse throws on a saved string
	/// that is not a member name, but values written by LoadLanguage are always member names.
	/// </summary>
	public LanguageManager()
	{
		_instance = this;
		string savedLanguage = PlayerPrefs.GetString("currentISOLanguage", string.Empty);
		if (!string.IsNullOrEmpty(savedLanguage))
		{
			CurrentLanguage = (ISOLanguage)System.Enum.Parse(typeof(ISOLanguage), savedLanguage);
		}
		else
		{
			CurrentLanguage = ISOCodeFromSystemLanguage(Application.systemLanguage);
		}
	}

	/// <summary>
	/// Prefix for both the Resources path and the bundle name, followed by the lowercase code; for
	/// example, FR gives "Localization/language_fr".
	/// </summary>
	public static string sResourcePath = "Localization/language_";
	public static string sSrcFolder = "/AlvaTra/Localization/";
	public static string sSrcMainDefaultPath = "/AlvaTra/Localization/main_en.txt";
	public static string sSrcMainPattern = "main_*.txt";
	public static string sSrcMainRoot = "/AlvaTra/Localization/Bundled/";
	public static string sSrcMinimumPattern = "minimum_*.txt";
	
	/// <summary>
	/// Unknown and any language without a case here map to EN.
	/// </summary>
	public static ISOLanguage ISOCodeFromSystemLanguage(SystemLanguage lang) {
		switch (lang) {
			case SystemLanguage.Afrikaans:
				return ISOLanguage.AF;
			case SystemLanguage.Arabic:
				return ISOLanguage.AR;
			case SystemLanguage.Basque:
				return ISOLanguage.EU;
			case SystemLanguage.Belarusian:
				return ISOLanguage.BY;
			case SystemLanguage.Bulgarian:
				return ISOLanguage.BG;
			case SystemLanguage.Catalan:
				return ISOLanguage.CA;
			case SystemLanguage.Chinese:
				return ISOLanguage.ZH;
			case SystemLanguage.Czech:
				return ISOLanguage.CS;
			case SystemLanguage.Danish:
				return ISOLanguage.DA;
			case SystemLanguage.Dutch:
				return ISOLanguage.NL;
			case SystemLanguage.English:
				return ISOLanguage.EN;
			case SystemLanguage.Estonian:
				return ISOLanguage.ET;
			case SystemLanguage.Faroese:
				return ISOLanguage.FO;
			case SystemLanguage.Finnish:
				return ISOLanguage.FI;
			case SystemLanguage.French:
				return ISOLanguage.FR;
			case SystemLanguage.German:
				return ISOLanguage.DE;
			case SystemLanguage.Greek:
				return ISOLanguage.EL;
			case SystemLanguage.Hebrew:
				return ISOLanguage.IW;
			case SystemLanguage.Hungarian:
				return ISOLanguage.HU;
			case SystemLanguage.Icelandic:
				return ISOLanguage.IS;
			case SystemLanguage.Indonesian:
				return ISOLanguage.IN;
			case SystemLanguage.Italian:
				return ISOLanguage.IT;
			case SystemLanguage.Japanese:
				return ISOLanguage.JA;
			case SystemLanguage.Korean:
				return ISOLanguage.KO;
			case SystemLanguage.Latvian:
				return ISOLanguage.LV;
			case SystemLanguage.Lithuanian:
				return ISOLanguage.LT;
			case SystemLanguage.Norwegian:
				return ISOLanguage.NO;
			case SystemLanguage.Polish:
				return ISOLanguage.PL;
			case SystemLanguage.Portuguese:
				return ISOLanguage.PT;
			case SystemLanguage.Romanian:
				return ISOLanguage.RO;
			case SystemLanguage.Russian:
				return ISOLanguage.RU;
			case SystemLanguage.SerboCroatian:
				return ISOLanguage.SH;
			case SystemLanguage.Slovak:
				return ISOLanguage.SK;
			case SystemLanguage.Slovenian:
				return ISOLanguage.SL;
			case SystemLanguage.Spanish:
				return ISOLanguage.ES;
			case SystemLanguage.Swedish:
				return ISOLanguage.SV;
			case SystemLanguage.Thai:
				return ISOLanguage.TH;
			case SystemLanguage.Turkish:
				return ISOLanguage.TR;
			case SystemLanguage.Ukrainian:
				return ISOLanguage.UK;
			case SystemLanguage.Vietnamese:
				return ISOLanguage.VI;
			case SystemLanguage.Unknown:
			default:
				return ISOLanguage.EN;
		}
	}

	private static LanguageManager _instance;

	public static LanguageManager instance {
		get {
			if (_instance == null) {
				// The result of new is discarded because the constructor stores itself in
				// _instance.
				new LanguageManager();
			}
			return _instance;
		}
	}
	
	public static void SetLanguage(string isoLanguage) {
		ISOLanguage lang;
		try {
			// The input is upper-cased, so "de" parses to DE. An unknown name, or a null string,
			// throws inside the try and is logged, and the current language is left unchanged.
			lang = (ISOLanguage)System.Enum.Parse(typeof(ISOLanguage), isoLanguage.ToUpperInvariant());
		} catch (Exception e) {
			Debug.LogException(e);
			return;
		}
		
		CurrentLanguage = lang;
	}
	
	ISOLanguage currentLanguage = ISOLanguage.EN;
	public static ISOLanguage CurrentLanguage
	{
		get
		{
			return instance.currentLanguage;
		}
		set
		{
			
			// Availability is judged only by the Resources table. A language with no Resources
			// table falls back to EN even if a bundle exists for it.
			if (HasLanguage(value))
			{
				instance.LoadLanguage(value);
			}
			else
			{
				Debug.LogWarning("Unknown language, falling back to english");
				instance.LoadLanguage(ISOLanguage.EN);
			}
		}
	}
	
	private static bool HasLanguage(ISOLanguage language)
	{
		LanguageTable table = Resources.Load<LanguageTable>(sResourcePath + language.ToString().ToLower());
		return table != null;
	}
	
	public void LoadLanguage(ISOLanguage language)
	{
		
		// The skip also requires a loaded table, so re-selecting a language whose table failed to
		// load tries again.
		if (currentLanguage == language && table != null)
		{
			return;
		}
			
		// Set before the load because the Resources path and DownloadLanguage both read
		// currentLanguage.
		currentLanguage = language;
		PlayerPrefs.SetString("currentISOLanguage", language.ToString());
			
		
		table = Resources.Load<LanguageTable>(sResourcePath + currentLanguage.ToString().ToLower());
		
		// Each load that passes the early return creates its own host object, and the coroutine
		// destroys it when done.
		GameObject go = new GameObject("language_loader");
		LanguageLoader ll = go.AddComponent<LanguageLoader>();
		ll.StartCoroutine(DownloadLanguage(ll));
		
	}
	
	private IEnumerator DownloadLanguage(LanguageLoader ll)
	{
		// The bundle name and the asset name are the same string, e.g. "language_fr".
		string bundleName = "language_" + currentLanguage.ToString().ToLower();
		if (!AssetBundleManager.exists ||
			!AssetBundleManager.instance.isReady ||
			!AssetBundleManager.instance.ExistsAndBundleIsDownloaded(bundleName, bundleName))
		{
			// When the bundle cannot be used yet, labels are refreshed immediately from the
			// Resources table rather than waiting for the bundle.
			DoLanguageChange();
		}
		// Polls once per frame until the bundle manager exists and is ready, then loads the table
		// asynchronously.
		while (!AssetBundleManager.exists || !AssetBundleManager.instance.isReady)
		{
			yield return null;
		}
		AssetBundleLoadAssetOperation op = AssetBundleManager.instance.LoadAssetAsync(bundleName, bundleName);
		while(!op.IsDone())
		{
			yield return null;
		}
		table = AssetBundleManager.ConvertObject<LanguageTable>(op.GetAsset());
		// Notifies a second time so labels pick up the bundle table.
		DoLanguageChange();
		
		MonoBehaviour.DestroyImmediate(ll.gameObject);
		
		
	}
	
	/// <summary>
	/// Listeners run before labels are rewritten. FindObjectsOfType finds only active LocalizedText
	/// components. Voice-overs stay unmuted only for English.
	/// </summary>
	private void DoLanguageChange()
	{
		if (OnLanguageChanged != null) { OnLanguageChanged(); }
		LocalizedText[] texts = MonoBehaviour.FindObjectsOfType<LocalizedText>();
		for (int i = 0; i < texts.Length; i++)
		{
			texts[i].GetComponent<TMPro.TextMeshProUGUI>().text = GetValue(texts[i].Key);
		}
		
		if (MasterMixer.exists)
		{
			if (currentLanguage == ISOLanguage.EN)
			{
				MasterMixer.instance.unmuteVoiceOvers();
			}
			else
			{
				MasterMixer.instance.muteVoiceOvers();
			}
		}
	}
	
	public static string Get(string key)
	{
		return instance.GetValue(key);
	}
	
	public static string Get(string key, object arg1)
	{
		string value = instance.GetValue(key);
		if (value == null) { return string.Empty; }
		// Stored values are composite format strings; for example, "{0} coins" with arg1 = 5 gives
		// "5 coins".
		return string.Format(value, arg1);
	}
	
	public static string Get(string key, object arg1, object arg2)
	{
		string value = instance.GetValue(key);
		if (value == null) { return string.Empty; }
		return string.Format(value, arg1, arg2);
	}
	
	public static string Get(string key, object arg1, object arg2, object arg3)
	{
		string value = instance.GetValue(key);
		if (value == null) { return string.Empty; }
		return string.Format(value, arg1, arg2, arg3);
	}
	
	/// <summary>
	/// Receives calls with four or more arguments, or with an explicit array.
	/// </summary>
	public static string Get(string key, params object[] args)
	{
		return instance.GetValue(key, args);
	}
	
	private string GetValueRaw(string key)
	{
		// A null result means the key is absent or no table is loaded; public callers turn it into
		// an empty string.
		if (key == null || table == null) { return null; }
		return table.Get(key);
	}
	
	public string GetValue(string key)
	{
		return GetValueRaw(key) ?? string.Empty;
	}
	
	public string GetValue(string key, params object[] args)
	{
		string val = GetValueRaw(key);
		if (val == null) { return string.Empty; }
		
		// With no arguments the text is returned as is, so braces in it are never parsed as format
		// items.
		if (args != null && args.Length > 0)
		{
			val = string.Format(val, args);
		}
		return val;
	}
	
	/// <summary>
	/// On failure, value is an empty string and never null.
	/// </summary>
	public bool TryGetValue(string key, out string value)
	{
		if (key == null || table == null)
		{
			value = string.Empty;
			return false;
		}
		
		string val = table.Get(key);
		if (val == null)
		{
			value = string.Empty;
			return false;
		}
		else
		{
			value = val;
			return true;
		}
	}
	
	public bool KeyExists(string key)
	{
		if (key == null || table == null)
		{
			return false;
		}
		return table.Get(key) != null;
	}
	
	public string[] SortedKeyList()
	{
		if (table == null)
		{
			// Because table is null, LoadLanguage's early return is bypassed and a Resources load
			// runs synchronously.
			LoadLanguage(currentLanguage);
		}
		
		return table.GetKeys();
	}
}
