/*
 * Ranking widget for one PvP division with two tabs: the top-ranked list and a list centred on the
 * character's own entry. Open binds a division, listens for its rank changes and fetches the top
 * list when none is cached for that division or the cache is stale. The your-rankings list is
 * fetched lazily when its tab is first chosen and is discarded on each Open. Server replies are
 * kept only if they still match the bound division. UpdateRankings feeds the chosen list to the
 * virtual list through LeaderboardSource, which passes the division id to each row.
 */
using Pvp;
using System.Collections.Generic;
using VirtualList;
using UnityEngine;
using UnityEngine.UI;

public class PvpLeaderboard : MonoBehaviour
{
	public static readonly int LEADERBOARD_ENTRY_COUNT = 50;

	public AbstractVirtualList rankingsList;
	public Button[] leaderboardTabs;

	public CanvasGroup fleetCanvas;
	public Button fleetBtn;

	public TMPro.TextMeshProUGUI yourRankTabText;

	public WebSprite tierIcon;
	public TMPro.TextMeshProUGUI divisionTitle;
			
	private PVPLeaderboard _leaderboard;
	private PVPLeaderboard _your;

	private Mode _mode;

	private Division _division;


	/// <summary>
	/// Adapts an entry list to the virtual list; rows are filled on demand by index, each with the
	/// same division id.
	/// </summary>
	private class LeaderboardSource : IListSource
	{
		private readonly IList<LeaderboardEntry> _list;
		private readonly int _divisionId;

		public LeaderboardSource(IList<LeaderboardEntry> list, int divisionId)
		{
			_list = list;
			_divisionId = divisionId;
		}

		public int Count { get { return _list.Count; } }

		public void SetItem(GameObject view, int index)
		{
			var entry = _list[index];
			var l = view.GetComponent<LeaderboardListItem>();
			l.Set(entry, _divisionId);
		}
	}

	private enum Mode
	{
		TopRanked,
		Your
	}

	[Header("Leaderboard")]
	public AbstractVirtualList leaderboardListRoot;

	public CanvasGroup boardBg;

	private void Start()
	{
		leaderboardTabs[0].onClick.AddListener(ShowDivision);
		leaderboardTabs[1].onClick.AddListener(ShowYourRankings);
		fleetBtn.onClick.AddListener(delegate {
			UIMgr.Instance.GotoPanel(typeof(FleetHubPanel));
		});
	}

	public void Open(Division division)
	{
		// Drops the rank listener from any previously bound division before replacing it, so only
		// one division's rank updates the tab.
		RemoveListeners();

		_division = division;
		_division.RankChanged += UpdateYourRankTab;

		tierIcon.gameObject.SetActive(true);
		tierIcon.ImageRef = division.GetDivisionImage();
		divisionTitle.text = _division.name;

		UIMgr.Instance.FindPanel<PvpDivisionsPanel>().backBtn.gameObject.SetActive(true);

		// If we opened leaderboard for a different division than we have in our cache, clear the cache
		if (_leaderboard != null && division.id != _leaderboard.id)
		{
			_leaderboard = null;
		}

		_your = null; // Clear cached YourRankings always!

		// The top list survives between opens of the same division and is refetched only when
		// stale; until a reply arrives, the cached copy or an empty list is shown.
		if (_leaderboard == null || _leaderboard.ReasonablyStale)
		{
			FetchLeaderboard();
		}

		_mode = Mode.TopRanked;
		UpdateRankings();
		UpdateYourRankTab();
	}

	public void Clear()
	{
		RemoveListeners();

		_your = null;
		_division = null;
		rankingsList.Clear();
		if (leaderboardListRoot != null)
		{
			leaderboardListRoot.Clear();
			rankingsList.scrollRect.content.anchoredPosition = rankingsList.GetCenteredScrollPosition(0);
		}
	}

	private void RemoveListeners()
	{
		if (_division != null)
		{
			_division.RankChanged -= UpdateYourRankTab;
		}
	}

