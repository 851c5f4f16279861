/*
 * Describes a pack offered to the player, with its reward choices and a bundle name, and maps each
 * field to a JSON key through Serialize. MakeRewardWrapper turns the pack into a single Reward of
 * type pack, quantity 1, whose instance points back at this pack's id in the open_packs bucket.
 */
using static JsonSerializable;
using System;
public sealed class OpenPack : JsonSerializable.ISerializable
{
	public int id;
	public Reward[] choices;
	public string bundle;
	public void Serialize(JsonSerializable.IStreamSerializer s)
	{
		s.Serialize("id", ref this.id);
		s.SerializeArray<Reward>("choices", ref this.choices);
		s.Serialize("bundle", ref this.bundle);
	}
	public Reward MakeRewardWrapper()
	{
		return new Reward
		{
			type = Reward.Type.pack,
			quantity = 1,
			instance = 
			{
				bucket = "open_packs",
				id = this.id
			}
		};
	}
	public sealed class Choice : JsonSerializable.ISerializable
	{
		public string name;
		public ImageRef icon;
		public ImageRef fullBody;
		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("name", ref this.name);
			s.Serialize<ImageRef>("icon", ref this.icon);
			s.Serialize<ImageRef>("full_body", ref this.fullBody);
		}
	}
}
