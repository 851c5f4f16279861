using System;
using System.Collections.Generic;
using TalreRia;
using UnityEngine;
using static JsonSerializable;

public class LayoutInsert : MonoBehaviour
{
	// What a store that restocks on a timer sends with its layout: the cost of restocking now and when it restocks by itself.
	sealed class Restock : ISerializable
	{
		public CurrencyAmount refresh_cost;
		public Timestamp refresh_in;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("refresh_cost", ref refresh_cost);
			s.SerializeTimestamp("refresh_in", ref refresh_in);
		}
	}

	public StoreContentPrefab[] allowedPrefabs;
	public RectTransform contentRoot;

	string _layoutName;
	Vector2 _gridSize;
	int _gutterSize;
	Action<CurrencyAmount, Timestamp> _onRestock;
	Action _reopen;
	bool _open;
	/// <summary>
	/// Bumped by every Load and by Close. A reply is shown only if no newer load or close came
	/// after its request.
	/// </summary>
	int _request;
	readonly List<StoreContentPrefab> _items = new List<StoreContentPrefab>();
	static readonly Dictionary<string, StoreContentPrefab> _cells = new Dictionary<string, StoreContentPrefab>();

	public void Set(string layoutName, Vector2 gridSize, int gutterSize, Action<CurrencyAmount, Timestamp> onRestock = null, Action reopen = null)
	{
		_layoutName = layoutName;
		_gridSize = gridSize;
		_gutterSize = gutterSize;
		_onRestock = onRestock;
		_reopen = reopen;
	}

	public void Open()
	{
		_open = true;
		Load(CommerceMessages.GetStoreLayout);
	}

	public void Close()
	{
		_open = false;
		_request++;
		Clear();
	}

	// A store that restocks on a timer restocks now (paid while its timer runs).
	public void RefreshLayout()
	{
		Load(CommerceMessages.RefreshStoreLayout);
	}

	void Load(Action<string, NetMsg.CallbackDelegate, NetMsg.CallbackDelegate> ask)
	{
		// Nothing loads while closed or without a layout name, so RefreshLayout before Open does
		// nothing.
		if (!_open || string.IsNullOrEmpty(_layoutName))
		{
			return;
		}
		int request = ++_request;
		// the adaptive offer's layout is made from the offer the Account holds
		if (_layoutName == "adaptive_offer" && Account.Instance.adaptiveOffer != null)
		{
			// The request number was bumped first, so a pending server reply is dropped.
			Show(AdaptiveOffer.GenerateStoreLayout());
			return;
		}
		ask(_layoutName, response =>
		{
			if (request == _request)
			{
				OnLayout(response);
			}
		}, ErrorPanel.DoStandardError);
	}

	void OnLayout(NetMsg.Response response)
	{
		StoreLayout layout = new StoreLayout();
		response.DeserializeInto(layout);
		Show(layout);
		if (_onRestock != null)
		{
			Restock restock = new Restock();
			// The same response is read a second time for restock data, reported only when it
			// holds a refresh cost.
			response.DeserializeInto(restock);
			if (restock.refresh_cost != null)
			{
				_onRestock(restock.refresh_cost, restock.refresh_in);
			}
		}
	}

	void Show(StoreLayout layout)
	{
		Clear();
		for (int i = 0; i < layout.grids.Count; i++)
		{
			StoreContentPrefab prefab = PrefabFor(layout.grids[i]);
			if (prefab == null)
			{
				Debug.LogWarning("Store layout '" + _layoutName + "' has no prefab for a '" + layout.grids[i].format + "' grid");
				continue;
			}
			StoreContentPrefab item = Instantiate(prefab, Root, false);
			item.gameObject.SetActive(true);
			// Placed by the count of cells shown, not by grid index, so skipped grids leave no
			// gap. Set still gets the grid's index.
			Place(item, _items.Count);
			item.Set(layout.grids[i], _layoutName, i, _reopen);
			_items.Add(item);
		}
		// For example, 3 cells of 200 with a gutter of 10 give a width of 630, and the last cell,
		// placed at 430, ends at 630.
		Root.sizeDelta = new Vector2(_items.Count * (CellSize().x + _gutterSize), Root.sizeDelta.y);
	}

	// A grid names the prefab that shows it by its format; a grid without a known format takes the first prefab.
	StoreContentPrefab PrefabFor(StoreLayoutGrid grid)
	{
		if (allowedPrefabs == null || allowedPrefabs.Length == 0)
		{
			return CellPrefab(grid.format);
		}
		foreach (StoreContentPrefab prefab in allowedPrefabs)
		{
			if (prefab != null && prefab.name == grid.format)
			{
				return prefab;
			}
		}
		return allowedPrefabs[0];
	}

	// Where the scene names no prefabs: the store's cell prefab of that format (named after it; a StoreContentPrefab kind
	// of that name), with the two buy buttons the prefab holds (the Dabo cell's first one spins the wheel).
	static StoreContentPrefab CellPrefab(string format)
	{
		StoreContentPrefab cached;
		// The != null check also catches a cached cell that Unity has destroyed, which is then
		// loaded again.
		if (_cells.TryGetValue(format, out cached) && cached != null)
		{
			return cached;
		}
		Type kind = typeof(StoreContentPrefab);
		foreach (Type type in kind.Assembly.GetTypes())
		{
			// The last matching type in the assembly wins. Without one, the base type is loaded.
			if (type.Name == format && kind.IsAssignableFrom(type))
			{
				kind = type;
			}
		}
		StoreContentPrefab cell = (StoreContentPrefab)Resources.Load("Store/" + format, kind);
		// A prefab that already has buy buttons is returned as loaded and is not cached.
		if (cell != null && (cell.storeButtons == null || cell.storeButtons.Length == 0))
		{
			// Cloned so the loaded asset stays as it is. The inactive clone lasts across scene
			// loads as a template, and Show activates its copies.
			cell = Instantiate(cell);
			cell.name = format;
			cell.gameObject.SetActive(false);
			DontDestroyOnLoad(cell.gameObject);
			_cells[format] = cell;
			cell.titleTxt.name = "title_text";
			string[] names = { kind == typeof(DaboStorePrefab) ? "spin_button" : "primary_button", "secondary_button" };
			cell.storeButtons = new StoreContentPrefab.StoreButton[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				BuyButton buyBtn = Instantiate(Resources.Load<BuyButton>("Store/buyBtn"), cell.transform, false);
				buyBtn.name = names[i];
				// the cell's buy button is itself the button it presses
				DestroyImmediate(buyBtn.button.gameObject);
				// Destroyed at once, not at frame end, because Show copies this template in the
				// same frame.
				buyBtn.button = buyBtn.gameObject.AddComponent<UnityEngine.UI.Button>();
				NotificationIcon notificationIcon = Instantiate(Resources.Load<NotificationIcon>("Store/notificationIcon"), buyBtn.transform, false);
				notificationIcon.name = "notificationIcon";
				cell.storeButtons[i] = new StoreContentPrefab.StoreButton { buyBtn = buyBtn, notificationIcon = notificationIcon };
			}
		}
		return cell;
	}

	RectTransform Root
	{
		get { return contentRoot != null ? contentRoot : (RectTransform)transform; }
	}

	Vector2 CellSize()
	{
		if (_gridSize.x > 0f && _gridSize.y > 0f)
		{
			return _gridSize;
		}
		// Without a positive grid size, the first allowed prefab's size is used. With neither, all
		// cells sit at the gutter.
		return allowedPrefabs != null && allowedPrefabs.Length > 0 && allowedPrefabs[0] != null ? ((RectTransform)allowedPrefabs[0].transform).rect.size : Vector2.zero;
	}

	void Place(StoreContentPrefab item, int index)
	{
		RectTransform rect = (RectTransform)item.transform;
		Vector2 cell = CellSize();
		if (_gridSize.x > 0f && _gridSize.y > 0f)
		{
			rect.sizeDelta = _gridSize;
		}
		rect.anchoredPosition = new Vector2(_gutterSize + index * (cell.x + _gutterSize), 0f);
	}

	void Clear()
	{
		foreach (StoreContentPrefab item in _items)
		{
			if (item != null)
			{
				Destroy(item.gameObject);
			}
		}
		_items.Clear();
	}
}
