/*
 * Builds the fleet members list, grouped by squadron, for a virtual grid list, using the sort
 * chosen in a dropdown. GetMembers must run first: it caches the hub panel, wires the dropdown and
 * invite button, and requests member data. HandleResponse stores that data, copies the player's
 * own rank and squad fields into Account, and draws. Each redraw (_drawList) rebuilds _dataset as
 * a flat row list of squad headers, members, join and create rows. The list then reads that list
 * back through Count and SetItem.
 */
using System;
using System.Collections.Generic;
using Core.Managers;
using Fleet;
using Game.Fleet;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;
using Dropdown = UnityEngine.UI.Dropdown;
using TMPro;

public class FleetMemberActivityModule : MonoBehaviour, VirtualList.IListSource
{
	#region Unity
	public Button inviteToFleetBtn;
    public TextMeshProUGUI currentMemberQtyTxt;
    public TextMeshProUGUI maxMemberQtyTxt;

    #endregion
	
	
	
	public Dropdown sortDropdown;
	public VirtualList.VirtualGridList virtualGridList;

	
    /// <summary>
    /// Last server response. It stays null until HandleResponse runs, and _drawList draws nothing
    /// while it is null.
    /// </summary>
    GetFleetAllMembersAllSquadsResponse _membersData;

    /// <summary>
    /// Flat rows the virtual list shows, in display order. It mixes SQUAD, MEMBER, JOIN_SQUAD and
    /// CREATE_SQUAD rows.
    /// </summary>
    List<MemberActivityObject> _dataset = new List<MemberActivityObject>();

    
    /// <summary>
    /// These values are indexes into the dropdown options built in GetMembers, so the option order
    /// must stay Default, Event, Daily, Last Online.
    /// </summary>
    const int SORT_DEFAULT = 0;
    const int SORT_EVENT = 1;
    const int SORT_DAILY = 2;
    const int SORT_ONLINE = 3;

    FleetHubPanel _fleetHubPanel;
	public void GetMembers()
	{
        // Cached here because _drawList (admiral avatar) and Invite read it. Neither works until
        // GetMembers has run.
        _fleetHubPanel = UIMgr.Instance.FindPanel<FleetHubPanel>();
        virtualGridList.Clear();

        FleetMessages.GetCompleteMemberInfo( Account.Instance.fleetInfo.fleetID, HandleResponse, ErrorPanel.DoStandardErrorUnlockUI );

        List<Dropdown.OptionData> sortOptions = new List<Dropdown.OptionData>();
        sortOptions.Add( new Dropdown.OptionData( "Default" ) );
        sortOptions.Add( new Dropdown.OptionData( "Event Rank" ) );
        sortOptions.Add( new Dropdown.OptionData( "Daily Targets" ) );
        sortOptions.Add( new Dropdown.OptionData( "Last Online" ) );

        sortDropdown.options = sortOptions;
        // Listeners are cleared before adding, so calling GetMembers again does not stack
        // duplicate handlers.
        sortDropdown.onValueChanged.RemoveAllListeners();
        sortDropdown.onValueChanged.AddListener( _sortChange );
        
		
        inviteToFleetBtn.onClick.RemoveAllListeners();
        inviteToFleetBtn.onClick.AddListener( Invite );
	}
    
    public void Invite()
    {
        _fleetHubPanel.fleetHubSearchableList.SetInviteState();
        
    }

    public void _sortChange( int value )
    {
        _drawList();
    }

    public void HandleResponse( NetMsg.Response response )
    {
        _membersData = new GetFleetAllMembersAllSquadsResponse();
        response.DeserializeInto( _membersData );

        // Finds the player's own entry and copies its fleet rank, squad rank and squad id into
        // Account.
        for( int i = 0, max = _membersData.members.Count; i < max; i++ )
        {
            FleetMember member = _membersData.members[i];
            
            bool isMe = ( member.dbid == Account.Instance.dbid );
            if( isMe )
            {
                Account.Instance.fleetInfo.rank = member.rank;
                Account.Instance.squadInfo.rank = member.squadRank;
                Account.Instance.squadInfo.fleetID = member.squadId;
            }
        }
		
		// Read after the loop above, so it is the squad id just taken from the response.
		long squadId = Account.Instance.squadInfo.fleetID;
        for( int i = 0, max = _membersData.squads.Count; i < max; i++ )
        {
	        FleetDetails details = _membersData.squads[i];
	        bool mySquad = ( details.fleetID == squadId );
	        if(mySquad) Account.Instance.squadInfo.enrollmentState = details.enrollmentState;
		}
		
        _drawList();
        // Scrolls back to the first row after fresh data.
        virtualGridList.CenterOn( 0 );
    }

