/*
 * Turns touch input into commands for the player's characters in battle. A finger down on a live
 * player character selects it. Dragging draws a line from it and highlights the grid cell or
 * character under the finger, and releasing issues an attack, move or position-swap request.
 * Gestures arrive through FingerGestures events subscribed in OnEnable, while Update keeps the
 * line anchored, replays the drag each frame and drops the selection when the character dies,
 * deactivates or the battle pauses. _activeChara and _targetPt are parallel lists: the marker at
 * index i belongs to the character at index i, and they are added and removed together.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragMarker : MonoBehaviour
{
	public LineRenderer _lineRendererPrefab;
	public GameObject _objTargetSquare;
	public GameObject _objTargetCircle;
	public GameObject _objTargetCursor;
	public GameObject _objTargetCursor2;
	public Collider _ground;

	private LineRenderer _lineRenderer;
	private int _spriteIdRed;
	private int _spriteIdBlue;
	/// <summary>
	/// Ground markers for pending move orders, indexed in step with _activeChara.
	/// </summary>
	private List<GameObject> _targetPt;
	/// <summary>
	/// Characters with a pending ground move; each is dropped, along with its marker, once its
	/// state leaves Request.
	/// </summary>
	private List<CharaBehavior> _activeChara;
	/// <summary>
	/// Single square reused to mark the grid cell under the finger while dragging.
	/// </summary>
	private GameObject _TargetField;
	/// <summary>
	/// Cursor parented to the sub-target character; it is reused between sub-targets until a
	/// selection ends.
	/// </summary>
	private GameObject _TargetCursor;
    private CharaBehavior _targetChara;	// 選んでいる味方キャラクター
    /// <summary>
    /// Character currently under the dragging finger, enemy or ally, shown blinking as a potential
    /// target.
    /// </summary>
    private CharaBehavior _targetCharaSub;
	/// <summary>
	/// Countdown in seconds after selection; when it reaches zero, the job range is shown at the
	/// character's own position. SelectGround zeroes it, which cancels that display.
	/// </summary>
	private float _targetCount;
	
	private DragMode _dragMode;
	/// <summary>
	/// Becomes true once the drag leaves the selected character. While it is true, the character's
	/// own collider is disabled during raycasts so the ray reaches whatever lies behind it.
	/// </summary>
	private bool _isDragging;
	/// <summary>
	/// Last finger index and position, stored so Update can replay the move handler every frame
	/// even when the finger is still.
	/// </summary>
	private int _dragFingerIndex;
	private Vector2 _dragFingerPos;

	private bool _bStartInit;

	private Camera _BattleCamera;
	private SePlayer _SoundSEPlayer;
	private GroundManager _groundManager;

	/// <summary>
	/// None means nothing is selected, PlayerSelect means selected but not dragging, PlayerDrag
	/// means the finger is moving, PlayerReSelect means the selected character was pressed again,
	/// and SkillRange means a skill range is shown and drags are ignored.
	/// </summary>
	private enum DragMode {
		None,
		PlayerSelect,
		PlayerDrag,
		PlayerReSelect,
		SkillRange,
	};
	
	void Awake() {
		_targetPt = new List<GameObject>(4);
		_activeChara = new List<CharaBehavior>(4);

		_lineRenderer = null;
		_TargetField = null;
		_TargetCursor = null;
		_targetChara = null;
		_targetCharaSub = null;
		_targetCount = 0.0f;
		_dragMode = DragMode.None;
		_isDragging = false;
	}
	
	/// <summary>
	/// Handlers return early until this has run, because they need the camera, sound player and
	/// ground manager fetched here.
	/// </summary>
	void Start() {
		_BattleCamera = CameraManager.Get().GetCamera();
		_SoundSEPlayer = SoundManager.GetSePlayer();
		_groundManager = GroundManager.Get();
		_bStartInit = true;
	}
	
	void Update() {
		if (!_bStartInit) {
			return;
		}
		// Removes at most one finished character per frame, and breaks because RemoveAt shifts
		// later indices; the marker at the same index goes with it. With three entries where index
		// 1 has left Request, only index 1 goes this frame.
		for (int i = 0; i < _activeChara.Count; i++) {
			CharaBehavior chara = _activeChara[i];
			if (chara.GetState() != eCharaState.Request) {
				_activeChara.RemoveAt(i);
				DestroyTargetMarker(i);
				break;
			}
		}
		if (_targetChara != null) {
			// Starting from 0.3 with frames of about 0.016 s, the range appears after roughly 19
			// frames.
			if (_targetCount > 0.0f) {
				_targetCount -= Time.deltaTime;
				if (_targetCount <= 0.0f) {
					_targetChara._marker.DispJobRange(_targetChara._transform.position, _objTargetSquare, _objTargetCircle, false, 1.0f);
				}
			}
			if (!_targetChara.IsAlive() || !_targetChara._isActive || BattleManager.Get().IsPause() == true) {
				UnselectCharacter();
			} else if (_lineRenderer != null) {
				Vector3 startPos = _targetChara._transform.position;
				// The line starts 0.4 units above the character's position.
				startPos.y += 0.4f;
				_lineRenderer.SetPosition(0, startPos);
			}
		}
		if (_targetCharaSub != null) {
			if (!_targetCharaSub.IsAlive()) {
				UnselectCharacterSub();
			}
		}
		// Replays the move handler with the stored finger so markers keep tracking while the
		// finger is still.
		if (_dragMode == DragMode.PlayerDrag) {
			DragMarker_OnFingerMove(_dragFingerIndex, _dragFingerPos);
		}
		else if (_dragMode == DragMode.SkillRange) {
			CharaBehavior targetChara = InterfaceManager.Get().GetCharaInfo().GetCurrentChara();
			if (targetChara != null) {
				targetChara._marker.DispSkillRange_Update();
			}
		}
	}

	/// <summary>
	/// Clears the skill-range background tint if it is shown, then drops the selection.
	/// </summary>
	public void ResetDrag() {
		if (!_bStartInit) {
			return;
		}
		if (_dragMode == DragMode.SkillRange) {
			_groundManager.ResetBGColor();
		}
		UnselectCharacter();
	}

	void OnEnable ()
    {
		// Paired with OnDisable, so a disabled component receives no gestures from these static
		// events.
		FingerGestures.OnFingerDown += DragMarker_OnFingerDown;
		FingerGestures.OnFingerUp += DragMarker_OnFingerUp;
		FingerGestures.OnFingerMoveBegin += DragMarker_OnFingerMoveBegin;
		FingerGestures.OnFingerMove += DragMarker_OnFingerMove;
		FingerGestures.OnFingerTap += DragMarker_OnFingerTap;
	}
	
	void OnDisable ()
    {
		FingerGestures.OnFingerDown -= DragMarker_OnFingerDown;
		FingerGestures.OnFingerUp -= DragMarker_OnFingerUp;
		FingerGestures.OnFingerMoveBegin -= DragMarker_OnFingerMoveBegin;
		FingerGestures.OnFingerMove -= DragMarker_OnFingerMove;
		FingerGestures.OnFingerTap -= DragMarker_OnFingerTap;
	}

	void DragMarker_OnFingerDown (int fingerIndex, Vector2 fingerPos)
    {
		if (!_bStartInit) {
			return;
		}
		
		Ray ray = _BattleCamera.ScreenPointToRay(fingerPos);
		RaycastHit hit;
		// Only the Player layer is hit here, so a press can select but never target an enemy.
		int layerMask = 1 << LayerMask.NameToLayer("Player");
		
		if (Physics.Raycast(ray, out hit, float.MaxValue, layerMask)) {
			if (hit.collider.tag == "Character") {
				CharaBehavior chara = hit.collider.transform.parent.GetComponent<CharaBehavior>();
				if (chara != null && chara.IsAlive() && chara._type == eCharaType.PLAYER) {
					// Pressing the already selected character enters PlayerReSelect, so that
					// releasing on it deselects.
					if (_targetChara == chara) {
						_dragMode = DragMode.PlayerReSelect;
					}
					else {
						SelectCharacter(chara);
					}
					// Each new press starts with the character's own collider enabled for
					// raycasts.
					_isDragging = false;
				}
			}
		}
	}
	
	void DragMarker_OnFingerMoveBegin (int fingerIndex, Vector2 fingerPos)
    {
	}
	
	void DragMarker_OnFingerMove (int fingerIndex, Vector2 fingerPos)
    {
		if (!_bStartInit) {
			return;
		}
		
		if (_targetChara == null) {
			return;
		}
		if (_dragMode == DragMode.SkillRange) {
			return;
		}
		
		_dragMode = DragMode.PlayerDrag;
		_dragFingerIndex = fingerIndex;
		_dragFingerPos = fingerPos;

		bool bTargetFriend = false;
		if (_targetChara.IsAlive()) {
			// The line is created lazily on the first move, with point 0 at the character.
			if (_lineRenderer == null) {
				_lineRenderer = Instantiate(_lineRendererPrefab) as LineRenderer;
				Vector3 startPos = _targetChara._transform.position;
				startPos.y += 0.4f;
				_lineRenderer.SetPosition(0, startPos);
			}

			Ray ray = _BattleCamera.ScreenPointToRay(fingerPos);
			RaycastHit hit;
			// Unlike the press raycast, this one has no layer mask, so ground and characters of
			// any side can be hit; the own collider is re-enabled right after.
			_targetChara._bodyTransform.collider.enabled = !_isDragging;
			bool isHit = Physics.Raycast(ray, out hit);
			_targetChara._bodyTransform.collider.enabled = true;
			if (isHit) {
				_lineRenderer.SetPosition(1, hit.point);
				if (hit.collider.tag == "Character") {
					CharaBehavior chara = hit.collider.transform.parent.GetComponent<CharaBehavior>();
					// Reached only before _isDragging is set, since the own collider is otherwise
					// off. It highlights the cell under the character itself.
					if (_targetChara == chara) {
						SelectGround(chara._transform.position);	// 自分は地面表示
					}
					else if (_targetChara != chara && chara != null && chara.IsAlive()) {	// 敵味方共通で表示
						bTargetFriend = true;
						// 選択用のマーカー
						SelectCharacterSub(chara);
						_isDragging = true;
					}
				}
				else if (hit.collider.tag == "Ground") {
					SelectGround (hit.point);
					_isDragging = true;
				}
			}
			else {
				// When nothing is hit, the line ends 50 units in front of the camera under the
				// finger, and all target visuals are cleared.
				_lineRenderer.SetPosition(1, _BattleCamera.ScreenToWorldPoint(new Vector3(fingerPos.x, fingerPos.y, 50.0f)));
				Destroy(_TargetField);
				_TargetField = null;
				if (_TargetCursor != null) {
					_TargetCursor.SetActive(false);
				}
				CharaMarker.ClearRangeMark();
				_isDragging = true;
			}
		}
		else {
			UnselectCharacter();
		}
		// The sub-target survives only while the finger is over another live character during this
		// call.
		if (!bTargetFriend) {
			UnselectCharacterSub();
		}
	}
	
	void DragMarker_OnFingerUp (int fingerIndex, Vector2 fingerPos, float timeHeldDown)
    {
		if (!_bStartInit) {
			return;
		}
		
		Ray ray = _BattleCamera.ScreenPointToRay(fingerPos);
		RaycastHit hit;
		bool bTargetRequest = false;
		bool bHit = false;
		
		switch(_dragMode) {
		case DragMode.PlayerSelect:
		case DragMode.PlayerDrag:
		case DragMode.PlayerReSelect:
			// Uses the same collider toggle as the move handler, so a release during a drag sees
			// past the selected character.
			_targetChara._bodyTransform.collider.enabled = !_isDragging;
			bHit = Physics.Raycast(ray, out hit);
			_targetChara._bodyTransform.collider.enabled = true;
			if (_targetChara.IsAlive() && bHit) {
				if (hit.collider.tag == "Character") {
					CharaBehavior chara = hit.collider.transform.parent.GetComponent<CharaBehavior>();
					Vector3 targetpos = Vector3.zero;
					// Release on a live enemy requests an attack on it and clears any pending move
					// marker for the selected character.
					if (chara._type == eCharaType.ENEMY && chara.IsAlive()) {	// 敵の上でドラッグ終了
						SelectCharacterSub(chara);
						_targetChara.RequestEnemyTarget(chara, true);
						CheckExistingTargetMarker(_targetChara);
						_SoundSEPlayer.PlaySE("SE_CHARA_MOVE_OK", chara._transform.position, 1.0f);
						bTargetRequest = true;
					}
					else if (chara == _targetChara) {	// 自分の上でドラッグ終了
						// Release on itself deselects only when the gesture began by pressing the
						// already selected character.
						if (_dragMode == DragMode.PlayerReSelect) {
							UnselectCharacter();
						}
					}
					else if (chara._type == eCharaType.PLAYER && chara.IsAlive() && !chara._isMoveReq) {
						if (_dragMode == DragMode.PlayerDrag) {	// 選択した味方の上で、ドラッグ終了
							SelectCharacterSub(chara);
							
							targetpos = chara.transform.position;
							targetpos = GroundManager.GetGroundPos(targetpos);
							_targetChara.RequestMoveTarget(targetpos, true);

							targetpos = _targetChara._transform.position;
							targetpos = GroundManager.GetGroundPos(targetpos);
							chara.RequestMoveTarget(targetpos, true);

							CheckExistingTargetMarker(chara);
							CheckExistingTargetMarker(_targetChara);
							_SoundSEPlayer.PlaySE("SE_CHARA_MOVE_OK", chara._transform.position, 1.0f);
							bTargetRequest = true;
						}
					}
					else if (_ground.Raycast(ray, out hit, float.MaxValue)) {	// それ以外で地面の上でドラッグ終了
						targetpos = hit.point;
						targetpos = GroundManager.GetGroundPos(targetpos);
						_targetChara.RequestMoveTarget(targetpos, true);
						CheckExistingTargetMarker(_targetChara);
						CreateTargetMarker(targetpos);
						_activeChara.Add(_targetChara);
						_SoundSEPlayer.PlaySE("SE_CHARA_MOVE_OK", targetpos, 1.0f);
						bTargetRequest = true;
					}
				}
				else if (hit.collider.tag == "Ground") {	// 地面の上でドラッグ終了
					// Release on EndLine issues nothing. The break leaves the switch, and the
					// no-request cleanup below still runs.
					if (hit.collider.name == "EndLine") {
						break;
					}
					// Replaces any previous marker for this character, then adds the new marker
					// and the character at matching indices.
					Vector3 targetpos = hit.point;
					targetpos = GroundManager.GetGroundPos(targetpos);
					_targetChara.RequestMoveTarget(targetpos, true);
					CheckExistingTargetMarker(_targetChara);
					CreateTargetMarker(targetpos);
					_activeChara.Add(_targetChara);
					_SoundSEPlayer.PlaySE("SE_CHARA_MOVE_OK", targetpos, 1.0f);
					bTargetRequest = true;
				}
			}
			break;
			
		case DragMode.SkillRange:
			// Restores the background and returns to PlayerSelect if a character is still
			// selected.
			_groundManager.ResetBGColor();
			CharaMarker.ClearRangeMark();
			if (_targetChara != null) {
				_dragMode = DragMode.PlayerSelect;
			}
			else {
				_dragMode = DragMode.None;
			}
			break;
		}
		
		// After a request the whole selection ends. The cursor is destroyed after 0.5 s so its
		// animation stays visible briefly.
		if (bTargetRequest) {
			UnselectCharacter(0.5f);
		}
		else {
			// With no request, the selection is kept but the drag visuals are removed. PlayerDrag
			// returns to PlayerSelect so the next move starts a fresh drag.
			UnselectCharacterSub();

			if (_lineRenderer != null) {
				Destroy(_lineRenderer.gameObject);
				_lineRenderer = null;
			}
			
			Destroy(_TargetField);
			_TargetField = null;
			CharaMarker.ClearRangeMark();
			
			Destroy(_TargetCursor, 0.5f);
			_TargetCursor = null;
			
			if (_dragMode == DragMode.PlayerDrag) {
				_dragMode = DragMode.PlayerSelect;
			}
		}
	}
	
	void DragMarker_OnFingerTap (int fingerIndex, Vector2 fingerPos)
    {
	}
	
	/// <summary>
	/// Places a square flattened to y = 0, with the same colour as the drag field.
	/// </summary>
	void CreateTargetMarker(Vector3 position) {
		GameObject targetptobj = Instantiate(_objTargetSquare) as GameObject;
		position.y = 0;
		position.z = position.z;
		targetptobj.transform.position = position;
		targetptobj.renderer.material.color = new Color(0.54f, 0.08f, 0.08f, 1.0f);
		_targetPt.Add(targetptobj);
	}
	
	void DestroyTargetMarker(int index) {
		// An out-of-range index does nothing.
		if (index < 0 || _targetPt.Count <= index) {
			return;
		}
		GameObject targetptobj = _targetPt[index];
		_targetPt.RemoveAt(index);
		Destroy(targetptobj);
	}

	/// <summary>
	/// Matches by name rather than by reference and removes only the first match with its marker at
	/// the same index. The break stops the foreach before it continues over the modified list.
	/// </summary>
	void CheckExistingTargetMarker (CharaBehavior chara) {
		int index = 0;
		foreach(CharaBehavior activechara in _activeChara) {
			if (activechara.name == chara.name) {
				_activeChara.Remove(activechara);
				DestroyTargetMarker(index);
				break;
			}
			index++;
		}
	}

	/// <summary>
	/// Does nothing before Start has set the sound player or when the character has no transform.
	/// It clears the previous selection first, then starts the 0.3 s range countdown.
	/// </summary>
	public void SelectCharacter (CharaBehavior chara) {
		if (_SoundSEPlayer != null && chara != null && chara._transform != null) {
			UnselectCharacter();
			
			_targetChara = chara;
			_targetCount = 0.3f;
			_dragMode = DragMode.PlayerSelect;
			_targetChara.SetMarkerBlink(true);
			_targetChara.SetCharaBlink(true);

			_SoundSEPlayer.PlaySE("SE_CHARA_SELECT", chara._transform.position, 1.0f);

			if (InterfaceManager.Get() != null && InterfaceManager.Get().GetCharaInfo() != null) {
				InterfaceManager.Get().GetCharaInfo().BringPanelIn(_targetChara);
			}
		}
	}
	
	private void UnselectCharacter () {
		UnselectCharacter(0.0f);
	}
	
	/// <summary>
	/// The delay applies only to destroying the cursor; everything else is cleared at once.
	/// </summary>
	private void UnselectCharacter (float time) {	// 味方キャラへの選択を解除
		UnselectCharacterSub();
		if (_targetChara != null) {
			_targetChara.SetMarkerBlink(false);
			_targetChara.SetCharaBlink(false);
		}
		_targetChara = null;
		_dragMode = DragMode.None;

		if (_lineRenderer != null) {
			Destroy(_lineRenderer.gameObject);
			_lineRenderer = null;
		}
		
		Destroy(_TargetField);
		_TargetField = null;
		CharaMarker.ClearRangeMark();
		
		Destroy(_TargetCursor, time);
		_TargetCursor = null;
	}
	
	/// <summary>
	/// The sound, blink and cursor placement happen only when the sub-target changes. The field
	/// square and range marks are cleared on every call.
	/// </summary>
	private void SelectCharacterSub (CharaBehavior chara) {
		if (_targetCharaSub != chara) {	// 新規選択
			_SoundSEPlayer.PlaySE("SE_CHARA_CURSOR", chara._transform.position, 1.0f);

			UnselectCharacterSub();
			_targetCharaSub = chara;
			_targetCharaSub.SetMarkerBlink(true);
			_targetCharaSub.SetCharaBlink(true);
			if (_targetCharaSub != null) {
				if (_TargetCursor == null) {
					_TargetCursor = Instantiate(_objTargetCursor) as GameObject;
				}
				_TargetCursor.SetActive(true);

				Vector3 offset = GroundManager.GetOffsetMarker();
				// The cursor rises with the character's size: a bounds radius of 1.2 adds 0.7 to
				// the marker offset height.
				offset.y += (_targetCharaSub._charaMat.GetBoundsRadius() - 0.5f);

				Transform t = _TargetCursor.transform;
				t.parent = _targetCharaSub._transform;
				t.localPosition = offset;
				t.rotation = Quaternion.identity;
				// A 180 degree turn about Y, then a tilt of -45 degrees about X, applied in that
				// order from identity.
				t.Rotate (new Vector3(0, 180, 0));
				
				t.Rotate(new Vector3(-45, 0, 0));
				_TargetCursor.animation.Play("target_in");
				_TargetCursor.animation.PlayQueued("target_loop");
				// White for allies and red for anyone else.
				_TargetCursor.renderer.material.color = (chara._type == eCharaType.PLAYER) ? Color.white : Color.red;
			}
		}
		Destroy(_TargetField);
		_TargetField = null;
		CharaMarker.ClearRangeMark();
	}
	
	private void UnselectCharacterSub () {
		if (_targetCharaSub != null) {
			_targetCharaSub.SetMarkerBlink(false);
			_targetCharaSub.SetCharaBlink(false);
		}
		_targetCharaSub = null;
	}
	
	/// <summary>
	/// Snaps the position to its grid cell and moves the single field square there.
	/// </summary>
	private void SelectGround(Vector3 pos) {
		int x = GroundManager.GetGroundX(pos.x);
		int z = GroundManager.GetGroundZ(pos.z);
		// -1 forces the change branch on the square's first creation.
		int lastx = -1;
		int lastz = -1;
		Vector3 groundpos = GroundManager.GetPos(x, z);

		// 範囲点滅小ターゲット
		if (_TargetField == null) {
			_TargetField = Instantiate(_objTargetSquare) as GameObject;
			_TargetField.renderer.material.color = new Color(0.54f, 0.08f, 0.08f, 1.0f);
		}
		else {
			Vector3 lastpos = _TargetField.transform.position;
			lastx = GroundManager.GetGroundX(lastpos.x);
			lastz = GroundManager.GetGroundZ(lastpos.z);
		}
		_TargetField.transform.position = groundpos;
		// Sound and range display run only when the cell changes. Zeroing _targetCount stops the
		// delayed self-range display from replacing this range.
		if (lastx != x || lastz != z) {
			_SoundSEPlayer.PlaySE("SE_CHARA_CURSOR", pos, 1.0f);
			_targetCount = 0.0f;
			_targetChara._marker.DispJobRange(pos, _objTargetSquare, _objTargetCircle, true, 0.0f);
		}

		// 選択用のマーカー
		if (_TargetCursor != null) {
			// The cursor is hidden while pointing at ground.
			_TargetCursor.SetActive(false);
		}
	}

	/// <summary>
	/// Acts only from None or PlayerSelect. It dims the background and enters SkillRange, which
	/// makes moves ignored until the finger is released.
	/// </summary>
	public void DispSkillRange () {
		// スキル発動時の範囲表示
		CharaBehavior targetChara = InterfaceManager.Get().GetCharaInfo().GetCurrentChara();
		if (targetChara != null) {
			if (_dragMode == DragMode.PlayerSelect || _dragMode == DragMode.None) {
				Color bglightcolor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
				Color bgLineColor = new Color(0.4f, 0.4f, 0.4f, 1.0f);
				_groundManager.SetColorMode(GroundManager.eBgColorMode.SkillDisp, bglightcolor, bgLineColor, 0.0f, targetChara);
				_dragMode = DragMode.SkillRange;
				targetChara._marker.DispSkillRange(_objTargetSquare, _objTargetCircle);
			}
		}
	}
}
