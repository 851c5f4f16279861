/*
 * Edits fleet settings (enrollment state, faction icon, minimum level and pitch text) and leaves
 * or disbands the fleet. Set wires the buttons and shows leader-only controls, and SetDetails
 * loads the fleet's current details. Every edit calls _changesMade, which compares the controls
 * with the stored values and enables saving. SaveChanges sends one request per changed group.
 * ChangeSuccess counts the replies and commits the new values locally once all have arrived.
 */
using Core.LanguageModule;
using Core.NetworkModule.Responses;
using Fleet;
using static JsonSerializable;
using UnityEngine;
using UnityEngine.UI;

public class FleetSettingsModule : MonoBehaviour
{
	[Header("Subheader")]
	public GameObject subheaderGrp;
	public GameObject savedGrp;
	public GameObject noChangesGrp;
	public GameObject pendingChangesGrp;
	public Button     saveChangesBtn;

	[Header("General")]
	public ScrollRectEx    scrollRect;
	public RectTransform   root;
	public CanvasGroup leaderOnlyActionsGrp;
	public GameObject      leaderOnlySettingsTxt;

	[Header("Fleet Pitch")]
	public InputField fleetPitchInput;

	[Header("Enrollment Status")]
	public GenericListLeftRightFlipper enrollmentFlipper;

	[Header("Level Requirement")]
	public GenericListLeftRightFlipper levelReqFlipper;

	[Header("Faction Icon")]
	public GenericListLeftRightFlipper factionIconFlipper;

	[Header("Leave")]
	public Button     leaveBtn;
	public GameObject leaveGroup;

	[Header("Disband")]
	public Button     disbandBtn;
	public GameObject disbandGroup;

	/// <summary>
	/// Current fleet details. Edit callbacks read it through _changesMade(true), so SetDetails must
	/// run before the user edits. SaveChanges does nothing while it is null.
	/// </summary>
	FleetDetails _details;
	/// <summary>
	/// Number of save requests still awaiting success replies.
	/// </summary>
	int _pendingChangeCalls = 0;
	
	public void Set()
	{
		root.anchoredPosition = scrollRect.normalizedPosition;
		
		FleetInfo info = Account.Instance.fleetInfo;
		UpdateFlippers();
		

		leaveBtn.onClick.RemoveAllListeners();
		leaveBtn.onClick.AddListener( ConfirmLeaveFleet );
		disbandBtn.onClick.RemoveAllListeners();
		disbandBtn.onClick.AddListener( ConfirmDisbandFleet );
		saveChangesBtn.onClick.RemoveAllListeners();
		saveChangesBtn.onClick.AddListener( SaveChanges );
		_changesMade( false );

		bool isFleetLeader = info.IsLeader();
		leaveGroup.SetActive( true );
		disbandGroup.SetActive( false );
		disbandBtn.gameObject.SetActive( false );
		// Only the fleet leader sees the save subheader and can use the settings controls. Others
		// see a leader-only notice.
		subheaderGrp.gameObject.SetActive( isFleetLeader );
		leaderOnlySettingsTxt.SetActive( !isFleetLeader );
		leaderOnlyActionsGrp.interactable = isFleetLeader;

		fleetPitchInput.onEndEdit.RemoveAllListeners();
	}

	public void UpdateFlippers()
	{
		FleetInfo info = Account.Instance.fleetInfo;

		// Labels are given in flipper index order. The same index is turned back into a state
		// string by EntrollmentIntToString.
		string[] enrollData  = new string[]{ LanguageManager.Get( "fleetOptionsInfoRestricted" ), LanguageManager.Get( "fleetOptionsInfoOpen" ), LanguageManager.Get( "fleetOptionsInfoClosed" ) };
		string[] enrollDesc  = new string[]{ LanguageManager.Get( "fleetOptionsDescRestricted" ), LanguageManager.Get( "fleetOptionsDescOpen" ), LanguageManager.Get( "fleetOptionsDescClosed" ) };
		enrollmentFlipper.SetData( enrollData, null, enrollDesc, SetFleetOptions, enableFlip: false ); //Stop flipping control, it was a bad idea

		factionIconFlipper.SetData( null, BasicFleetInfo.GetIconOptions(), null, SetFleetOptions, enableFlip: false ).Value = info.iconIndex;

		// The level flipper counts in steps of ten: minLevel 30 shows as option 3, and option 3
		// saves as 30.
		levelReqFlipper.SetData( FleetHubPanel.CreateLevelOptions(), null, null, SetFleetOptions, enableFlip: false ).Value = info.minLevel / 10;

		fleetPitchInput.onEndEdit.AddListener( EndEditPitch );
		fleetPitchInput.onValueChanged.AddListener( EndEditPitch );

		saveChangesBtn.interactable = false;
	}

	public void SetDetails( FleetDetails details )
	{
		_details = details;
		enrollmentFlipper.Value = (int)_details.EntrollmentState();
		fleetPitchInput.text = _details.desc;
	}

	public void EndEditPitch( string newText )
	{
		_changesMade( true );
	}

