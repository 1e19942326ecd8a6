/*
 * Shared battle logic for a player or enemy character: movement, behavior selection, animation
 * state, damage, healing and jumping. Awake resets the request flags and creates the HP gauge.
 * Initialize must run next, after placement, because it fetches the managers, the status object
 * and the behavior list that FixedUpdate and Update use. Each FixedUpdate either pauses, runs an
 * exclusive special behavior, or refreshes the in-range enemy list, switches to the
 * highest-priority behavior whose entry check passes and executes it. Attack applies the
 * attacker's modifiers and hands the damage to the target's Attacked, which decides immunity,
 * guard and counter, changes HP and calls EffectDamage for effects and sound.
 */
#define DISP_DEBUG_LOG
using UnityEngine;
using System.Collections.Generic;
using chUtils;


// ***************************************************************************
// プレイヤー・敵共通で扱うキャラの基本処理
// ***************************************************************************
public class CharaBehavior : MonoBehaviour {
	/// <summary>
	/// Jump progress. _fJumpRate is elapsed time divided by total time, clamped to 1. When
	/// _bSetjumpTarget is set, the root moves in a straight line from _posJumpStart to
	/// _posJumpTarget over the same rate.
	/// </summary>
	private struct sJumpWork {
		public bool		_bJump;
		public bool		_bSetjumpTarget;
		public float	_fJumpAllTime;
		public float	_fJumpPassTime;
		public float	_fJumpMaxHeight;
		public float	_fJumpRate;			// ジャンプパーセント (0.0f - 1.0f)
		public Vector3	_posJumpStart;
		public Vector3	_posJumpTarget;
	}


	// ***************************************************************************
	// public strage
	// ***************************************************************************
	public eCharaType		_type;               // キャラ種別
	public eCharaState		_state;              // 現在の状態
	public BattleParam		_param;              // 戦闘用パラメータ

	public Animation		_anim;               // キャラクターのアニメーションデータ
	public AnimationState	_animState;          // 現在なされているアニメーションステータス
	public bool				_animPhisics;        // 物理演算アニメーション

	public CharaMarker		_marker;            // 行動マーカー
	public CharaMaterial	_charaMat;           // キャラクター表示演出
	public StatusGage		_statusGage;         // HP

	public Vector3  		_startPos;           // 初期配置座標
	public Vector3  		_moveTarget;         // 移動先（攻撃座標）
	public Vector3  		_returnTarget;       // 移動先（戻り座標）

	public CharaBehavior	_attackTarget;       // 攻撃対象
	public CharaBehavior	_damagedTarget;      // 被ダメージ対象（自身の状態チェック用）
	public CharaBehavior	_enemyTarget;        // 交戦中の行動対象
	public CharaBehavior	_enemyTargetSub;     // 選定中の行動対象

	public CharaStatus		_charaStatus;        // キャラクターステータス管理

	public bool				_berserk;            // 暴走状態

	public int				_index;              // インデックス

	public bool				_isMoveReq;          // 指定場所への移動要求
	public bool				_isAvoidReq;         // 集団で行動中に移動行動時、開始位置付近で回避行動する
	/// <summary>
	/// Attacked sets this to DamageS or Guard just before calling SetState(Wait); Awake resets it
	/// to None.
	/// </summary>
	public eCharaState		_isStateReq;         // 指定状態への変更要求
	public bool				_isDownReq;          // 撃破要求

	/// <summary>
	/// Set by Attacked when a counter triggers. While set, Attack scales outgoing damage by
	/// _counterRate and Attacked skips the guard reduction; SetBehaviorIndex clears it on a real
	/// behavior change.
	/// </summary>
	public bool				_isCounterReq;       // カウンター要求
	public bool				_isWaitReq;          // 指定移動での停止要求、次行動開始まで停止
	public float			_waitXLimit;         // X軸上追従用の限界値

	/// <summary>
	/// Copied from param1 of the Counter ability when a counter triggers.
	/// </summary>
	public float			_counterRate;        // 被ダメージ率

	public bool				_isActive;           // この状態が有効
	public bool				_isVisible;          // この状態が表示状態
	public bool				_skillRequest;       // アクティブスキル実行要求
	public float			_skillChainRate;     // アクティブスキル発生率

	/// <summary>
	/// Index 0 always holds a plain baseBehavior used only for AdjustPosition each step; a lower
	/// index means a higher priority.
	/// </summary>
	public List<baseBehavior>	_behaviorArray;     // 行動パターンリスト（優先順位順）
	/// <summary>
	/// A value equal to _behaviorArray.Count means no behavior is active, and GetBehaviorMode then
	/// reports MAX.
	/// </summary>
	public int				_behaviorIndex;      // 現在有効な行動パターン
	/// <summary>
	/// Battle time of the last SetBehaviorIndex call.
	/// </summary>
	public float			_behaviorTime;       // 最新行動パターン切り替え時間

	/// <summary>
	/// ResetActionTime and SetActionTime always set _actionTime and _walkTime to the same value; a
	/// forced RequestMoveTarget or RequestEnemyTarget zeroes _walkTime and _returnTime.
	/// </summary>
	public float			_actionTime;         // 次に攻撃できる時間
	public float			_walkTime;           // 次に移動できる時間
	public float			_returnTime;         // 次の復帰まで移動できる時間

	public Transform		_transform;          // 親のTransform（移動処理用）
	public Transform		_bodyTransform;      // モデルアニメーション用Transform（body）
	public Transform		_weaponTransform1;   // モデルアニメーション用Transform（weapon1）
	public Transform		_weaponTransform2;   // モデルアニメーション用Transform（weapon2）

	public EnemyInfo		_enemyInfo;          // 敵出現情報（宝箱出現内容確認用）

	/// <summary>
	/// Rebuilt every FixedUpdate. Each entry pairs a character with its center distance minus that
	/// character's body radius, so the value is the gap to its body edge.
	/// </summary>
	public List<Pair<CharaBehavior,float>>		_nearEnemyList;	// 攻撃範囲内にいる対象リスト

	/// <summary>
	/// First entry of the sorted near list whose gap is within 0.6 of attackRadius, or null.
	/// </summary>
	private CharaBehavior	_nearAttackChara;	// 最も近い攻撃対象

	/// <summary>
	/// While non-null, it replaces normal behavior selection and the position adjustment; it is
	/// cleared when its Execute returns true.
	/// </summary>
	private baseBehavior	_exBehavior;

	/// <summary>
	/// Current height of the sine jump arc above _fDefaultBodyY. Attacked compares it with the
	/// attacker's height.
	/// </summary>
	private float			_fJumpHeight;		// 現在のジャンプ力関連 : 外部からアクセスしたい場合はプロパティー利用
	/// <summary>
	/// World Y of the body taken in Initialize; updateJump adds JumpHeight to this baseline.
	/// </summary>
	private float			_fDefaultBodyY;		// 初期BodyY軸位置

	private sJumpWork		_jumpWork = new sJumpWork();

	private bool			_bDispJem;			// ジェム表示フラグ

	/// <summary>
	/// Both fields are reset at the end of every FixedUpdate, to false and 999, so they only hold
	/// what was found during the current step.
	/// </summary>
	public bool				_bNearBullet;       // 弾判定用（ファイアーボール系アイテム持ち：時機を伺う）
	public float			_fNearBulletLen;    // 弾判定用（一番近い距離）

	private PlayerManager		_playerManager;
	private InterfaceManager	_interfaceManager;
	private BattleManager		_battleManager;

	public float JumpHeight {
		get { return _fJumpHeight; }
		set { _fJumpHeight = value; }
	}

	// ***************************************************************************
	// 初期化処理
	// ***************************************************************************
	void Awake() {
		// 1Frame前のステータスを表示していた箇所、2Frame前になり、点滅するので使わなくする
		var statusTransform = this.gameObject.transform.FindChild("Status");
		// The prefab is expected to have a child named Status; that object is removed as soon as
		// the character wakes.
		UnityEngine.Object.Destroy(statusTransform.gameObject);

		_isMoveReq = false;
		_isAvoidReq = false;
		_isStateReq = eCharaState.None;
		_isDownReq = false;

		_transform = this.transform;

		// The gauge is created separately from this object, so OnDestroy removes its game object
		// explicitly.
		_statusGage = InterfaceManager.CreateStatusGage();

		// ※Listは使用するたびに確保したら結構確保される可能性もあるので、
		// 確保するのは１回だけにして遣り繰りするようにしたい。
		_nearEnemyList = new List<Pair<CharaBehavior,float>>(10);
		// Cleared here so FixedUpdate starts on normal behavior selection, with no special
		// behavior and no cached nearest target.
		_nearAttackChara = null;
		_exBehavior = null;
	}

