/*
 * ScrollRect subclass with nothing added, usable wherever a ScrollRect is.
 */
using UnityEngine.UI;

namespace Core.LanguageModule
{
	public class ScrollRectEx : ScrollRect
	{
	}
}
