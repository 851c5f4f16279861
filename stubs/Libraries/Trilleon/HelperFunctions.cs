// Stands in for the Trilleon automation framework: TrilleonAutomation.HelperFunctions, the base of the game's own helper
// functions (Q.help): random test data and walks up the hierarchy.
using UnityEngine;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class HelperFunctions : MonoBehaviour
	{
		const string Letters = "abcdefghijklmnopqrstuvwxyz";
		const string Digits = "0123456789";

		// An index in [0, count).
		public int RandomIndex(int count)
		{
			return count <= 0 ? 0 : UnityEngine.Random.Range(0, count);
		}

		// A capitalised word of random letters (and digits when asked), as names, e-mail boxes and passwords want.
		public string RandomTitleString(int length, bool includeDigits)
		{
			string chars = includeDigits ? Letters + Digits : Letters;
			var result = new char[length];
			for (int i = 0; i < length; i++)
			{
				char c = i == 0 ? Letters[UnityEngine.Random.Range(0, Letters.Length)] : chars[UnityEngine.Random.Range(0, chars.Length)];
				result[i] = i == 0 ? char.ToUpperInvariant(c) : c;
			}
			return new string(result);
		}

		// The object itself or the nearest object above it that carries a Button.
		public GameObject RetrieveFirstParentThatHasButtonScript(GameObject obj)
		{
			for (var t = obj != null ? obj.transform : null; t != null; t = t.parent)
			{
				if (Driver.Get<Button>(t.gameObject) != null)
				{
					return t.gameObject;
				}
			}
			return null;
		}
	}
}
