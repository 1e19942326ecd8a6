/*
 * Runs enemy waves as a state machine stepped in FixedUpdate. StartGenerate resets every wave
 * entry and enters Battle with the wave index at -1, so the first time no enemies remain, Battle
 * advances to wave 0. WaveBonus then waits for the bonus panel, or two seconds when skipped.
 * Generate spawns the wave's entries one at a time as their wait times pass, then returns to
 * Battle, or to Empty after the last wave. The same update runs a berserk timer and the three lane
 * warning signs. Start caches BattleManager, which FixedUpdate and most methods use.
 */
using UnityEngine;
using System.Collections.Generic;
//********************************************************
/**
 * @file	EnemyManager.cs.
 * @brief	エネミー管理クラス.
 * @date	2012/11/17
 */
//********************************************************
#region EnemyManagerクラス.
/**
 * @brief	エネミー管理クラス.
 */
public class EnemyManager : MonoBehaviour {
	#region データ.
	/** 警告表示オブジェクト. */
	public GameObject[]	_warningObj;
	
	private const string _defaultEnemyTbl = "Assets/Resources/Data/EnemyTableDefault.json";
	
	/// <summary>
	/// Standby leaves the wave logic idle; Empty only accumulates loss time while enemies remain.
	/// </summary>
	enum eMode
	{
		Standby,
		Generate,
		Battle,
		WaveBonus,
		Empty,
	}
	eMode		_mode;
	
	/** 最終エネミー出現時刻. */
	float	_lastEmitTime;	
	/// <summary>
	/// Counts down in FixedUpdate; any value of zero or below means no berserk is pending.
	/// </summary>
	float	_berserkTime;
	/** 出現エネミーの通し番号. */
	int	_idxEnemy;
	/** ボスモードフラグ. */
	bool	_onBossMode = false;
	
	/** 警告表示の時間. */
	private float[]	_warningTime = new float[3];
	/** 警告表示のフラグ. */
	private bool[]	_warningFlag = new bool[3];
	
	private int		_nNowWave = -1;
	/// <summary>
	/// Index of the next entry to spawn within the current wave.
	/// </summary>
	private int		_nNowEnemy;
	private int		_raidHP = 0;
	
	private float	_lossTime = 0f;

	private bool	_skipWaveBonus = false;
	private bool	_pauseWaveBonus = false;
	#endregion

	#region パブリックメソッド.
    public int GetCurrentWave()
    {
        return _nNowWave;
    }

	/**
	 * シングルトン取得.
	 */
	public static EnemyManager Get()
	{
		return _mgr;
	}
	
	/**
	 * Awake.
	 */
	void Awake()
	{
		// ゲームマネージャの生成.
		if( _mgr == null )
		{
			_mgr = this;
		}
		_mode = eMode.Standby;
		_idxEnemy = 0;
		_nNowWave = -1;
		_nNowEnemy = 0;
		_onBossMode = false;
		_raidHP = 0;
		_lossTime = 0f;
		_skipWaveBonus = false;
		_pauseWaveBonus = false;
	}

	/**
	 * Start.
	 */
	void Start()
	{
		_nNowWave = -1;
		
		// BattleManagerキャッシュ.
		_battleManager = BattleManager.Get();
	}
	

	/**
	 * アセットバンドルの読み込み申請.
	 */
	public void RequestAssetBundle()
	{
		// idから出現エネミーリストを取得.
		EnesetList[] enelist = BattleDataManager.GetEnemyList();
		
		// エネミーキャラクタのロード.
		foreach( EnesetList wave in enelist )
		{
			foreach( EnemyInfo info in wave.enemy )
			{
				CharacterFactory.LoadCharacter( info.eneid, -1, false, eCharaType.ENEMY, false );
			}
		}
		
		// ボスモードにするか判定.
		if( enelist.Length > 0 && enelist[ 0 ].boss ) _onBossMode = true;
	}