	// ***************************************************************************
	// 初期化処理（キャラ配置確定後に呼ぶ）
	// ***************************************************************************
	public void Initialize() {
		// These cached managers are used by Update, SetBehaviorIndex, Attacked and others. Awake
		// leaves them unset, so Initialize must run before the first update.
		_playerManager = PlayerManager.Get();
		_interfaceManager = InterfaceManager.Get();
		_battleManager = BattleManager.Get();

		// The return point is the start position, unless a move request was made before
		// Initialize, in which case it is that move target.
		_returnTarget = _startPos;
		if( _isMoveReq ) {
			_returnTarget = _moveTarget;
		}

		// Read after placement so the jump baseline matches the final spawn height.
		_fDefaultBodyY = _bodyTransform.position.y;		// 初期位置保存

		// ジャンプのジュエルを敵は表示しない
		_bDispJem = (_type == eCharaType.PLAYER) && (!_param.isHelper || _param.isFriend);	// 助っ人ディスプレイ対応

		_attackTarget = null;
		_damagedTarget = null;

		_enemyTarget = null;
		_enemyTargetSub = null;

		// パーティ確定後に呼ばれるのでStatus生成
		// SupportのStatus参照でSupporter表示する
		_charaStatus = new CharaStatus( this );
		// Links the new status object back into the battle parameters so other code can reach it
		// through _param.
		_param.charaStat = _charaStatus;	// Status参照登録

		_behaviorArray = new List<baseBehavior>(10);
		// Dummy at index 0, so configured behaviors start at index 1.
		_behaviorArray.Add( new baseBehavior(this) );	// @ダミー

		// Only the first entry that matches type, move type and battle type is used, because of
		// the break below. Its modes are appended in listed order, which becomes their priority
		// order.
		foreach( sBehaviorMode _BehaviorMode in Constants._BehaviorModeArray ) {
			if((_BehaviorMode._charaType == _type) && (_BehaviorMode._moveType == _param.moveType) && (_BehaviorMode._battleType == _param.battleType)) {
				DebugUtils.Log( this.name + "(" + _param.cid + "): BehaviorType :" + _BehaviorMode._charaType + "/" + _BehaviorMode._moveType + "/" + _BehaviorMode._battleType, eDebugLogLevel.Verbose ); //! DEBUGLOG

				baseBehavior _add = null;

				foreach( eBehaviorMode mode in _BehaviorMode._modeArray ) {
					switch( mode ) {
						case eBehaviorMode.Skill:           _add = new bhSkill(this);            break;
						case eBehaviorMode.MoveToTarget:    _add = new bhMoveToTarget(this);     break;
						case eBehaviorMode.MoveToEnemy:     _add = new bhMoveToEnemy(this);      break;
						case eBehaviorMode.MoveToPlayer:    _add = new bhMoveToPlayer(this);     break;
						case eBehaviorMode.MoveAlone:       _add = new bhMoveAlone(this);        break;
						case eBehaviorMode.MoveWrap:        _add = new bhMoveWrap(this);         break;
						case eBehaviorMode.MoveAvoid:       _add = new bhMoveAvoid(this);        break;
						case eBehaviorMode.MoveWeak:        _add = new bhMoveWeak(this);         break;
						case eBehaviorMode.MoveGuard:       _add = new bhMoveGuard(this);        break;
						case eBehaviorMode.Wait:            _add = new bhWait(this);             break;
						case eBehaviorMode.AttackNear:      _add = new bhAttackNear(this);       break;
						case eBehaviorMode.AttackLine:      _add = new bhAttackLine(this);       break;
						case eBehaviorMode.AttackDragon:    _add = new bhAttackDragon(this);     break;
						case eBehaviorMode.SearchLine:      _add = new bhSearchLine(this);       break;
                        case eBehaviorMode.SaveField:       _add = new bhSaveField(this);        break;
                        case eBehaviorMode.Heal:            _add = new bhHeal(this);             break;
						case eBehaviorMode.Explosion:		_add = new bhExplosion(this);		 break;
						case eBehaviorMode.JumpAttack:		_add = new bhJumpAttack(this);		 break;
						case eBehaviorMode.JumpSkip:		_add = new bhJumpSkip(this);		 break;
						default:
							DebugUtils.LogError( this.name + ": **** BehaviorMode Not Found **** : " + mode.ToString() );
							break;
					}

					_behaviorArray.Add( _add );
				}
				break;
			}
		}

		// @ダミーのみだと動かないので待機に差し替え
		if(_behaviorArray.Count == 1) {
			// With only the dummy present, a Wait behavior is added so that selection always has a
			// real entry to run.
			DebugUtils.LogError( this.name + ": **** BehaviorPattern Not Found ****" );
			_behaviorArray.Add( new bhWait(this) );
		}

		// Starting at "none" makes the first FixedUpdate test every behavior's entry check from
		// the top.
		_behaviorIndex = _behaviorArray.Count;
		_behaviorTime = 0f;

		// パーティ初期化処理で衝突判定サイズを決定
		float statusOffsetRate = 1f;
		// The gauge height is 2.8 times the model's original bounds radius, capped at 4. A radius
		// of 1 gives 2.8; a radius of 2 gives 5.6, which is capped to 4.
		Vector3 statusOffset = new Vector3( 0, Mathf.Min( _charaMat.GetOrgBoundsRadius() * 2.8f, 4f ), 0 );
		// Enemies with a nonzero hpflag get their gauge offset scaled by 1.5.
		if(_type==eCharaType.ENEMY && _param.hpflag!=0 ) {
			statusOffsetRate = 1.5f;
		}

		// HP is passed as a floored percentage; 45 of 60 HP gives 75.
		_statusGage.Initialize( Mathf.FloorToInt(100f * ((float)_param.hp / _param.hpMax)), _bodyTransform.position, statusOffset, statusOffsetRate, _type, _param.isHelper, _param.isFriend );		// ヘルパー対応

		// マーカー作成
		if( _type == eCharaType.PLAYER ) {
			// Only players get a marker, so SetMarkerBlink has to check for null on enemies.
			_marker = this.gameObject.AddComponent<CharaMarker>();
		}
	}

	// ***************************************************************************
	// 自分の立っているマスのXの位置を返す
	// ***************************************************************************
	public int GroundX() {
		// Cells are 1.5 units wide. The int cast truncates toward zero, so negative positions are
		// shifted down one cell: x = -0.75 gives -0.5, truncated to 0, then -1; x = 2.0 gives 1.
		int posX = (int)( _transform.position.x / 1.5f );

		if( _transform.position.x < 0 ) {
			posX --;
		}

		return posX;
	}

	// ***************************************************************************
	// 自分の立っているマスのZの位置を返す
	// ***************************************************************************
	public int GroundZ() {
		// Plain truncation with no negative correction, so any z strictly between -1.5 and 1.5
		// gives 0.
		int posZ = (int)( _transform.position.z / 1.5f );
		return posZ;
	}

	// ***************************************************************************
	// 更新はしないが削除しないメソッドだと使用しないメソッドがなくならない
	// ***************************************************************************
	public virtual void Start() {
	}

	void OnDestroy() {
		if( _statusGage != null ) {
			// Removes the gauge created in Awake along with this character.
			UnityEngine.Object.Destroy(_statusGage.gameObject);
		}
	}