    void _drawList()
	{
        virtualGridList.Clear();
        _dataset.Clear();
        
        if( _membersData == null ) return;
        
        int sortKey = sortDropdown.value;
        // The Last Online view has no squad headers, so it gets a different top padding.
        virtualGridList.padding.top = sortKey == SORT_ONLINE ? 10 : -20;
        
        bool isLeader = Account.Instance.IsFleetLeader() || Account.Instance.IsFleetOfficer();
        bool inSquad = Account.Instance.InSquadron();
        bool isSquadLeader = Account.Instance.IsSquadLeader();
        long playerDbId = Account.Instance.dbid;

        inviteToFleetBtn.gameObject.SetActive( isLeader );

        currentMemberQtyTxt.text = _membersData.members.Count.ToString();

        // Maps squad id to its group, while allSquadActivities keeps display order. Every member's
        // squadId must be 0 or a listed squad's fleetID, or the dictionary lookups below throw.
        Dictionary<long, SquadActivityObject> dataObjects = new Dictionary<long, SquadActivityObject>();
        List<SquadActivityObject> allSquadActivities = new List<SquadActivityObject>();
        for( int i = 0; i < _membersData.squads.Count; i++ )
        {
            var foo = new SquadActivityObject( _membersData.squads[i] );
            dataObjects[foo.squadDetails.fleetID] = foo;
            allSquadActivities.Add( foo );
        }

        // Pseudo-squad under key 0 that collects members who are in no squadron. It is added last,
        // so it is drawn after the real squads.
        var nonMembersSquad = new SquadActivityObject( new FleetDetails() { fleetName = LanguageManager.Get( "SquadNotIn" ), enrollmentState = "CLOSED" } );
        allSquadActivities.Add( nonMembersSquad );
        dataObjects.Add( 0, nonMembersSquad );
        
        // In Default and Last Online the score is seconds since the member was last active, so the
        // row is flagged to show it as a date.
        bool hasScore = sortKey == SORT_ONLINE || sortKey == SORT_DEFAULT;
        for( int i = 0; i < _membersData.members.Count; i++ )
        {
            FleetMember member = _membersData.members[i];
            MemberActivityObject mao = new MemberActivityObject();

            mao.rowType = MemberActivityObject.MEMBER;
            mao.member = member;
            mao.isMe = member.dbid == playerDbId;
            if( mao.member.IsFleetLeader() )
            {
                _fleetHubPanel.admiralAvatar.SetFromFleetMember( member );
            }

            if( mao.isMe )
            {
                // In Default sort the player's own squad is moved to the front of the group order.
                SquadActivityObject mySquad = dataObjects[( member.squadId )];
                mySquad.mySquad = true;
                if( sortKey == SORT_DEFAULT )
                {
                    allSquadActivities.Remove( mySquad );
                    allSquadActivities.Insert( 0, mySquad );
                }
            }

            // isSquadLeader describes the viewing player, not this member. When it is true, every
            // member row offers an invite, except in Last Online.
            if( isSquadLeader )
            {
                mao.showInvite = ( sortKey != SORT_ONLINE );
                dataObjects[member.squadId].members.Insert( 0, mao );
            }
            else
            {
                mao.showInvite = false;
                dataObjects[member.squadId].members.Add( mao );
            }

            mao.score = GetMemberScore( member, sortKey );
            mao.scoreIsDate = hasScore; 
        }

        
        SquadActivityObject[] allSquadActivitiesArray = allSquadActivities.ToArray();
        // Builds rows group by group: a header (skipped in Last Online), the members sorted for
        // the current mode, then an optional join row. Groups with no members, including an empty
        // pseudo-squad, add nothing.
        for( int i = 0, ii = allSquadActivitiesArray.Length; i < ii; i++ )
        {
            var squadObj = allSquadActivitiesArray[i];
            if( squadObj.members.Count == 0 ) continue;
            
            
            var squadHeader = new MemberActivityObject();
            squadHeader.rowType = MemberActivityObject.SQUAD;
            squadHeader.squad = squadObj;

            if( sortKey != SORT_ONLINE ) _dataset.Add( squadHeader );
            
            if( sortKey == SORT_DEFAULT ) squadObj.members.Sort( _sortMembersByScoreSmallTopLeaderOnTop );
            else if( sortKey == SORT_DAILY ) squadObj.members.Sort( _sortMembersByScoreSmallTop );
            else if( sortKey == SORT_EVENT ) squadObj.members.Sort( _sortMembersByScoreZeroBottom );
            for( int j = 0; j < squadObj.members.Count; j++ )
            {
                var squadMember = squadObj.members[j];

                // Header score per mode: Event uses the squad's eventRank; Daily sums member
                // scores (members scoring 4 and 6 give 10); Default and Last Online use 0.
                if( sortKey == SORT_EVENT ) squadHeader.score = squadHeader.squad.squadDetails.eventRank;
                else if( sortKey != SORT_ONLINE && sortKey != SORT_DEFAULT ) squadHeader.score += squadMember.score;
                else if( sortKey == SORT_ONLINE || sortKey == SORT_DEFAULT )  squadHeader.score = 0;
                _dataset.Add( squadMember );
            }
            
            // A join row appears only for a player in no squad, outside Last Online, for a squad
            // that is not full and is open or restricted.
            bool allowInvite = ( !inSquad && sortKey != SORT_ONLINE && !squadHeader.squad.IsFull() );
            if( allowInvite )
            {
                bool openSquad = squadHeader.squad.squadDetails.IsOpen() || squadHeader.squad.squadDetails.IsRestricted();
                if( openSquad )
                {
                    var squadCTA = new MemberActivityObject();
                    squadCTA.rowType = MemberActivityObject.JOIN_SQUAD;
                    squadCTA.squad = squadObj;
                    _dataset.Add( squadCTA );
                }
            }
        }

        if( !inSquad && sortKey != SORT_ONLINE )
        {
            MemberActivityObject formSquad = new MemberActivityObject();
            formSquad.rowType = MemberActivityObject.CREATE_SQUAD;
            _dataset.Add( formSquad );
        }

        

        // Last Online has only member rows, since headers, join and create rows are all skipped.
        // The whole list is sorted by ascending seconds since active, so the most recently active
        // come first.
        if( sortKey == SORT_ONLINE ) _dataset.Sort( _sortMembersByScore );
		
        Debug.Log( "finally setting source" );
        virtualGridList.SetSource( this );
	}
	