	/**
	 * 固定update.
	 */
	void FixedUpdate()
	{
		switch( _mode )
		{
		// エネミー出現中.
		case eMode.Generate:

			// エネミー出現処理.
			if( GenerateEnemy() )
			{
				 // With three waves, waves 0 and 1 return to Battle and wave 2 goes to Empty.
				 if( _nNowWave < BattleDataManager.GetEnemyList().Length - 1 )
				{
                    _mode = eMode.Battle;
				}
				else
				{
					// 最終波時は全滅待ち.
					_mode = eMode.Empty;
				}
				// Once a wave is fully spawned, any enemies still present turn berserk 30 seconds
				// later.
				_berserkTime = 30f;
			}
			break;
		case eMode.Battle:
			// バトル中.
			if( _battleManager.GetMemberCount( eCharaType.ENEMY, false, false, false, false ) <= 0 && !_pauseWaveBonus )
			{
				// その波は全滅した.====================

				// gc.alloc を減らすために、タイミング的に問題がなさそうなこのタイミングで強制的に参照の切れたアセットを開放しておく.
				Resources.UnloadUnusedAssets();

				// Interfaceの入力をオフ.
				_mode = eMode.WaveBonus;

                // Starting from -1, the first clear moves to wave 0, which is why StartGenerate
                // begins in Battle rather than Generate.
                ++_nNowWave;
				_nNowEnemy = 0;
				EnesetList[] enelist = BattleDataManager.GetEnemyList();

				InterfaceManager im = InterfaceManager.Get();
				PanelBattleGUI gui = im.GetBattleGUI();
				if( enelist[ _nNowWave ].boss )
				{
					_onBossMode = true;
					gui.SetBossWarning();
					gui.SetPilicaHelp( true );
				}
				else _onBossMode = false;
				// Sets the reference time for the two-second timeout used when the bonus panel is
				// skipped.
				_lastEmitTime = _battleManager.GetBattleTime();
				gui.SetWaveNum( _nNowWave + 1, enelist.Length );

				im.EnableInput( false, true, false );

				// 背景カラーワイプ.
				GroundManager gm = GroundManager.Get();
				gm.SetColorMode( GroundManager.eBgColorMode.Normal, new Color( 0.3f, 0.3f, 0.3f, 1f ), new Color( 0.4f, 0.4f, 0.4f, 1f ), 0.0f, null );

				// When skipping, _waveBonus stays null, and the WaveBonus case relies on the
				// timeout instead of the panel.
				if( !_skipWaveBonus )
				{
					GameObject wob = NGUITools.AddChild( gui._parentResult, Resources.Load( "2D/Prefab/Battle/Panel_WaveBonus" ) as GameObject );
					_waveBonus = wob.GetComponent<PanelWaveBonus>();
				}
				
				// パネル生成.
				GameObject wi = NGUITools.AddChild( gui._parentResult, Resources.Load( "2D/Prefab/Battle/Panel_WaveInfo" ) as GameObject );
				wi.transform.localPosition = new Vector3( 0f, 200f, 0f );
				_waveInfo = wi.GetComponent<PanelWaveInfo>();
				_waveInfo.Initialize( _nNowWave + 1, enelist.Length );
			}
			break;

		case eMode.WaveBonus:
			// 波間ボーナス.
			if( ( _skipWaveBonus && _battleManager.GetBattleTime() > _lastEmitTime + 2f ) ||
				( !_skipWaveBonus && _waveBonus.IsFinish() ) )
			{
				// The null check is needed because the skip path never created a panel.
				if( _waveBonus != null )
				{
					_waveBonus.GenerateBonus();
					Destroy( _waveBonus.gameObject );
					_waveBonus = null;
				}
				if( _waveInfo != null )
				{
					_waveInfo.Dismiss();
					_waveInfo = null;
				}

				// Interfaceの入力をオン.
				InterfaceManager.Get().EnableInput( true, true, true );

				// 背景色を元に戻す.
				GroundManager.Get().ResetBGColor();

				// gc.alloc を減らすために、タイミング的に問題がなさそうなこのタイミングで強制的に参照の切れたアセットを開放しておく.
				Resources.UnloadUnusedAssets();

				// プレイヤーのHPリセット.
				if( _nNowWave > 0 )
					PlayerManager.Get().ExecWaveBonus();

				// The first entry's wait is measured from this moment.
				_lastEmitTime = _battleManager.GetBattleTime();
				_mode = eMode.Generate;
				_berserkTime = 0f;
			}
			break;

		case eMode.Empty:
			
			// 全滅判定.
			if( _battleManager.GetMemberCount( eCharaType.ENEMY, true, false, true, false ) > 0 )
			{
				_lossTime += BattleManager.GetDeltaTime();
			}
			break;
		}
		
		// バーサーク.
		if( _berserkTime > 0f )
		{
			// Decrements and tests in one step; the berserk fires once, then the timer is zeroed.
			if( ( _berserkTime -= BattleManager.GetDeltaTime() ) <= 0f )
			{
				List<CharaBehavior> _memberList = _battleManager.GetMemberList( eCharaType.ENEMY, true, false, true, false );
				_memberList.ForEach( enemy=>{
					enemy.SetBerserk( true );
				});
				_berserkTime = 0f;
			}
		}		

		// 警告表示.
		for( int i = 0;i < 3; i++ )
		{
			if( _warningTime[ i ] > 0f && _warningTime[ i ] <= _battleManager.GetBattleTime() )
			{
				if( _warningFlag[ i ] )
				{
					// 警告表示最終形態で止める.
					_warningObj[ i ].animation[ "enemy_sign" ].time = 0.5f;
					_warningObj[ i ].animation.Sample();
					_warningObj[ i ].animation.Stop();
				}
				else
				{
					// 使用終わったので警告非表示.
					_warningObj[ i ].SetActive( false );
				}
				// Marks the slot idle so it is not processed again until a new warning sets it.
				_warningTime[ i ] = -1f;
			}
		}
	}

