/// <summary>
/// Scan holds the text and origin fields of a scan. ScanResults reads the inherited "rewards" block
/// first and then the scan itself from "scan".
/// </summary>
public class Scan : JsonSerializable.ISerializable {
	
	public string name;
	public string description;
	public int questGiven;
	public int missionGiven;
	public string placeGiven;
	
	public void Serialize(JsonSerializable.IStreamSerializer s) {
		s.Serialize("name", ref name);
		s.Serialize("description", ref description);
		s.Serialize("quest_given", ref questGiven);
		// This field reads the key "given_mission", not "mission_given".
		s.Serialize("given_mission", ref missionGiven);
		s.Serialize("place_given", ref placeGiven);
	}
	
	public class ScanResults : Rewards.EphemeralResponse {
		public Scan scan;
		
		
		public override void Serialize(JsonSerializable.IStreamSerializer s) {
			base.Serialize(s);
			s.Serialize<Scan>("scan", ref scan);		
		}
		
	}

}
