// Stand-in for the Unity engine: AndroidJavaObject and AndroidJavaClass. This is not an Android device and there is
// no Java VM: every call answers nothing (null, zero, false, or an empty Java object wrapper) and throws nothing.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
		}

		internal static T Nothing<T>()
		{
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
			{
				return (T)(object)(typeof(T) == typeof(AndroidJavaClass) ? new AndroidJavaClass("null") : new AndroidJavaObject("null"));
			}
			return default(T);
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Nothing<T>();
		}

		public void CallStatic(string methodName, params object[] args)
		{
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Nothing<T>();
		}

		public T Get<T>(string fieldName)
		{
			return Nothing<T>();
		}

		public void Set<T>(string fieldName, T val)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return Nothing<T>();
		}

		public void SetStatic<T>(string fieldName, T val)
		{
		}

		/// <summary>
		/// Always IntPtr.Zero in this stub; in Unity on a device this is the object's JNI
		/// reference.
		/// </summary>
		public IntPtr GetRawObject()
		{
			return IntPtr.Zero;
		}

		public IntPtr GetRawClass()
		{
			return IntPtr.Zero;
		}

		public void Dispose()
		{
		}

		public override string ToString()
		{
			return m_ClassName;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