	// ***************************************************************************
	// 更新処理
	// ***************************************************************************
	public virtual void FixedUpdate() {
		// While stopped, behavior selection and execution are skipped, but the parameter update
		// and position adjustment below still run.
		if(_charaStatus._stopTime > 0f) {
			// 停止中は行動処理を行わない
		} else if(_exBehavior!=null) {
			// 特殊処理中の場合は、特殊処理更新
			if(_exBehavior.Execute()) {
				// A special behavior that reports completion hands control back to normal
				// selection on the next step.
				_exBehavior = null;
			}
		} else {

			// 行動範囲内にいる対象確認
			UpdateNearEnemyList();
			// 壁に触っているか判定
        	_charaStatus._wallContact = false;	// 一旦リセット

			// 優先順位順の行動パターンを選択(優先度の高い行動モード)
			for( int index = 0 ; index < _behaviorArray.Count ; index ++ ) {
				// Only behaviors ranked above the current one are tested, so a lower-priority
				// entry can never preempt the running one. When nothing is active the index equals
				// Count, and every entry is tested.
				if( index < _behaviorIndex ) {
					// 移行条件チェック
					bool result = _behaviorArray[index].CheckEntry();
					if(result) {
						// The first passing entry wins, because the list is in priority order.
						SetBehaviorIndex(index);
						break;
					}
				} else {
        			// Reached on the current index or below, so the running behavior is kept.
        			break;
				}
			}

			// 行動パターンアップデート
			DebugUtils.Assert( _behaviorIndex < _behaviorArray.Count, this.name + ": BehaviorIndex out of range " + _behaviorIndex + "/" + _behaviorArray.Count );
			// The assert above states the requirement that a behavior is selected at this point;
			// Execute returns true when that behavior has finished.
			bool completed = _behaviorArray[_behaviorIndex].Execute();

			// 終了
			if( completed ) {
				// Switching to Count makes SetBehaviorIndex call Terminate instead of Interrupted,
				// and leaves nothing active for the next step.
				SetBehaviorIndex( _behaviorArray.Count );
			}
		}

		// ステータスアップデート
		_charaStatus.UpdateParameter();

		// 地形判定実行
		if( _exBehavior == null ) {
			// The dummy at index 0 performs terrain position correction every step, except during
			// a special behavior.
			_behaviorArray[0].AdjustPosition();
		}

		// フレーム毎のリセット
		_damagedTarget = null;
		_bNearBullet = false;
		_fNearBulletLen = 999.0f;
	}

	public virtual void Update() {
		// ジャンプ制御更新
		if( isJump() ) {
			// The jump is advanced per rendered frame using the battle delta time, independent of
			// FixedUpdate.
			updateJump();
		}

		// HP更新
		if( _statusGage != null ) {
			// The gauge follows the body, so it rises during a jump; the HP value is sent as a
			// floored percentage.
			_statusGage.UpdatePosition( _bodyTransform.position, _index );
			_statusGage.SetHPGage( Mathf.FloorToInt(100f * ((float)_param.hp / _param.hpMax)) );

			// SPを表示
			if(_bDispJem) {
				// Only players that pass the _bDispJem check get the mana-jewel display, fed from
				// the mana panel and the skill chain time.
				_statusGage.SetSPJem( 
						Constants.GetJobMana(_param.jobType), 
						_interfaceManager.GetManaGagePanel().IsExistEnoughMana( this ),
						_playerManager.GetSkillChainTime( this ) );
			}
		}
	}

	// ***************************************************************************
	// 行動モードを設定
	// ***************************************************************************
	private void SetBehaviorIndex( int index ) {
		// 終了処理
		if( _behaviorIndex < _behaviorArray.Count ) {
			// Behavior being left. Moving to Count (completion or a forced release from Attacked)
			// calls Terminate; any other target calls Interrupted. finishTask runs in both cases.
			baseBehavior currentBehavior = _behaviorArray[ _behaviorIndex ];

			// 中断終了判定
			if( index == _behaviorArray.Count ) {
				currentBehavior.Terminate();

			// 通常遷移
			} else {
				currentBehavior.Interrupted();
			}

			// 行動リセット
			// Finish処理を実行させるため、行動遷移などが発生するわけではない時も実行したい。
			currentBehavior.finishTask();
		}

		// カウンター要求ここでクリアしないと、自分がカウンターした時にも解除されてしまう
		if( (_isCounterReq) && ((0 < _behaviorIndex) && (_behaviorIndex < _behaviorArray.Count)) && (index != 0) ) {	// ダミーによる錯乱とWaitの解除防止
			// The counter flag is cleared only when leaving a real behavior (not the dummy, not
			// "none") for a target other than the dummy.
			_isCounterReq = false;
		}

		// 移動先変更(移動移行時に攻撃開始ボタンをずらした場合に必要)
		if( (_attackTarget != null) && (index < _behaviorArray.Count) ) {
			// A pending attack target survives only a switch into Wait, AttackNear or JumpAttack.
			// Switching to "none" (index Count) leaves it untouched.
			eBehaviorMode mode = _behaviorArray[index].mode;
        	if((mode != eBehaviorMode.Wait) && (mode != eBehaviorMode.AttackNear) && (mode != eBehaviorMode.JumpAttack)) {
				_attackTarget = null;
			}
		}

		// 次の行動モード設定
		_behaviorIndex = index;
		// Records when the switch happened, in battle time.
		_behaviorTime = _battleManager.GetBattleTime();
	}

	// ***************************************************************************
	// 行動圏内にいる対象リストを更新
	// ***************************************************************************
	private void UpdateNearEnemyList() {
		// Fraction of attackRadius used for the cached nearest target; with attackRadius 2 the gap
		// must be at most 1.2.
		const float SUB_RATE = 0.6f;		// 行動圏内内側の肉薄圏

		_nearEnemyList.Clear();

		List<CharaBehavior> _charaList = _battleManager.GetAllCharaList();
		_charaList.ForEach( chr => {
			if(chr == this) {
				return;
			}
			// Same-type characters are skipped, so players only collect enemies and enemies only
			// collect players.
			if(chr._type == this._type) {
				return;
			}
			if(chr._isActive==false) {
				return;
			}
			if(chr.IsAlive()==false) {
				return;
			}
			// Characters outside the ground's X bounds are ignored even when close.
			if(GroundManager.isInboundX(chr._transform.position)==false) {
				return;
			}

			// Reach is this character's attack radius plus the other's body radius. The box check
			// below rejects far targets cheaply before magnitude is computed.
			float addLen = _param.attackRadius + chr._param.bodyRadius;

			Vector2 relPos = new Vector2( chr._transform.position.x - _transform.position.x, chr._transform.position.z - _transform.position.z );
			if( Mathf.Abs(relPos.x) > addLen ||
				Mathf.Abs(relPos.y) > addLen ) {
				return;
			}
			float length = relPos.magnitude;

			if(length < addLen) {
				// Example: attackRadius 2 and body radius 0.5 give a reach of 2.5; a target 2.2
				// away is stored with 1.7. Every stored gap is below attackRadius.
				_nearEnemyList.Add( new Pair<CharaBehavior,float>( chr, length - chr._param.bodyRadius ) );
			}
		} );

		if(_nearEnemyList.Count>0) {
			// Sorted with CompareFindList, and GetNearEnemy returns the first match in this order.
			_nearEnemyList.Sort( new CompareFindList() );

			// 最も近いターゲットを取得
			_nearAttackChara = GetNearEnemy(null, SUB_RATE);
		} else {
			// An empty list clears the cache, so GetNearEnemy() returns null.
			_nearAttackChara = null;
		}
	}

	// ***************************************************************************
	// 状態遷移(特殊状態優先)
	// ***************************************************************************
	// 外部から特殊状態を設定。(戻り値は状態を受け取るために利用)
	public baseBehavior SetExBehaviorMode( eBehaviorMode mode ) {
		// Any other mode leaves _exBehavior unchanged, and the current value (possibly null) is
		// returned.
		switch( mode ) {
			case eBehaviorMode.exAppearRight:	_exBehavior = new exAppearRight(this);		break;
			// PVP操作リザルトのため
			case eBehaviorMode.exResult:		_exBehavior = new exResult(this);			break;
			case eBehaviorMode.exRunAway:		_exBehavior = new exRunAway(this);			break;
		}
		return _exBehavior;
	}

	// ***************************************************************************
	// 現在の行動パターンを取得
	// ***************************************************************************
	public eBehaviorMode GetBehaviorMode() {
		// MAX means "no behavior": either before Initialize or while the index equals Count.
		if( _behaviorArray == null ) {
			return eBehaviorMode.MAX;
		}
		if( _behaviorIndex >= _behaviorArray.Count ) {
			return eBehaviorMode.MAX;
		}

		return _behaviorArray[_behaviorIndex].mode;
	}

	// ***************************************************************************
	// 状態を返す
	// ***************************************************************************
	public eCharaState GetState() {
		return _state;
	}

	// ***************************************************************************
	// 生きているかどうか(リザルトで必要)
	// ***************************************************************************
	public bool IsAlive() {
		// Zero or negative HP counts as dead.
		if( _param.hp <= 0 ) {
			return false;
		}
		return true;
	}

