/*
 * Describes an image by file path plus optional sprite atlas info, which is read from and written
 * to JSON, with a value comparison for two references.
 */
using LannoMex;

public class ImageRef : JsonSerializable.ISerializable {
	public string file;
	public string spriteAtlasInfo;

	public ImageRef() {}

	public ImageRef( string file ) {
        this.file = file;
		this.spriteAtlasInfo = null;
	}

	public ImageRef( string file, string atlasInfo ) {
		this.file = file;
		this.spriteAtlasInfo = atlasInfo;
	}

	public void Serialize( JsonSerializable.IStreamSerializer s ) {
		s.Serialize ("file", ref this.file);
		s.Serialize ("atlas_info", ref this.spriteAtlasInfo);
	}

	/// <summary>
	/// Two nulls or the same object count as equal, and a single null counts as unequal. Otherwise
	/// both strings are compared by value.
	/// </summary>
	public static bool Equivalent( ImageRef a, ImageRef b ) {
		if (a == b) {
			return true;
		}
		if (a == null || b == null) {
			return false;
		}
		return a.file == b.file && a.spriteAtlasInfo == b.spriteAtlasInfo;
	}

}
