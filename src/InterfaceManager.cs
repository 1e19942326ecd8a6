/*
 * Drives the battle screen's interface: it holds the panels, the drag marker and the time counter,
 * and a static Get lets other code reach the instance that woke first. Touch, menu and
 * special-skill input are gated by flags that EnableInput sets and the tutorial setters can
 * override. A special-skill tap passes several guards before it starts the skill, spends mana, and
 * plays the cut-in, camera zoom, voice and ground colour change. Update advances the TIPS
 * slideshow, shrinks the time counter's pop effect, and runs a pause that was held back while a
 * cut-in played. ShowTips, HideTips and a polled IsHideTips bracket the pre-battle TIPS screen,
 * whose text GetTipsInfo picks by battle mode, event area, enemy set, town or area.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// バトルインターフェース管理
/// </summary>
public class InterfaceManager : MonoBehaviour
{
    /// <summary>
    /// ドラッグマーカー
    /// </summary>
    public DragMarker _dragMarker;

    /// <summary>
    /// バトル情報パネル
    /// </summary>
    public PanelBattleGUI _panelBattleGUI;
    /// <summary>
    /// キャラクター情報パネル
    /// </summary>
    public PanelCharaInfo _panelCharaInfo;
    /// <summary>
    /// マナゲージパネル
    /// </summary>
    public PanelManaGage _panelManaGage;
    /// <summary>
    /// スペシャルスキルCUT IN
    /// </summary>
    public PanelSpSkillCutIn _panelSpSkillCutIn;

    /// <summary>
    /// バトルTIPS
    /// </summary>
    public GameObject _panelTips;
    /// <summary>
    /// バトルTIPS位置
    /// </summary>
    public GameObject _panelTipsPos;
    /// <summary>
    /// スタートロゴ
    /// </summary>
    public GameObject _panelStartLogo;

    /// <summary>
    /// バトルTexture
    /// </summary>
    public UITexture _tipsTexture;
    /// <summary>
    /// バトルTexture表示リスト
    /// </summary>
    public Texture[] _tipsTexList;
    /// <summary>
    /// バトルTexture表示時間
    /// </summary>
    public float[] _tipsTimeList;

    /// <summary>
    /// 指示マーカー
    /// </summary>
    public Transform _transformIndicator;

    /// <summary>
    /// タイムカウンタオブジェクト
    /// </summary>
    public GameObject _timeCounterObj;
    /// <summary>
    /// タイムカウンタ数字
    /// </summary>
    public UILabel _timeCounterLabel;

    /// <summary>
    /// キャラクターテクスチャ管理
    /// </summary>
    CharaTexManager _charaTexMgr;

    /// <summary>
    /// 共通ウインドウ
    /// </summary>
    PanelCommonDialog _cmnDialog;

    /// <summary>
    /// インプットフラグ（タッチ）
    /// </summary>
    bool _inputEnableTouch;

    /// <summary>
    /// インプットフラグ（メニューボタン）
    /// </summary>
    bool _inputEnableMenu;

    /// <summary>
    /// インプットフラグ（スペシャルボタン）
    /// </summary>
    bool _inputEnableSPButton;

    /// <summary>
    /// インプットフラグ（チュートリアルタッチ）
    /// </summary>
    bool _tutorialTouchOff;

    /// <summary>
    /// インプットフラグ（チュートリアルスペシャルボタン）
    /// </summary>
    bool _tutorialSPButtonOff;

    /// <summary>
    /// ポーズフラグ
    /// </summary>
    bool _reqPause;

    /// <summary>
    /// Index of the TIPS texture now shown and the seconds it has been up; ShowTips resets both to
    /// zero and Update advances them.
    /// </summary>
    int _tipsTexId;
    float _tipsTexCnt;
    /// <summary>
    /// タイムカウンタのエフェクトカウンタ
    /// </summary>
    float _timeCounterEffCnt;
    /// <summary>
    /// Length of the time counter's pop effect, set to 0.3 in Start; _timeCounterEffCnt counts down
    /// from it to zero.
    /// </summary>
    float _timeCounterEffCntMax;
    /// <summary>
    /// Base x scale of the counter label, captured in Start; the pop effect multiplies it and
    /// applies it uniformly to all axes.
    /// </summary>
    float _timeCounterEffScale;
    Transform _timeCounterEffTransform;
    
    /// <summary>
    /// Round-robin cursor into PlayerManager's charaBehaviors, pointing at the next character
    /// OnClickChangeCharacter will try.
    /// </summary>
    int currentCharcterIdx = 0;

    void Awake()
    {
        // The first instance to wake becomes the one Get returns; later instances leave _mgr
        // unchanged, and Get returns null until some instance has woken.
        if(_mgr==null)
        {
            _mgr = this;
        }
        _charaTexMgr = GetComponent<CharaTexManager>();
        // The tips texture stays hidden until ShowTips turns it on.
        _tipsTexture.gameObject.SetActive(false);
    }

    /// <summary>
    /// インスタンス格納変数
    /// </summary>
    static InterfaceManager _mgr = null;
    /// <summary>
    /// インスタンス取得
    /// </summary>
    public static InterfaceManager Get()
    {
        return _mgr;
    }

    // Use this for initialization
    void Start ()
    {
        // インプットの無効化
        EnableInput(false,false, false);

        // タイムカウンタのオブジェクトを非表示
        _timeCounterObj.SetActive(false);

        // エフェクトカウンタの初期化
        _timeCounterEffCnt = 0.0f;
        // A pop therefore lasts 0.3 seconds from the moment SetTimeCounter triggers it.
        _timeCounterEffCntMax = 0.3f;

        // エフェクトの情報
        _timeCounterEffTransform = _timeCounterLabel.transform;
        // Only the x component is read, because the effect rescales the label uniformly from this
        // one value.
        _timeCounterEffScale = _timeCounterEffTransform.localScale.x;

        _reqPause=false;
    }

    void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update ()
    {
        // A pause requested during a special-skill cut-in is held in _reqPause and carried out
        // once, on the first frame after the cut-in has ended.
        if( _reqPause && _panelSpSkillCutIn.IsCutInEnd() )
        {
			_reqPause=false;
            _panelBattleGUI.OnPauseButton();
        }

        // TIPS画像のアニメーション
        if( _panelTips.activeInHierarchy )
        {
            _tipsTexCnt+=Time.deltaTime;
            // Each texture stays up for the time stored at the same index in _tipsTimeList, so
            // that array needs at least as many entries as _tipsTexList; after the last texture
            // the index wraps back to 0.
            if( _tipsTexCnt > _tipsTimeList[_tipsTexId] )
            {
                _tipsTexId++;
                _tipsTexId = ( _tipsTexId < _tipsTexList.Length ) ? _tipsTexId : 0;
                _tipsTexture.mainTexture = _tipsTexList[_tipsTexId];
                _tipsTexCnt=0.0f;
            }
        }
        // 1秒切ったら
        if( _timeCounterEffCnt > 0.0f )
        {
            // The scale runs from 3x the base down to 1x. For example, with 0.15 of 0.3 seconds
            // left the ratio is 0.5 and the scale is base × 2. The frame that reaches zero sets
            // exactly the base scale, and after that this block stops running.
            _timeCounterEffCnt=Mathf.Max(_timeCounterEffCnt-Time.deltaTime,0.0f);

            // 拡大して、ちょびっと待って、ちょびっと縮む
            // 割合を出す	
            float cnt = _timeCounterEffCnt / _timeCounterEffCntMax;

            // 大きさ
            float localScaleVal = _timeCounterEffScale * (1.0f + cnt*2.0f );

            // スケールを指定
            _timeCounterEffTransform.localScale=Vector3.one*localScaleVal;
        }
    }
    
    /// <summary>
    /// When the app is sent to the background, the battle is paused at once unless a cut-in is
    /// playing. In that case the pause is deferred to Update through _reqPause.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if( pause )
        {
            DebugUtils.Log("PanelBattleGUI.OnApplicationPause",eDebugLogLevel.Default); 
            if( _panelSpSkillCutIn.IsCutInEnd() )
            {
                _panelBattleGUI.OnPauseButton();
            }
            else
            {
                _reqPause=true;
            }
        }
    }

    // 以下、使用メソッド

    /// <summary>
    /// バトルGUIのパネル取得
    /// </summary>
    public PanelBattleGUI GetBattleGUI()
    {
        return _panelBattleGUI;
    }

    /// <summary>
    /// キャラデータのパネル取得
    /// </summary>
    public PanelCharaInfo GetCharaInfo()
    {
        return _panelCharaInfo;
    }

    /// <summary>
    /// マナゲージパネルの取得
    /// </summary>
    public PanelManaGage GetManaGagePanel()
    {
        return _panelManaGage;
    }

    public Transform GetParentIndicator()
    {
        return _transformIndicator;
    }

    /// <summary>
    /// キャラテクスチャマネージャを取得
    /// </summary>
    public CharaTexManager GetCharaTexManager()
    {
        return _charaTexMgr;
    }

    /// <summary>
    /// ゲージの作成
    /// </summary>
    public static StatusGage CreateStatusGage()
    {
        // Loads the prefab from Resources on every call and returns the StatusGage component of a
        // new, unparented instance; the caller places it.
        GameObject obj = Instantiate(Resources.Load("2D/Prefab/Battle/StatusGage")) as GameObject;

        StatusGage iconDrawer = obj.GetComponent<StatusGage>();

        return iconDrawer;
    }

    /// <summary>
    /// インプット状態変更
    /// </summary>
    public void EnableInput(bool enableTouch, bool enableMenu, bool enableSPButton)
    {
        _inputEnableTouch=enableTouch;
        _inputEnableMenu=enableMenu;
        _inputEnableSPButton = enableSPButton;

        // Any drag in progress is dropped whenever the input state changes.
        _dragMarker.ResetDrag();
        // A tutorial lock set by SetTutorialTouch(false) overrides enableTouch for both the drag
        // marker and the range button.
        _dragMarker.enabled = (!_tutorialTouchOff)&&(enableTouch);
        
        _panelBattleGUI._pauseButton.enabled=enableMenu;
        _panelBattleGUI._fastButton.enabled=enableMenu;
        _panelBattleGUI._autoButton.enabled = enableMenu;
        _panelBattleGUI._rangeButton.isEnabled = (!_tutorialTouchOff)&&(enableTouch);

        // This method only ever switches the skill button off, never on; passing true leaves its
        // current state as it is.
        if( !(_inputEnableSPButton) || _tutorialSPButtonOff )
        {
            _panelBattleGUI._skillButton.isEnabled=false;
        }
    }

    /// <summary>
    /// チュートリアル中のタッチ許可
    /// </summary>
    public void SetTutorialTouch(bool enable)
    {
        // Unlike EnableInput, this sets the drag marker and range button straight from enable,
        // whatever _inputEnableTouch holds.
        _tutorialTouchOff=!enable;
        _dragMarker.enabled = enable;
        _panelBattleGUI._rangeButton.isEnabled = enable;
    }

    /// <summary>
    /// チュートリアル中のスペシャルボタン許可
    /// </summary>
    public void SetTutorialSPButton(bool enable)
    {
        _tutorialSPButtonOff=!enable;
        // This also overwrites the flag EnableInput set, so enabling here reopens the special
        // button for IsEnableInputSPButton.
        _inputEnableSPButton=enable;
        if( !enable )
        {
            _panelBattleGUI._skillButton.isEnabled=false;
        }
    }

    /// <summary>
    /// チュートリアル中のメニューボタン許可
    /// </summary>
    public void SetTutorialMenuButton(bool enable)
    {
        // Only pause and fast are switched; the auto button and _inputEnableMenu are left as they
        // are.
        _panelBattleGUI._pauseButton.enabled=enable;
        _panelBattleGUI._fastButton.enabled=enable;
    }

    public bool IsEnableInputTouch()
    {
        return _inputEnableTouch;
    }

    public bool IsEnableInputMenu()
    {
        return _inputEnableMenu;
    }

    public bool IsEnableInputSPButton()
    {
        // True only when input allows the special button and the tutorial has not locked it.
        return (_inputEnableSPButton)&&(!_tutorialSPButtonOff);
    }

    /// <summary>
    /// スペシャルスキルが縮んだ
    /// </summary>
    public void OnPressSpSkill()
    {
		if(_panelBattleGUI!=null)
		{
			UIButton button = _panelBattleGUI._rangeButton;
            BoxCollider collider = button.gameObject.GetComponent<BoxCollider>();
            // A range button whose collider is disabled counts as locked, so no skill range is
            // drawn. Without a battle GUI or a collider the range is always shown.
            if( (collider!=null) && (!collider.enabled) )
            {
                return;
            }
        }
		_dragMarker.DispSkillRange();
    }

    /// <summary>
    /// スペシャルスキルが戻った
    /// </summary>
    public void OnClickSpSkill()
    {
		if(_panelBattleGUI!=null)
		{
			UIButton button = _panelBattleGUI._skillButton;
            BoxCollider collider = button.gameObject.GetComponent<BoxCollider>();
            if( (collider!=null) && (!collider.enabled) )
            {
                return;
            }
        }
	    // 現在選択中のキャラのIDを取得
        CharaBehavior chara = _panelCharaInfo.GetCurrentChara();
        int geniusId = _panelCharaInfo.GetCurrentSpSkillID();

        // The skill fires only with a selected character, a valid skill id (0 or more), the battle
        // sequence in Battle, and a character that is neither dead nor already in Skill state and
        // has no pending _skillRequest.
        if( (chara==null)||(geniusId<0) )
        {
            return;
        }

		// ver1.0.1からオート時はスペシャルスキル使わせない
		if(BattleManager.Get().GetBattleSequence()!=BattleManager.eBattleSeq.Battle)
		{
			return;
		}

        // 死んでいないか
        if( (chara.GetState()!=eCharaState.Dead) && (chara.GetState()!=eCharaState.Skill)
            && (chara._skillRequest==false) )
        {
            // ゲームに反映
            PlayerManager.Get().ExecSkill( chara );
            // MP減算
            _panelManaGage.ExecSpSkill();

            // CUT IN演出
            _panelSpSkillCutIn.SetCutIn( chara._param, PlayerManager.Get().GetSkillChainNum() );

            // カメラの拡大2倍にして戻る
			// ver1.2.3からズーム時の移動値を微調整
            CameraManager.Get().SetZoom( chara._transform.position+new Vector3(-1.5f,0.0f,0.7f),2.0f );

            // 必殺ボイスは一律
            SoundManager.GetSePlayer().PlaySE("SE_HISSATSU");

            // 遺跡ボイス
            string seName=string.Format( "VOICE_{0:D5}_2",chara._param.cid );
            // The voice name is built from the character's cid padded to five digits; for example,
            // cid 42 gives "VOICE_00042_2".
            SoundManager.GetSePlayer().PlayVoice(seName,Vector3.zero,1.0f);
            
            // カラー変更
            Color startColor = new Color(0.1f,0.1f,0.1f,1.0f);
            Color endColor = new Color(0.4f,0.4f,0.4f,1.0f);
			// Darkens the ground from a 0.1 to a 0.4 grey, passing 2.0 and the character to
			// SetColorMode so the skill user stands out.
			GroundManager.Get().SetColorMode( GroundManager.eBgColorMode.SkillExec,
											startColor, endColor, 2.0f, chara  );
        }
    }
    
    /// <summary>
    /// 操作キャラクターの切り替え
    /// </summary>
    public void OnClickChangeCharacter()
    {
		if(_panelBattleGUI!=null)
		{
            List<CharaBehavior> charaBehaviors = PlayerManager.Get().charaBehaviors;

            // 次の行動可能なキャラクターをドラッグマーカーにセット
            for (int i = 0; i < charaBehaviors.Count; i++)
            {
                // Scans at most Count entries from the cursor, wrapping at the end. The first
                // active character is selected and the cursor moves one past it. For example, with
                // three characters, cursor 0 and only index 1 active, index 1 is chosen and the
                // cursor becomes 2. If none is active, the cursor ends where it started.
                if(charaBehaviors[currentCharcterIdx]._isActive == true)
                {
                    _dragMarker.SelectCharacter(charaBehaviors[currentCharcterIdx]);
                    currentCharcterIdx++;
                    if(currentCharcterIdx==charaBehaviors.Count)
                    {
                        currentCharcterIdx = 0;
                    }
                    break;
                }
                currentCharcterIdx++;
                if(currentCharcterIdx==charaBehaviors.Count)
                {
                    currentCharcterIdx = 0;
                }
            }
		}
    }



    /// <summary>
    /// タイムカウンタを設定
    /// </summary>
    public void SetTimeCounter( float time, float pretime )
    {
        if( !_timeCounterObj.activeInHierarchy )
        {
            _timeCounterObj.SetActive(true);
        }
        // Shows two decimals, and clamps zero or negative time to "0.00".
        _timeCounterLabel.text = time>0.0f ? string.Format("{0:f2}",time) : "0.00";
        // The pop and red colour fire only when the whole-second value drops below 10. For
        // example, pretime 10.02 and time 9.98 give 10 > 9, which triggers it. The label turns
        // white again once the whole seconds are 10 or more.
        if( (int)pretime > (int)time )
        {
            if( (int)time < 10 )
            {
                _timeCounterEffCnt = _timeCounterEffCntMax;
                _timeCounterLabel.color = Color.red;
            }
        }
        if( (int)time >= 10 )
        {
            _timeCounterLabel.color = Color.white;
        }
    }

    /// <summary>
    /// チュートリアルを表示
    /// </summary>
    public void ShowTips()
    {
        // Restarts the slideshow from the first texture each time, so the time counting in Update
        // starts fresh.
        _panelTips.SetActive(true);
        _panelStartLogo.SetActive(false);  // バトル開始ロゴは非表示
        _tipsTexture.gameObject.SetActive(true);
        _tipsTexture.mainTexture = _tipsTexList[0];
        _tipsTexId=0;
        _tipsTexCnt=0.0f;

        // A common dialog is instantiated under _panelTipsPos with the chosen tip's text and a
        // callback that does nothing. Its fade background and tweener are turned off so it appears
        // in place at once.
        GameObject newObj = NGUITools.AddChild( _panelTipsPos,Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject );
        _cmnDialog = newObj.GetComponent<PanelCommonDialog>();
        sTipsInfo info = GetTipsInfo();
		_cmnDialog.SetCommonDialog( (bool result) => { }, PanelCommonDialog.TitleType.Texture,"com_gui_Caption_Tips", info.text, false, false );
        _cmnDialog.EnableFadeBG(false);
        _cmnDialog.EnableTweener(false);
    }

    /// <summary>
    /// チュートリアルを非表示
    /// </summary>
    public void HideTips()
    {
        // The panel's own animation plays out the hide, while the start logo and its sound appear
        // at the same moment. The dialog gets its tweener back for the dismissal.
        _panelTips.animation.Play();
        _panelStartLogo.SetActive(true);
        SoundManager.GetSePlayer().PlaySE("SE_BATTLE_START"); // バトル開始ロゴの表示
        if( _cmnDialog!=null )
        {
            _cmnDialog.Dismiss(true);
            _cmnDialog.EnableTweener(true);
        }
    }

    /// <summary>
    /// チュートリアルが非表示になったか
    /// </summary>
    public bool IsHideTips()
    {
        bool ret=true;
        // This must be polled: it returns false while the hide animation plays, and on the first
        // call after it stops it deactivates the panel and returns true.
        if( !_panelTips.animation.isPlaying )
        {
            _panelTips.SetActive(false);
        }
        else
        {
            ret=false;
        }
        return ret;
    }

    public sTipsInfo GetTipsInfo()
    {
        List<sTipsInfo> tips = new List<sTipsInfo>();

        // flag stays true only while no earlier rule has claimed the selection, so the rules below
        // act as fallbacks in order: enemy set, then town, then area.
        bool flag=true;
        if( DataManager.battle.getBattleMode()==BattleMode.RaidBoss )
        {
            flag=false;
            foreach( var info in TipsText._data )
            {
                if( info.raid )
                {
                    tips.Add(info);
                }
            }
        }
        // Raid mode and a cover event area both add their tips independently, so a raid battle in
        // a cover area draws from both sets.
        if( SeqMap.isCoverEventArea )
        {
			flag=false;
            foreach( var info in TipsText._data )
            {
                if( info.cover )
                {
                    tips.Add(info);
                }
            }
        }

        // A tip that lists the current battle id several times in eneset is added once per match,
        // which raises its chance in the random pick.
        if( flag )
        {
            foreach( var info in TipsText._data )
            {
                foreach( int id in info.eneset )
                {
                    if( id == DataManager.battle.id )
                    {
                        flag=false;
                        tips.Add(info);
                    }
                }
            }
        }

        if( flag )
        {
            foreach( var info in TipsText._data )
            {
                foreach( int id in info.town )
                {
                    if( id == SeqMap._currentTownID )
                    {
                        flag=false;
                        tips.Add(info);
                    }
                }
            }
        }

        if( flag )
        {
            foreach( var info in TipsText._data )
            {
                foreach( int id in info.area )
                {
                    if( id == SeqMap._currentAreaID )
                    {
                        flag=false;
                        tips.Add(info);
                    }
                }
            }
        }

        // If no rule produced a tip, one is picked uniformly from all tip data.
        if( tips.Count <= 0 )
        {
            int idx = UnityEngine.Random.Range(0,TipsText._data.Length);
            return TipsText._data[idx];
        }

        // The pick is uniform over list entries, so tips added more than once are weighted by how
        // often they appear.
        int id2 = UnityEngine.Random.Range(0,tips.Count);
        return tips[id2];
    }
}
