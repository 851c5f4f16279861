/*
 * Shows the viewer's fleet event leaderboard one event at a time. Populate decides whether squad
 * ranks apply, requests index 0 and wires the paging buttons. Prev and Next request the
 * neighbouring index. Every reply goes to OnPopulateReturn, which stores the server's index,
 * enables paging from it, and fills the rank texts, event name and image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using static JsonSerializable;

/************************************/
public class FleetLeaderboardModule : MonoBehaviour
{
    /// <summary>
    /// Reply shape: the event name, three ranks, an image, the index of the event shown and the
    /// total event count.
    /// </summary>
    public class FleetLeaderboardDisplay : JsonSerializable.ISerializable
    {
        public string name;
        public int memberRank;
        public int squadRank;
        public int fleetRank;
        public ImageRef image;
        public int index;
        public int count;
        public void Serialize(JsonSerializable.IStreamSerializer s)
        {
            s.Serialize("event_name", ref name);
            s.Serialize("member_rank", ref memberRank);
            s.Serialize("squad_rank", ref squadRank);
            s.Serialize("fleet_rank", ref fleetRank);
            s.Serialize("index", ref index);
            s.Serialize<ImageRef>("image", ref image);
            s.Serialize("event_count", ref count);
        }
    }

    public TextMeshProUGUI yourRank;
    public TextMeshProUGUI squadRank;
    public TextMeshProUGUI fleetRank;
    public TextMeshProUGUI eventName;
    public Button nextEventButton;
    public Button prevEventButton;
    public GameObject squadGroup;

    //WebSprite
    public WebSprite eventImage;

    /// <summary>
    /// Only Prev and Next set this, so OnPopulateReturn unlocks only the requests that locked the
    /// UI; the first request from Populate does not lock it.
    /// </summary>
    private bool _lockedByPanel;

    private int _index = -1; //To avoid conflict with default non-negative
    /// <summary>
    /// Stays -1 unless Populate finds the viewer in a squadron, and its value is sent with every
    /// leaderboard request.
    /// </summary>
    private long _squadId = -1;

    public void Populate()
    {
        if (Account.Instance.InSquadron())
        {
            _squadId = Account.Instance.GetSquadId();
            squadGroup.SetActive(true);
        }
        else
        {
            squadGroup.SetActive(false);
        }

        FleetMessages.Leaderboard(0, Account.Instance.fleetInfo.fleetID, _squadId, new NetMsg.CallbackDelegate(OnPopulateReturn),
            new NetMsg.CallbackDelegate(ErrorPanel.DoStandardError));
        // Paging stays disabled until the first reply supplies the index and the count.
        nextEventButton.interactable = false;
        prevEventButton.interactable = false;

        nextEventButton.onClick.RemoveAllListeners();
        prevEventButton.onClick.RemoveAllListeners();

        nextEventButton.onClick.AddListener(Next);
        prevEventButton.onClick.AddListener(Prev);
    }

    /// <summary>
    /// Requests the current index plus one. The index the server returns, not this one, becomes
    /// current.
    /// </summary>
    public void Prev()
    {
        UIMgr.Instance.IsUILocked = _lockedByPanel = true;
        FleetMessages.Leaderboard(_index + 1, Account.Instance.fleetInfo.fleetID, _squadId, new NetMsg.CallbackDelegate(OnPopulateReturn),
            new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
     }

    public void Next()
    {
        UIMgr.Instance.IsUILocked = _lockedByPanel = true;
        FleetMessages.Leaderboard(_index - 1, Account.Instance.fleetInfo.fleetID, _squadId, new NetMsg.CallbackDelegate(OnPopulateReturn),
            new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
    }

    public void OnPopulateReturn(NetMsg.Response msg)
    {
        FleetLeaderboardDisplay fldResp = new FleetLeaderboardDisplay();
        msg.DeserializeInto(fldResp);

        _index = fldResp.index;
        // With a count of 5: index 0 enables only Prev, index 4 enables only Next, and indices 1
        // to 3 enable both.
        prevEventButton.interactable = (_index < fldResp.count - 1);
        nextEventButton.interactable = (_index != 0);

        if (_lockedByPanel)
            UIMgr.Instance.IsUILocked = _lockedByPanel = false;

        eventImage.ImageRef = fldResp.image;
        RankText(yourRank, fldResp.memberRank);
        RankText(squadRank, fldResp.squadRank);
        RankText(fleetRank, fldResp.fleetRank);
        eventName.text = fldResp.name;
    }

    /// <summary>
    /// Ranks below 1, such as 0, show the localized unranked text instead of a number.
    /// </summary>
    public void RankText(TextMeshProUGUI txt, int rank) 
    {
        if (rank < 1) txt.text = LanguageManager.Get("Unranked");
        else txt.text = rank.ToString();
    }
}
/************************************/
