/*
 * Fills one league row with a name and a reward icon. Each Set overload shows the row only for a
 * non-null league and hides it for null. The LeagueRef overload also clears the optional info
 * text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A single entry in the top major league display.
/// </summary>
public class LeagueInfoItem : MonoBehaviour
{
    public Image 				leagueImg;
    public TextMeshProUGUI		leagueTxt;
    public TextMeshProUGUI		infoTxt;
	public TextMeshProUGUI		infoTimer;
	public ItemDisplay 			rewardItem;

	public void Set( Pvp.LeagueRef league )		// only simple refs for adjacent leagues
	{
		gameObject.SetActive( league != null );
		
		if ( league != null )
		{
			leagueTxt.text = league.name;
			if ( infoTxt != null )
			{
				infoTxt.text = null;
			}
			SetRewards( league.rewards );
		}
	}
	
	public void Set( Pvp.LeagueLeaderboard league )
	{
		gameObject.SetActive( league != null );
		
		if ( league != null )
		{
			leagueTxt.text = league.name;
			SetRewards( league.rewards );
		}
	}
	
	private void SetRewards( Reward[] rewards )
	{
		if ( rewardItem != null && rewards != null && rewards.Length > 0 )
		{
			rewardItem.Set( rewards[0] );
		}
	}
}