	/**
	 * エネミー追加.
	 * @date 2013/11/20
	 */
	public void AddEnemy( EnemyInfo info )
	{
		// エネミーを生成する.
		BattleParam param = new BattleParam();
		param.CreateEnemy( info );
		GameObject cbObj = CharacterFactory.CreateCharacterByParam( eCharaType.ENEMY, param, "Enemy #" + _idxEnemy, -1, info.pz );
		CharaBehavior cb = cbObj.GetComponent<CharaBehavior>();
		cb._index = _idxEnemy;
		cb.RequestMoveTarget( GroundManager.GetPos( info.px, info.pz ) );
		cb._enemyInfo = info;
		_battleManager.addCharaBehavior( cb, true );
		// Recording the index lets a later Generate pass, such as after ContinueEnemy, move this
		// same enemy back in instead of creating another.
		info.generateIdx = _idxEnemy;
		_idxEnemy++;
	}

	private bool GenerateEnemy()
	{
		bool retFlag = false;
		
		// idから出現エネミーリストを取得.
		EnesetList[] enelist = BattleDataManager.GetEnemyList();
		
		{
			// Assumes _nNowWave is a valid wave index here.
			EnesetList wave = enelist[ _nNowWave ];
			int nEnemyNum = wave.enemy.Length;

			// The caller decides the next mode when this returns true.
			if( _nNowEnemy >= nEnemyNum )
			{
				// 該当enemyIDのエネミーを使い終わったので、
				// 次のwaveへ移行.
				retFlag = true;
			}
			else
			{
				// 警告表示処理.
				// 次の出現時間計算.
				float fNextTime = 0f;
				
				// Looks ahead from the next entry, adding waits cumulatively. With _lastEmitTime
				// 10 and waits 3 then 2, the entries are predicted at 13 and 15, so their warnings
				// start after 11 and 13 and expire at 15 and 17.
				for( int idx = _nNowEnemy ; idx < nEnemyNum ; idx++ )
				{
					// 次の出現時間を積算.
					EnemyInfo wk_info = wave.enemy[ idx ];
					// Negative waits count as zero.
					fNextTime += Mathf.Max( wk_info.wait, 0 );
					
					// 警告未表示の場合は警告を表示する.
					if( !wk_info.warningInfo )
					{
						// 新規出現か、存在しているキャラクタの再出現なら警告を表示する.
						if( wk_info.generateIdx < 0 ||
							_battleManager.FindEnemy( wk_info.generateIdx ) != null )
						{
							// Fires two seconds before the predicted spawn time.
							if( _battleManager.GetBattleTime() > _lastEmitTime + fNextTime - 2.0f )
							{
								// 警告表示デバイスに設定.
								_warningObj[ wk_info.pz ].SetActive( true );
								_warningObj[ wk_info.pz ].animation.Play();
								
								// 2秒後に非表示.
								_warningTime[ wk_info.pz ] = _lastEmitTime + fNextTime + 2.0f;
								_warningFlag[ wk_info.pz ] = false;
								wk_info.warningInfo = true;
							}
							else
							{
								// 最終形態で止める.
								_warningFlag[ wk_info.pz ] = true;
							}
						}
						else
						{
							// 対象のキャラクターが存在しないので警告を発しない.
							wk_info.warningInfo = true;
						}
					}
				}
				
				// エネミー.出現待ちを消化してきたか.
				EnemyInfo info = wave.enemy[ _nNowEnemy ];
				// Only the current entry is checked, so at most one enemy emerges per fixed
				// update. Its wait counts from the previous emission.
				if( _battleManager.GetBattleTime() > _lastEmitTime+info.wait )
				{
					
					// id順に出現させる.
					if( info.generateIdx >= 0 )
					{
						// 既存の敵キャラクタを移動させる指示.
						CharaBehavior cb = _battleManager.FindEnemy( info.generateIdx );
						// If the enemy is gone, the entry is still consumed below but
						// _lastEmitTime is not reset, so the next wait counts from the earlier
						// emission.
						if( cb )
						{
							// 画面に出現させる.
							cb.SetActive( true );

							// 出現ポイントに移動させる.
							Vector3 vPos = GroundManager.GetPos( -1, info.pz );
							cb._transform.position = vPos;
							cb.RequestMoveTarget( GroundManager.GetPos( info.px, info.pz ) );
							
							// バーサーカー状態を解く.
							cb.SetBerserk( false );
							_lastEmitTime = _battleManager.GetBattleTime();
						}
					}
					else
					{
						AddEnemy( info );
						_lastEmitTime = _battleManager.GetBattleTime();
					}
					_nNowEnemy++;
				}
			}
		}
		
		return retFlag;
	}


