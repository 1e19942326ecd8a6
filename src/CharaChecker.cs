/*
 * A debug viewer that steps through every non-enemy character parameter and shows its 2D card
 * textures, a separately downloaded high-resolution card and a rotatable 3D model with weapons.
 * Choosing a character with an arrow button or the input field goes through CancelCurrentLoad,
 * which stops coroutines and cancels bundle requests. Update then waits until the bundle manager
 * reports no pending requests, releases the bundles and calls SetCharaData again. SetCharaData
 * queues the textures and the character load, and WaitLoadResources polls until that queue drains
 * before SetCharaResources assigns the textures and SetCharaModel builds the model. Finger
 * gestures drive a decaying spin and a one-shot skill animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharaChecker : MonoBehaviour {
	public Camera	_cam2d = null;
	public UIInput	_inputID = null;
	public UILabel	_txtCharaData = null;
	public UITexture	_cardTexHighRes = null;
	public UITexture	_modelTexture = null;
	public UITexture	_modelTexture_left = null;
	public UITexture	_modelTexture_right = null;
	/// <summary>
	/// Indexed by CharaTexType. SetCharaResources reads _texName at every index up to this array's
	/// length, so it must hold no more entries than CharaTexType.Max (five).
	/// </summary>
	public UITexture[]	_charaTex = null;

	/// <summary>
	/// Pivot that the model is parented under. The initial yaw and the drag spin are applied to
	/// this pivot, not to the model.
	/// </summary>
	public Transform	_nullCharaModel = null;

	private int				_curCharaID = 0;
	private int				_curIndex = 0;
	private GameObject		_charaModel = null;
	/// <summary>
	/// Two weapon slots filled from CreateCharacter's second and third results. Either slot may be
	/// null.
	/// </summary>
	private GameObject[]	_weaponModel = null;
	/// <summary>
	/// Asset names of the queued textures, indexed by CharaTexType, so SetCharaResources can fetch
	/// each one by name after loading.
	/// </summary>
	private string[]		_texName = null;
	private Texture2D		_loadedTexHiRes = null;
	/// <summary>
	/// Names the view that the next OnTapCard will show, not the view currently visible.
	/// </summary>
	private CharaCardTexMode _cardTexMode = CharaCardTexMode.CharaCard_Low;
	private List<charaParameter>	_allCharaPara = null;

	private bool	_rotateCharacter = false;
	/// <summary>
	/// Per-frame spin amount. A drag sets it and Update decays it toward zero.
	/// </summary>
	private float	_rotAngle = 0.0f;
	private int		_rotDirection = 1;
	/// <summary>
	/// True from CancelCurrentLoad until Update sees no pending requests. While it is set, Update
	/// does nothing else.
	/// </summary>
	private bool	_isCancelingLoad = false;
	/// <summary>
	/// Set while the skill motion plays so that taps cannot restart it. Update clears it once the
	/// Skill clip stops.
	/// </summary>
	private bool	_isSpMotionPlaying = false;

	private enum CharaTexType {
		Card_LowRes = 0,
		Card_Icon,
		Card_Long,
		Chara_Face,
		Chara_Whole,

		Max
	}

	private enum CharaCardTexMode {
		CharaCard_Low = 0,
		CharaCard_High,
		Chara3D_Tex,

		Chara_MAX
	}

	void Start () {
		_curCharaID = 0;
		_curIndex = 0;
		_charaModel = null;
		_loadedTexHiRes = null;
		_cardTexMode = CharaCardTexMode.CharaCard_Low;
		// One slot for each CharaTexType value before Max.
		_texName = new string[(int)CharaTexType.Max];
		_allCharaPara = new List<charaParameter>();

		_rotateCharacter = false;
		_rotAngle = 0.0f;
		_rotDirection = 1;
		_isCancelingLoad = false;
		_isSpMotionPlaying = false;

		_weaponModel = new GameObject[2];
		_weaponModel[0] = null;
		_weaponModel[1] = null;

		// Must run after the list and arrays above exist, because it fills _allCharaPara and
		// starts the first load.
		InitCharaData();
	}

	void Update () {
		// Every cancelled request must finish before the bundles are released and the load for the
		// newly selected character starts.
		if (_isCancelingLoad) {
			AssetBundleManager manager = AssetBundleManager.Get();
			if (manager.GetLoadRequestNum() == 0) {
				SequenceManager.ShowProgressIcon(false);
				manager.ReleaseAll(false);
				_isCancelingLoad = false;
				SetCharaData();
			}
			return;
		}

		if (_charaModel == null)
			return;

		// Ease-out spin: each frame turns by _rotAngle and keeps 90% of it. For example, 0.05
		// falls below 0.004 after 24 frames and then snaps to zero.
		if (_rotAngle > 0.004f) {
			float angle = _rotAngle * _rotDirection;
			_nullCharaModel.RotateAroundLocal(Vector3.up, angle);
			_rotAngle *= 0.9f;
			if (_rotAngle < 0.004f) {
				_rotAngle = 0.0f;
			}
		}

		// When the Skill clip is no longer playing, each existing weapon's parent transform goes
		// back to unit scale.
		if (_isSpMotionPlaying &&
			_charaModel.animation.IsPlaying(eCharaState.Skill.ToString()) == false) {
			_isSpMotionPlaying = false;
			for (int i = 0; i < _weaponModel.Length; i++) {
				if (_weaponModel[i] != null) {
					_weaponModel[i].transform.parent.localScale = Vector3.one;
				}
			}
		}
	}

	void OnEnable() {
		// Handlers are added here and removed in OnDisable, so a disabled viewer receives no
		// gestures.
		FingerGestures.OnFingerTap += CharaChecker_OnFingerTap;
		FingerGestures.OnFingerDragBegin += CharaChecker_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove += CharaChecker_OnFingerDragMove;
	}

	void OnDisable() {
		FingerGestures.OnFingerTap -= CharaChecker_OnFingerTap;
		FingerGestures.OnFingerDragBegin -= CharaChecker_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove -= CharaChecker_OnFingerDragMove;
		// Puts back the QueryRetry download error mode that InitCharaData switched to ForceIgnore.
		AssetBundleManager.Get().SetDownloadErrorHandle(
			AssetBundleManager.ErrorHandleMode.QueryRetry);
	}

	void InitCharaData() {
		// Keeps only entries whose is_enemy is false. The resulting list must not be empty, since
		// element 0 is read right after.
		charaParameter[] charaPara = DataManager.chara.charainfo;
		for (int i = 0; i < charaPara.Length; i++) {
			if (charaPara[i].is_enemy)
				continue;

			_allCharaPara.Add( charaPara[i] );
		}

		_curCharaID = _allCharaPara[0].cid;
		_curIndex = 0;
		_inputID.text = _curCharaID.ToString();

		_cardTexMode = CharaCardTexMode.CharaCard_Low;
		// The viewer starts in the low-resolution card view, matching _cardTexMode.
		_charaTex[ (int)CharaTexType.Card_LowRes ].gameObject.SetActive(true );
		_cardTexHighRes.gameObject.SetActive(false);
		_modelTexture.gameObject.SetActive(false);
		_modelTexture_left.gameObject.SetActive(false);
		_modelTexture_right.gameObject.SetActive(false);

		_isSpMotionPlaying = false;

		AssetBundleManager.Get().SetDownloadErrorHandle(
			AssetBundleManager.ErrorHandleMode.ForceIgnore);

		SetCharaData();
	}

	/// <summary>
	/// Stops both loading coroutines and cancels all bundle requests. The next SetCharaData is
	/// deferred to Update, which waits for the request count to reach zero.
	/// </summary>
	void CancelCurrentLoad() {
		StopAllCoroutines();
		AssetBundleManager.Get().CancelRequestAll();
		_isCancelingLoad = true;
		SequenceManager.ShowProgressIcon( true );
	}

	/// <summary>
	/// Texture asset names come from the character id padded to five digits, so id 42 gives
	/// cha_2d_card_00042. The label shows the name, a star and the rarity.
	/// </summary>
	void SetCharaData() {
		AssetBundleManager manager = AssetBundleManager.Get();
		charaParameter para = _allCharaPara[_curIndex];
		_txtCharaData.text = para.name + "　★" + para.rarity;
		string		bundleFullPath = string.Empty;
		string		assetName = string.Empty;

		bundleFullPath = "Bundle/Card_OrgSize";
		assetName = string.Format("cha_2d_card_{0:D5}", _curCharaID);
		manager.LoadRequest(typeof(Texture2D), bundleFullPath, assetName);
		_texName[ (int)CharaTexType.Card_LowRes ] = assetName;

		bundleFullPath = "Bundle/Card_Icon";
		assetName = string.Format("cha_2d_icon_{0:D5}", _curCharaID);
		manager.LoadRequest(typeof(Texture2D), bundleFullPath, assetName);
		_texName[ (int)CharaTexType.Card_Icon ] = assetName;

		bundleFullPath = "Bundle/Card_Long";
		assetName = string.Format("cha_2d_tanz_{0:D5}", _curCharaID);
		manager.LoadRequest(typeof(Texture2D), bundleFullPath, assetName);
		_texName[ (int)CharaTexType.Card_Long ] = assetName;

		bundleFullPath = "Bundle/Trimmed_BustUp";
		assetName = string.Format("cha_2d_face_{0:D5}", _curCharaID);
		manager.LoadRequest(typeof(Texture2D), bundleFullPath, assetName);
		_texName[ (int)CharaTexType.Chara_Face ] = assetName;

		bundleFullPath = "Bundle/Trimmed_Whole";
		assetName = string.Format("cha_2d_whole_{0:D5}", _curCharaID);
		manager.LoadRequest(typeof(Texture2D), bundleFullPath, assetName);
		_texName[ (int)CharaTexType.Chara_Whole ] = assetName;

		// The previous model is destroyed before the new load, so only one model sits under the
		// pivot.
		if (_charaModel != null) {
			_charaModel.animation.Stop();
			GameObject.DestroyImmediate( _charaModel );
			_charaModel = null;
		}

		CharacterFactory.LoadCharacter(
			para.cid, para.weaponid, false, eCharaType.PLAYER, false);

		// WaitLoadResources completes the bundle side. LoadHiResCharaCard runs on its own over a
		// file download.
		StartCoroutine("WaitLoadResources");
		StartCoroutine("LoadHiResCharaCard");
	}

	/// <summary>
	/// Downloads the .scr card file through DataManager.accessor, decodes it with
	/// ServerProvider.DecodeRotData and loads the result as the high-resolution card texture.
	/// </summary>
	private IEnumerator LoadHiResCharaCard() {
		string path = string.Format("cha_2d_card_{0:D5}.scr", _curCharaID);
		DeliverFileInfo info = new DeliverFileInfo("Resource/Card", path);
		bool isLoaded = false;
		WebClient wc = null;

		DataManager.accessor.downloadFile( (WebClient _wc) => {
			// Ignores the callback once this component has been destroyed.
			if (this == null)
				return;
			isLoaded = true;
			wc = _wc;
		}, info);

		// Polls once per frame until the download callback has fired.
		while (isLoaded == false) {
			yield return new WaitForSeconds(0.0f);
		}

		// A null client or a non-OK result only logs a warning, and the previously loaded
		// high-resolution texture stays assigned.
		if (wc == null || wc.getLastError() != DP_RESULT.OK) {
			DebugUtils.LogWarning("卡片文字档案:" + info.path + "未找到");
			yield break;
		}

		byte[] bin = ServerProvider.DecodeRotData(wc.bytes);
		wc.Dispose();
		wc = null;

		// LoadImage resizes the texture to the decoded image, so the 960x640 size here is only a
		// starting size.
		_loadedTexHiRes = new Texture2D(960, 640, TextureFormat.ATF_RGB_JPG, false);
		_loadedTexHiRes.LoadImage( bin );
		_cardTexHighRes.mainTexture = _loadedTexHiRes;
		_cardTexHighRes.MarkAsChangedLite();

		yield return null;
	}

	IEnumerator WaitLoadResources() {
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		// Starting at 1 forces at least one check. The loop then checks once per frame and exits
		// when the manager reports no pending requests.
		int num = 1;
		while (num > 0) {
			num = bundleManager.GetLoadRequestNum();
			yield return null;
		}

		SetCharaResources();
		yield return null;
	}

	void SetCharaResources() {
		AssetBundleManager bundleManager = AssetBundleManager.Get();

		Texture2D texture = null;
		// Each UITexture gets the texture named in _texName at the same index. A result that is
		// not a Texture2D becomes null.
		for (int i = 0; i < _charaTex.Length; i++) {
			texture = bundleManager.GetObject(typeof(Texture2D), _texName[i], null) as Texture2D;
			_charaTex[i].mainTexture = texture;
			_charaTex[i].MarkAsChangedLite();
		}

		SetCharaModel();
	}

	void SetCharaModel() {
		charaParameter para = _allCharaPara[_curIndex];
		// CreateCharacter returns the body at index 0 and the weapons at 1 and 2. Weapon 0 feeds
		// the right preview and weapon 1 the left.
		GameObject[] result = CharacterFactory.CreateCharacter(
			eCharaType.PLAYER, para.cid, para.weaponid);

		_charaModel = result[0];
		_weaponModel[0] = result[1];
		_weaponModel[1] = result[2];

		_modelTexture.mainTexture = null;
		if (_charaModel != null) {
			Transform trans = _charaModel.transform;
			Renderer render = null;
			int childCnt = trans.GetChildCount();
			// Shows the main texture of the first direct child that has a Renderer. Deeper
			// descendants are not searched.
			for (int i = 0; i < childCnt; i++) {
				Transform child = trans.GetChild( i );
				render = child.GetComponent<Renderer>();
				if (render != null) {
					Material material = render.material;
					Texture texture = material.GetTexture("_MainTex");
					_modelTexture.mainTexture = texture;
					break;
				}
			}
		}

		_modelTexture_left.mainTexture = null;
		_modelTexture_right.mainTexture = null;
		if (_weaponModel[0] != null) {
			Transform trans = _weaponModel[0].transform;
			Renderer render = trans.GetComponent<Renderer>();
			if (render != null) {
				Material material = render.material;
				Texture texture = material.GetTexture("_MainTex");
				_modelTexture_right.mainTexture = texture;
			}
		}
		if (_weaponModel[1] != null) {
			Transform trans = _weaponModel[1].transform;
			Renderer render = trans.GetComponent<Renderer>();
			if (render != null) {
				Material material = render.material;
				Texture texture = material.GetTexture("_MainTex");
				_modelTexture_left.mainTexture = texture;
			}
		}



		// The model is placed at the pivot's origin with unit scale, so the pivot alone controls
		// its placement and spin.
		Transform transform = _charaModel.transform;
		transform.parent = _nullCharaModel;
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;

		// Each new model starts turned 20 degrees about the vertical axis, which replaces any
		// earlier spin.
		_nullCharaModel.localRotation = Quaternion.AngleAxis(20.0f, Vector3.up);

		// Every descendant is moved to the Player layer as well.
		int playerLayer = LayerMask.NameToLayer("Player");
		SetLayerRecursively( _charaModel, playerLayer );

		_charaModel.animation.CrossFade(eCharaState.Walk.ToString());
	}


	/// <summary>
	/// Depth-first pass that sets the layer on obj and on each child, recursing only into children
	/// that have children of their own. A child with children gets its layer set twice, once here
	/// and once in the recursive call.
	/// </summary>
	private void SetLayerRecursively(GameObject obj, int layer) {
		obj.layer = layer;

		Transform trans = obj.transform;
		Transform child = null;
		int childCnt = trans.GetChildCount();
		for (int i = 0; i < childCnt; i++) {
			child = trans.GetChild( i );
			child.gameObject.layer = layer;
			if (child.GetChildCount() > 0) {
				SetLayerRecursively( child.gameObject, layer );
			}
		}
	}



	/// <summary>
	/// Shows the view named by _cardTexMode, then advances the mode modulo Chara_MAX. For example,
	/// from Chara3D_Tex (2), (2+1)%3 gives CharaCard_Low, so taps cycle low card, high card, then
	/// 3D textures.
	/// </summary>
	void OnTapCard() {
		switch (_cardTexMode) {
			case CharaCardTexMode.CharaCard_Low:
				_charaTex[ (int)CharaTexType.Card_LowRes ].gameObject.SetActive(true );
				_cardTexHighRes.gameObject.SetActive(false);
				_modelTexture.gameObject.SetActive(false);
				_modelTexture_left.gameObject.SetActive(false);
				_modelTexture_right.gameObject.SetActive(false);
				break;


			case CharaCardTexMode.CharaCard_High:
				_charaTex[ (int)CharaTexType.Card_LowRes ].gameObject.SetActive(false);
				_cardTexHighRes.gameObject.SetActive(true);
				_modelTexture.gameObject.SetActive(false);
				_modelTexture_left.gameObject.SetActive(false);
				_modelTexture_right.gameObject.SetActive(false);
				break;

			case CharaCardTexMode.Chara3D_Tex:
				_charaTex[ (int)CharaTexType.Card_LowRes ].gameObject.SetActive(false);
				_cardTexHighRes.gameObject.SetActive(false);
				_modelTexture.gameObject.SetActive(true);
				_modelTexture_left.gameObject.SetActive(true);
				_modelTexture_right.gameObject.SetActive(true);
				break;

		}
		_cardTexMode = (CharaCardTexMode)((int)(_cardTexMode + 1) % (int)CharaCardTexMode.Chara_MAX);
	}

	/// <summary>
	/// Any object not named Button_L moves forward. The index is clamped at both ends, and a press
	/// past either end returns before any load is cancelled.
	/// </summary>
	void SelectArrow(GameObject obj) {
		string name = obj.name;
		if (name == "Button_L") {
			if (_curIndex <= 0)
				return;

			_curIndex--;
		}
		else {
			if (_curIndex >= (_allCharaPara.Count - 1))
				return;

			_curIndex++;
		}

		_curCharaID = _allCharaPara[_curIndex].cid;
		_inputID.text = _curCharaID.ToString();
		CancelCurrentLoad();
	}

	/// <summary>
	/// Accepts either a numeric id or an exact character name. A matching name is turned into its
	/// cid and written back to the input field.
	/// </summary>
	void SelectInput(string input) {
		int id = -1;
		bool result = int.TryParse( input, out id );

		if (result == false) {	// 数値っぽくない入力だった
			foreach (charaParameter param in _allCharaPara) {
				if (input == param.name) {
					id = param.cid;
					_inputID.text = id.ToString();
					break;
				}
			}
		}

		// A failed parse leaves id at 0, so an unknown name returns here, as do non-positive ids
		// and the id already shown.
		if (id <= 0 || id == _curCharaID)
			return;

		int index = 0;
		// An id that matches none of the non-enemy characters changes nothing.
		foreach (charaParameter param in _allCharaPara) {
			if (id == param.cid) {
				_curIndex = index;
				_curCharaID = id;
				CancelCurrentLoad();
				break;
			}
			index++;
		}
	}

	void SelectBack() {
		if (_charaModel != null) {
			_charaModel.animation.Stop();
		}
		SequenceManager.ChangeSequence("Option");
	}

	/// <summary>
	/// Rotation is armed only when the drag starts on a collider named CharaModel, as seen through
	/// the 2D camera.
	/// </summary>
	private void CharaChecker_OnFingerDragBegin( int fingerIndex, Vector2 fingerPos, Vector2 startPos ) {
		if (_cam2d == null || _charaModel == null)
			return;

		Ray ray = _cam2d.ScreenPointToRay(fingerPos);
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo)) {
			if (hitInfo.collider.name == "CharaModel") {
				_rotateCharacter = true;
			}
		}
	}

	private void CharaChecker_OnFingerDragMove( int fingerIndex, Vector2 fingerPos, Vector2 delta ) {
		if (_cam2d == null || _charaModel == null || _rotateCharacter == false)
			return;

		// Only the first move after an armed drag sets the spin. The speed is 1% of the move
		// length (a 30-pixel move gives 0.3), and a rightward drag sets direction -1.
		_rotAngle = delta.magnitude * 0.01f;
		if (delta.x > 0)
			_rotDirection = -1;
		else
			_rotDirection = 1;

		_rotateCharacter = false;
	}

	private void CharaChecker_OnFingerTap( int fingerIndex, Vector2 fingerPos ) {
		if (_cam2d == null || _charaModel == null)
			return;
		
		DebugUtils.Log("CharaChecker.OnTap()", eDebugLogLevel.Verbose);

		Ray ray = _cam2d.ScreenPointToRay(fingerPos);
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo)) {
			string name = hitInfo.collider.gameObject.name;

			if (name == "CharaModel") {
				// Plays Skill once and queues Walk after it. The spin stops, and the flag blocks
				// repeats until Update sees Skill end.
				if (_charaModel != null && _isSpMotionPlaying == false) {
					// 必殺アニメーションのテスト
					_charaModel.animation.CrossFade( eCharaState.Skill.ToString() );
					_charaModel.animation.CrossFadeQueued( eCharaState.Walk.ToString() );
					_isSpMotionPlaying = true;
					_rotAngle = 0.0f;
				}
			}
		}
	}
}
