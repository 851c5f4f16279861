// Stand-in for the Unity engine: Animator (Mecanim) and its state info. Nothing is animated: parameters, triggers,
// speed and the state last played per layer are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorCullingMode
	{
		AlwaysAnimate,
		CullUpdateTransforms,
		CullCompletely
	}

	public enum AnimatorUpdateMode
	{
		Normal,
		AnimatePhysics,
		UnscaledTime
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];

		protected RuntimeAnimatorController()
		{
		}
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		public RuntimeAnimatorController runtimeAnimatorController;

		public AnimatorOverrideController()
		{
		}
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_ShortName;
		internal float m_NormalizedTime;
		internal float m_Length;
		internal float m_Speed;

		public int fullPathHash
		{
			get { return m_FullPath; }
		}

		public int shortNameHash
		{
			get { return m_ShortName; }
		}

		public float normalizedTime
		{
			get { return m_NormalizedTime; }
		}

		public float length
		{
			get { return m_Length; }
		}

		public float speed
		{
			get { return m_Speed; }
		}

		/// <summary>
		/// Always false in this stub; Unity reports whether the state's motion loops.
		/// </summary>
		public bool loop
		{
			get { return false; }
		}

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_FullPath || hash == m_ShortName;
		}

		/// <summary>
		/// Always false here, unlike Unity, which matches the state's tag.
		/// </summary>
		public bool IsTag(string tag)
		{
			return false;
		}
	}

	public sealed class Animator : Behaviour
	{
		static readonly Dictionary<string, int> sHashes = new Dictionary<string, int>();
		static readonly Dictionary<int, string> sNames = new Dictionary<int, string>();

		RuntimeAnimatorController m_Controller;
		[NonSerialized] Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		[NonSerialized] Dictionary<int, int> m_Ints = new Dictionary<int, int>();
		[NonSerialized] Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		[NonSerialized] HashSet<int> m_Triggers = new HashSet<int>();
		[NonSerialized] Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
		[NonSerialized] Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

		public float speed = 1f;
		public bool applyRootMotion;
		public AnimatorCullingMode cullingMode;
		public AnimatorUpdateMode updateMode;
		public bool keepAnimatorControllerStateOnDisable;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		public bool isInitialized
		{
			get { return gameObject != null && gameObject.activeInHierarchy; }
		}

		public bool hasBoundPlayables
		{
			get { return m_Controller != null; }
		}

		/// <summary>
		/// Fixed at 1 here; Unity gives the controller's layer count.
		/// </summary>
		public int layerCount
		{
			get { return 1; }
		}

		public static int StringToHash(string name)
		{
			int hash;
			if (!sHashes.TryGetValue(name, out hash))
			{
				unchecked
				{
					hash = (int)2166136261;
					foreach (char c in name)
					{
						hash = (hash ^ c) * 16777619;
					}
				}
				sHashes[name] = hash;
				sNames[hash] = name;
			}
			return hash;
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		/// <summary>
		/// A set trigger stays set until ResetTrigger or Rebind, where Unity also clears it when a
		/// transition consumes it.
		/// </summary>
		public void SetTrigger(int id)
		{
			m_Triggers.Add(id);
		}

		public void ResetTrigger(string name)
		{
			ResetTrigger(StringToHash(name));
		}

		public void ResetTrigger(int id)
		{
			m_Triggers.Remove(id);
		}

		internal bool IsTriggerSet(string name)
		{
			return m_Triggers.Contains(StringToHash(name));
		}

		public void SetBool(string name, bool value)
		{
			m_Bools[StringToHash(name)] = value;
		}

		public void SetBool(int id, bool value)
		{
			m_Bools[id] = value;
		}

		public bool GetBool(string name)
		{
			return GetBool(StringToHash(name));
		}

		public bool GetBool(int id)
		{
			bool value;
			return m_Bools.TryGetValue(id, out value) && value;
		}

		public void SetFloat(string name, float value)
		{
			m_Floats[StringToHash(name)] = value;
		}

		public void SetFloat(int id, float value)
		{
			m_Floats[id] = value;
		}

		/// <summary>
		/// dampTime and deltaTime are ignored and the value is set at once; Unity damps toward it.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			SetFloat(name, value);
		}

		public float GetFloat(string name)
		{
			return GetFloat(StringToHash(name));
		}

		public float GetFloat(int id)
		{
			float value;
			return m_Floats.TryGetValue(id, out value) ? value : 0f;
		}

		public void SetInteger(string name, int value)
		{
			m_Ints[StringToHash(name)] = value;
		}

		public void SetInteger(int id, int value)
		{
			m_Ints[id] = value;
		}

		public int GetInteger(string name)
		{
			return GetInteger(StringToHash(name));
		}

		public int GetInteger(int id)
		{
			int value;
			return m_Ints.TryGetValue(id, out value) ? value : 0;
		}

		public float GetLayerWeight(int layerIndex)
		{
			float weight;
			return m_LayerWeights.TryGetValue(layerIndex, out weight) ? weight : (layerIndex == 0 ? 1f : 0f);
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			m_LayerWeights[layerIndex] = weight;
		}

		public void Play(string stateName)
		{
			Play(StringToHash(stateName), -1, 0f);
		}

		public void Play(string stateName, int layer)
		{
			Play(StringToHash(stateName), layer, 0f);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			var info = new AnimatorStateInfo();
			info.m_FullPath = stateNameHash;
			info.m_ShortName = stateNameHash;
			info.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			info.m_Speed = speed;
			m_States[layer < 0 ? 0 : layer] = info;
		}

		public void CrossFade(string stateName, float transitionDuration)
		{
			Play(stateName);
		}

		public void CrossFade(string stateName, float transitionDuration, int layer)
		{
			Play(stateName, layer);
		}

		public void CrossFadeInFixedTime(string stateName, float transitionDuration)
		{
			Play(stateName);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			m_States.TryGetValue(layerIndex, out info);
			return info;
		}

		/// <summary>
		/// This stub has no transitions, so the next state is always empty and IsInTransition is
		/// always false, while Unity reports the pending transition.
		/// </summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		/// <summary>
		/// Empty in this stub; Unity advances the animator by deltaTime.
		/// </summary>
		public void Update(float deltaTime)
		{
		}

		public void Rebind()
		{
			m_Floats.Clear();
			m_Ints.Clear();
			m_Bools.Clear();
			m_Triggers.Clear();
			m_States.Clear();
		}
	}
}