	/**
	 * エネミーのエントリー作成開始.
	 */
	public void StartGenerate()
	{
		// No enemies exist yet, so the first FixedUpdate passes straight into the wave-advance
		// branch.
		_mode = eMode.Battle;
        _nNowWave = -1;

		//  idから出現エネミーリストを取得.
		EnesetList[] enelist = BattleDataManager.GetEnemyList();
		foreach( EnesetList wave in enelist )
		{
			foreach( EnemyInfo info in wave.enemy )
			{
				// 現在生成しているキャラは無し.
				info.generateIdx = -1;
				
				// 警告表示をリセット.
				info.warningInfo = false;
				
				//レイド戦の時、現在HPを取得する.
				if (info.hpMax > 0) {
					// If several entries carry hpMax, the last one visited sets _raidHP.
					_raidHP = info.hpCrnt;
					DataManager.battle.raidDamage = 0;
				}

				//タイミング指定が不正
				if (info.wait < 0) {
					// Only logged; a negative wait makes the spawn comparison pass at once.
					DebugUtils.LogError( "Eneset Error!! enesetID:" + DataManager.battle.id );	
				}
			}
		}
	}
	
	/**
	 * エネミーのエントリー作成終了.
	 */
    public void EndGenerate()
    {
        // In Empty, FixedUpdate only adds loss time while enemies remain.
        _mode = eMode.Empty;

        EnemyWarningDelete();
    }

    public void EnemyWarningDelete()
    {
        for (int i = 0; i < 3; i++)
        {
            _warningObj[i].SetActive(false);
            _warningTime[i] = -1f;
        }
    }

	public void ContinueEnemy()
	{
		// Replays the current wave from its first entry. Existing enemies are parked hidden at
		// their lane's entry point with reset status. Because their entries keep generateIdx,
		// Generate moves them back in rather than creating new ones.
		List<CharaBehavior> _memberList = _battleManager.GetMemberList( eCharaType.ENEMY, false, false, true, false );
		_memberList.ForEach( cb => {
			// A summoned enemy has no wave entry to bring it back, so it leaves the battle.
			if( cb._enemyInfo == null ) {
				_battleManager.deleteCharaBehavior( cb );
				return;
			}
			cb._transform.position = GroundManager.GetPos( -1, cb._enemyInfo.pz );
			cb.SetActive( false );
			cb._charaStatus.ResetStatus();
		});

		_nNowEnemy = 0;
		_mode = eMode.Generate;
		_lastEmitTime = _battleManager.GetBattleTime();
		
		// 各エネミーの警告タイミングを初期化.
		EnesetList[] enelist = BattleDataManager.GetEnemyList();
		foreach( EnesetList wave in enelist )
		{
			foreach( EnemyInfo info in wave.enemy )
			{
				info.warningInfo = false;
			}
		}

		if( IsBossMode() )
			InterfaceManager.Get().GetBattleGUI().SetPilicaHelp( false );
	}
	
