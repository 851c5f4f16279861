/// <summary>
/// Names the three kinds of bonus: skill, trait and ship.
/// </summary>
public enum BonusType
{
	Skill,
	Trait,
	Ship
}