	int _sortMembersByScoreSquadLeaderOnTop( MemberActivityObject c1, MemberActivityObject c2 )
	{
		if( c1.score < c2.score )
			return -1;
		if( c1.member.IsSquadLeader() )
			return -1;

		if( c1.score > c2.score )
			return 1;
		return 0;
	}

	/// <summary>
	/// Ascending by score.
	/// </summary>
	int _sortMembersByScore( MemberActivityObject c1, MemberActivityObject c2 )
	{
		if( c1.score > c2.score )
			return 1;
		if( c1.score < c2.score )
			return -1;
		return 0;
	}
    
    /// <summary>
    /// Orders larger scores first, for example 5, 20, 1 becomes 20, 5, 1.
    /// </summary>
    int _sortMembersByScoreSmallTop( MemberActivityObject c1, MemberActivityObject c2 )
    {
        if( c1.score > c2.score )
            return -1;
        
        if( c1.score < c2.score )
            return 1;
            
        return 0;
    }

    /// <summary>
    /// Squad leaders come before everyone else. Within each side, larger scores come first.
    /// </summary>
    int _sortMembersByScoreSmallTopLeaderOnTop( MemberActivityObject c1, MemberActivityObject c2 )
    {
        if( c1.member.IsSquadLeader() != c2.member.IsSquadLeader() )
        {
            return c1.member.IsSquadLeader() ? -1 : 1;
        }

        if( c1.score > c2.score )
            return -1;
        
        if( c1.score < c2.score )
            return 1;
            
        return 0;
    }
	
    /// <summary>
    /// Ascending, but zero scores (no event rank) go last, for example 0, 3, 1 becomes 1, 3, 0.
    /// </summary>
    int _sortMembersByScoreZeroBottom( MemberActivityObject c1, MemberActivityObject c2 )
    {
	    if( c1.score == 0 && c2.score != 0 ) return 1;
	    if( c2.score == 0 && c1.score != 0 ) return -1;
	    if( c1.score > c2.score )
            return 1;
        
        if( c1.score < c2.score )
            return -1;
            
        return 0;
    }

    /// <summary>
    /// Returns the number the current mode sorts by. Seconds since last active are clamped to
    /// int.MaxValue before the cast, so 3e9 seconds gives int.MaxValue instead of overflowing.
    /// </summary>
    public int GetMemberScore( FleetMember member, int sortKey )
    {
		if( sortKey == SORT_ONLINE || sortKey == SORT_DEFAULT )
        {
            float val = member.lastActive.SecondsFromNow;
            if( val > (float)int.MaxValue )
                return int.MaxValue;
            return (int)val;
        }
        
        if( sortKey == SORT_DAILY )
			return member.dailyActivity;
		
		if( sortKey == SORT_EVENT )
			return member.eventRank;

        return 0;
    }

	#region IVL Boilerplate
	
	public int Count { get { return _dataset.Count; } }

	/// <summary>
	/// Called by the virtual list to bind the row at this index to a pooled view.
	/// </summary>
	public void SetItem( GameObject view, int index )
	{
		view.GetComponent<MemberActivityPrefab>().SetData( _dataset[index] );
	}

	#endregion

    /// <summary>
    /// Changes the rank locally and redraws without a new server request.
    /// </summary>
    public void UpdateMemberRank( long dbid, string rank )
    {
        FleetMember member = GetDataForMember( dbid );
        member.rank = rank;
        _drawList();
    }

    FleetMember GetDataForMember( long dbid )
    {
        for( int i = 0, max = _membersData.members.Count; i < max; i++ )
        {
            if( _membersData.members[i].dbid == dbid )
            {
                return _membersData.members[i];
            }
        }
        return null;
    }

	
}

/// <summary>
/// One squadron's group: its details, its member rows as built in _drawList, and whether the player
/// belongs to it.
/// </summary>
public class SquadActivityObject
{
    public FleetDetails squadDetails;
    public List<MemberActivityObject> members = new List<MemberActivityObject>();
    public bool mySquad;
    
    public SquadActivityObject( FleetDetails data )
    {
        squadDetails = data;
    }

    public bool IsFull()
    {
        // Full once the member rows reach the squad's maximum size.
        return members.Count >= squadDetails.GetMaxSquadSize();
    }
}
