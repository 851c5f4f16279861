// Stand-in for the VirtualList library: the list. It lays its items out in rows down the scroll rect's content and keeps
// views only for the rows inside the viewport (all of them when the viewport or the cells have no size), reusing views.
// It asks its source again only when it is given one, invalidated or scrolled, not every frame.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VirtualList
{
	/// <summary>
	/// Lays the items out from the top padding in rows of Columns() cells, each row a cell height
	/// plus spacing tall. Refresh turns the clamped scroll offset and the viewport height into the
	/// visible range [StartIndex, EndIndex), releases views outside it (all of them when
	/// rebinding), takes the rest from per-prefab pools or instantiates them, places them, and has
	/// the source fill each. For example, with top padding 10, row height 50, offset 120, viewport
	/// 100 and one column, the first row is floor(110/50) = 2 and the end row is floor(210/50) + 1
	/// = 5, so items 2 to 4 get views. A scroll event sets the offset to (1 − normalized y) ×
	/// MaxOffset before refreshing.
	/// </summary>
	public abstract class AbstractVirtualList : MonoBehaviour
	{
		public ScrollRect scrollRect;
		public GameObject prefab;
		public RectOffset padding = new RectOffset();
		public float spacing;

		IListSource m_Source;
		readonly Dictionary<int, GameObject> m_Cells = new Dictionary<int, GameObject>();
		readonly Dictionary<GameObject, GameObject> m_PrefabOfCell = new Dictionary<GameObject, GameObject>();
		readonly Dictionary<GameObject, Stack<GameObject>> m_Pool = new Dictionary<GameObject, Stack<GameObject>>();
		int m_Start;
		int m_End;
		bool m_NoViewport;

		public int StartIndex
		{
			get { return m_Start; }
		}

		public int EndIndex
		{
			get { return m_End; }
		}

		protected virtual void Awake()
		{
			if (prefab != null && prefab.transform.IsChildOf(transform))
			{
				prefab.SetActive(false);
			}
			// a template or scroll rect standing inside the list (as a placeholder does) moves beside it, so that the
			// game's clearing of the list's own children (the editor's sample rows) keeps them
			KeepBeside(prefab);
			// such a scroll rect has no designed viewport: every row shows
			m_NoViewport = KeepBeside(scrollRect != null ? scrollRect.gameObject : null);
			if (scrollRect != null)
			{
				scrollRect.onValueChanged.AddListener(OnScrolled);
			}
		}

		bool KeepBeside(GameObject go)
		{
			if (go == null || go == gameObject || !go.transform.IsChildOf(transform))
			{
				return false;
			}
			go.transform.SetParent(transform.parent, false);
			return true;
		}

		public void SetSource(IListSource source)
		{
			m_Source = source;
			Refresh(true);
		}

		public void SetSourceAndCenterOn(IListSource source, int index)
		{
			m_Source = source;
			Content.anchoredPosition = GetCenteredScrollPosition(index);
			Refresh(true);
		}

		public void CenterOn(int index)
		{
			Content.anchoredPosition = GetCenteredScrollPosition(index);
			Refresh(false);
		}

		public void Invalidate()
		{
			Refresh(true);
		}

		public void Clear()
		{
			m_Source = null;
			foreach (int index in new List<int>(m_Cells.Keys))
			{
				Release(index);
			}
			m_Start = m_End = 0;
		}

		public GameObject GetCell(int index)
		{
			GameObject cell;
			return m_Cells.TryGetValue(index, out cell) ? cell : null;
		}

		public Vector2 GetCenteredScrollPosition(int index)
		{
			float row = index / Columns();
			float y = padding.top + row * RowHeight() + CellSize().y * 0.5f - ViewportSize().y * 0.5f;
			return new Vector2(Content.anchoredPosition.x, Mathf.Clamp(y, 0f, MaxOffset()));
		}

		protected abstract int Columns();

		protected RectTransform Content
		{
			get { return scrollRect != null && scrollRect.content != null ? scrollRect.content : (RectTransform)transform; }
		}

		protected Vector2 ViewportSize()
		{
			return scrollRect != null && !m_NoViewport ? ((RectTransform)scrollRect.transform).rect.size : Vector2.zero;
		}

		protected Vector2 CellSize()
		{
			GameObject template = PrefabFor(0);
			return template != null ? ((RectTransform)template.transform).rect.size : Vector2.zero;
		}

		float RowHeight()
		{
			return CellSize().y + spacing;
		}

		int Rows()
		{
			int count = m_Source != null ? m_Source.Count : 0;
			return (count + Columns() - 1) / Columns();
		}

		float ContentHeight()
		{
			int rows = Rows();
			return padding.top + padding.bottom + rows * CellSize().y + Mathf.Max(0, rows - 1) * spacing;
		}

		float MaxOffset()
		{
			return Mathf.Max(0f, ContentHeight() - ViewportSize().y);
		}

		float ScrollOffset()
		{
			return Mathf.Clamp(Content.anchoredPosition.y, 0f, MaxOffset());
		}

		void OnScrolled(Vector2 normalized)
		{
			Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, (1f - normalized.y) * MaxOffset());
			if (m_Source != null)
			{
				Refresh(false);
			}
		}

		GameObject PrefabFor(int index)
		{
			IPrefabSource prefabs = m_Source as IPrefabSource;
			if (prefabs != null && m_Source.Count > index)
			{
				// a source that has no special prefab for an item answers null: the list's own prefab shows it
				GameObject special = prefabs.PrefabAt(index);
				if (special != null)
				{
					return special;
				}
			}
			return prefab;
		}

		void Refresh(bool rebind)
		{
			int count = m_Source != null ? m_Source.Count : 0;
			float offset = ScrollOffset();
			int columns = Columns();
			float viewport = ViewportSize().y;
			float rowHeight = RowHeight();
			if (viewport <= 0f || rowHeight <= 0f)
			{
				m_Start = 0;
				m_End = count;
			}
			else
			{
				int firstRow = Mathf.Max(0, Mathf.FloorToInt((offset - padding.top) / rowHeight));
				int endRow = Mathf.FloorToInt((offset + viewport - padding.top) / rowHeight) + 1;
				m_Start = Mathf.Min(count, firstRow * columns);
				m_End = Mathf.Clamp(endRow * columns, m_Start, count);
			}
			foreach (int index in new List<int>(m_Cells.Keys))
			{
				if (rebind || index < m_Start || index >= m_End)
				{
					Release(index);
				}
			}
			Vector2 cell = CellSize();
			for (int i = m_Start; i < m_End; i++)
			{
				if (m_Cells.ContainsKey(i))
				{
					continue;
				}
				GameObject view = Acquire(PrefabFor(i));
				if (view == null)
				{
					continue;
				}
				int row = i / columns;
				int column = i % columns;
				((RectTransform)view.transform).anchoredPosition = new Vector2(padding.left + column * (cell.x + spacing), -(padding.top + row * rowHeight));
				view.transform.SetSiblingIndex(i - m_Start);
				m_Cells[i] = view;
				m_Source.SetItem(view, i);
			}
			Vector2 size = Content.sizeDelta;
			Content.sizeDelta = new Vector2(size.x, ContentHeight());
		}

		GameObject Acquire(GameObject template)
		{
			if (template == null)
			{
				Debug.LogError("VirtualList '" + name + "' has no prefab for its items");
				return null;
			}
			Stack<GameObject> pool;
			GameObject view = null;
			if (m_Pool.TryGetValue(template, out pool))
			{
				while (pool.Count > 0 && view == null)
				{
					view = pool.Pop();
				}
			}
			if (view == null)
			{
				view = Instantiate(template, Content, false);
			}
			view.SetActive(true);
			m_PrefabOfCell[view] = template;
			return view;
		}

		void Release(int index)
		{
			GameObject view = m_Cells[index];
			m_Cells.Remove(index);
			if (view == null)
			{
				return;
			}
			view.SetActive(false);
			GameObject template;
			if (m_PrefabOfCell.TryGetValue(view, out template))
			{
				Stack<GameObject> pool;
				if (!m_Pool.TryGetValue(template, out pool))
				{
					pool = new Stack<GameObject>();
					m_Pool[template] = pool;
				}
				pool.Push(view);
			}
		}
	}
}
