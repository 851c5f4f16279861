/// <summary>
/// Three difficulty grades, Easy, Moderate and Hard, with the values 0 to 2.
/// </summary>
public enum RelativeDifficulty
{
	Easy,
	Moderate,
	Hard
}
