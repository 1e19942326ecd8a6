/*
 * Lets a user step through the weapon evolution list and shows the selected entry's name, rarity,
 * rank, three stat gauges, special skill, card texture and 3D model. Selection starts at the first
 * entry and changes through the arrow buttons or the ID field. Each change goes through
 * CancelCurrentLoad. Update then waits until no bundle requests remain, releases the bundles and
 * calls SetWeaponData, which requests the new assets and starts WaitLoadResources to assign them
 * once loaded. A drag that starts on the model sets a spin that decays every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WeaponChecker : MonoBehaviour {

    public Camera       _cam2d;

    /// <summary>
    /// Indexed by weaponData.rank, so ranks must lie in 0 to 4; ranks 0 and 1 both display C.
    /// </summary>
    readonly string[] _rankTxt = { "C", "C", "B", "A", "S" };
    /// <summary>
    /// Gauge width per stat point, so an attackMax of 5 sets that gauge's x scale to 60.
    /// </summary>
    readonly float       _gageSize = 12f;

    public UIInput      _inputID;                       // 武器ID
    public Transform    _transModel;                    // 武器トランスフォーム
    public Transform    _nullModel;                     // 武器ルートトランスフォーム
    public UITexture    _cardTex;
    public UILabel      _weaponName;
    public UILabel[]    _paraVal;
    public UILabel      _spSkill;
    public Transform[]  _paraGage;                      // ゲージ

            int                     _curWeaponID;       // IDからもらった値
            int                     _curIndex;          // リストにあるインデックス
            GameObject              _modelObj;
            string                  _texName;
            /// <summary>
            /// A copy of DataManager.weapon.evolve; _curIndex indexes this list and _curWeaponID
            /// holds the evol_dst of that entry.
            /// </summary>
            List<weaponEvolve>      _allWeaponEvo;

            bool                    _rotateModel;       // モデルを回転するか
            float                   _rotAngle;          // モデルを回転する角度
            int                     _rotDirection;      // モデルを回転する方向

            bool    _isCancelingLoad;

    void Start()
    {
        _curWeaponID = 0;
        _curIndex = 0;
        _modelObj = null;
        _texName = string.Empty;
        _allWeaponEvo = new List<weaponEvolve>();
        _rotateModel = false;
        _rotAngle = 0f;
        _rotDirection = 1;
        _isCancelingLoad = false;
        InitWeaponData();
    }

    void OnEnable()
    {
        FingerGestures.OnFingerDragBegin += CharaChecker_OnFingerDragBegin;
        FingerGestures.OnFingerDragMove += CharaChecker_OnFingerDragMove;
    }

    void OnDisable()
    {
        FingerGestures.OnFingerDragBegin -= CharaChecker_OnFingerDragBegin;
        FingerGestures.OnFingerDragMove -= CharaChecker_OnFingerDragMove;

        AssetBundleManager.Get().SetDownloadErrorHandle( AssetBundleManager.ErrorHandleMode.QueryRetry );
    }

    void Update()
    {
        // キャンセル中
        if (_isCancelingLoad) {
            AssetBundleManager bundleManager = AssetBundleManager.Get();
            int     loadRequestCnt = bundleManager.GetLoadRequestNum();
            // The bundles are released and the new selection is loaded only after every cancelled
            // request has drained; until then Update also skips the rotation below.
            if (loadRequestCnt == 0) {
                SequenceManager.ShowProgressIcon( false );

                bundleManager.ReleaseAll(false);

                _isCancelingLoad = false;
                SetWeaponData();
            }
            return;
        }

        if (null == _modelObj) {
            return;
        }

        // モデル回転
        if (_rotAngle > 0.004f) {
            // X軸で回転
            float   angle = _rotAngle * _rotDirection;
            // The spin shrinks by 10% per frame and snaps to 0 below 0.004. Starting at 0.5 it
            // runs about 46 frames and turns about ten times the first step in total.
            _transModel.RotateAroundLocal(Vector3.forward, angle);

            // 回転方向をだんだん遅くする
            _rotAngle *= 0.9f;
            if (_rotAngle < 0.004f) {
                _rotAngle = 0f;
            }
        }
    }

    // 武器データ初期化
    void InitWeaponData()
    {
        // 進化後の武器IDを持っておく
        weaponEvolve[]  allData = DataManager.weapon.evolve;
        // The whole evolve array is copied, and an empty array makes the [0] access below throw.
        for (int i = 0; i < allData.Length; ++i) {
            _allWeaponEvo.Add(allData[i]);
        }

        // 武器データ表示
        _curWeaponID = _allWeaponEvo[0].evol_dst;
        _curIndex = 0;
        _inputID.text = _curWeaponID.ToString();

        // ダウンロード中のエラーを無効化
        AssetBundleManager.Get().SetDownloadErrorHandle( AssetBundleManager.ErrorHandleMode.ForceIgnore );

        SetWeaponData();
    }

    /// 武器データ設定
    void SetWeaponData()
    {
        AssetBundleManager  bundleManager = AssetBundleManager.Get();

        // 武器データからカードテクスチャのロード
        weaponEvolve    weaponEvo = _allWeaponEvo[_curIndex];
        weaponParameter weaponData = DataManager.weapon.get(weaponEvo.evol_dst);

		// 武器名
		_weaponName.text = weaponEvo.name + "　★" + weaponEvo.rarity + " 【Rank: " + _rankTxt[ weaponData.rank ] + "】";

        // 追陶x、会心、支援の数値
        Vector3     gageScale = _paraGage[0].localScale;
        gageScale.x = weaponData.attackMax * _gageSize;
        _paraGage[0].localScale = gageScale;
        _paraVal[0].text = weaponData.attackMax.ToString();

        gageScale = _paraGage[1].localScale;
        gageScale.x = weaponData.criticalMax * _gageSize;
        _paraGage[1].localScale = gageScale;
        _paraVal[1].text = weaponData.criticalMax.ToString();

        gageScale = _paraGage[2].localScale;
        gageScale.x = weaponData.guardMax * _gageSize;
        _paraGage[2].localScale = gageScale;
        _paraVal[2].text = weaponData.guardMax.ToString();

        // SPスキルを設定する
        skillParameter  skill = DataManager.skill.get( weaponData.skill );
        if (skill != null) {
            // Removes the two-character sequence backslash-n from the stored name; when no skill
            // is found, the label shows a fixed placeholder instead.
            string name = skill.name.Replace( "\\n", string.Empty );
            _spSkill.text = name;
        }
        else {
            _spSkill.text = "无";
        }

        // カードテクスチャをロード
        string assetDir = "Bundle/Card_OrgSize";
        // The card ID is zero-padded to five digits, so id 123 requests cha_2d_card_00123. The
        // card uses the entry's own id, while the stats and the created model use evol_dst.
        string assetName = string.Format("cha_2d_card_{0:D5}", weaponEvo. id);
        bundleManager.LoadRequest( typeof( Texture2D ), assetDir, assetName );
        _texName = assetName;

        // モデルを新規生成

        // 前の武器を削除
        if (_modelObj != null) {
            _modelObj.SetActive(false);
            DestroyImmediate(_modelObj);
            _modelObj = null;
        }

        // モデルと他のテクスチャをロード
        CharacterFactory.LoadWeapon(weaponData.id, false, false);

        // コルーチン開始
        StartCoroutine("WaitLoadResources");
    }

    /// <summary>
    /// Polls the bundle manager once per frame until no load requests remain, then assigns the
    /// loaded assets. The count starts at 1 so the loop runs at least once, and StopAllCoroutines
    /// in CancelCurrentLoad can end it before the assets are assigned.
    /// </summary>
    IEnumerator WaitLoadResources()
    {
        AssetBundleManager  bundleManager = AssetBundleManager.Get();

        int     loadRequestCnt = 1;

        while (loadRequestCnt > 0) {
            // ロード待ちの数を取得
            loadRequestCnt = bundleManager.GetLoadRequestNum();

            yield return null;
        }

        // リソースが読み込み終わった

        // テクスチャを割り当てる
        SetWeaponResources();

        yield return null;
    }

    void SetWeaponResources()
    {
        AssetBundleManager  bundleManager = AssetBundleManager.Get();

        // カードテクスチャ
        Texture2D   cardTex = bundleManager.GetObject( typeof( Texture2D ), _texName, null ) as Texture2D;
        _cardTex.mainTexture = cardTex;
        _cardTex.MarkAsChangedLite();

        // モデル
        SetWeaponModel();
    }

    void SetWeaponModel()
    {
        weaponEvolve    weaponEvo = _allWeaponEvo[_curIndex];

        // 2Dプレハブ生成
        int weaponID = weaponEvo.evol_dst;
		// Built from the current entry's evol_dst and parented under _nullModel, which is moved
		// below to frame it.
		_modelObj = CharacterFactory.CreateWeapon( weaponID );

        // プレハブのTransform取得
        Transform   t = _modelObj.transform;

        // 上で生成したNullObjに武器プレハブを乗っける
        t.parent = _nullModel;

        // 自身に設定されているレイヤーを取得する
        int     layer = LayerMask.NameToLayer( "Player" );
        SetLayerRecursively( _modelObj, layer );

        // モデルは回転しないので、アニメーションを停止しておく
        _modelObj.animation.enabled = false;

        // メッシュを取得(MeshFilterが取得できない場合は最初の子のMeshを取得する)
        Mesh    mesh = null;
        MeshFilter  meshFilter = _modelObj.GetComponent<MeshFilter>();
        if (meshFilter == null) {
            MeshFilter[]    meshFilters = _modelObj.GetComponentsInChildren<MeshFilter>( true );
            if (meshFilters != null && meshFilters.Length > 0) {
                mesh = meshFilters[0].mesh;
            }
        }
        else {
            mesh = meshFilter.mesh;
        }

        // 正しく取得できたかチェック
        if (mesh != null) {
            // アスペクト比に合わせるとZ方向に長すぎるのでHeightの長さ（Z）に合わせる
            Bounds      modelBounds = mesh.bounds;
            // The uniform scale is 1/size.z, so the model's Z extent becomes 1 and a depth of 2.5
            // gives 0.4. The parent offset uses this uncapped scale, so a center.z of 1.25 gives
            // 1.25 + 0.4 − 0.5 = 1.15.
            Vector3     scaleWH = Vector3.one;
            
			// Z方向のスケールを求める
			scaleWH *= ( 1 / modelBounds.size.z );
			
            Vector3     pos = Vector3.zero;
			pos.z = modelBounds.center.z + ( 0.4f - modelBounds.center.z * scaleWH.z );
			
			_nullModel.localPosition = pos;
			

            // Models shallower than about 0.77 would scale above 1.3, so the scale is capped at
            // 1.3 on all axes.
            if (scaleWH.x > 1.3f) {
                scaleWH.x = 1.3f;
                scaleWH.y = 1.3f;
                scaleWH.z = 1.3f;
            }

            // 2DのモデルのX方向に合うようなスケールを設定
            t.localScale = scaleWH;
			
			
			pos = Vector3.zero;
			pos.z = -modelBounds.center.z;
			t.localPosition = pos;
        }
        else {
            _modelObj.SetActive(false);
        }
    }
	
    /// <summary>
    /// Sets the layer on obj and on each direct child, recursing only into children that have
    /// children of their own, so the whole hierarchy ends up on the layer.
    /// </summary>
    void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;

        Transform   objTrans = obj.transform;
        Transform   child = null;

        int     childCnt = objTrans.GetChildCount();
        for (int i = 0; i < childCnt; ++i) {
            child = objTrans.GetChild( i );
            child.gameObject.layer = layer;
            if (child.GetChildCount() > 0) {
                SetLayerRecursively( child.gameObject, layer );
            }
        }
    }

    /// 矢印選択時にコール
    void SelectArrow(GameObject obj)
    {
        string  name = obj.name;
        // Button_L steps back and any other name steps forward. Both stop at the ends of the list
        // without wrapping, and when the index cannot move the method returns before any reload.
        if (name == "Button_L") {
            if (_curIndex <= 0) {
                return;
            }
            _curIndex--;
        }
        else {
            if (_curIndex >= _allWeaponEvo.Count - 1) {
                return;
            }
            _curIndex++;
        }

        _curWeaponID = _allWeaponEvo[ _curIndex ].evol_dst;
        _inputID.text = _curWeaponID.ToString();

        CancelCurrentLoad();
    }

    // 入力した値が変わった時にコールバック
    void SelectInput(string input)
    {
        int     newID = -1;

        // 入力した値がIDか、名前判定
        bool    isNum =  int.TryParse( input, out newID );

        // 数値ではない時
        if (!isNum) {
            // Input that is not a number is treated as a name fragment: the first entry whose name
            // contains it is chosen and its ID is written back to the field. If nothing matches,
            // the 0 from TryParse remains and the input is ignored below.
            int     listCnt = _allWeaponEvo.Count;
            for (int i = 0; i < listCnt; ++i) {
                if (_allWeaponEvo[i].name.Contains( input )) {
                    newID = _allWeaponEvo[i].evol_dst;
                    _inputID.text = newID.ToString();
                    break;
                }
            }           
        }

        // 新しいIDにないか、同じIDの時は無効
        if (newID <= 0 || newID == _curWeaponID) {
            return;
        }

        // 新しいIDが有効かどうか確認
        int     allListCnt = _allWeaponEvo.Count;
        // A number that is not any entry's evol_dst leaves the selection unchanged.
        for (int i = 0; i < allListCnt; ++i) {
            if (newID == _allWeaponEvo[i].evol_dst) {
                _curIndex = i;
                _curWeaponID = newID;

                CancelCurrentLoad();
                break;
            }
        }
    }

    // 現在のロードをキャンセル
    void CancelCurrentLoad()
    {
        // Stops WaitLoadResources so stale assets are never assigned, cancels the bundle requests
        // and shows the progress icon until Update finishes the switch.
        StopAllCoroutines();
        AssetBundleManager.Get().CancelRequestAll();
        _isCancelingLoad = true;
        SequenceManager.ShowProgressIcon( true );
    }

	// 戻る
	void SelectBack()
	{
		SequenceManager.ChangeSequence( "Option" );
	}


#region DEBUG_CHARACTER_CONTROLL
    /// フリックされた時にコールバック
    void CharaChecker_OnFingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos)
    {
        if (_cam2d == null || _modelObj == null) {
            return;
        }

        // The ray comes from the 2D camera at the finger position, and only a hit on a collider
        // named WeaponModel arms the spin.
        Ray ray = _cam2d.ScreenPointToRay(fingerPos);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit)) {
            if (hit.collider.name == "WeaponModel") {
                _rotateModel = true;
            }
        }
    }

    void CharaChecker_OnFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta)
    {
        if (_cam2d == null || _modelObj == null) {
            return;
        }

        // One move event per drag sets the spin. A delta of (30, 40) has magnitude 50, which gives
        // _rotAngle 0.5 and direction −1 because x is positive; the flag is then cleared, so later
        // moves in that drag are ignored.
        if (_rotateModel) {
            // モデル回転
            _rotAngle = delta.magnitude * 0.01f;
            if (delta.x > 0) {
                _rotDirection = -1;
            }
            else {
                _rotDirection = 1;
            }

            _rotateModel = false;
        }
    }
#endregion
}
