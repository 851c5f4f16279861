/*
 * One dilemma choice: option, skill, outro text, crew names under "outro_crew" and a locked flag.
 * outroCrew starts as an empty array.
 */
using static JsonSerializable;

public class DilemmaResolution : ISerializable
{
	public string option;
	public string skill;
	public string outro;
	public string[] outroCrew = new string[0];
	public bool locked;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("option", ref option);
		s.Serialize("skill", ref skill);
		s.Serialize("outro", ref outro);
		s.SerializeArray("outro_crew", ref outroCrew);
		s.Serialize("locked", ref locked);
	}
}
