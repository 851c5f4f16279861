/*
 * Has no fields or methods, so adding it to a GameObject gives only a component that can be looked
 * up by type.
 */
using UnityEngine;

namespace TelveVia
{
	public class MoonConfig : MonoBehaviour
	{
	}
}
