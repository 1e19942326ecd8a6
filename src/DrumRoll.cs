/*
 * Drives a scrolling picker. Initialize creates one DrumRollItem per string under listGrid, and
 * each item sends its clicks back to OnClickSelect. While the panel is not being dragged, Update
 * eases it toward the nearest row, or toward snapIndex while snapFlag is set. It also reports
 * changes of the centered item through changeIndexCallback. Clicking an item that is off center
 * scrolls to it; clicking the centered item sends funcName with that item to parentObject. BringIn
 * and Dismiss play the tween, and TweenReceiver hides or destroys the object after the reverse
 * play.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// votepanel.csから機能を分離しました。
/// </summary>
public class DrumRoll : MonoBehaviour
{
    public UIDraggablePanel targetPanel;
    public UIGrid listGrid;
    public TweenPosition tween;

    private Transform targetTransform;

    private bool snapFlag = false;
    private int snapIndex = 0;

    /// <summary>
    /// Item i sits on row gridYMin + i, and row r corresponds to panel y = r × cellSizeY + offsetY.
    /// </summary>
    private float cellSizeY = 60.0f;
    private float offsetY = 30.0f;
    private int gridYMin = -3;
    private int gridYMax = -3;

    private GameObject parentObject;
    private string funcName;

    private bool destroyFlag = false;

    private List<DrumRollItem> drumRollItemList = new List<DrumRollItem>();

    private bool enableFlag = false;
    private int _preSelectIndex = -1;

    public delegate void lamda_callback_func( DrumRoll roll, DrumRollItem now_item );
    private lamda_callback_func _lamdaCallback = null;
    public lamda_callback_func changeIndexCallback
    {
        get
        {
            return _lamdaCallback;
        }
        set
        {
            _lamdaCallback = value;
        }
    }

    void Awake()
    {
        targetTransform = targetPanel.transform;
        enableFlag = false;
    }

    //リストを表示して周辺を調整する。
    public void Initialize(List<string> itemList, int defaultIndex, GameObject parent, string func)
    {
        Initialize(itemList, defaultIndex, parent, func, "2D/Prefab/Common/DrumRollItem");
    }

    //リストを表示して周辺を調整する。
    public void Initialize(List<string> itemList, int defaultIndex, GameObject parent, string func, string listItemPath)
    {
        int itemNum = itemList.Count;
        for (int idx = 0; idx < itemNum; ++idx)
        {
            GameObject obj = NGUITools.AddChild(listGrid.gameObject, Resources.Load(listItemPath) as GameObject);
            DrumRollItem item = obj.GetComponent<DrumRollItem>();

            item.Initialize(idx, itemList[idx], this.gameObject, "OnClickSelect");
            drumRollItemList.Add(item);
        }
        // For example, 5 items give gridYMax = -3 - 1 + 5 = 1, so rows -3 to 1.
        this.gridYMax = this.gridYMin - 1 + itemNum;

        listGrid.Reposition();

        // Cell height is read after Reposition, and the offset is half a cell.
        cellSizeY = listGrid.cellHeight;
        offsetY = cellSizeY * 0.5f;

        snapFlag = true;
        // A default index of 2 targets row -1; Update keeps pulling toward it until the panel
        // rounds onto that row.
        snapIndex = gridYMin + defaultIndex;

        parentObject = parent;
        funcName = func;

        // Clicks and callbacks are ignored until setup is complete.
        enableFlag = true;
    }

    /// <summary>
    /// 画面に引き戻す。
    /// </summary>
    public void BringIn()
    {
        this.gameObject.SetActive(true);
        tween.Play(true);

        enableFlag = true;
    }

    /// <summary>
    /// 画面に引き戻す。
    /// </summary>
	public void BringIn( int defaultIndex )
	{
		snapFlag = true;
		snapIndex = gridYMin + defaultIndex;

		this.BringIn();
	}

    /// <summary>
    /// 画面外に押し出す。
    /// </summary>
    public void Dismiss(bool destroy)
    {
        tween.Play(false);
        destroyFlag = destroy;

        enableFlag = false;
    }

    /// <summary>
    /// 退場後にしまう処理をします。
    /// </summary>
    public void TweenReceiver()
    {
        // Acts only when the reverse play, started by Dismiss, has finished.
        if (tween.direction == AnimationOrTween.Direction.Reverse)
        {
            if (destroyFlag)
            {
                GameObject.Destroy(gameObject);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
    }


    void Update()
    {
        float moveAbsY = 0.0f;
        // No snapping while the user is pressing the panel.
        if (targetPanel.mPressed == false)
        {

            //項目にスナップします。
            Vector3 targetPos = targetTransform.localPosition;

            // Row under the center: with cell 60 and offset 30, y = -90 gives (-90 - 30) / 60 =
            // -2.
            float itemY = (targetPos.y - offsetY) / cellSizeY;
            int snapY = Mathf.Clamp(Mathf.RoundToInt(itemY), gridYMin, gridYMax);

            // While snapFlag is set, snapIndex overrides the nearest row until the panel rounds
            // onto it.
            if (snapFlag)
            {
                if (Mathf.RoundToInt(itemY) == snapIndex)
                {
                    snapFlag = false;
                }
                else
                {
                    snapY = snapIndex;
                }
            }

            float snapPosY = snapY * cellSizeY + offsetY;
            // Each frame covers 20% of the remaining distance, so 50 units away moves 10 this
            // frame.
            float moveY = (snapPosY - targetPos.y) * 0.2f;

            moveAbsY = Mathf.Abs(moveY);
            targetPanel.MoveRelative(new Vector3(0f, moveY, 0f));
        }

        if (enableFlag && changeIndexCallback != null)
        {
            //コールバック処理 
            if (_preSelectIndex < 0)
            {
                // Seeded from the default row so the starting selection is not reported as a
                // change.
                _preSelectIndex = (snapIndex - gridYMin);
            }

            DrumRollItem nowItem = GetSnappedItem();
            if (nowItem != null)
            {
                int nowIndex = nowItem.GetIndex();
                // The callback fires once each time a different item becomes centered.
                if (nowIndex != _preSelectIndex)
                {
                    changeIndexCallback(this, nowItem);
                    _preSelectIndex = nowIndex;
                }
            }
        }
    }

    //上下ボタンのタッチ
    public void OnClickSelect(GameObject obj)
    {
        if (!enableFlag)
        {
            return;
        }

        DrumRollItem drumRollItem = obj.GetComponent<DrumRollItem>();
        int index = drumRollItem.GetIndex() + gridYMin;

        Vector3 targetPos = targetTransform.localPosition;
        float itemY = (targetPos.y - offsetY) / cellSizeY;
        int snapY = Mathf.RoundToInt(itemY);

        // An item that is off center is scrolled to; clicking the centered one confirms the
        // choice.
        if (index != snapY)
        {

            DebugUtils.Log("Snap:" + index, eDebugLogLevel.Verbose);
            snapIndex = index;
            snapFlag = true;
        }
        else
        {
            DebugUtils.Log("===============Decide!!:" + index, eDebugLogLevel.Verbose);
            parentObject.SendMessage(funcName, drumRollItem);
        }
    }

    /// <summary>
    /// 現在スナップされている項目をitemで得ます。
    /// </summary>
    public DrumRollItem GetSnappedItem()
    {
        Vector3 targetPos = targetTransform.localPosition;
        float itemY = (targetPos.y - offsetY) / cellSizeY;

        int snapY = Mathf.RoundToInt(itemY);
        // Clamping maps overscroll to the first or last item, and subtracting gridYMin turns the
        // row back into a list index.
        int index = Mathf.Clamp(snapY, gridYMin, gridYMax) - gridYMin;

        return drumRollItemList[index];
    }

    /// <summary>
    /// 座標の項目を文字列に上書きする。
    /// </summary>
    public void SetItemText(int idx, string txt)
    {
        // Indices out of range are ignored.
        if (idx < 0 || idx >= drumRollItemList.Count)
            return;

        drumRollItemList[idx].SetText(txt);
    }


}
