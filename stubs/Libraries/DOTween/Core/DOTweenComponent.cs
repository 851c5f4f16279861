// Stands in for the DOTween library: the hidden behaviour that advances all tweens once per engine frame.
using UnityEngine;

namespace DG.Tweening.Core
{
	/// <summary>
	/// Unlike DOTween, which also advances tweens in LateUpdate and FixedUpdate, only Update runs
	/// here.
	/// </summary>
	internal sealed class DOTweenComponent : MonoBehaviour
	{
		void Update()
		{
			TweenManager.Update();
		}
	}
}
