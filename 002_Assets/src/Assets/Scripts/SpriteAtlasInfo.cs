using UnityEngine;

public class SpriteAtlasInfo : ScriptableObject
{
	public Sprite[] sprites;

	// An image reference names its sprite by file ("crew/portraits/kirk.png"); the atlas keeps the bare name.
	public Sprite Find(string file)
	{
		if (sprites == null || string.IsNullOrEmpty(file))
		{
			return null;
		}
		string bare = file;
		int slash = bare.LastIndexOf('/');
		if (slash >= 0)
		{
			bare = bare.Substring(slash + 1);
		}
		int dot = bare.IndexOf('.');
		if (dot >= 0)
		{
			bare = bare.Substring(0, dot);
		}
		foreach (Sprite sprite in sprites)
		{
			if (sprite != null && (sprite.name == file || sprite.name == bare))
			{
				return sprite;
			}
		}
		return null;
	}
}