	public void SetFleetOptions( int idx )
	{
		_changesMade( true );
	}

	/// <summary>
	/// With b false, this only hides pending and saved states and disables saving. With b true,
	/// saving turns on only if a control differs from the stored value.
	/// </summary>
	public void _changesMade( bool b )
	{

		bool changesMade = false;
		if( b )
		{
			string newEntrollMentState = _GetEnrollmentState();
			FleetInfo info = Account.Instance.fleetInfo;

			if( _details.enrollmentState != newEntrollMentState ) changesMade = true;
			else if ( info.iconIndex != factionIconFlipper.Value || info.minLevel != ( levelReqFlipper.Value * 10 ) ) changesMade = true;
			else if( fleetPitchInput.text != _details.desc ) changesMade = true;
		}


		savedGrp.SetActive( false ); //can't have both showing at the same time
		saveChangesBtn.interactable = ( b && changesMade );
		pendingChangesGrp.SetActive( b && changesMade );
	}

	private string _GetEnrollmentState()
	{
		return BasicFleetInfo.EntrollmentIntToString( enrollmentFlipper.Value );
	}

	private void SaveChanges()
	{
		if( _details == null ) return;

		// Each changed group adds one request and one expected reply. For example, changing
		// enrollment and pitch sends two requests and sets the count to 2.
		_pendingChangeCalls = 0;

		string newEntrollMentState = _GetEnrollmentState();
		if( _details.enrollmentState != newEntrollMentState )
		{
			UIMgr.Instance.IsUILocked = true;
			_pendingChangeCalls++;
			FleetMessages.ChangeEnrollmentState( Account.Instance.GetFleetId(), newEntrollMentState, ChangeSuccess, ErrorPanel.DoStandardErrorUnlockUI );
		}

		FleetInfo info = Account.Instance.fleetInfo;
		if( info.iconIndex != factionIconFlipper.Value || info.minLevel != ( levelReqFlipper.Value * 10 ) )
		{
			UIMgr.Instance.IsUILocked = true;
			_pendingChangeCalls++;
			FleetMessages.UpdateSettings( factionIconFlipper.Value, levelReqFlipper.Value * 10, Account.Instance.GetFleetId(), ChangeSuccess, ErrorPanel.DoStandardErrorUnlockUI );
		}

		if( fleetPitchInput.text != _details.desc )
		{
			UIMgr.Instance.IsUILocked = true;
			_pendingChangeCalls++;
			FleetMessages.UpdateDescription( fleetPitchInput.text, Account.Instance.GetFleetId(), ChangeSuccess, ErrorPanel.DoStandardErrorUnlockUI );
		}

		// Clears the pending state at once, even though replies are still outstanding.
		_changesMade( false );
	}

	private void ChangeSuccess( NetMsg.Response msg )
	{
		// The saved state shows on each reply. Local data is updated and the UI unlocked only when
		// the last reply brings the count to 0.
		_pendingChangeCalls--;
		savedGrp.SetActive( true );

		if( _pendingChangeCalls == 0 )
		{
			FleetInfo info = Account.Instance.fleetInfo;
			info.iconIndex = factionIconFlipper.Value;
			info.minLevel = ( levelReqFlipper.Value * 10 );
			_details.desc = fleetPitchInput.text;
			_details.enrollmentState = _GetEnrollmentState();

			FleetHubPanel fhp = UIMgr.Instance.FindPanel<FleetHubPanel>();
			fhp.fleetFactionIcon.ImageRef = info.GetIconRef();

			UIMgr.Instance.IsUILocked = false;
		}
	}

	private void ConfirmDisbandFleet()
	{
		FleetHubPanel fhp = UIMgr.Instance.FindPanel<FleetHubPanel>();
		fhp.ConfirmDisbandFleet();
	}

	private void ConfirmLeaveFleet()
	{
		FleetHubPanel fhp = UIMgr.Instance.FindPanel<FleetHubPanel>();
		FleetInfo info = Account.Instance.fleetInfo;

		bool isFleetLeader = info.IsLeader();
		// A leader can only leave by disbanding. The size check needs current details, so the UI
		// is locked while they load.
		if( isFleetLeader )
		{
			UIMgr.Instance.IsUILocked = true;
			FleetMessages.GetFleetDetails( info.fleetID, (NetMsg.Response response) => {
				UIMgr.Instance.IsUILocked = false;

				GetFleetDetailsResponse details = new GetFleetDetailsResponse();
                response.DeserializeInto( "fleet", details );
				// A fleet with other members needs a new leader first, so a notice is shown
				// instead. A fleet with one member goes to the disband confirmation.
				if( details.size > 1 )
				{
					ConfirmationPopupPanel.Build()
						.TTitle( "FleetMustPromoteTitle" )
						.TMessage( "FleetMustPromote" )
						.UseBigConfirm( true )
						.Show();
				}
				else
				{
					fhp.ConfirmDisbandFleet();
				}
			}, ErrorPanel.DoStandardErrorUnlockUI );
		}
		else
		{
			fhp.ConfirmLeaveFleet();
		}
	}
}