	// ***************************************************************************
	// 状態遷移
	// ***************************************************************************
	public void SetState( eCharaState type ) {
		// Without an Animation component the state is left unchanged.
		if( _anim == null ) {
			DebugUtils.LogError( "[CharaBehavior:" + this.name + " Animation Instance is NULL" );
			return;
		}

		// マスターデータによっては常にPウォンの場合もあるがその時でもHPが低ければ点滅
		//（点滅しつつ平常時モーションにしたいが汎用アニメーションにはないのでそのまま点滅だけ行う）
		if( _type == eCharaType.PLAYER ) {
			// For players, the idle and walk states swap to their warning variants at 20% HP or
			// less and back above it: 20 of 100 gives WaitWarn, 21 gives Wait.
			if( (type == eCharaState.Wait) || (type == eCharaState.Walk) || (type == eCharaState.WaitWarn) || (type == eCharaState.WalkWarn) ) {
				if( (float)_param.hp / _param.hpMax <= 0.2f ) {
					if( type == eCharaState.Wait )		type = eCharaState.WaitWarn;
					if( type == eCharaState.Walk )		type = eCharaState.WalkWarn;
				} else {
					if( type == eCharaState.WaitWarn )	type = eCharaState.Wait;
					if( type == eCharaState.WalkWarn )	type = eCharaState.Walk;
				}
			}
		}

		// Clips are looked up by the exact enum name.
		_animState = _anim[ type.ToString() ];
		_anim.animatePhysics = _animPhisics;

		switch( type ) {
			case eCharaState.Walk:
			case eCharaState.WalkWarn:
				// Walking cross-fades without rewinding, so a repeated walk request keeps the
				// cycle running.
				_anim.CrossFade( type.ToString() );	// 移動中にアニメーションリセットするとおかしい
				WeaponReset(_weaponTransform1,0.3f);
				WeaponReset(_weaponTransform2,0.3f);
				break;

			case eCharaState.Wait:
			case eCharaState.WaitWarn:
			case eCharaState.Attack:
			case eCharaState.Shot:
			case eCharaState.Win:
				// These states restart from frame 0 and blend in over the default fade.
				_animState.time = 0;
				_anim.CrossFade( type.ToString() );
				WeaponReset(_weaponTransform1,0.3f);
				WeaponReset(_weaponTransform2,0.3f);
				break;

			case eCharaState.Stun:
				_animState.time = 0;
				// Stun uses a longer 0.5 second fade.
				_anim.CrossFade( type.ToString(), 0.5f );
				WeaponReset(_weaponTransform1,0.5f);
				WeaponReset(_weaponTransform2,0.5f);
				break;

			case eCharaState.Guard:
			case eCharaState.ColliHit:
			case eCharaState.DamageS:
			case eCharaState.DamageL:
			case eCharaState.Dead:
			case eCharaState.Skill:
				_animState.time = 0;
				// Hit, guard, death and skill states cut straight to frame 0 with no blend, and
				// weapon scale snaps back at once.
				_anim.Play( type.ToString() );
				WeaponReset(_weaponTransform1,0.0f);
				WeaponReset(_weaponTransform2,0.0f);
				break;

			default:
				_animState.time = 0;
				_anim.Play( type.ToString() );
				WeaponReset(_weaponTransform1,0.0f);
				WeaponReset(_weaponTransform2,0.0f);
				break;
		}

		_state = type;

		if((_state == eCharaState.Walk) || (_state == eCharaState.WalkWarn)) {
			// 移動速度調整
			_charaStatus._walkRate = _param.GetAbilityWalkSpeed(_type) * _charaStatus._slowRate;
			_anim[eCharaState.Walk.ToString()].speed = _charaStatus._walkRate;
			_anim[eCharaState.WalkWarn.ToString()].speed = _charaStatus._walkRate;
		}
	}

	// 武器の大きさをアニメーション開始時に元に戻す
	void WeaponReset(Transform targetTransform, float time)
	{
		// Acts on the weapon's parent. A time of zero or less snaps its scale to one; any positive
		// time adds or reuses a MotionUtil with a fixed 0.5 argument.
		if(targetTransform != null)
		{
			Transform targetObj = targetTransform.parent;
			
			if(time <=0) targetObj.localScale = Vector3.one;
			else {
				MotionUtil	resetScale = targetObj.GetComponent<MotionUtil>();
				
				if(resetScale == null) resetScale = targetObj.gameObject.AddComponent<MotionUtil>();
				
				resetScale.Initialize( MotionUtil.eUtilMode.ResetScale, 0.5f );
			}
		}
	}

	// ***************************************************************************
	// 特殊な状態遷移(スキル用)
	// ***************************************************************************
	public void SetExtraState( string animName, float fadeTime ) {
		if( _anim == null ) {
			DebugUtils.LogError( "[CharaBehavior:" + this.name + " Animation Instance is NULL" );
			return;
		}

		// The clip name must exist on the Animation, and the clip is rewound before playing.
		_animState = _anim[animName];
		_animState.time = 0;

		// アニメーション設定
		_anim.animatePhysics = _animPhisics;
		if( fadeTime <= 0 ) {
			_anim.Play( animName );
		} else {
			_anim.CrossFade( animName, fadeTime );
		}

		// None makes state-based checks, such as the guard eligibility in Attacked, fail during
		// the extra animation.
		_state = eCharaState.None;		// 標準状態からはみ出たので
	}

	// ***************************************************************************
	// 物理演算モード設定
	// ***************************************************************************
	public void SetPlayPhysics( bool isPhisics ) {
		_animPhisics = isPhisics;
		// Unlike SetState, there is no null check on _anim here.
		_anim.animatePhysics = _animPhisics;
	}

	// ***************************************************************************
	// 有効化設定
	// ***************************************************************************
	public void SetActive( bool bActive ) {
		_isActive = bActive;
		// Visibility is forced on first, so a reactivated character is shown even if it was hidden
		// before.
		this.SetVisible( true );
    	this.gameObject.SetActive( bActive );

		// HPバー表示
		if( _statusGage ) {
    		// The HP bar is enabled or disabled together with the character.
    		_statusGage.SetActive( bActive );
		}
	}

	// ***************************************************************************
	// 表示設定　※UnityをSetActiveで非表示にはしない(攻撃中のスキルがFlashで止まらない)
	// ***************************************************************************
	public void SetVisible( bool bVisible ) {
		// The material is only updated on an actual change.
		if( _isVisible != bVisible ) {
			_isVisible = bVisible;

			_charaMat.SetVisible( _isVisible );
		}
	}

	// ***************************************************************************
	// 移動実行
	// ***************************************************************************
	public void MoveCore( Vector3 vec ) {
		// Candidate position before bounds and wall correction.
		Vector3 pos = _transform.position + vec;
		Rect rect = GroundManager.GetInboundRect();

		// 逆走防止
		if(_charaStatus._pushedIgnoreWall==false) {
			// Unless wall-ignoring push is active, x cannot pass the left bound while moving left,
			// and only players are held at the right bound.
			if((vec.x<0)&&(pos.x<rect.x)) {
				pos.x = rect.x;
			}
			if(_type == eCharaType.PLAYER) {
				if(pos.x>(rect.x+rect.width)) {
					pos.x = rect.x+rect.width;
				}
			}
		}

		// チュートリアルは超えられないお邪魔オブジェクトがある
		if( SequenceManager.IsTutorial() ) {
			if( _type == eCharaType.ENEMY ) {
				// During the tutorial, enemies cannot go beyond x 8.25.
				pos.x = Mathf.Min( pos.x, 8.25f );
			}
		}

		// Z is always clamped to the ground rectangle, even during a wall-ignoring push.
		pos.z = Mathf.Clamp( pos.z, rect.y, rect.y+rect.height );

		// 障害物チェック
		GameObject[] walls = GameObject.FindGameObjectsWithTag( "Wall" );
		foreach( GameObject wall in walls ) {
			Vector3 obj = wall.transform.position;
	 		float size = 0.3f;	// 壁判定
			// Overlap is a square test with a 0.3 half-size plus body radius; with bodyRadius 0.5,
			// a wall within 0.8 on both axes counts as touching.
			if( Mathf.Abs(obj.x - pos.x) <= (size + _param.bodyRadius) &&
				Mathf.Abs(obj.z - pos.z) <= (size + _param.bodyRadius)) {	// 障害物に衝突している
    			
				// 壁衝突時にめり込み防止
				if(_charaStatus._pushedIgnoreWall==false) {
    				
					// Moving in z toward the wall while already overlapping it in x at the current
					// position cancels the z step.
					if( ( ((obj.z - pos.z) >0 )&&(vec.z>0) ) ||
						( ((obj.z - pos.z) <0 )&&(vec.z<0) ) ) {

						if( Mathf.Abs(obj.x - _transform.position.x) <= (size + _param.bodyRadius) ) {
							pos.z = _transform.position.z;

							// 優先度の問題(MoveAvoid<MoveWrap<MoveToTarget)で、壁側から移動すると、めり込み補正動作に負ける
						}
					}
					// The same rule on x: moving toward the wall while overlapping it in z cancels
					// the x step.
					if( ( ((obj.x - pos.x) >0 )&&(vec.x>0) ) ||
						( ((obj.x - pos.x) <0 )&&(vec.x<0) ) ) {

						if( Mathf.Abs(obj.z - _transform.position.z) <= (size + _param.bodyRadius) ) {
							pos.x = _transform.position.x;
						}
					}
				}
				// Contact is recorded even during a wall-ignoring push; FixedUpdate resets the
				// flag before behaviors run.
				_charaStatus._wallContact = true;
			}
		}

		// 移動実行
		_transform.position = pos;
	}

