/*
 * Shows one character slot in a character list. SetCharaInfo decides whether the character is
 * owned and therefore selectable, shows its icon or the panel's unknown icon, and fills up to
 * three check boxes. For owned characters, SetCharaIcon shows a dummy icon, asks the texture
 * manager to load the icon if it isn't already held, and starts the SetTexture coroutine, which
 * polls each frame until the texture arrives. Initialize must run first, because the icon path
 * uses both the texture manager and the owner panel.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// キャラクター選択メニューアイテム
/// </summary>
public class CharaListItem : MonoBehaviour
{
    public GameObject _nullItemRoot;    // ヌルフレーム全体のルートオブジェクト
    public UITexture _charaIcon;        // キャラアイコン
    public UISprite[] _checkBox;        // ストーリー全達成用チェックボックス

    private CardResourceManager _texManager;    // カード用テクスチャマネージャ
    private Transform           _myTrans;       // 自分のTransform
    private UIButtonOffset      _buttonOffset;  // UIButtonOfsetスクリプト
    private PanelCharacter      _listPanel;     // 親パネルスクリプト

    private int     _charaID;       // キャラクターID
    private string  _charaTexName;  // キャラクターアイコンテクスチャ名 

    private bool    _selectable;    // 選択可能であるかどうか

    void Awake()
    {
        // SetCharaInfo turns this component on only for selectable items.
        _buttonOffset = base.gameObject.GetComponent<UIButtonOffset>();
    }

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// SetTexture is started by name, so it is stopped by name here as well.
    /// </summary>
    void OnDestroy()
    {
        // コルーチン破棄
        StopCoroutine("SetTexture");
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize( PanelCharacter owner,
                            CardResourceManager texManager )
    {
        // テクスチャマネージャ取得
        _texManager = texManager;

        // Transform取得
        _myTrans = transform;

        // 親パネルセット
        _listPanel = owner;

        // 変数初期化
        _charaID = 0;
        // Stays empty until SetCharaInfo builds a name for an owned character.
        _charaTexName = string.Empty;
    }

    /// <summary>
    /// キャラクター情報セット
    /// </summary>
    public void SetCharaInfo(int charaID, int questNum, int clearedNum)
    {
        DebugUtils.Log("SetCharaInfo: charaID = " + charaID, eDebugLogLevel.Verbose);

        _charaID = charaID;

        // Only a positive ID that the player owns is selectable; an ID of 0 or less always gets
        // the unknown icon.
        if ((charaID > 0) && (DataManager.user.player.IsOwnedCard(charaID)))
        {
            _selectable = true;
            _buttonOffset.enabled = true;

            // The ID is zero-padded to five digits; for example, 42 gives cha_2d_icon_00042.
            _charaTexName = string.Format("cha_2d_icon_{0:D5}", charaID);

            SetCharaIcon(true);
        }
        else
        {
            _selectable = false;
            _buttonOffset.enabled = false;

            // Stops any load still pending from an earlier owned character, so it can't later
            // overwrite the unknown icon.
            StopCoroutine("SetTexture");

            _charaIcon.enabled = false;
            _charaIcon.mainTexture = _listPanel.GetUnknownIcon();
            _charaIcon.enabled = true;
        }

        // Three boxes are used: the first questNum are shown, and the first clearedNum of those
        // are filled. For example, questNum 2 and clearedNum 1 give filled, empty, hidden.
        for (int i = 0; i < 3; ++i)
        {
            if (i >= questNum)
            {
                _checkBox[i].enabled = false;
            }
            else
            {
                _checkBox[i].enabled = true;

                if (i < clearedNum)
                {
                    _checkBox[i].spriteName = "main_gui_box_fill_01";
                }
                else
                {
                    _checkBox[i].spriteName = "main_gui_box_empty_01";
                }

                _checkBox[i].MakePixelPerfect();
            }
        }
    }

    /// <summary>
    /// アイコンテクスチャセット
    /// </summary>
    public void SetCharaIcon(bool show)
    {
        if (show)
        {
            if ((_charaID > 0) && (_selectable))
            {
                // If the current texture already has the wanted name, the icon is just re-enabled,
                // with no load and no coroutine.
                if((_charaIcon.mainTexture != null) &&
                   (_charaIcon.mainTexture.name == _charaTexName) )
                {
                    _charaIcon.enabled = true;
                }
                else
                {
                    // テクスチャの変更後にZ軸が変動するのを防ぐためにウィジェットを一旦non-activeに
                    _charaIcon.enabled = false;
                    _charaIcon.mainTexture = _listPanel.GetDummyIcon();
                    _charaIcon.enabled = true;

                    // A load is requested only if the manager doesn't hold the texture yet; in
                    // either case SetTexture picks it up.
                    if (!_texManager.IsExist(_charaTexName))
                    {
                        _texManager.LoadIconTexture(_charaTexName);
                    }

                    StartCoroutine("SetTexture");
                }
            }
            else
            {
                _charaIcon.enabled = false;
                _charaIcon.mainTexture = _listPanel.GetUnknownIcon();
                _charaIcon.enabled = true;
            }
        }
        else
        {
            // Hiding only disables the widget and keeps its texture, so a later show can reuse it
            // through the name check above.
            _charaIcon.enabled = false;
        }
    }

    public void EnableItem(bool enable)
    {
        // SetActive is called only when the state actually changes.
        if (_nullItemRoot.activeSelf != enable)
        {
            _nullItemRoot.SetActive(enable);
        }
    }

    /// <summary>
    /// キャラクターID返す
    /// </summary>
    public int GetCharaID()
    {
        return _charaID;
    }

    /// <summary>
    /// 座標を返す
    /// </summary>
    public float GetCurrentPosY()
    {
        // World-space Y, unlike the two local-position methods below.
        return _myTrans.position.y;
    }
    public float GetLocalPositionY()
    {
        return _myTrans.localPosition.y;
    }
    public void SetLocalPositionY(float posY)
    {
        Vector3 pos = _myTrans.localPosition;
        pos.y = posY;

        _myTrans.localPosition = pos;
    }

    /// <summary>
    /// 選択タッチ処理
    /// </summary>
    void Select()
    {
        // Unowned slots ignore touches, and no touch sound is played.
        if (!_selectable)
        {
            return;
        }

        DebugUtils.Log("CharaListItem.Select(): id = " + _charaID, eDebugLogLevel.Verbose);

        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

        _listPanel.SelectMenu(base.gameObject);
    }

    /// <summary>
    /// テクスチャセット
    /// </summary>
    IEnumerator SetTexture()
    {
        Texture2D tex = null;

        // Polls once per frame; the loop ends only when the manager returns a texture or the
        // coroutine is stopped.
        while (tex == null)
        {
            tex = _texManager.GetTexture(_charaTexName);

            yield return null;
        }

        // The texture is swapped in only if the item root is still active, so a hidden item keeps
        // the dummy icon.
        if (_nullItemRoot.activeSelf)
        {
            _charaIcon.enabled = false;
            _charaIcon.mainTexture = tex;
            _charaIcon.enabled = true;
        }

        yield return null;
    }
}