	private void UpdateYourRankTab()
	{
		// Ranks of 0 or below disable the your-rankings tab, and a rank of exactly 0 labels it as
		// unranked.
		var couldHaveRank = _division.rank > 0;
		leaderboardTabs[1].interactable = couldHaveRank;
		if (yourRankTabText != null)
		{
			yourRankTabText.text = _division.rank == 0 ? LanguageManager.Get("Unranked") : LanguageManager.Get("YourEventRank");
		}
	}

	private void FetchLeaderboard()
	{
		PvpMessages.PvpRankings(_division.id, OnLeaderboardSuccess, ErrorPanel.DoStandardError);
	}

	private void OnLeaderboardSuccess(NetMsg.Response response)
	{
		var leaderboard = new PVPLeaderboard();
		response.DeserializeInto("pvp", leaderboard);

		// A reply for a division that is no longer bound, or any reply after Clear, is dropped.
		if (_division != null && _division.id == leaderboard.id)
		{
			_leaderboard = leaderboard;
			// Redraws only if the top tab is still the one shown; otherwise the reply is just
			// cached.
			if (_mode == Mode.TopRanked)
			{
				UpdateRankings();
			}
		}
	}

	private bool SetMode(Mode mode)
	{
		var change = _mode != mode;
		if (change)
		{
			_mode = mode;
			UpdateRankings();
		}
		return change;
	}

	private void ShowDivision()
	{
		SetMode(Mode.TopRanked);
	}

	private void ShowYourRankings()
	{
		// Requests only when the tab actually changes and nothing is cached, so a repeated click
		// on the active tab does nothing.
		if (SetMode(Mode.Your) && _your == null)
		{
			PvpMessages.YourRankings(_division.id, OnYourRankingsSuccess, ErrorPanel.DoStandardError);
		}
	}

	private void OnYourRankingsSuccess(NetMsg.Response response)
	{
		var leaderboard = new PVPLeaderboard();
		response.DeserializeInto("pvp", leaderboard);

		if (_division != null && _division.id == leaderboard.id)
		{
			_your = leaderboard;
			if (_mode == Mode.Your)
			{
				UpdateRankings();
			}
		}
	}

	private int FindSelfIndex(LeaderboardEntry[] rankings)
	{
		var selfId = Account.Instance.character.id;

		for (var i = 0; i < rankings.Length; i++)
		{
			if (rankings[i].id == selfId)
			{
				return i;
			}
		}
		
		// When the character is not in the list, centring falls back to the first row.
		return 0;
	}

	private void SetPvpRankings(LeaderboardEntry[] rankings, bool centerOnSelf)
	{
		if (rankings != null)
		{
			var index = centerOnSelf ? FindSelfIndex(rankings) : 0;
			rankingsList.SetSourceAndCenterOn(new LeaderboardSource(rankings, _division.id), index);
		}
		else
		{
			// A null list, such as one not fetched yet, empties the view until the reply arrives.
			rankingsList.SetSource(null);
		}
	}

	private void UpdateRankings()
	{
		switch (_mode)
		{
			case Mode.TopRanked:
				{
					SetTabColor(0);
					UIExtensions.SetVisible(fleetCanvas, false);
					var list = _leaderboard != null ? _leaderboard.rankings : null;
					SetPvpRankings(list, false);
					break;
				}
			case Mode.Your:
				{
					SetTabColor(1);
					UIExtensions.SetVisible(fleetCanvas, false);
					var list = _your != null ? _your.rankings : null;
					SetPvpRankings(list, true);
					break;
				}
		}	
	}

	private void SetTabColor(int selectedIndex)
	{
		for (var i = 0; i < leaderboardTabs.Length; i++)
		{
			if (i == selectedIndex)
			{
				leaderboardTabs[i].image.color = UIConfig.UIColor.BtnOrange;
			}
			else
			{
				leaderboardTabs[i].image.color = UIConfig.UIColor.BlueHighlight;
			}
		}
	}
}
