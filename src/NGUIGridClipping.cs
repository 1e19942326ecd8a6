/*
 * Extends UIGrid so that only a sliding window of child items stays active while a clipped panel
 * scrolls. Initialize gathers the direct children sorted by name, activates them all and can
 * re-lay them out and reset the draggable panel. On the first Update after that, items outside the
 * window are deactivated. On each later frame the window moves by at most one item, when the item
 * just before or after it comes within the panel's clip area plus a margin. Reset rewinds the
 * index and stops the checks until Initialize runs again.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIGridClipping : UIGrid
{
	private Transform		_myTrans;
	/// <summary>
	/// The first index of the active window. The items from _currentIdx to _currentIdx+_dispNum are
	/// active, which is _dispNum+1 items.
	/// </summary>
	private int				_currentIdx;
	/// <summary>
	/// Widens the clip rectangle on every side, in the same local units as item positions, so items
	/// activate slightly before they scroll into view.
	/// </summary>
	public  float			_margin = 100.0f;
	public  UIPanel			_targetPanel;
    public int _dispNum = 10;     // 表示してる数
	private bool			_enableCheck;
	private bool			_started;


	private List<Transform>		_scrollList = new List<Transform>();  // リストのアイテム格納

		
	void Awake()
	{
		_myTrans = transform;

		_enableCheck = false;
        _started = false;
	}

	public void Reset()
	{
		_currentIdx = 0;

		_enableCheck = false;
	}

	public void Initialize(bool execReposition)
	{
		_scrollList.Clear();

		for (int i = 0; i < _myTrans.childCount; i++)
		{
			Transform tra = _myTrans.GetChild (i);
			_scrollList.Add(tra);
		}

		// 名前でソート
		_scrollList.Sort( delegate(Transform tra1, Transform tra2) { return tra1.name.CompareTo (tra2.name); } );

		// 初期配置
		int	num = _scrollList.Count;
		for (int i = 0; i < num; i++)
		{
            _scrollList[i].gameObject.SetActive (true);
		}

		// 再配置
		if (execReposition)
		{
			Reposition ();

			_targetPanel.GetComponent<UIDraggablePanel>().ResetPosition();

			// The window index is rewound only when repositioning; otherwise it keeps its previous
			// value.
			_currentIdx = 0;
		}
        _started = false;
        _enableCheck = true;
	}

	void Update()
	{
		if (!_enableCheck)
		{
			return;
		}

        if (!_started)
        {
            int childNum = _scrollList.Count;
            // The bounds leave the first and last items active. For example, with 20 items,
            // _currentIdx 0 and _dispNum 10, indices 1 to 10 stay active, 11 to 18 are
            // deactivated, and 0 and 19 remain active.
            for (int i=1; i<childNum-1; i++)
            {
                if (_currentIdx <= i && i <= _currentIdx+_dispNum)
                {
                    _scrollList[i].gameObject.SetActive(true);
                }
                else
                {
                    _scrollList[i].gameObject.SetActive(false);
                }
            }
            _started = true;
        }

		int childNum2 = _scrollList.Count;

		if (childNum2 <= 0)
		{
			return;
		}

		// When scrolling back, the item before the window is activated and the window's last item
		// is switched off, unless that is the final list item. Only one step happens per frame, so
		// a fast scroll catches up over several frames.
		if (_currentIdx-1 >= 0 && CheckClipping(_scrollList[_currentIdx-1]))
		{
			_scrollList[_currentIdx-1].gameObject.SetActive(true);

			if (_currentIdx+_dispNum <= childNum2-2)
			{
                _scrollList[_currentIdx+_dispNum].gameObject.SetActive(false);
			}

			_currentIdx--;
		}
		else if (_currentIdx+_dispNum+1 <= childNum2-1 && CheckClipping(_scrollList[_currentIdx+_dispNum+1]))
		{
            _scrollList[_currentIdx+_dispNum+1].gameObject.SetActive(true);

			// Index 0 is never deactivated, in line with the first-frame pass that leaves the ends
			// alone.
			if (_currentIdx >= 1)
			{
                _scrollList[_currentIdx].gameObject.SetActive(false);
			}

			_currentIdx++;
		}
	}

	private bool CheckClipping(Transform target)
	{
		if (target == null)
		{
			DebugUtils.LogError("NGUIGridClipping::CheckClipping Error!!");
			return false;
		}

		// clipRange holds the centre in x,y and the size in z,w. For clip (0,0,400,600), cellWidth
		// 200 and margin 100, the horizontal bounds are 0-200-100-100 = -400 and +400.
		Vector4  clip = _targetPanel.clipRange;
		// The item's local position is offset by the grid's own localPosition before comparing it
		// with the panel clip range.
		Vector3 pos = target.localPosition+_myTrans.localPosition;
		float clipLeft = clip.x-clip.z*0.5f - cellWidth*0.5f - _margin;
		float clipRight = clip.x+clip.z*0.5f + cellWidth*0.5f + _margin;
		float clipDown = clip.y-clip.w*0.5f - cellHeight*0.5f - _margin;
		float clipUp = clip.y+clip.w*0.5f + cellHeight*0.5f + _margin;

		if (clipLeft <= pos.x && pos.x <= clipRight && clipDown <= pos.y && pos.y <= clipUp)
		{
			return true;
		}

		return false;
	}
}
