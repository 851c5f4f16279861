/*
 * Keeps one instance of T in a static field, found in the scene on first access or made on a new
 * GameObject under the CreateOnRequest policy. Awake destroys duplicates and by default parents
 * the instance under a Singletons root kept across scene loads.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T, TPolicy> : MonoBehaviour where T : MonoBehaviour
{
	private static T sInstance;
	/// <summary>
	/// Statics are per closed generic type, so each singleton type makes its own Singletons root.
	/// </summary>
	private static GameObject sSingletonsRoot;

	public static T instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = FindObjectOfType<T>();
				if (sInstance == null && typeof(TPolicy) == typeof(CreateOnRequest))
				{
					sInstance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return sInstance;
		}
	}

	public static bool exists
	{
		get { return sInstance != null; }
	}

	public static void EnsureExists()
	{
		if (instance == null)
		{
			Debug.LogError("No instance of " + typeof(T).Name + " exists");
		}
	}

	public static void EnsureDestroyed()
	{
		if (sInstance != null)
		{
			Destroy(sInstance.gameObject);
			sInstance = null;
		}
	}

	public void DestroySelf()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
		Destroy(gameObject);
	}

	public virtual void Awake()
	{
		// The instance registered first wins; a later one destroys its whole GameObject.
		if (sInstance != null && sInstance != this)
		{
			Destroy(gameObject);
			return;
		}
		sInstance = this as T;
		if (IsOrganizedInHierarchy())
		{
			if (sSingletonsRoot == null)
			{
				sSingletonsRoot = new GameObject("Singletons");
				DontDestroyOnLoad(sSingletonsRoot);
			}
			// The root's DontDestroyOnLoad carries the child, so the else branch's call is not
			// needed here.
			transform.SetParent(sSingletonsRoot.transform, true);
		}
		else if (IsDontDestroyOnLoad())
		{
			DontDestroyOnLoad(gameObject);
		}
	}

	public virtual void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	protected virtual bool IsOrganizedInHierarchy()
	{
		return true;
	}

	protected virtual bool IsDontDestroyOnLoad()
	{
		return true;
	}
}
