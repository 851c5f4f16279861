/*
 * Title, image, button text and url fields, each mapped to a key; buttonText uses the key
 * "button_text".
 */
using static JsonSerializable;

namespace DisruptorUnity3d
{
	public sealed class AdditionalMOTD : ISerializable
	{
		public string title;
		public ImageRef image;
		public string buttonText;
		public string url;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("title", ref title);
			s.Serialize("image", ref image);
			s.Serialize("button_text", ref buttonText);
			s.Serialize("url", ref url);
		}
	}
}
