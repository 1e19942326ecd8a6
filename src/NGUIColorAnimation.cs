/*
 * Pushes one colour, or only its alpha, onto every UIWidget found anywhere below this object.
 * OnEnable walks the hierarchy depth-first and caches the widgets. Update then copies the colour
 * into each cached widget on every frame, but only writes when the value differs. Widgets added
 * after enabling are not tracked until the component is enabled again.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Custom/NullColorAnimation")]
[ExecuteInEditMode]
public class NGUIColorAnimation : MonoBehaviour
{
    /// <summary>
    /// The value that Update copies into each cached widget; when inheritOnlyAlpha is set, only its
    /// alpha component is used.
    /// </summary>
    public Color color = Color.white;
    public bool inheritOnlyAlpha;

    /// <summary>
    /// Holds the widgets found by OnEnable, in depth-first order. It is rebuilt from scratch on
    /// each enable.
    /// </summary>
    private System.Collections.ArrayList _children;
    private bool _updateColor;

    private void OnEnable()
    {
        _children = null;

        // 子を走査してUIWidgetを保持
        var childNum = transform.childCount;
        // With no direct children there is nothing to drive, so the component disables itself and
        // Unity stops calling Update until it is enabled again, which reruns this scan.
        if (childNum == 0)
        {
            _updateColor = false;
            enabled = false;
        }
        else
        {
            _children = new System.Collections.ArrayList();

            for (var i = 0; i < childNum; i++)
            {
                AddChild(transform.GetChild(i));
            }

            _updateColor = true;
            enabled = true;
        }

    }

    private void Update()
    {
        if (!_updateColor)
        {
            return;
        }

        if (_children != null)
        {
            foreach (UIWidget w in _children)
            {
                if (inheritOnlyAlpha)
                {
                    // The child is only written when its value differs from the current colour,
                    // so a child already holding that value is left untouched.
                    if (!color.a.Equals(w.alpha))
                    {
                        w.alpha = color.a;
                        // MarkAsChangedLite tells NGUI the widget changed after its alpha was
                        // written directly.
                        w.MarkAsChangedLite();
                    }
                }
                else
                {
                    if (!color.Equals(w.color))
                    {
                        w.color = color;
                        w.MarkAsChangedLite();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recurses depth-first, adding the node's own widget before its descendants. For a node A with
    /// children B and C, the list becomes A, then B and everything under B, then C.
    /// </summary>
    private void AddChild(Transform child)
    {
        UIWidget widget = child.GetComponent<UIWidget>();
        if (widget != null)
        {
            _children.Add(widget);
        }

        // 再帰
        var childNum = child.childCount;
        for (var i = 0; i < childNum; i++)
        {
            AddChild(child.GetChild(i));
        }
    }
}
