/// <summary>
/// Extends the shared ship stats with an owned ship's id, level, model, schematic data and battle
/// stations. Serialize handles id before the base fields and the rest after them. It then calls
/// AfterLoad, so every Serialize call, reading or writing, reports this object to NetMsg as
/// created. AfterDelete reports its deletion.
/// </summary>
public sealed class Ship : ShipInfo, NetMsg.IRootObject, JsonSerializable.IDeletable
{
	public int id;
	public int level;
	public string model;
	public int schematicId;
	public ImageRef schematicIcon;
	public BattleStations.Slot[] battleStations;

	public Ship()
	{
		
	}

	public int Level
	{
		get { return this.level; }
	}

	
	public string GetObjectTypeName()
	{
		return "ship";
	}
	
	public override void Serialize(JsonSerializable.IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		base.Serialize(s);
		s.Serialize("model", ref model);
		s.Serialize("level", ref level);
		s.Serialize("schematic_id", ref schematicId);
		s.Serialize("schematic_icon", ref schematicIcon);
		s.SerializeArray("battle_stations", ref battleStations);
		
		AfterLoad();
	}
	
	public void AfterLoad()
	{
		NetMsg.OnObjectCreated(this);
	}
	
	public void AfterDelete()
	{
		NetMsg.OnObjectDeleted(this);
	}
}
