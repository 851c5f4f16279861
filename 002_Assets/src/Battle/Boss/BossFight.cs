/*
 * Tracks one boss fight's id and expiry, reports the fight to the character on its first fill, and
 * Attempt starts a ship battle for it.
 */
using TalreRia;
using BattleStations;

public class BossFight : JsonSerializable.ISerializable
{
	public int id = 0;
	public Timestamp expiresIn;

	public enum OwnerType
	{
		Character,
		Fleet
	}

	public void Serialize(JsonSerializable.IStreamSerializer s)
	{
		// An id of 0 marks an object not yet filled, so DispatchBossFightAdded runs only on the
		// first Serialize.
		bool newBossFight = id == 0;
		s.Serialize("id", ref id);
		s.SerializeTimestamp("expires_in", ref expiresIn);
		if (newBossFight)
		{
			Account.Instance.character.DispatchBossFightAdded(this);
		}
	}

	public void Attempt()
	{
		ShipBattleMessages.StartForBossFight(id, null, ErrorPanel.DoStandardError);
	}
}
