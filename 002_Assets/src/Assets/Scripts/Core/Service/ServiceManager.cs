/*
 * Keeps one service object per type in a static registry. Provide registers an instance under its
 * declared type. Resolve returns the registered instance, or for any type not derived from
 * UnityEngine.Object creates one with its parameterless constructor and registers it. OnTeardown
 * disposes and removes every entry that was not provided as persistent.
 */
using System;
using System.Collections.Generic;

namespace Core.Service
{
	public static class ServiceManager
	{
		private static readonly Dictionary<Type, object> sServices = new Dictionary<Type, object>();
		private static readonly HashSet<Type> sPersistent = new HashSet<Type>();

		public static void DisableEditorResolvers()
		{
			// Only the editor registers resolvers of its own; a player build has none to disable.
		}

		/// <summary>
		/// Providing the same type again replaces the earlier instance, and the new persistent flag
		/// replaces the old one.
		/// </summary>
		public static void Provide<T>(T service, bool persistent)
		{
			sServices[typeof(T)] = service;
			if (persistent)
			{
				sPersistent.Add(typeof(T));
			}
			else
			{
				sPersistent.Remove(typeof(T));
			}
		}

		public static T Resolve<T>() where T : class
		{
			object service;
			// An unregistered UnityEngine.Object type is not created and not cached; service stays
			// null, so the cast returns null.
			if (!sServices.TryGetValue(typeof(T), out service) && !typeof(UnityEngine.Object).IsAssignableFrom(typeof(T)))
			{
				service = Activator.CreateInstance(typeof(T));
				sServices[typeof(T)] = service;
			}
			return (T)service;
		}

		public static void OnTeardown()
		{
			// The keys are copied first because removing from a dictionary while enumerating its
			// key collection throws.
			foreach (var type in new List<Type>(sServices.Keys))
			{
				if (!sPersistent.Contains(type))
				{
					(sServices[type] as IDisposable)?.Dispose();
					sServices.Remove(type);
				}
			}
		}
	}
}
