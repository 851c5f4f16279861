/// <summary>
/// Lists the states a map button can be in, from NoVoyage to Death.
/// </summary>
public enum MapBtnState
{
	NoVoyage,
	Complete,
	Dilemma,
	Dying,
	Death
}