	/**
	 * 全エネミー消失判定.
	 * @date 2013/11/30
	 */
	public bool IsEnemyEmpty()
	{
		return ( _mode == eMode.Empty );
	}
	
	/**
	 * ボスモード判定.
	 * @date 2013/12/01
	 */
	public bool IsBossMode()
	{
		return _onBossMode;
	}
	
	/**
	 * 波間ボーナス中判定.
	 */
	public bool IsWaveBonus()
	{
		return ( _mode == eMode.WaveBonus );
	}
	
	public bool IsGenerate()
	{
		return ( _mode == eMode.Generate );
	}

	/**
	 * ボス出現を含むかどうか.
	 */
	public bool IsAppearBoss()
	{
		EnesetList[] enelist = BattleDataManager.GetEnemyList();
		foreach( EnesetList wave in enelist )
		{
			if( wave.boss ) return true;
		}
		return false;
	}

	/// <summary>
	/// Post-increment returns the current index and reserves it, sharing the counter with AddEnemy
	/// and GenerateSummonEnemy.
	/// </summary>
	public int GetEnemyIndex()
	{
		return _idxEnemy++;
	}
	
	// 外からエネミー生成.
	public CharaBehavior GenerateSummonEnemy( int cid )
	{
		// エネミーを生成する.
		BattleParam param = new BattleParam();
		param.CreateByID( cid );
		GameObject cbObj = CharacterFactory.CreateCharacterByParam( eCharaType.ENEMY, param, "Summon", -1, 1 );
		CharaBehavior cb = cbObj.GetComponent<CharaBehavior>();
		// _enemyInfo stays unset for a summon, which is what ContinueEnemy checks.
		cb._index = _idxEnemy;
		
		// 出現ポイントの調整.
		cb.RequestMoveTarget( GroundManager.GetPos( 0, 1 ) );
		
		_idxEnemy++;
		_battleManager.addCharaBehavior( cb, true );
		
		return cb;
	}

	/**
	 * 退避開始.
	 */
	public void ExecRunAway()
	{
		List<CharaBehavior> _memberList = _battleManager.GetMemberList( eCharaType.ENEMY, true, false, true, false );
		_memberList.ForEach( chr => {
			chr.SetVisible( true );
			chr._statusGage.SetActive( false );
			chr.SetExBehaviorMode( eBehaviorMode.exRunAway );
		});
	}
	
	/**
	 * 待機処理.
	 */
	public void ExecEnemyWait( bool enable, float xLimit )
	{
		List<CharaBehavior> _memberList = _battleManager.GetMemberList( eCharaType.ENEMY, true, false, true, false );
		_memberList.ForEach( chr => {
			chr._isWaitReq = enable;
			chr._waitXLimit = xLimit;
		});
		// Enabling parks the manager in Standby; disabling resumes wave logic in Generate.
		_mode = ( enable ? eMode.Standby : eMode.Generate );
	}
	
	/**
	 * 応援用 ダメージ設定.
	 */
	public void SetRaidHp( int hp )
	{
		// 受けたダメージを計算.
		int nowHp = _raidHP - hp;
		
		//レイド戦の時与えたダメージを記録だけする...
		DataManager.battle.raidDamage = nowHp;
	}

	public float GetLossTimeAverage()
	{
		// Averages over _nNowWave; 6 seconds with _nNowWave 3 gives 2. At wave 0 or below the raw
		// total is returned.
		if( _nNowWave > 0 )
			return _lossTime / (float)_nNowWave;
		return _lossTime;
	}
	
	/**
	 * 波間ボーナス直接スキップ指定.
	 */
	public void SetSkipWaveBonus( bool flag )
	{
		_skipWaveBonus = flag;
	}
	
	/**
	 * 波間ボーナス一時停止指定.
	 */
	public void SetPauseWaveBonus( bool flag )
	{
		_pauseWaveBonus = flag;
	}
	#endregion

	#region プライベートメンバ.
	/**
	 * シングルトン.
	 */
	private static EnemyManager	_mgr = null;
	
	private PanelWaveBonus _waveBonus;
	private PanelWaveInfo _waveInfo;
	private BattleManager _battleManager;
	#endregion
}
#endregion