	// ***************************************************************************
	// 指定座標に移動
	// ***************************************************************************
	public float MoveTo( Vector3 target, bool force ) {
		// Returns the distance still left after this step, measured before MoveCore clamps. The
		// offset includes y, so a target at a different height moves the root vertically too.
		Vector3 relPos = target - _transform.position;

		// Step length is speed times battle delta time times walk rate. With speed 3, delta 0.02
		// and rate 1, the step is 0.06, and a target 1 away returns 0.94.
		float moveLen = _param.moveSpeed * BattleManager.GetDeltaTime();
		moveLen *= _charaStatus._walkRate;

		// 移動量が存在する場合はモデルの進行方向をUpdateする
		if( (moveLen > 0) && (Mathf.Abs( relPos.x ) > 0.1f) ) {
			// Facing changes only when the horizontal offset exceeds 0.1. Moving toward negative x
			// uses the PLAYER facing, and moving toward positive x uses the ENEMY facing.
			_charaMat.SetDirection( (relPos.x < 0 ) ? eCharaType.PLAYER : eCharaType.ENEMY );
		}

		float length = relPos.magnitude;

		// 一定値以下なら移動しない
		if( moveLen <= 0.0f ) {
			// With no step available the character stays put but still reports the full distance.
			return length;
		}

		// ベクトルの長さが動作量以下か、
		// ディレイモード中の敵は、壁衝突具合次第で目標値に達していることにもできる。
		if( length < moveLen || force ) {
			// Within one step, or when forced, the whole offset is applied and 0 is returned.
			MoveCore( relPos );
			return 0.0f;
		}

		// 一定量移動
		MoveCore( ( relPos / length ) * moveLen );
		return length - moveLen;
	}

	// ***************************************************************************
	// 移動要求
	// ***************************************************************************
	// パターン移動要求 ... MoveToTarget
	public void RequestMoveTarget( Vector3 pos, bool force = false ) {
		_isMoveReq = true;
		_moveTarget = pos;

		// The avoid move is requested only if enemies were in range at the time of the request.
		_isAvoidReq = ( _nearEnemyList.Count > 0 );
		_enemyTarget = null;
		_enemyTargetSub = null;

		if( force ) {
			_walkTime = 0f;
			_returnTime = 0f;
		}
	}
	
	// パターン移動要求 ... MoveToEnemy
	public void RequestEnemyTarget( CharaBehavior target, bool force ) {
		// Targeting an enemy cancels any pending position move request.
		_enemyTarget = target;
		_enemyTargetSub = target;
		_isMoveReq = false;

		if( force ) {
			_walkTime = 0f;
			_returnTime = 0f;
		}
	}

	// 攻撃設定(行動後)
	public void ResetActionTime( float rate ) {
		// Next action time is now plus attackSpeed times rate: attackSpeed 2 and rate 0.5 give now
		// + 1. The counter path passes 0 to allow immediate action.
		_actionTime = _battleManager.GetBattleTime() + _param.attackSpeed * rate;
		_walkTime = _actionTime;	
	}

	// 攻撃設定(行動前)
	public void SetActionTime( float time ) {
		_actionTime = _battleManager.GetBattleTime() + time;
		_walkTime = _actionTime;	
	}

	// 移動スピードを向上(行動後)
	public void ResetReturnTime() {
		// Sets the return timer one second ahead; it is called for the attacker after a kill.
		_returnTime = _battleManager.GetBattleTime() + 1f;
	}

	// ***************************************************************************
	// 最も近い攻撃対象を探す
	// ***************************************************************************
	// 最初に見つけた対象
	public CharaBehavior GetNearEnemy() {
		// Cached by UpdateNearEnemyList with the 0.6 rate.
		return _nearAttackChara;
	}

	// nearRateより内側にいる対象で指定の対象が無ければnullを返す（チェックしなければ指定の対象はなし）
	public CharaBehavior GetNearEnemy(  CharaBehavior target, float nearRate = 1.0f ) {
		// Scans in sorted order. Since every stored gap is below attackRadius, the default
		// nearRate of 1 makes this a plain membership test for target, or the first entry when
		// target is null.
		foreach( Pair<CharaBehavior,float> find in _nearEnemyList ) {
			if( find.Length <= (_param.attackRadius * nearRate) ) {
				if( (target==null) || (target==find.Chara) ) {
					return find.Chara;
				}
			}
		}
		return null;
	}

