/*
 * Two states a league can be in: active or relegating.
 */
namespace Pvp
{
	public enum LeagueState
	{
		Active,
		Relegating
	}
}
