// Stand-in for NGUI's layout pieces (UIGrid, UITable, UIScrollView, UICenterOnChild, UIDragScrollView): they place and move children on the engine stand-in.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly = false;
	public bool hideInactive = true;
	public OnReposition onReposition;
	public bool repositionNow = false;

	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		switch (sorting)
		{
			case Sorting.Alphabetic: StableSort(list, (a, b) => string.CompareOrdinal(a.name, b.name)); break;
			case Sorting.Horizontal: StableSort(list, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x)); break;
			case Sorting.Vertical: StableSort(list, (a, b) => b.localPosition.y.CompareTo(a.localPosition.y)); break;
		}
		return list;
	}

	static void StableSort(List<Transform> list, System.Comparison<Transform> cmp)
	{
		List<Transform> copy = new List<Transform>(list);
		list.Sort((a, b) =>
		{
			int c = cmp(a, b);
			return c != 0 ? c : copy.IndexOf(a).CompareTo(copy.IndexOf(b));
		});
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow) Reposition();
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int x = 0;
		int y = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			Vector3 pos = t.localPosition;
			float depth = pos.z;
			pos = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, cellHeight * -y, depth) :
				new Vector3(cellWidth * y, cellHeight * -x, depth);

			if (animateSmoothly)
			{
				SpringPosition sp = SpringPosition.Begin(t.gameObject, pos, 15f);
				sp.worldSpace = false;
			}
			else t.localPosition = pos;

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (onReposition != null) onReposition();
	}
}

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public OnReposition onReposition;
	public bool repositionNow = false;

	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow) Reposition();
	}

	// The rectangle that the child's widgets cover, in the child's own space (widgets are centred on their positions).
	static Rect CalculateBounds(Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		bool any = false;
		float xMin = 0f, xMax = 0f, yMin = 0f, yMax = 0f;
		foreach (UIWidget w in widgets)
		{
			if (!w.gameObject.activeInHierarchy) continue;
			Vector3 p = Vector3.zero;
			// Only local positions are summed, so any scale or rotation on the transforms in
			// between is ignored. NGUI's relative widget bounds carry the widgets' corners through
			// those transforms.
			for (Transform t = w.transform; t != null && t != child; t = t.parent) p += t.localPosition;
			float hw = w.width * 0.5f;
			float hh = w.height * 0.5f;
			if (!any)
			{
				xMin = p.x - hw; xMax = p.x + hw; yMin = p.y - hh; yMax = p.y + hh;
				any = true;
			}
			else
			{
				xMin = Mathf.Min(xMin, p.x - hw); xMax = Mathf.Max(xMax, p.x + hw);
				yMin = Mathf.Min(yMin, p.y - hh); yMax = Mathf.Max(yMax, p.y + hh);
			}
		}
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> children = GetChildList();
		int cols = columns > 0 ? columns : Mathf.Max(1, children.Count);
		int rows = children.Count > 0 ? (children.Count + cols - 1) / cols : 0;
		Rect[] bounds = new Rect[children.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		for (int i = 0; i < children.Count; ++i)
		{
			bounds[i] = CalculateBounds(children[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].width);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].height);
		}

		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols; ++c)
			{
				int i = r * cols + c;
				if (i >= children.Count) break;
				Rect b = bounds[i];
				Transform t = children[i];
				Vector3 pos = t.localPosition;
				pos.x = x + padding.x - b.xMin;
				pos.y = y - padding.y - b.yMax;
				t.localPosition = pos;
				x += colWidth[c] + padding.x * 2f;
			}
			y -= rowHeight[r] + padding.y * 2f;
		}
		if (onReposition != null) onReposition();
	}
}

public class UIScrollView : MonoBehaviour
{
	public UICenterOnChild centerOnChild;

	bool mStarted = false;
	Vector3 mStartPosition;

	// The scroll view's first position stands for the panel's view: resetting goes back to it.
	public Vector3 startPosition
	{
		get
		{
			if (!mStarted)
			{
				mStarted = true;
				mStartPosition = transform.localPosition;
			}
			return mStartPosition;
		}
	}

	protected virtual void Awake()
	{
		mStarted = false;
		mStartPosition = startPosition;
	}

	public void ResetPosition()
	{
		// NGUI's ResetPosition sets the drag amounts from the content pivot and bounds instead.
		// Here the transform just returns to its first recorded position.
		transform.localPosition = startPosition;
	}

	public void MoveRelative(Vector3 relative)
	{
		if (!mStarted)
		{
			mStarted = true;
			mStartPosition = transform.localPosition;
		}
		// Only the transform moves here. NGUI's MoveRelative also shifts the panel's clip offset
		// the opposite way and updates the scrollbars.
		transform.localPosition += relative;
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnFinished();

	public OnFinished onFinished;

	GameObject mCenteredObject;

	public GameObject centeredObject
	{
		get { return mCenteredObject; }
	}

	UIScrollView scrollView
	{
		get { return NGUITools.FindInParents<UIScrollView>(gameObject); }
	}

	protected virtual void OnEnable()
	{
		UIScrollView sv = scrollView;
		if (sv != null) sv.centerOnChild = this;
	}

	// Moves the scroll view so that the target sits where the view's centre started, then reports.
	public void CenterOn(Transform target)
	{
		UIScrollView sv = scrollView;
		if (sv == null || target == null) return;
		Transform svTrans = sv.transform;
		Vector3 targetPos = svTrans.parent != null ? svTrans.parent.InverseTransformPoint(target.position) : target.position;
		Vector3 offset = sv.startPosition - targetPos;
		offset.z = 0f;
		// The move is instant and onFinished runs at once. NGUI's starts a SpringPanel toward the
		// panel's centre and reports when the spring finishes.
		svTrans.localPosition += offset;
		mCenteredObject = target.gameObject;
		if (onFinished != null) onFinished();
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	protected virtual void OnDrag(Vector2 delta)
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		// The screen delta is added as it is. NGUI's scroll view projects the touch onto a plane
		// and keeps momentum.
		if (scrollView != null && enabled && scrollView.enabled) scrollView.MoveRelative(delta);
	}
}
