/*
 * Makes the widgets below this object follow the colour of a target UIWidget. OnEnable records
 * each descendant widget with its colour at that moment, plus its label effect colour, and applies
 * the target colour at once. Update reapplies only on frames where target.color differs from the
 * last applied value. It uses one of three modes: copy alpha only, scale the recorded colours by
 * the target's greyscale, or copy the full colour. OnDisable puts the recorded colours back, so
 * ForceUpdateColor (disable then enable) re-collects children from their original colours.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Custom/ColorInheritance")]
[ExecuteInEditMode]
public class NGUIColorInheritance : MonoBehaviour
{
    public UIWidget target;
    public bool inheritOnlyAlpha;
    public bool inheritGrayScale;
    
    /// <summary>
    /// A snapshot of one child taken at collection time. The greyscale mode uses the recorded
    /// colours as its base each time, and OnDisable restores them.
    /// </summary>
    private struct ChildWidget
    {
        public ChildWidget(UIWidget widget, Color defaultCol)
        {
            _widget = widget;
            _defaultCol = defaultCol;
            _label = widget.gameObject.GetComponent<UILabel>();
            // Without a UILabel the white value is a placeholder; every use of _labelCol first
            // checks that _label is not null.
            _labelCol = _label != null ? _label.effectColor : Color.white;
        }
        public UIWidget _widget;
        public UILabel _label;
        public Color _defaultCol;
        public Color _labelCol;
    }
    private List<ChildWidget> _children;
    private bool _updateColor;
    /// <summary>
    /// Holds the target colour as of the last applied frame. UpdateColor compares against it so
    /// unchanged frames cost only one comparison.
    /// </summary>
    private Color _lastTargetCol;

    private void Start()
    {
    }
    
    private void OnEnable()
    {
        // With no target, OnEnable returns before collecting anything, and Update also returns
        // while target is null.
        if (target == null)
        {
            return;
        }

        var childNum = transform.childCount;
        _updateColor = false;

        // 子を走査
        if (childNum == 0)
        {
            // No direct children means nothing to follow, so the component switches itself off.
            enabled = false;
        }
        else
        {
            // The list is reused and cleared here, so each re-enable or ForceUpdateColor
            // call collects the widgets afresh.
            if (_children == null)
            {
                _children = new List<ChildWidget>(childNum);
            }
            else
            {
                _children.Clear();
            }

            for (var i=0; i<childNum; i++)
            {
                AddChild(transform.GetChild(i));
            }

            _updateColor = true;
            enabled = true;

            // The snapshot equals the current colour, so the call passes force=true to apply it
            // anyway and make the children match on the very first frame.
            _lastTargetCol = target.color;
            UpdateColor(true);
        }
    }

    /// <summary>
    /// The full colour is restored even in alpha-only mode, because alpha is part of _defaultCol.
    /// Restoring here matters for ForceUpdateColor: without it, OnEnable would record the inherited
    /// colours as the new defaults.
    /// </summary>
    private void OnDisable()
    {
        // --開始に戻しておく
        if (_children == null)
        {
            return;
        }

        for (int i=0; i<_children.Count; i++)
        {
            if (_children[i]._widget != null)
            {
                _children[i]._widget.color = _children[i]._defaultCol;
            }
            if (_children[i]._label != null)
            {
                _children[i]._label.effectColor = _children[i]._labelCol;
            }
        }
    }

    private void Update()
    {
        if (!_updateColor || target == null || !target.enabled || _children == null)
        {
            return;
        }

        UpdateColor(false);
        // The stored value is updated after applying, so the next frame compares against what was
        // actually pushed.
        _lastTargetCol = target.color;
    }

    /// <summary>
    /// The order is required. OnDisable restores the original colours first, then OnEnable
    /// re-collects the children and snapshots those originals before applying the target again.
    /// </summary>
    public void ForceUpdateColor()
    {
        OnDisable();
        OnEnable();
    }


    private void UpdateColor(bool force)
    {
        if (!force && target.color == _lastTargetCol)
        {
            return;
        }
       
        for (int i = 0; i < _children.Count; i++)
        {
            // NOTE: ここで enabled を使うと Monobehavour の enabled チェックになるので注意（オリジナルウィジェットだと UIWidget の enabled）
            if (_children[i]._widget != null && _children[i]._widget.enabled)
            {
                if (this.inheritOnlyAlpha)
                {
                    _children[i]._widget.alpha = target.alpha;
                }
                else if (this.inheritGrayScale)
                {
                    // Only RGB is scaled and the recorded alpha is kept. For example, a red target
                    // (1,0,0) has a Unity greyscale of 0.299, so a white child (1,1,1,a) becomes
                    // (0.299,0.299,0.299,a).
                    float luminance = target.color.grayscale;
                    Color col;

                    col = _children[i]._defaultCol;
                    col.r *= luminance;
                    col.g *= luminance;
                    col.b *= luminance;

                    _children[i]._widget.color = col;

                    if (_children[i]._label != null)
                    {
                        col = _children[i]._labelCol;
                        col.r *= luminance;
                        col.g *= luminance;
                        col.b *= luminance;

                        _children[i]._label.effectColor = col;
                    }
                }
                else
                {
                    _children[i]._widget.color = target.color;
                }
            }
        }
    }

    private void AddChild(Transform child)
    {
        UIWidget widget = child.GetComponent<UIWidget>();
        // The target widget is skipped even when it sits below this object, so it never copies or
        // restores its own colour.
        if (widget != null && widget != this.target)
        {
            _children.Add(new ChildWidget(widget, widget.color));
        }

        // 再帰
        var childNum = child.childCount;
        for (var i = 0; i < childNum; i++)
        {
            AddChild(child.GetChild(i));
        }
    }
}
