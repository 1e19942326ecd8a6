/*
 * One DrumRoll row: it shows a label, remembers its index and points its UIButtonMessage at parent
 * so that clicks call funcName.
 */
using UnityEngine;

/// <summary>
/// ドラムロールの項目
/// </summary>
public class DrumRollItem : MonoBehaviour
{
    public UILabel _label;

    int _index;

    void Start()
    {

    }

    public void Initialize(int index, string name, GameObject parent, string funcName)
    {
        _label.text = name;
        _index = index;

        // Zero-padded to two digits, so index 3 gives "Item_03".
        base.gameObject.name = string.Format("Item_{0:D2}", index);

        UIButtonMessage UIBtn = base.GetComponent<UIButtonMessage>();
        UIBtn.target = parent;
        UIBtn.functionName = funcName;
    }
    public int GetIndex()
    {
        return _index;
    }

    public string GetText()
    {
        return _label.text;
    }

    public void SetText(string txt)
    {
        _label.text = txt;
    }
}