	public void EffectDamage( int damage, float dmgRate, float dmgRate2, eDamageType damageType, CharaBehavior attacker, int attackFlag ) {
		// Effects and text spawn at the root position plus the ground's effect offset, scaled like
		// the body.
		Vector3 pos = _transform.position + GroundManager.GetOffsetEffect();
		Vector3 scale = _bodyTransform.localScale;

		// 弱点特殊(クリティカル/スキル)
		if(( damageType == eDamageType.Critical ) || (damageType == eDamageType.Skill)) {
			// Critical and skill hits get a hit particle. Ice is checked before fire, so a hit
			// carrying both shows ice.
			string str = "Prefab/BtEffect_HT_Normal_Nml";
			if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ICE)) {
				str = "Prefab/BtEffect_HT_Normal_Ice";
			} else if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.FIRE)) {
				str = "Prefab/BtEffect_HT_Normal_Fire";
			}

			Transform particleTrans = EffectManager.SetParticleSystem( str, pos, scale );
			// Parented so the effect follows the character.
			particleTrans.parent = _transform;
		}
		
		// モデルフラッシュ
		// ガード、カウンター、ミスはフラッシュなし
		if( (damageType != eDamageType.Guard) && (damageType != eDamageType.Counter) && (damageType != eDamageType.Miss) ) {
			// 毒の場合は色を紫に
			_charaMat.SetDamage(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISPOISON));
		}

		// ダメージテキスト表示
		if( _statusGage != null ) {
			Color textColor = Color.white;
			TxtDamage.eMoveType moveType  = TxtDamage.eMoveType.Normal;

			// 属性別テキスト色調整
			TxtDamage.eIconType eIcon = TxtDamage.eIconType.None ;
			if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ICE)) {
				eIcon = TxtDamage.eIconType.Ice ;
			} else if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.FIRE)) {
				eIcon = TxtDamage.eIconType.Fire ;
			}

			// とげローズ用
			if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISPOISON)) {
				// Poison text is magenta. Otherwise red means dmgRate above 1 and blue means below
				// 1.
				textColor = new Color(1f,0f,1f,1f);
			} else {
				if( dmgRate > 1 ) textColor = Color.red;
				if( dmgRate < 1 ) textColor = Color.blue;
			}

			// The first matching case wins. A critical with dmgRate 1 moves as Weak; a normal hit
			// with dmgRate 1 and dmgRate2 0.5 moves as Protect.
			if( damageType == eDamageType.Guard ) {
				// ガードダメージ表示
				moveType = TxtDamage.eMoveType.Protect;
			} else if( dmgRate > 1 ) {
				// 弱点特攻表示
				moveType = TxtDamage.eMoveType.Weak;
			} else if( dmgRate < 1 ) {
				moveType = TxtDamage.eMoveType.Protect;
			} else if(damageType == eDamageType.Critical) {
				moveType = TxtDamage.eMoveType.Weak;
			} else if(damageType == eDamageType.Skill) {
				moveType = TxtDamage.eMoveType.Weak;
			} else if(dmgRate2<1) {
				// ガード以外(属性不一致一部物理反射とかのケース)
				moveType = TxtDamage.eMoveType.Protect;
			}

			if( damageType == eDamageType.Critical ) {
				if( attacker != null ) {
					// Critical and miss labels appear on the attacker's gauge, and only when there
					// is an attacker; the counter label goes on this character's gauge.
					attacker._statusGage.SetResultStatus( StatusMessage.eStatusType.Critical, false );
				}
			} else if( damageType == eDamageType.Guard ) {
				// ガードエフェクト表示
				Transform particleTrans = EffectManager.SetParticleSystem( "Prefab/BtEffect_HT_StatusGuard", pos, scale );
				particleTrans.parent = _transform;

			// カウンターダメージ表示
			} else if( damageType == eDamageType.Counter ) {
				_statusGage.SetResultStatus( StatusMessage.eStatusType.Counter, false );
			} else if( damageType == eDamageType.Miss ) {
				if( attacker != null ) {
					attacker._statusGage.SetResultStatus( StatusMessage.eStatusType.Miss, false );
				}
			}

			// The shown number is the damage passed in, including guard-reduced and zero values.
			_statusGage.SetResultText( damage.ToString(), textColor, 1.0f, moveType, eIcon );
		}

		// ダメージSE
		string seName;
		// Guard and counter sound the same for both sides, and players always use the generic hit
		// sound.
		if( (damageType == eDamageType.Guard) || (damageType == eDamageType.Counter) ) {
			seName = "SE_GUARD";
		} else if ( _type == eCharaType.PLAYER ) {
			seName = "SE_DAMAGE_01";
		} else {
			// With no attacker, poison uses the arrow sound. Otherwise warriors and shields slash,
			// non-bullet hits use the attack sound, magic bullets the magic sound, and other
			// bullets the arrow sound.
			if( attacker == null ) {
				// とげトラップ
				if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISPOISON)) {
					seName = "SE_ARROW_HIT_01";
				} else {
					seName = "SE_DAMAGE_01";
				}
			} else {
				JOB_TYPE job = attacker._param.jobType;
				if( (job == JOB_TYPE.WARRIOR) || (job == JOB_TYPE.SHIELD) ) {
					seName = "SE_ZANGEKI_01";

				} else if( !Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISBULLET) ) {
					seName = "SE_ATTACK_01";

				} else if( Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISMAGIC) ) {
					seName = "SE_MAGIC_HIT_01";

				} else {
					seName = "SE_ARROW_HIT_01";
				}
			}
		}

		SePlayer player = SoundManager.GetSePlayer();
		player.PlaySE( seName, _transform.position, 1, false );

		// ダメージに対する追加SE
		// クリティカルヒット時にダメージSEに加えてクリティカル音を鳴らす
		if( damageType == eDamageType.Critical ) {
			// Critical hits play a second sound on top of the hit sound.
			player.PlaySE( "SE_CRITICAL", _transform.position, 1, false );
		}
	}

	// ***************************************************************************
	// 行動イベント実行
	// ***************************************************************************
	public void ExecActionEvent() {
		// Does nothing before Initialize or while no behavior is active.
		if( _behaviorArray == null ) {
			return;
		}
		if( _behaviorIndex >= _behaviorArray.Count ) {
			return;
		}

		_behaviorArray[ _behaviorIndex ].ExecActionEvent();
	}

	// ***************************************************************************
	// マーカーのチカチカ設定
	// ***************************************************************************
	public void SetMarkerBlink( bool flag ) {
		if( _marker != null ) {
			_marker.SetBlink( flag );
		}
	}

	// ***************************************************************************
	// ゲージや画像の白チカチカ設定
	// ***************************************************************************
	public void SetCharaBlink( bool flag ) {
		_charaMat.SetBlink( flag );
	}

	// ***************************************************************************
	// ダメージ処理
	// ***************************************************************************
	public void Attack( eDamageType damageType, CharaBehavior target, int damage, float pushPower, int attackFlag ) {
		// Critical base multiplier is 1.5. With HighCritical abilities, all their flags are OR-ed
		// in and the largest param0 replaces the multiplier: damage 100 with abilities of 1.8 and
		// 2.0 gives 200.
		if( damageType == eDamageType.Critical ) {
			float multiply = 1.5f;
			List<skillParameter> highcriticalList = _param.GetAbilityList( ABILITY_TYPE.HighCritical );
			if(highcriticalList.Count>0) {
				int flag_HighCritical = 0;
				skillParameter param0_hight = null;
				highcriticalList.ForEach( sp => {
					flag_HighCritical |= (int)sp.flag;
					if((param0_hight==null)||(param0_hight.param0<sp.param0)) {
						param0_hight = sp;
					}
				} );
				attackFlag |= flag_HighCritical;
				multiply = param0_hight.param0;
			}
			damage = Mathf.FloorToInt( damage * multiply );

			// ATTACK_FLAG
			List<skillParameter> criticalList = _param.GetAbilityList( ABILITY_TYPE.CriticalFlag );
			// Each CriticalFlag ability rolls on its own and adds its flag on success.
			criticalList.ForEach( skillCritical => {
				if( Random.Range(0f,1f) < skillCritical.param0 ) {
					attackFlag |= (int)skillCritical.flag;
				}
			} );
		}

		if( damageType == eDamageType.Skill ) {
			// Skill hits roll at most one ArtsFlag ability.
			skillParameter skillArtsFlagAbility = _param.GetAbility( ABILITY_TYPE.ArtsFlag, null );
			if( skillArtsFlagAbility != null ) {
				if( Random.Range(0f,1f) < skillArtsFlagAbility.param0 ) {
					attackFlag |= (int)skillArtsFlagAbility.flag;
				}
			}
		}

		// 属性効果ダメージ補正
		damage = Mathf.FloorToInt( damage * _param.GetAbilityAttack( _type, target ) );

		// カウンター補正
		if(_isCounterReq) {
			// Counter scaling applies to every hit made while the counter flag is set.
			damage = Mathf.FloorToInt( damage * _counterRate );
		}

		// ダメージ増減
		_charaStatus.CalcAttack( ref damageType, ref damage, ref attackFlag );

		// ATTACK_FLAG
		if(damageType != eDamageType.Skill) {
			// ExtraFlag rolls are skipped for skill hits.
			List<skillParameter> extraList = _param.GetAbilityList( ABILITY_TYPE.ExtraFlag );
			extraList.ForEach( skillExtra => {
				if( Random.Range(0f,1f) < skillExtra.param0 ) {
					attackFlag |= (int)skillExtra.flag;
				}
			} );
		}

		// 火と氷無効にする効果
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.FIRE ) && Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ICE )) {
			// When both fire and ice are present, an ice weapon drops the ice flag; otherwise the
			// fire flag is dropped.
			if( Constants.GetAttackFlag( _param.weaponFlag, ATTACK_FLAG.ICE ) ) {
				attackFlag &= ~Constants.AddAttackFlag( 0, ATTACK_FLAG.ICE );
			} else {
				attackFlag &= ~Constants.AddAttackFlag( 0, ATTACK_FLAG.FIRE );
			}
		}
		// 武器属性
		damage += _param.weaponAtk;

		// The value returned is what the target computed after its own reductions, or 0 when it
		// ignored the hit.
		int dmg = target.Attacked( damageType, this, damage, pushPower, attackFlag );

		// STEALHP
		List<skillParameter> stealHpList = _param.GetAbilityList( ABILITY_TYPE.StealHP );
		int healval = 0;
		// Each StealHP ability heals a floored share of that value: 50 damage with 0.1 and 0.05
		// heals 5 + 2 = 7.
		stealHpList.ForEach( skillStealHP => {
			healval += Mathf.FloorToInt( skillStealHP.param0 * dmg );
		} );
		if(healval>0) {
			Heal( healval, 0, false );
		}
	}

	public static void AttackOther( eDamageType damageType, CharaBehavior target, int damage, float pushPower, int attackFlag ) {
		// Damage with no attacker skips every attacker-side modifier; Attacked treats the null
		// attacker as a trap.
		target.Attacked( damageType, null, damage, pushPower, attackFlag );
	}

	private int Attacked( eDamageType damageType, CharaBehavior attacker, int damage, float pushPower, int attackFlag ) {
		bool skillNoDamage = false;

		// バトル中でない場合は処理を行わない
		if( _battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle ) {
			return 0;
		}

		// スキル中は無敵化だが強制戦士は無敵化を無視状態にする方向で
		if( (GetBehaviorMode() == eBehaviorMode.Skill) && (_type == eCharaType.PLAYER) && (damageType != eDamageType.Force) ) {
			if((_param.atvSkillID == 24)||(_param.atvSkillID == 23)) {
				// シルフィーと月戦士は影響を受ける
				skillNoDamage = true;
			} else {
				// ダメージを受けない
				return 0;
			}
		}

		// 表示中か？強制ダメージ時のみ
		if( !_isVisible && (damageType != eDamageType.Skill) && (damageType != eDamageType.Force) ) {
			return 0;
		}

		// HPゼロ以下の場合、処理しない
		if( !IsAlive() ) {
			return 0;
		}

		// HMD:ジャンプ中は攻撃を受けない
		float offset_jump_height = (attacker != null) ? JumpHeight - attacker.JumpHeight : JumpHeight;

		if( offset_jump_height > 0.5f ) {
			return 0;
		}

		// Defence ability scaling applied to the incoming amount.
		int charaOffsetAtk = Mathf.FloorToInt( damage * _param.GetAbilityDefence( _type, attacker ) );
		if( offset_jump_height > 0.1f ) {
			charaOffsetAtk = (int)(charaOffsetAtk * 1.5f);
			_isStateReq = eCharaState.DamageS;
			SetState( eCharaState.Wait );
			SetBehaviorIndex( _behaviorArray.Count ); // 解除
		}

		int healFlag = 0;
		float reducedOffsetAtkRate = 1.0f;
		float reducedOffsetAtkRate2 = 1.0f;
		// CalcAttackedPre may adjust the damage, flags, heal flag and both reduction rates. Those
		// rates also drive the text colour and motion in EffectDamage.
		_charaStatus.CalcAttackedPre( ref charaOffsetAtk, ref attackFlag, ref healFlag, ref reducedOffsetAtkRate, ref reducedOffsetAtkRate2, damageType );

		// とげと毒の影響
		charaOffsetAtk = Mathf.FloorToInt( charaOffsetAtk * reducedOffsetAtkRate * reducedOffsetAtkRate2 );

		// Criticalの場合はカットイン表示用情報
		if( (damageType == eDamageType.Normal) || (damageType == eDamageType.Critical) ) {
			// Only non-bullet normal or critical hits record the attacker; FixedUpdate clears this
			// at the end of the step.
			if( !Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISBULLET ) ) {

				// for カットイン表示
				_damagedTarget = attacker;
			}
		}

		// ガード
		bool isJamadharDefence = false;
		// Guard can only happen while idle, walking or guarding, and never against Skill or Force
		// damage. Shield jobs always guard bullets.
		if( (_state == eCharaState.Wait) || (_state == eCharaState.WaitWarn) || (_state == eCharaState.Walk) || (_state == eCharaState.WalkWarn) || (_state == eCharaState.Guard) ) {
			if( (damageType != eDamageType.Skill) && (damageType != eDamageType.Force) ) {
				// ジャマドハ
				if( Random.Range(0f,1f) < _param.guardRate ) {
					isJamadharDefence = true;
				}

				// 盾戦士は飛距離が少ないかつ防御に全振りだからか飛び道具に対してはガードが発生する　※スキル以外で
				if( _param.jobType == JOB_TYPE.SHIELD ) {
					if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISBULLET ) == true ) {
						isJamadharDefence = true;
					}
				}
			}
		}

		// Guarding is skipped while a counter is pending.
		if( (isJamadharDefence == true) && !_isCounterReq ) {

			// Guard keeps 40% of the damage unless HighGuard supplies its own param0: 50 damage
			// becomes 20.
			float guardPower = 0.4f;
			skillParameter highGuardSP = _param.GetAbility_Param0( ABILITY_TYPE.HighGuard, null );
			if( highGuardSP != null ) {
				guardPower = highGuardSP.param0;
			}
			charaOffsetAtk = Mathf.FloorToInt( charaOffsetAtk * guardPower );

			// ガードモーションは、死ぬメインのみ。
			if( _param.hp > charaOffsetAtk ) {
				_isStateReq = eCharaState.Guard;
				SetState( eCharaState.Wait );

				// フラッシュ演出
				_charaMat.SetShake( CharaMaterial.eShakeMode.OneShot, 0.4f, 1.0f );

				// ガード判定に変更
				damageType = eDamageType.Guard;
			}

			// カウンター判定
			skillParameter counterSkillProb = _param.GetAbility_Param0( ABILITY_TYPE.Counter, null );
			// A counter needs both Counter ability parts, a successful roll, and the attacker in
			// the near list. A null attacker never matches, so traps cannot be countered.
			if( counterSkillProb != null ) {
				skillParameter counterSkillEffect = _param.GetAbility_Param1( ABILITY_TYPE.Counter, null );
				if( counterSkillEffect != null ) {
					// スキルの発生率
					if( Random.Range(0f,1f) < counterSkillProb.param0 ) {

						// 相手が攻撃範囲内にいる場合のみ
						bool enableCounter = false;
						_nearEnemyList.ForEach( find => {
							if( find.Chara == attacker ) {
								enableCounter = true;
							}
						} );
						if( enableCounter ) {
							// カウンター後の隙をなくすため、行動時間セットと、行動タイマーのリセットも行う
							damageType = eDamageType.Counter;
							ResetActionTime( 0.0f );
							_isCounterReq = true;
							_counterRate = counterSkillEffect.param1;
						}
					}
				}
			}
		}

		// ダメージ演出
		EffectDamage( charaOffsetAtk, reducedOffsetAtkRate, reducedOffsetAtkRate2, damageType, attacker, attackFlag );

		// 実際の値反映
		if( (charaOffsetAtk > 0) || (damageType == eDamageType.Force) ) {
			int prevHp = _param.hp;
			_param.hp -= charaOffsetAtk;

			// レイドボスはここで更新する
			if(_param.isRaidBoss) {
				EnemyManager.Get().SetRaidHp( _param.hp );
			}

			// やられアニメーション設定
			if( damageType == eDamageType.Skill ) {
				// スキルによる被ダメージの場合は上書き(月戦士以外)
				if( !skillNoDamage ) {
					// Skill hits interrupt the current behavior unless skillNoDamage is set;
					// bosses are interrupted only while walking or waiting.
					if( (_param.moveType != MOVE_TYPE.BOSS) || ((_state == eCharaState.Walk) || (_state == eCharaState.Wait)) ) {
						_isStateReq = eCharaState.DamageS;
						SetState( eCharaState.Wait );
						SetBehaviorIndex( _behaviorArray.Count ); // 演出解除
					}
				}
			}

			_charaStatus.CalcAttackedPost( charaOffsetAtk, pushPower, attackFlag, healFlag, skillNoDamage );

			// Kill handling runs once, on the hit that takes HP from above zero to zero or below.
			if(prevHp>0) {
				if(_param.hp<=0) {
					if( attacker != null ) {
						// KILLUP
						List<skillParameter> killUpList = attacker._param.GetAbilityList( ABILITY_TYPE.KillUp );
						killUpList.ForEach( skillKillUp => {
							// Each KillUp ability grants its bonus to the attacker.
							attacker._param.AddSkillBonus( skillKillUp.param1, skillKillUp.param2, skillKillUp.param3 );
						} );

						// マナちゃんボーナス
						if( (attacker._type == eCharaType.PLAYER) && (_type == eCharaType.ENEMY) ) {
							skillParameter skillManaMaster = attacker._param.GetAbility_Param0( ABILITY_TYPE.ManaHunter );
							if( skillManaMaster != null ) {
								if( Random.Range(0f,1f) < skillManaMaster.param0 ) {
									_playerManager.GenerateManaBonus( _transform.position );
								}
							}
						}

						// 行動時間リセット
						attacker.ResetReturnTime();
					}

					// Records whether the latest enemy kill came from a skill.
					if(_type == eCharaType.ENEMY) {
						// キャラクターのスキルによる倒しか、通常による倒しか判定
						if(damageType == eDamageType.Skill) {
							_playerManager.skillFinish = true;
						} else {
							_playerManager.skillFinish = false;
						}
					}
				}
			}


			// 20140108 同じモーション内でも瀕死状態にする
			if( _type == eCharaType.PLAYER ) {
				// Re-applying the state lets SetState swap idle or walk to the warning clip once
				// HP falls to 20%.
				if( (_state == eCharaState.Wait) || (_state == eCharaState.Walk) ) {
					if( (float)_param.hp / _param.hpMax <= 0.2f ) {
						SetState( _state );
					}
				}
			}
		}
		// Returns the reduced amount even when a guard or zero result left HP unchanged.
		return charaOffsetAtk;
	}

	// ***************************************************************************
	// 回復
	// ***************************************************************************
	public void Heal( int healValue, int attackFlag, bool isSpecial ) {
		// HPゼロ以下の場合、処理しない
		if( !IsAlive() ) {
			// Dead characters cannot be healed.
			return;
		}

		int prevHp = _param.hp;
		// Capped at hpMax, and the text shows the real gain: 90 of 100 HP healed by 30 shows +10.
		_param.hp = Mathf.Min(_param.hpMax, _param.hp + healValue );

		// レイドボスはここで更新する
		if(_param.isRaidBoss) {
			EnemyManager.Get().SetRaidHp( _param.hp );
		}

		// ダメージテキスト表示
		string s = "+" + (_param.hp-prevHp).ToString();
		_statusGage.SetResultText( s, Color.green );

		Vector3 pos = _transform.position + GroundManager.GetOffsetEffect();
		Vector3 scale = _bodyTransform.localScale;

		// 回復エフェクト
		EffectManager.SetParticleSystem( (isSpecial == true) ? "Prefab/BtEffect_SP_Heal" : "Prefab/BtEffect_NM_Heal", pos, scale );

		// キャラクター演出
		if( _param.hp - prevHp > 0 ) {
			// フラッシュ演出
			_charaMat.SetHeal();
		}

		// ヒール効果
		_charaStatus.CalcHeal( attackFlag );

		// 20140108 同じモーション内でも瀕死状態にする
		if( _type == eCharaType.PLAYER ) {
			// Above 20% HP, SetState swaps a warning clip back to the normal clip.
			if( (_state == eCharaState.WaitWarn) || (_state == eCharaState.WalkWarn) ) {
				if( (float)_param.hp / _param.hpMax > 0.2f ) {
					SetState( _state );
				}
			}
		}
	}

	// ***************************************************************************
	// 攻撃力アップに不向きな状態を検査するため、hasでなくis
	// ***************************************************************************
	public void SetBerserk( bool flag ) {
		_berserk = flag;
	}

	// ***************************************************************************
	// ウェーブボーナス実行
	// ***************************************************************************
	public void ExecWaveBonus() {
		// Only the last WaveUp ability applies, while every WaveHeal applies. A param0 of 0.1 on
		// 200 max HP heals 20.
		skillParameter skillWaveUp = _param.GetAbilityLast( ABILITY_TYPE.WaveUp );
		if( skillWaveUp != null ) {
			_param.AddSkillBonus( skillWaveUp.param1, skillWaveUp.param2, skillWaveUp.param3 );
		}

		List<skillParameter> skillWaveHeal = _param.GetAbilityList( ABILITY_TYPE.WaveHeal );
		skillWaveHeal.ForEach( skillParam => {
			Heal( Mathf.FloorToInt(_param.hpMax * skillParam.param0), 0, false );
		} );
	}

	// ***************************************************************************
	// 死亡時行動
	// ***************************************************************************
	public void ExecDeadBonus() {
		List<skillParameter> skillRevengeList = _param.GetAbilityList( ABILITY_TYPE.Revenge );
		skillRevengeList.ForEach( skillRevenge => {
			// Each Revenge ability registers one support effect built from its parameters.
			_charaStatus.SetSupport( null, skillRevenge.param1, skillRevenge.param3, (int)skillRevenge.flag, 0, skillRevenge.param0 );
		} );
	}

	// ***************************************************************************
	// スキル要求を出す
	// ***************************************************************************
	public virtual void RequestSkill( float chainRate ) {
		_skillRequest = true;
		_skillChainRate = chainRate;

		List<skillParameter> skillExtraList = _param.GetAbilityList( ABILITY_TYPE.ExtraChainRate );
		skillExtraList.ForEach( skillParam => {
			// Each ExtraChainRate multiplies the rate: 0.5 with 1.2 gives 0.6.
			_skillChainRate *= skillParam.param0;
		} );
	}

	// ***************************************************************************
	// 作成時に呼ばれる。
	// ***************************************************************************
	public virtual void OnAdd() {
	}

	// ***************************************************************************
	// 削除時に呼ばれる。
	// ***************************************************************************
	public virtual void OnDelete() {

		// ここで宝箱を作成
		if( _type == eCharaType.ENEMY ) {

			Vector3 dropPos = _bodyTransform.position;
			// Treasure spawns one unit above the body, and only for enemies whose spawn info has a
			// treasure.
			dropPos.y++;

			if(_enemyInfo != null) {
				if( _enemyInfo.treasure != TreasureType.None ) {
					_battleManager.ProduceTreasureBox( dropPos, _enemyInfo.treasure, _enemyInfo.enemyIdx, _param.isRaidBoss );
				}
			}
		}
	}
	/************************************************
	 * ジャンプ用関数類
	 ************************************************/
	// ジャンプ中か？
	public bool isJump() {
		bool	rtCode = this._jumpWork._bJump ;
		return rtCode ;
	}
	// ジャンプ率
	public float getjumpRate() {
		float rtRate = this._jumpWork._fJumpRate ;
		return rtRate ;
	}
	// ジャンプ開始
	public void setJump( float all_time,
	                     float max_height,
	                     ref Vector3 pos ) {
		// Both overloads reset progress and record the start position. A negative duration becomes
		// 0.1; this one also moves the root toward pos during the jump.
		this._jumpWork._bJump = true ;
		this._jumpWork._bSetjumpTarget = true ;
		this._jumpWork._fJumpAllTime   = all_time ;
		this._jumpWork._fJumpPassTime  = 0.0f ;
		this._jumpWork._fJumpMaxHeight = max_height ;
		this._jumpWork._fJumpRate      = 0.0f ;
		this._jumpWork._posJumpStart   = this._transform.position ;
		this._jumpWork._posJumpTarget  = pos ;
		
		if( this._jumpWork._fJumpAllTime < 0 ) {
			this._jumpWork._fJumpAllTime = 0.1f ;
		}
	}
	// ジャンプ開始
	// ターゲット無しバージョン
	public void setJump( float all_time,
	                     float max_height ) {
		this._jumpWork._bJump = true ;
		this._jumpWork._bSetjumpTarget = false ;
		this._jumpWork._fJumpAllTime   = all_time ;
		this._jumpWork._fJumpPassTime  = 0.0f ;
		this._jumpWork._fJumpMaxHeight = max_height ;
		this._jumpWork._fJumpRate      = 0.0f ;
		this._jumpWork._posJumpStart   = this._transform.position ;

		if( this._jumpWork._fJumpAllTime < 0 ) {
			this._jumpWork._fJumpAllTime = 0.1f ;
		}
	}
	// ジャンプ更新
	private void updateJump() {
		// 時間更新
		float offset_time = BattleManager.GetDeltaTime() ;
		// Progress is elapsed time over total. Once it passes 1 it is clamped and the jump ends on
		// this update.
		this._jumpWork._fJumpPassTime += offset_time ;
		
		// ジャンプパーセント更新
		float jump_rate = this._jumpWork._fJumpPassTime / this._jumpWork._fJumpAllTime ;
		// 終了してたら
		if( jump_rate > 1.0f ) {
			jump_rate = 1.0f ;
			this._jumpWork._bJump = false ;
		}
		// ジャンプパーセントを保存
		this._jumpWork._fJumpRate = jump_rate ;
		// 高さを更新
		Vector3 offset_pos = this._bodyTransform.position ;
		// Sine arc that peaks at rate 0.5 and returns to the baseline at 1: max 2 at rate 0.25
		// gives about 1.41.
		this.JumpHeight = this._jumpWork._fJumpMaxHeight * Mathf.Sin( Mathf.PI * jump_rate ) ;
		offset_pos.y = this._fDefaultBodyY + this.JumpHeight ;
		this._bodyTransform.position = offset_pos ;
		
		// 横移動
		if( this._jumpWork._bSetjumpTarget == true ) {
			// Only x and z are interpolated linearly, so the root's y is left alone while the body
			// carries the height.
			Vector3 diff = this._jumpWork._posJumpTarget - this._jumpWork._posJumpStart ;
			diff = this._jumpWork._posJumpStart + ( diff * jump_rate ) ;
			Vector3 offset_pos2 = this._transform.position ;
			offset_pos2.x = diff.x ;
			offset_pos2.z = diff.z ;
			this._transform.position = offset_pos2 ;
		}
	}
}
