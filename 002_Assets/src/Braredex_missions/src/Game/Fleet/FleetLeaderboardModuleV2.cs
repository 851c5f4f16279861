/*
 * Shows fleet event leaderboards one event at a time, with the player, squad and fleet ranks and
 * the fleet ranking list. Populate requests event index 0; Prev and Next request the neighbouring
 * index and lock the UI. OnPopulateReturn reads the event, sets button states, and then fetches
 * the fleet board's top 20 entries. Those entries are bound to FleetLeaderboardV2ListItem rows.
 */
using Core.Database;
using Core.Engine;
using Core.LanguageModule;
using Core.NetworkModule.Responses;
using Core.Platform.SDK;
using Core.Platform.SDK.Leaderboard;
using Core.Platform.SDK.Social;
using Core.Service;
using static JsonSerializable;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;

namespace Game.Fleet
{
	public class FleetLeaderboardModuleV2 : MonoBehaviour
	{
		/// <summary>
		/// Server reply for one event: its display data, the player's ranks, the leaderboard ids,
		/// its position (index) and the number of events (count).
		/// </summary>
		public class FleetLeaderboardDisplay : ISerializable
		{
			public string name;
			public int memberRank;
			public int squadRank;
			public int fleetRank;
			public ImageRef image;
			public int index;
			public int count;

			public string memberLBID;
			public string squadLBID;
			public string fleetLBID;

			public void Serialize( IStreamSerializer s )
			{
				s.Serialize( "event_name", ref name );
				s.Serialize( "image", ref image );
				s.Serialize( "member_rank", ref memberRank );
				s.Serialize( "member_lb_id", ref memberLBID );
				s.Serialize( "squad_rank", ref squadRank );
				s.Serialize( "squad_lb_id", ref squadLBID );
				s.Serialize( "fleet_rank", ref fleetRank );
				s.Serialize( "fleet_lb_id", ref fleetLBID );
				s.Serialize( "index", ref index );
				s.Serialize( "event_count", ref count );
			}
		}

		[SerializeField] TextMeshProUGUI _yourRank;
		[SerializeField] TextMeshProUGUI _squadRank;
		[SerializeField] TextMeshProUGUI _fleetRank;
		[SerializeField] TextMeshProUGUI _eventName;

		[SerializeField] Button _nextEventButton;
		[SerializeField] Button _prevEventButton;
		[SerializeField] GameObject _squadGroup;

		[SerializeField] WebSprite _eventImage;

		[SerializeField] VirtualList.AbstractVirtualList _leaderboard;

		/// <summary>
		/// Records that this component set the UI lock, so the response unlocks only a lock it
		/// took.
		/// </summary>
		bool _lockedByPanel = false;
		/// <summary>
		/// Position of the shown event, where 0 is the one Populate loads. It stays -1 until the
		/// first response.
		/// </summary>
		int _index = -1;
		long _squadId = -1;

		private void Start()
		{
			_nextEventButton.onClick.AddListener( Next );
			_prevEventButton.onClick.AddListener( Prev );
		}

		public void Populate()
		{
			_squadGroup.SetActive( false );
			FleetMessages.Leaderboard( 0, Account.Instance.fleetInfo.fleetID, _squadId, OnPopulateReturn, ErrorPanel.DoStandardError );
			// Both buttons stay off until the first response sets them from index and count.
			_nextEventButton.interactable = false;
			_prevEventButton.interactable = false;
		}

		public void Prev()
		{
			UIMgr.Instance.IsUILocked = _lockedByPanel = true;

			// Prev moves to a higher index. It is enabled only while index < count - 1.
			FleetMessages.Leaderboard( _index + 1, Account.Instance.fleetInfo.fleetID, _squadId, OnPopulateReturn, ErrorPanel.DoStandardErrorUnlockUI );
		}

		public void Next()
		{
			UIMgr.Instance.IsUILocked = _lockedByPanel = true;
			
			// Next moves toward index 0 and is disabled at 0.
			FleetMessages.Leaderboard( _index - 1, Account.Instance.fleetInfo.fleetID, _squadId, OnPopulateReturn, ErrorPanel.DoStandardErrorUnlockUI );
		}

		public void OnPopulateReturn( NetMsg.Response msg )
		{
			FleetLeaderboardDisplay display = new FleetLeaderboardDisplay();
			msg.DeserializeInto( display );

			_index = display.index;
			// With count 3: at index 0 only Prev is enabled, at index 2 only Next is enabled, and
			// at index 1 both are.
			_prevEventButton.interactable = ( _index < ( display.count - 1 ) );
			_nextEventButton.interactable = ( _index != 0 );

			if( _lockedByPanel ) UIMgr.Instance.IsUILocked = _lockedByPanel = false;

			_eventImage.ImageRef = display.image;
			RankText( _yourRank, display.memberRank );
			RankText( _squadRank, display.squadRank );
			RankText( _fleetRank, display.fleetRank );
			_eventName.text = display.name;

			PlatformService platformService = ServiceManager.Resolve<PlatformService>();
			// Only the fleet leaderboard is listed, with its first 20 entries, shown from the top.
			platformService.Leaderboard.GetBoard( display.fleetLBID, 0, 20 ).Then( rsp => 
				{
					_leaderboard.SetSourceAndCenterOn( new SimpleSource<Core.Platform.SDK.Leaderboard.RankEntry, FleetLeaderboardV2ListItem>( rsp.rankings ), 0 );
				} 
			);

		}

		public void RankText( TextMeshProUGUI txt, int rank )
		{
			// A rank below 1 is shown as the localized "Unranked" text.
			if( rank < 1 ) txt.text = LanguageManager.Get( "Unranked" );
			else txt.text = rank.ToString();
		}
	}
}
