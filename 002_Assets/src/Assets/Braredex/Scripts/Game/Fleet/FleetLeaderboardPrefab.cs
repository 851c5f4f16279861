/*
 * Shows one fleet's leaderboard row, filling rank and score at once and the fleet name later. The
 * name comes from an asynchronous stats lookup keyed by the entry's gt.
 */
using UnityEngine;
using TMPro;
using Core.Platform.SDK.Leaderboard;
using Core.Service;
using Core.Platform.SDK;
using Core.Platform.SDK.Fleet;

namespace Game.Fleet
{
	public class FleetLeaderboardV2ListItem : MonoBehaviour, VirtualList.IViewFor<Core.Platform.SDK.Leaderboard.RankEntry>
		{
			[SerializeField] TextMeshProUGUI fleetName;
            [SerializeField] TextMeshProUGUI fleetRank;
            [SerializeField] TextMeshProUGUI fleetPoints;

			public void Set( Core.Platform.SDK.Leaderboard.RankEntry entry )
			{
                fleetRank.text = entry.rank.ToString();
                fleetPoints.text = entry.columns.score.ToString();
                
				PlatformService platformService = ServiceManager.Resolve<PlatformService>();
				
                // The name label keeps its previous text until this lookup resolves. Results are
                // built into GameData before the name is read from them.
                platformService.Stats.GetStats( "game", "public", "group", entry.gt )
					.Map( stats => new GameData( entry.gt, stats ) )
						.Then( gd => { fleetName.text = gd.Name; } );
            }
		}

}
