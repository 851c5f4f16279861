/*
 * Empty MonoBehaviour that can be attached to a GameObject as a host component.
 */
using UnityEngine;

namespace Core.Coroutines
{
	public class CoroutineService : MonoBehaviour
	{
	}
}
