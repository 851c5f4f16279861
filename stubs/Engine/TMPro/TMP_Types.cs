// Stand-in for TextMesh Pro: the text-info structures TMP_CharacterInfo and TMP_LineInfo (no text is laid out).
namespace TMPro
{
	public struct TMP_CharacterInfo
	{
	}

	public struct TMP_LineInfo
	{
	}
}
