/*
 * Shows the player's saved party forms as horizontally paged items on a spring-scrolled panel, and
 * lets the player flick between them and confirm one. Initialize must run first: it builds one
 * page for each form that has at least one main slot set, records the form-to-page map in _listIdx
 * and loads icon textures for every card used. BringIn then restores the last chosen form from
 * PlayerPrefs and scrolls to its page. A finger drag over the info panel moves one page per flick.
 * Decide and cancel disable both buttons and report back to the parent by SendMessage, while
 * Dismiss plays the tween in reverse, after which the panel is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
//==============================================================================
/// <summary>
/// パーティ確認パネルを制御するクラス
/// </summary>
public class PanelPartyCheck : MonoBehaviour
{
	public SpringPanel	_springPanel	= null;
	public UIGrid		_gridPartyItems	= null;
	public UITweener	_tweener		= null;

	public UILabel		_startLabel		= null;
	public UIButton		_startButton	= null;
	public UIButton		_backButton		= null;
	public GameObject	_arrowLeft		= null;
	public GameObject	_arrowRight		= null;

	MapTextureManager		_texManager	= null;
	List<PartySelItem>		_partySelItems;
	GameObject				_parent;
	float					cellSizeX;
	/// <summary>
	/// Maps each form index to its page index in _partySelItems, or to -1 for a form with no page;
	/// for example, if form 1 has no main cards, forms 0, 1 and 2 map to 0, -1 and 1.
	/// </summary>
	int[]					_listIdx;
	/// <summary>
	/// Form index, not page index, of the focused party; this is the value saved to PlayerPrefs and
	/// sent to the parent.
	/// </summary>
	int						_curPartyIdx;

	/// <summary>
	/// Set by a drag that starts on the info panel and cleared after one flick, so each drag turns
	/// at most one page.
	/// </summary>
	bool					_enableFlick;
	Vector2					_flickStartPos;
	//==========================================================================

	/// <summary>
	/// 処理開始
	/// </summary>
	void Awake()
	{
		// Stays hidden until BringIn activates it.
		gameObject.SetActive(false);
		_parent				= null;
		_texManager			= null;
		_partySelItems		= new List<PartySelItem>();
		_curPartyIdx		= 0;
		_enableFlick		= false;
		_flickStartPos		= Vector2.zero;
		// Sized by the largest form count; Initialize writes one entry for each form the player
		// has.
		_listIdx			= new int [PartyManager._maxPartySetNum];
	}
	//--------------------------------------------------------------------------
	void Start()
	{
	}
	//--------------------------------------------------------------------------
    void OnEnable()
    {
        FingerGestures.OnFingerDragBegin += PartyCheck_OnFingerDragBegin;
        FingerGestures.OnFingerDragMove += PartyCheck_OnFingerDragMove;
    }
    //--------------------------------------------------------------------------
    void OnDisable()
    {
        FingerGestures.OnFingerDragBegin -= PartyCheck_OnFingerDragBegin;
        FingerGestures.OnFingerDragMove -= PartyCheck_OnFingerDragMove;
    }
	//--------------------------------------------------------------------------
	void Update()
	{
	}
	//--------------------------------------------------------------------------
	public void Initialize(GameObject parent, FriendInfo helper)
	{
		_parent = parent;

		// The manager is found by object name only once; later calls reuse it.
		if( _texManager == null ){
			var mgrObj	= GameObject.Find("MapTextureManager");
			_texManager = mgrObj.GetComponent<MapTextureManager>();
		}

		List<int> ids	= new List<int>();
		CardInfo card	= null;
		int num			= DataManager.user.player.forms.Length;
		int[] validPartyNum = new int [num];

		PartyForm	form	= null;
		// Gathers each distinct card ID across all forms, main and sub slots alike, so a texture
		// is requested once per card.
		for( int i = 0; i < num; i++ ){
			form	= DataManager.user.player.GetPartyForm(i);
			validPartyNum[i] = 0;
			for( int j = 0; j < form.mainForm.Length; j++ ){
				// validPartyNum counts main slots holding an index (>= 0), whether or not card
				// info was found; sub slots never make a form count as valid.
				if( form.mainForm[j] < 0 ) { continue; }
				card	= DataManager.user.player.GetCardInfoByIndex(form.mainForm[j]);
				if( card != null ){
					if( !ids.Contains(card.ID) ){
						ids.Add(card.ID);
					}
				}
				validPartyNum[i]++;
			}
			for( int j = 0; j < form.subForm.Length; j++ ){
				if( form.subForm[j] < 0 ) { continue; }
				card	= DataManager.user.player.GetCardInfoByIndex(form.subForm[j]);
				if( card != null ){
					if( !ids.Contains(card.ID) ){
						ids.Add(card.ID);
					}
				}
			}
		}

		// The helper's card joins the same texture request so its icon is ready too.
		if( helper != null ){
			if( !ids.Contains(helper.card.ID) ) {
				ids.Add(helper.card.ID);
			}
		}

		_texManager.CreateIconTextures(ids, null);

		
		int			cnt	= 0;
		GameObject	go	= null;
		PartySelItem item	= null;
		// Forms with no main slot set get no page and -1 in _listIdx; the others get consecutive
		// page indices in form order.
		for( int i = 0; i < num; i++ ){
			if( validPartyNum[i] == 0 ){
				_listIdx[i]	= - 1;
				continue;
			}
			go		= NGUITools.AddChild(_gridPartyItems.gameObject, Resources.Load("2D/Prefab/Map/PartySelItem") as GameObject);
			go.name	= "PartySelItem_" + i;
			item	= go.GetComponent<PartySelItem>();
			item.Initialize (_texManager, i, helper);

			_partySelItems.Add(item);
			_listIdx[i]	= cnt;
			cnt++;
		}

		// The grid is repositioned before cellWidth is read, and that width is the page step used
		// by SetFocus and FlickPartyList.
		_gridPartyItems.Reposition();
		cellSizeX	= _gridPartyItems.cellWidth;

		// With a single page there is nothing to scroll to, so both arrows are hidden here;
		// SetFocus leaves the arrows alone in that case.
		if( _partySelItems.Count == 1 ){
			_arrowLeft.SetActive(false);
			_arrowRight.SetActive(false);
		}

		_startLabel.text	= "开始！";
		_curPartyIdx		= 0;
		_enableFlick		= false;
		_flickStartPos		= Vector2.zero;
	}
	//--------------------------------------------------------------------------
	public void BringIn()
	{
		gameObject.SetActive(true);
		SetupPartySelect();
		// Plays the tween forward; Dismiss checks this direction to know the panel is open.
		_tweener.Play(true);
		_startButton.isEnabled	= true;
		_backButton.isEnabled	= true;
	}
	//--------------------------------------------------------------------------
	public void Dismiss()
	{
		// Returns unless the tween was last played forward, so a second Dismiss while closing does
		// nothing.
		if( _tweener.direction != AnimationOrTween.Direction.Forward){
			return;
		}
		_startButton.isEnabled	= false;
		_backButton.isEnabled	= false;
		_tweener.Play(false);
	}
	//--------------------------------------------------------------------------
	public bool IsExitBtnActive()
	{
		return gameObject.activeSelf && _backButton.isEnabled;
	}
	//--------------------------------------------------------------------------
	void SetupPartySelect()
	{
		// In the tutorial the saved choice is ignored and _curPartyIdx keeps its current value, 0
		// after Initialize.
		if( !SequenceManager.IsTutorial() ){
			// PlayerPrefs.GetInt returns 0 when the key was never saved, so the first form is
			// tried first.
			_curPartyIdx	= PlayerPrefs.GetInt("BattlePartyIdx");
			PartyForm form	= DataManager.user.player.GetPartyForm(_curPartyIdx);
			if( !form.isEnable ){
				// Falls back to the lowest enabled form index; if no form is enabled, the saved
				// index stays.
				for( int i = 0; i < DataManager.user.player.PartyFormMax; i++ ){
					if( DataManager.user.player.GetPartyForm(i).isEnable ){
						_curPartyIdx	= i;
						break;
					}
				}
			}
		}

		int listIdx	= _listIdx[_curPartyIdx];
		// The slot may have no page (-1) when its form is not enabled (outside the tutorial only when
		// no slot is, as a disabled one was passed over above); the current form index is then used
		// and saved back.
		if( listIdx < 0 ){
			int nowIdx		= DataManager.user.player.nowFormIdx;
			PlayerPrefs.SetInt("BattlePartyIdx", nowIdx);
			listIdx	= _listIdx[nowIdx];
		}

		SetFocus(listIdx);

		// Character icons are set on every page, not only the focused one.
		for( int i = 0; i < _partySelItems.Count; i++ ){
			_partySelItems[i].SetCharaIcon();
		}
	}
	//--------------------------------------------------------------------------
	void SetFocus(int listIdx)
	{
        // Scrolls by moving the spring target one cell left per page: page 2 with a cellWidth of
        // 200 gives x = -400.
        Vector3 t = _springPanel.target;
        t.x = -1f * listIdx * cellSizeX;
		_springPanel.target = t;
		_springPanel.enabled = true;

		// The arrows show which way more pages lie: there is no left arrow on page 0, no right
		// arrow on the last page, and both arrows in between.
		if( _partySelItems.Count > 1 ){
			if( listIdx == 0 ){
				_arrowLeft.SetActive(false);
				_arrowRight.SetActive(true);
			}
			else if( listIdx == (_partySelItems.Count - 1) ){
				_arrowLeft.SetActive(true);
				_arrowRight.SetActive(false);
			}
			else {
				_arrowLeft.SetActive(true);
				_arrowRight.SetActive(true);
			}
		}
	}
	//--------------------------------------------------------------------------
	void TweenEventReceiver()
	{
		// Does nothing while the tween direction is forward. Once Dismiss has reversed it, the
		// panel is hidden and destroyed, so it cannot be brought in again.
		if( _tweener.direction != AnimationOrTween.Direction.Forward){
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}
	//--------------------------------------------------------------------------
	// イベント系
	//--------------------------------------------------------------------------
	void OnClickDecide()
	{
		// Both buttons are disabled first, so a second tap is ignored, and so are flicks, which
		// need both buttons enabled.
		_startButton.isEnabled	= false;
		_backButton.isEnabled	= false;
		PlayerPrefs.SetInt("BattlePartyIdx", _curPartyIdx);

		// Sends the form index, not the page index.
		_parent.SendMessage("OnClickPartyDecide", _curPartyIdx);
	}
	void OnClickCancel()
	{
		_startButton.isEnabled	= false;
		_backButton.isEnabled	= false;
		_parent.SendMessage("OnClickPartyCancel");
	}
    //--------------------------------------------------------------------------
    #region FingerGesture Events
    //--------------------------------------------------------------------------
    void PartyCheck_OnFingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos)
    {
		// Flicks need at least two pages and both buttons enabled, so no paging happens after
		// decide or cancel was tapped or while Dismiss runs.
		if( _partySelItems.Count <= 1 ){
			_enableFlick	= false;
			return;
		}
		
		if( !_startButton.isEnabled || !_backButton.isEnabled ){
			_enableFlick	= false;
			return;
		}

        DebugUtils.Log("OnFingerDragBegin", eDebugLogLevel.Verbose);
		// Only drags that begin over the collider named "InfoPanel", as hit by the last UI
		// raycast, can flick.
		RaycastHit hit	= UICamera.lastHit;
		if( hit.collider == null || hit.collider.name != "InfoPanel" ){
			_enableFlick	= false;
			return;
		}
		_enableFlick	= true;
		_flickStartPos = fingerPos;
	}
    //--------------------------------------------------------------------------
    void PartyCheck_OnFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta)
    {
		if( !_enableFlick ) { return; }

		// Distance is measured from where the drag began, not from the last move; once it passes
		// 10 units either way, one page turns and the rest of this drag is ignored.
		float x		= fingerPos.x - _flickStartPos.x;
		if( Mathf.Abs(x) > 10.0f ){
			FlickPartyList((int)x);
			_enableFlick	= false;
		}
    }
    //--------------------------------------------------------------------------
    #endregion
    //--------------------------------------------------------------------------
	/// <summary>
	/// パーティスクロールする
	/// </summary>
	void FlickPartyList(int direction)
	{
		// A positive direction (finger moved right) shows the previous page and anything else
		// shows the next; on page 0, a drag of +15 gives -1 and is ignored, while a drag of -15
		// goes to page 1.
		int	listIdx	= 0;
		int nowIdx	= _listIdx[_curPartyIdx];
		if( direction > 0 ){
			listIdx	= nowIdx - 1;
		}
		else {
			listIdx	= nowIdx + 1;
		}
		if( listIdx < 0 || listIdx >= _partySelItems.Count ){
			return;
		}

		// The new page's own form index becomes the focus, which keeps _curPartyIdx and _listIdx
		// in step.
		_curPartyIdx	= _partySelItems[listIdx].GetPartyIdx();

		// Applies the same scroll and arrow update as SetFocus to the new page.
		Vector3 v	= _springPanel.target;
		v.x			= -1f * listIdx * cellSizeX;
		_springPanel.target = v;
		_springPanel.enabled = true;

		if( _partySelItems.Count > 1 ){
			if( listIdx == 0 ){
				_arrowLeft.SetActive(false);
				_arrowRight.SetActive(true);
			}
			else if( listIdx == (_partySelItems.Count - 1) ){
				_arrowLeft.SetActive(true);
				_arrowRight.SetActive(false);
			}
			else {
				_arrowLeft.SetActive(true);
				_arrowRight.SetActive(true);
			}
		}
	}
}
