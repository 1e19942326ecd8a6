/*
 * Runs a character's unique skill as a battle behavior. CheckEntry decides each frame whether a
 * skill starts: from a pending _skillRequest on the character or, for enemies with a positive
 * autoSkill, from a countdown that raises that request itself. StartSkill resets the
 * per-activation flags and counters, and Execute then calls ExecSkill every frame, which
 * dispatches on atvSkillID to one Exec_ method. Most Exec_ methods fire once, when the animation
 * ends or ExecActionEvent sets _bAttackReq, then set _bAttack so later frames do nothing; repeat,
 * rain, dash and the two locked skills act across several frames using the shared counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using chUtils;

/// <summary>
/// Character Behavior - Skill 固有スキル行動
/// 固有スキルの実行処理
/// </summary>
public class bhSkill : baseBehavior
{
    /// <summary>
    /// Set once a one-shot skill has applied its effect; the single-hit Exec_ methods return at
    /// their top while it is true, so an activation applies at most once even though ExecSkill runs
    /// every frame.
    /// </summary>
    private bool	_bAttack;		///< 攻撃済みフラグ
    /// <summary>
    /// Raised by ExecActionEvent and cleared by the one-shot handlers after they fire; repeat, rain
    /// and dash never clear it, so once raised they keep running every frame until the behavior
    /// ends.
    /// </summary>
    private bool	_bAttackReq;	///< 攻撃発生請求フラグ
    /// <summary>
    /// Only the locked skills set this; Execute ends the behavior on it because those skills loop
    /// their animation and never report an animation end.
    /// </summary>
    private bool	_bEndReq;		///< 終了請求フラグ
    /// <summary>
    /// Keeps the hit sound to one play per activation in handlers that run over several frames.
    /// </summary>
    private bool	_bSeHit;		///< ヒットSE再生済みフラグ

    /// <summary>
    /// Countdown between repeated hits; StartSkill zeroes it, so the first hit of a repeat or rain
    /// skill lands on the first qualifying frame.
    /// </summary>
    private float	_timeCounter;	///< 攻撃発生間隔時間用カウンタ
    /// <summary>
    /// The dash skill stores its destination x here once per activation.
    /// </summary>
    private float	_valueCounter;	///< バリューカウンタ（用途は都度様々）
    /// <summary>
    /// Number of hits already made by repeat and rain skills in this activation.
    /// </summary>
    private int		_numCounter;	///< 攻撃回数用カウンタ
    /// <summary>
    /// Lets the dash skill compute its destination only on its first active frame.
    /// </summary>
    private bool	_initFlag;		///< 初期化済みフラグ

    /// <summary>
    /// Enemy auto-skill countdown in seconds, seeded from autoSkill in the constructor and reset to
    /// autoSkill after every auto request.
    /// </summary>
    private float _skillTime;      ///< Enemy用自動発動時間

    // continuity用ターゲットIDリスト
    private List<int>   _targetList = new List<int>();

    /// <summary>
    /// スキル発動回復対象
    /// </summary>
    private enum eHealTarget
    {
        /// <summary>
        /// Exec_HEAL builds a one-element list holding the caster for this target.
        /// </summary>
        Own,    ///< 自分対象
        All,    ///< 味方全員対象
        Rand,   ///< 味方ランダム対象
        /// <summary>
        /// Picks the ally with the lowest hp/hpMax ratio, breaking ties by x position.
        /// </summary>
        Weak,   ///< 最もピンチな味方対象
    }

    /// <summary>
    /// 回復スキルモード種類
    /// </summary>
    private enum eHealMode
    {
        Life = 0,   ///< 通常回復
        Support,    ///< サポート回復
        Addition,   ///< 付与バフ
        Shield,     ///< シールド回復
    }

#region Initialize
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="chr">キャラクター情報</param>
    public bhSkill(CharaBehavior chr) : base(chr) {
        // The skill cooldown value autoSkill is copied here so the enemy's first auto skill comes
        // one full interval after the battle starts counting.
        mode = eBehaviorMode.Skill;
        _skillTime = _chara._param.autoSkill;
    }
#endregion

    /// <summary>
    /// スキル発動チェック
    /// </summary>
    // PUBLIC
    public override bool CheckEntry()
    {
        // A player character reaches the _skillRequest check below directly; only enemies with
        // autoSkill above zero run the countdown.
        BattleParam param = _chara._param;

        // 敵専用 自動発動スキル実行チェック
        if( _chara._type == eCharaType.ENEMY && param.autoSkill > 0f )
        {
            SKILL_TYPE skill = (SKILL_TYPE)param.atvSkillID;
            // IDs below 8 are handled as attacks and shots: the countdown pauses before the
            // character starts and fires only in Wait. If the timer reaches zero in another state
            // it keeps going negative and fires on the first Wait frame.
            if( (int)skill < 8 )
            {
                // 攻撃スキル射撃スキルなど
                if(_chara.GetState() != eCharaState.NotStart)
                {
                    _skillTime -= BattleManager.GetDeltaTime();
                }

                // Example: autoSkill 5 and 60 frames per second; about 300 frames after starting,
                // the timer is at or below zero, and once the character is in Wait it is reset to
                // 5 and a request is made.
                if ( _skillTime <= 0f && _chara.GetState() == eCharaState.Wait ) {
                    _skillTime = param.autoSkill;

                    // 指揮値1固定で発動要請
                    _chara.RequestSkill( 1f );
                }
            }
            else if( skill == SKILL_TYPE.SUMMON )
            {
                // 召喚スキル
                _skillTime -= BattleManager.GetDeltaTime();

                // Summoning counts down in every state but is held back while the enemy count from
                // GetMemberCount with these filters is above 9; the timer then stays at or below
                // zero and fires on the first frame the count drops to 9 or fewer.
                if (_skillTime <= 0f && 
                    _battleManager.GetMemberCount(eCharaType.ENEMY, false, false, true, false) <= 9) {
                    _skillTime = param.autoSkill;

                    // 指揮値1固定で発動要請
                    _chara.RequestSkill( 1f );
                }
            }
            else
            {
                // それ以外
                _skillTime -= BattleManager.GetDeltaTime();

                // All other skill types fire as soon as the timer expires, regardless of state.
                if ( _skillTime <= 0f ) {
                    _skillTime = param.autoSkill;

                    // 指揮値1固定で発動要請
                    _chara.RequestSkill( 1f );
                }
            }
        }

        // The request is consumed here whichever path raised it, so each request starts exactly
        // one activation.
        if( _chara._skillRequest )
        {
            _chara._skillRequest = false;

            this.StartSkill();
            return true;
        }

        return false;
    }

    /// <summary>
    /// 固有スキルを開始する
    /// </summary>
    private void StartSkill()
    {
        // Every per-activation field is reset here because the same bhSkill instance is reused for
        // each activation; a stale _bAttack would make the next skill do nothing.
        _chara.SetState( eCharaState.Skill );
        _bAttack		= false;
        _bAttackReq		= false;
        _bEndReq		= false;
        _bSeHit			= false;
        _timeCounter	= 0f;
        _valueCounter	= 0f;
        _numCounter		= 0;
        _initFlag		= false;
        _targetList.Clear();

        // スキル実行開始時設定
        SKILL_TYPE skill = (SKILL_TYPE)_chara._param.atvSkillID;
        // Normal and repeat attacks turn toward their actual target at hit time instead, so only
        // other skills get the fixed facing for this side.
        if( skill != SKILL_TYPE.ATTACK_NORMAL &&
            skill != SKILL_TYPE.ATTACK_REPEAT )
        {
            // スキルの演出的にキャラの向きを変更
            _chara._charaMat.SetDirection(_chara._type);
        }

        if( skill == SKILL_TYPE.LOCKED_SUPPORT ||
            skill == SKILL_TYPE.LOCKED_CURSE )
        {
            // Looping keeps the animation playing, so Execute never sees an animation end and
            // these skills finish only through _bEndReq.
            _chara._animState.wrapMode = WrapMode.Loop;
        }
    }

    /// <summary>
    /// 固有スキル実行（更新時）
    /// </summary>
    // PUBLIC
    public override bool Execute()
    {
        // 死んだ
        if( !_chara.IsAlive() )
        {
            // Returning true ends the behavior immediately, without running the skill's handler
            // for this frame.
            return true;
        }

        // When the animation has stopped, the handlers treat it as the firing moment even if no
        // action event arrived.
        bool isAnimEnd = _chara._anim.isPlaying == false;
        // If the current animation state is not the one named after eCharaState.Skill, the skill
        // motion is considered over and is also passed as motionEnd.
        bool bSkillAnimName = (eCharaState.Skill.ToString() != _chara._animState.name);
        // The handler runs before the end check, so on the frame the animation ends a one-shot
        // skill still fires before the behavior finishes.
        this.ExecSkill(isAnimEnd || bSkillAnimName);

        // アクション終了
        if( isAnimEnd || _bEndReq )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// ActionEvent 受取時コールバック関数（親クラスをオーバーライド）
    /// </summary>
    // PUBLIC
    public override void ExecActionEvent()
    {
        // Raised from the animation's action event; handlers use it as the firing moment, usually
        // earlier than the animation end.
        _bAttackReq = true;
    }

    /// <summary>
    /// スキル実行
    /// </summary>
    /// <param name="motionEnd">モーション終了</param>
    private void ExecSkill( bool motionEnd )
    {
        // atvSkillID is cast straight to SKILL_TYPE, so each ID must match a case here; several
        // IDs share Exec_HEAL with different target and mode pairs.
        switch( (SKILL_TYPE)_chara._param.atvSkillID )
        {
        case SKILL_TYPE.ATTACK_NORMAL:	// 通常攻撃
            this.Exec_ATTACK_NORMAL( motionEnd );
            break;
        case SKILL_TYPE.ATTACK_REPEAT:	// 繰り返し攻撃
            this.Exec_ATTACK_REPEAT( motionEnd );
            break;
        case SKILL_TYPE.ATTACK_DASH:	// 突きぬける攻撃
            this.Exec_ATTACK_DASH( motionEnd );
            break;
        case SKILL_TYPE.ATTACK_AREA:	// 範囲攻撃
            this.Exec_ATTACK_AREA( motionEnd );
            break;
        case SKILL_TYPE.ATTACK_ALL:		// 全体攻撃
            this.Exec_ATTACK_ALL( motionEnd );
            break;
        case SKILL_TYPE.SHOOT_NORMAL:	// 通常射撃
            this.Exec_SHOOT_NORMAL( motionEnd );
            break;
        case SKILL_TYPE.SHOOT_BACK:		// 逆方向射撃
            this.Exec_SHOOT_BACK( motionEnd );
            break;
        case SKILL_TYPE.SHOOT_RANDOM:	// 降雨射撃
            this.Exec_SHOOT_RANDOM( motionEnd );
            break;
        case SKILL_TYPE.CREATE_WALL:	// 壁生成
            this.Exec_CREATE_WALL( motionEnd );
            break;
        case SKILL_TYPE.CREATE_TRAP:	// 落とし穴生成
            this.Exec_CREATE_TRAP( motionEnd );
            break;
        case SKILL_TYPE.HEAL_OWN:		// 全回復_対自分
            this.Exec_HEAL( motionEnd, eHealTarget.Own,  eHealMode.Life );
            break;
        case SKILL_TYPE.HEAL_ALL:		// 全回復_対全体
            this.Exec_HEAL( motionEnd, eHealTarget.All,  eHealMode.Life );
            break;
        case SKILL_TYPE.SUPPORT_RANDOM:	// ランダム補助
            this.Exec_HEAL( motionEnd, eHealTarget.Rand, eHealMode.Support );
            break;
        case SKILL_TYPE.SUPPORT_OWN:	// 補助_対自分
            this.Exec_HEAL( motionEnd, eHealTarget.Own,  eHealMode.Support );
            break;
        case SKILL_TYPE.SUPPORT_ALL:	// 補助_対味方全体
            this.Exec_HEAL( motionEnd, eHealTarget.All,  eHealMode.Support );
            break;
        case SKILL_TYPE.SHIELD_OWN:		// シールド_対自分
            this.Exec_HEAL( motionEnd, eHealTarget.Own,  eHealMode.Shield );
            break;
        case SKILL_TYPE.SHIELD_ALL:		// シールド_対全体
            this.Exec_HEAL( motionEnd, eHealTarget.All,  eHealMode.Shield );
            break;
        case SKILL_TYPE.GATHER_ENEMY:	// 敵を引き寄せる
            this.Exec_GATHER( motionEnd );
            break;
        case SKILL_TYPE.SUMMON:	// 召喚
            this.Exec_SUMMON( motionEnd );
            break;
        case SKILL_TYPE.DAMAGED_ATTACK:	// 最大HP領域実行攻撃
            this.Exec_DAMAGED_ATTACK( motionEnd );
            break;
        case SKILL_TYPE.DAMAGED_SHOOT:	// 最大HP領域射撃
            this.Exec_DAMAGED_SHOOT( motionEnd );
            break;
        case SKILL_TYPE.DAMAGED_SUPPORT:// 最大HP領域補助
            this.Exec_DAMAGED_SUPPORT( motionEnd );
            break;
        case SKILL_TYPE.ATTACK_FRONT:	// 全体攻撃_対前方のみ
            this.Exec_ATTACK_FRONT( motionEnd );
            break;
        case SKILL_TYPE.LOCKED_SUPPORT:	// 補助
            this.Exec_LOCKED_SUPPORT( motionEnd );
            break;
        case SKILL_TYPE.LOCKED_CURSE:	// 妨害
            this.Exec_LOCKED_CURSE( motionEnd );
            break;
        case SKILL_TYPE.ADDITION_OWN:	// 付与_対自分
            this.Exec_HEAL( motionEnd, eHealTarget.Own,  eHealMode.Addition );
            break;
        case SKILL_TYPE.ADDITION_ALL:	// 付与_対味方全体
            this.Exec_HEAL( motionEnd, eHealTarget.All,  eHealMode.Addition );
            break;
        case SKILL_TYPE.REGENERATION_ALL:	// 再生効果付与
            this.Exec_REGENERATION( motionEnd, eHealTarget.All );
            break;
        case SKILL_TYPE.HEAL_WEAK:	// 回復_対ピンチ味方
            this.Exec_HEAL( motionEnd, eHealTarget.Weak, eHealMode.Life );
            break;
        default:
            {
                // An unknown ID asserts and puts the character back to Wait directly; Execute
                // still waits for the animation to end before finishing.
                string err = "****** Warninig!!! 无效的Skill码!!! => " + _chara._param.atvSkillID + "\n";
                DebugUtils.Assert(false, err);
                _chara._state = eCharaState.Wait;
            }
            break;
        }
    }

    /// <summary>
    /// 固有スキルのターゲットキャラ取得
    /// </summary>
    private CharaBehavior GetTargetEnemy()
    {
        // Returns null when the near-enemy list is empty, so callers check the list count first.
        CharaBehavior targetChara = null;
        if ( _chara._nearEnemyList.Count > 0 ) {
            // Defaults to the first near enemy; the loop below replaces it with the current
            // _enemyTarget only when that character is also in the near list.
            targetChara = _chara._nearEnemyList[ 0 ].Chara;

            if ( _chara._enemyTarget != null ) {
                _chara._nearEnemyList.ForEach( delegate( Pair<CharaBehavior, float> target ) {
                    if ( target.Chara == _chara._enemyTarget ) {
                        targetChara = _chara._enemyTarget;
                    }
                } );
            }
        }

        return targetChara;
    }


    /// <summary>
    /// [ATTACK_NORMAL] 通常攻撃
    /// </summary>
    private void Exec_ATTACK_NORMAL( bool motionEnd )
    {
        // Single hit per activation: once _bAttack is set the rest of the skill frames do nothing.
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;

            if( _chara._nearEnemyList.Count > 0 )
            {
                // Damage is atk times skillparam1 times the chain rate, floored. Example: atk 100,
                // skillparam1 1.5, chain rate 1.2 gives 180.
                int atkVal = Mathf.FloorToInt( btlPrm.atk                           // ATTACK * 
                                               * btlPrm.skillparam1 						// 攻撃倍率 *
                                               * _chara._skillChainRate                     //*スキルチェイン中倍率
                                             );

                // 全体攻撃か
                if( Constants.GetAttackFlag( btlPrm.skillflag, ATTACK_FLAG.MULTIHIT ) )
                {
                    // With MULTIHIT every near enemy takes the full atkVal, with skillparam3
                    // passed as the distribution value.
                    _chara._nearEnemyList.ForEach( delegate( Pair<CharaBehavior,float> elm ) {
                        // skillparam3 DamageDistributionValue
                        _chara.Attack( eDamageType.Skill, elm.Chara, atkVal, btlPrm.skillparam3, btlPrm.skillflag );
                    } );
                }
                else
                {
                    // シングル攻撃
                    CharaBehavior targetChara = this.GetTargetEnemy();

                    // スキルの演出的にキャラの向きを変更
                    float dirX = targetChara._transform.position.x - _chara._transform.position.x;
                    // A gap under 0.01 leaves the facing unchanged; a target at lower x turns the
                    // character to the player-side facing, otherwise to the enemy-side facing.
                    if( Mathf.Abs( dirX ) > 0.01f )
                    {
                        _chara._charaMat.SetDirection( dirX < 0f ? eCharaType.PLAYER : eCharaType.ENEMY );
                    }

                    // skillparam3 DamageDistributionValue
                    _chara.Attack( eDamageType.Skill, targetChara, atkVal, btlPrm.skillparam3, btlPrm.skillflag );

                }
            }

            // ヒットSE登録
            if( !_bSeHit )
            {
                // The hit sound plays even when no enemy was near, since it is outside the list
                // check.
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }

            // Clearing the request together with setting _bAttack keeps later action events from
            // re-firing.
            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [ATTACK_REPEAT_01] 繰り返し攻撃
    /// </summary>
    private void Exec_ATTACK_REPEAT( bool motionEnd )
    {
        // 繰り返し攻撃
        // ・skillparam3回、skillparam2間隔で攻撃
        // ・ゲージアクションの発射タイミングで攻撃
        if( motionEnd || _bAttackReq )
        {
            // The countdown only starts after the first trigger, because this whole block waits
            // for motionEnd or the request.
            _timeCounter -= BattleManager.GetDeltaTime();
            BattleParam btlPrm = _chara._param;
            // _numCounter starts at 0 and the test is <=, so skillparam3 = 3 with skillparam2 =
            // 0.5 gives four hits, at about 0, 0.5, 1.0 and 1.5 seconds after the trigger.
            if( _numCounter <= (int)btlPrm.skillparam3 && _timeCounter <= 0f )
            {
                _timeCounter = btlPrm.skillparam2;
                _numCounter += 1;		// AttackFlgではないので注意

                int atkVal = Mathf.FloorToInt( btlPrm.atk                           // ATTACK * 
                                               * btlPrm.skillparam1 					// 攻撃倍率 *
                                               * _chara._skillChainRate                     //*スキルチェイン中倍率
                                             );

                if( _chara._nearEnemyList.Count > 0 )
                {
                    // 全体攻撃か
                    if( Constants.GetAttackFlag( btlPrm.skillflag, ATTACK_FLAG.MULTIHIT ) )
                    {
                        _chara._nearEnemyList.ForEach( delegate( Pair<CharaBehavior,float> elm ) {
                            // Repeat hits pass 0 as the distribution value, unlike the normal
                            // attack, which passes skillparam3.
                            _chara.Attack( eDamageType.Skill, elm.Chara, atkVal, 0f, btlPrm.skillflag );
                        } );
                    }
                    else
                    {
                        // シングル攻撃
                        CharaBehavior targetChara = this.GetTargetEnemy();

                        // スキルの演出的にキャラの向きを変更
                        float dirX = targetChara._transform.position.x - _chara._transform.position.x;
                        if( Mathf.Abs( dirX ) > 0.01f )
                        {
                            _chara._charaMat.SetDirection( dirX < 0f ? eCharaType.PLAYER : eCharaType.ENEMY );
                        }

                        // DamageDistributionValue
                        _chara.Attack( eDamageType.Skill, targetChara, atkVal, 0f, btlPrm.skillflag );
                    } 
                }
            }

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }
        }
    }

    /// <summary>
    /// [ATTACK_DASH] ダッシュアタック
    /// </summary>
    private void Exec_ATTACK_DASH( bool motionEnd )
    {
        // The dash starts moving only after the trigger and then keeps moving every frame, because
        // _bAttackReq is never cleared here.
        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            Transform cTransform = _chara._transform;
            if( !_initFlag )
            {
                // 行き先目的地
                float dir = (_chara._type == eCharaType.PLAYER) ? (-btlPrm.skillparam2) : (btlPrm.skillparam2);
                _valueCounter = cTransform.position.x + dir;

                // 初期化済みにする
                _initFlag = true;
            }

            // 前へ移動
            Vector3 moveTo = cTransform.position;
            // Each frame closes 10 percent of the remaining gap, scaled by battle speed. Example:
            // destination 2, position 5, speed 1: the step targets 4.7, then about 4.43.
            moveTo.x = cTransform.position.x + ( _valueCounter - cTransform.position.x ) * 0.1f
                        * _battleManager.GetBattleSpeed();
            _chara.MoveTo( moveTo, true );

            // まだ攻撃してない
            if( !_bAttack )
            {
                // 一定距離以上移動したら
                // →攻撃
                if( Mathf.Abs( _valueCounter - cTransform.position.x ) > 0.2f )
                {
                    // 攻撃計算
                    if( _chara._nearEnemyList.Count > 0 )
                    {
                        int atkVal = Mathf.FloorToInt( btlPrm.atk                       // ATTACK * 
                                                       * btlPrm.skillparam1 					// 攻撃倍率 *
                                                       * _chara._skillChainRate                 //*スキルチェイン中倍率
                                                      );

                        // 全体攻撃か
                        if( Constants.GetAttackFlag( btlPrm.skillflag, ATTACK_FLAG.MULTIHIT ) )
                        {
                            _chara._nearEnemyList.ForEach( delegate( Pair<CharaBehavior,float> elm ) {
                                // Multi-hit dashes never set _bAttack, so they keep checking every
                                // frame while the gap is large; _targetList of _index values makes
                                // each enemy take damage only once per dash.
                                if( _targetList.IndexOf( elm.Chara._index ) < 0 )
                                {
                                    // 重複ヒットしない
                                    _chara.Attack( eDamageType.Skill, elm.Chara, atkVal, btlPrm.skillparam3, btlPrm.skillflag );
                                    _targetList.Add( elm.Chara._index );
                                }
                            } );
                        }
                        else
                        {
                            // Without MULTIHIT the first near enemy is hit once and _bAttack stops
                            // further hits, while the movement above continues.
                            _chara.Attack( eDamageType.Skill, _chara._nearEnemyList[ 0 ].Chara, atkVal, btlPrm.skillparam3, btlPrm.skillflag );
                            _bAttack = true;
                        }
                    }
                }
            }

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", cTransform.position );
                _bSeHit = true;
            }
        }
    }

    /// <summary>
    /// [ATTACK_AREA] 範囲攻撃
    /// </summary>
    private void Exec_ATTACK_AREA( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            // Targets are always the opposite side from the caster.
            eCharaType tgtType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;

            int atkVal = Mathf.FloorToInt( btlPrm.atk                       // ATTACK * 
                                           * btlPrm.skillparam1 		            // 攻撃倍率 *
                                           * _chara._skillChainRate                   //*スキルチェイン中倍率
                                         );

            // FindNear collects opposing characters around the caster with skillparam2 as its
            // range argument; each one found takes the full atkVal.
            List<Pair<CharaBehavior,float>> plist = _battleManager.FindNear( _chara, tgtType, btlPrm.skillparam2 );

            plist.ForEach( delegate( Pair<CharaBehavior,float> tgt ) {
                _chara.Attack( eDamageType.Skill, tgt.Chara, atkVal, 0f, btlPrm.skillflag );
            } );

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [ATTACK_ALL] 全体攻撃
    /// </summary>
    private void Exec_ATTACK_ALL( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            eCharaType tgtType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;

            int atkVal = Mathf.FloorToInt( btlPrm.atk                       // ATTACK * 
                                           * btlPrm.skillparam1 	                // 攻撃倍率 *
                                           * _chara._skillChainRate                   //*スキルチェイン中倍率
                                         );

            // ATTACK_ALL hits every member that GetMemberList returns for the opposing side, with
            // no range check.
            List<CharaBehavior> plist = _battleManager.GetMemberList( tgtType, true, false, true, false );

            plist.ForEach( delegate( CharaBehavior chr ) {
                // The distribution value here is skillparam3 scaled by the chain rate, unlike the
                // other attacks, which pass it unscaled or as 0.
                _chara.Attack( eDamageType.Skill, chr, atkVal, btlPrm.skillparam3 * _chara._skillChainRate, btlPrm.skillflag );
            } );

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [SHOOT_NORMAL] 通常射撃
    /// </summary>
    private void Exec_SHOOT_NORMAL( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;

            int atkVal = Mathf.FloorToInt( btlPrm.atk                       // ATTACK * 
                                           * btlPrm.skillparam1 					// 攻撃倍率 *
                                           * _chara._skillChainRate                     //*スキルチェイン中倍率
                                         );

            // 発射方向
            float dir = ( _chara._type == eCharaType.PLAYER ) ? -1f : 1f;

            //「直進する射撃」弾エフェクトを生成
            // 魔法か
            int effFlag = btlPrm.effectFlag;
            string effectName;
            bool isArr = false;

            // Wizards fire a lance effect with isArrow false; every other job fires an arrow. ICE
            // is tested before FIRE, so with both flags set the ice effect is used.
            if( btlPrm.jobType == JOB_TYPE.WIZARD )
            {
                isArr = false;
                effectName = "Prefab/BtEffect_SP_MgLance_Ene_a";
         
                if( Constants.GetEffectFlag( effFlag, EFFECT_FLAG.ICE ) )
                {
                    effectName = "Prefab/BtEffect_SP_MgLance_Ice_a";
                }
                else if( Constants.GetEffectFlag( effFlag, EFFECT_FLAG.FIRE ) )
                {
                    effectName = "Prefab/BtEffect_SP_MgLance_Fire_a";
                }
            }
            else
            {
                isArr = true;

                effectName = "Prefab/BtEffect_SP_ArrowHardNml_b";
         
                if( Constants.GetEffectFlag( effFlag, EFFECT_FLAG.ICE ) )
                {
                    effectName = "Prefab/BtEffect_SP_ArrowHardIce_b";
                }
                else if( Constants.GetEffectFlag( effFlag, EFFECT_FLAG.FIRE ) )
                {
                    effectName = "Prefab/BtEffect_SP_ArrowHardFire_b";
                }
            }

            GameObject bullet = new GameObject( "bullet" );
            // The prefab path gets the "Effect/" prefix here; the bullet is an empty object that
            // receives the effect, and damage is delivered by the Bullet component.
            GameObject eff = Object.Instantiate( Resources.Load( "Effect/" + effectName ) ) as GameObject;

            Bullet bulletScript = bullet.AddComponent<Bullet>();

            // Horizontal speed only: shotSpeed times the side direction, for example 8 for an
            // enemy and -8 for a player.
            Vector2 bulletSpeed = new Vector2( btlPrm.shotSpeed * dir, 0f );
            bulletScript.Initialize( eff, _chara, _chara._type, bulletSpeed, atkVal, btlPrm.skillflag, eDamageType.Skill );
            bulletScript.isArrow = isArr;

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [SHOOT_BACK] 逆方向射撃
    /// </summary>
    private void Exec_SHOOT_BACK( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;

            int atkVal = Mathf.FloorToInt( btlPrm.atk                           // ATTACK * 
                                           * btlPrm.skillparam1 					    // 攻撃倍率 *
                                           * _chara._skillChainRate                     //*スキルチェイン中倍率
                                         );

            // The ISAIRSTRIKE flag is added on top of the skill's own flags for every strike this
            // skill deals.
            int atkFlag = Constants.AddAttackFlag( btlPrm.skillflag, ATTACK_FLAG.ISAIRSTRIKE );

            eCharaType tgtType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;

            // 指定方向に射撃エフェクトを生成
            bool isEnemy = _chara._type == eCharaType.ENEMY;
            bool isPlayer = _chara._type == eCharaType.PLAYER;

            // FindLine is searched to distance 100 with the two side flags, and only the last
            // entry of its result is struck.
            List<Pair<CharaBehavior, float>> plist = _battleManager.FindLine(_chara, tgtType, 100f, isEnemy, isPlayer);
            if (plist.Count > 0)
            {
                // The strike runs as a coroutine on the character, so its damage lands 0.4 seconds
                // later, after this method and possibly the behavior have finished.
                _chara.StartCoroutine(AirStrike(plist[plist.Count - 1].Chara,
                                                atkVal, atkFlag));
            }

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [SHOOT_RANDOM] 降雨射撃
    /// </summary>
    private void Exec_SHOOT_RANDOM( bool motionEnd )
    {
        // This guard never returns for the rain skill, since nothing here sets _bAttack; the hit
        // count and the behavior end stop it instead.
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            _timeCounter -= BattleManager.GetDeltaTime();
            BattleParam btlPrm = _chara._param;

            // 繰り返し攻撃
            // ・ゲージアクションの発射タイミングで攻撃
            // ・一定間隔で指定回数
            if( _numCounter <= (int)btlPrm.skillparam3 && _timeCounter <= 0f )
            {
                _timeCounter = btlPrm.skillparam2;
                _numCounter++;

                eCharaType tgtType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;

                int atkVal = Mathf.FloorToInt( btlPrm.atk                           // ATTACK * 
                                               * btlPrm.skillparam1 					    // 攻撃倍率 *
                                               * _chara._skillChainRate                     //*スキルチェイン中倍率
                                             );

                int atkFlag = Constants.AddAttackFlag( btlPrm.skillflag, ATTACK_FLAG.ISAIRSTRIKE );

                // 全体を狙う
                List<CharaBehavior> plist = _battleManager.GetMemberList( tgtType, true, false, true, false );
                if( plist.Count > 0 )
                {
                    // Random.Range with int arguments excludes the upper bound, so any opposing
                    // member can be picked and the same one may be struck again.
                    int rtgt = Random.Range( 0, plist.Count );
                    _chara.StartCoroutine( this.AirStrike( plist[ rtgt ], atkVal, atkFlag ) );
                }
            }

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }
        }
    }

    /// <summary>
    /// エアストライクダメージ
    /// </summary>
    /// <returns>IEnumerator</returns>
    /// <param name="target">Target.</param>
    /// <param name="atkVal">Atk value.</param>
    /// <param name="atkFlag">Atk flag.</param>
    private IEnumerator AirStrike( CharaBehavior target, int atkVal, int atkFlag )
    {
        // Effect choice follows the caster's effect flags, with ICE taking priority over FIRE.
        string effName = "Prefab/BtEffect_SP_ArrowRainNml";

        if( Constants.GetEffectFlag( _chara._param.effectFlag, EFFECT_FLAG.ICE ) )
        {
            effName = "Prefab/BtEffect_SP_ArrowRainIce";
        }
        else if( Constants.GetEffectFlag( _chara._param.effectFlag, EFFECT_FLAG.FIRE ) )
        {
            effName = "Prefab/BtEffect_SP_ArrowRainFire";
        }

        Vector3 effpos = target._transform.position + GroundManager.GetOffsetEffect();
        Transform eff = EffectManager.SetParticleSystem( effName, effpos, Vector3.one );
        // Parenting the effect to the target makes it follow the target during the delay.
        eff.parent = target._transform;

        // WaitForSeconds follows Unity's scaled time, so pausing or slowing time scale also delays
        // the damage.
        yield return new WaitForSeconds( 0.4f );

        _chara.Attack( eDamageType.Skill, target, atkVal, 0f, atkFlag );
    }

    /// <summary>
    /// [CREATE_WALL] 壁生成
    /// </summary>
    private void Exec_CREATE_WALL( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            // The wall goes one grid column below the caster's ground x, in the caster's own row.
            int gx = _chara.GroundX() - 1;
            int gz = _chara.GroundZ();

            // 同じ位置にある壁を消す
            // find wall
            GameObject[] walls = GameObject.FindGameObjectsWithTag( "Wall" );
            // Any object tagged Wall already in that cell is destroyed first, so a cell holds only
            // the new wall.
            foreach( GameObject wall in walls )
            {
                if( GroundManager.GetGroundX( wall.transform.position.x ) == gx && GroundManager.GetGroundZ( wall.transform.position.z ) == gz )
                {
                    Object.Destroy( wall );
                }
            }

            Vector3 roundP = GroundManager.GetPos( gx, gz );
            GameObject wallGameObject = new GameObject( "Wall" );
            wallGameObject.tag = "Wall";
            wallGameObject.transform.position = roundP;
            ObjectWall ow = wallGameObject.AddComponent<ObjectWall>();
            // The wall is initialised with skillparam2 times the chain rate.
            ow.Initialize( btlPrm.skillparam2 * _chara._skillChainRate );

            // Characters of both sides are checked against the wall's cell.
            List<CharaBehavior> plist = _battleManager.GetMemberList( eCharaType.ALL, true, false, true, false );
            foreach( CharaBehavior chr in plist )
            {
                float dis = 0.75f;
                // Anyone within 0.75 units of the cell centre on both x and z takes fixed Force
                // damage of 10, with 2 in the slot other calls fill with the distribution value,
                // and IGNOREWALL added to the flags.
                if( Mathf.Abs( roundP.x - chr._transform.position.x ) <= dis )
                {
                    if( Mathf.Abs( roundP.z - chr._transform.position.z ) <= dis )
                    {
                        CharaBehavior.AttackOther( eDamageType.Force, chr, 10, 2f, Constants.AddAttackFlag( 0, ATTACK_FLAG.IGNOREWALL ) );
                    }
                }
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [CREATE_TRAP] 落とし穴生成
    /// </summary>
    private void Exec_CREATE_TRAP( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            int atkVal = Mathf.FloorToInt( btlPrm.atk                           // ATTACK * 
                                           * btlPrm.skillparam1 					    // 攻撃倍率 *
                                           * _chara._skillChainRate                     //*スキルチェイン中倍率
                                         );

            // The trap uses the same cell rule as the wall, one column below the caster's ground
            // x, but does not remove existing traps.
            Vector3 roundP = GroundManager.GetPos( _chara.GroundX() - 1, _chara.GroundZ() );

            GameObject trapGameObject = new GameObject( "Trap" );
            trapGameObject.transform.position = roundP;
            ObjectTrap ot = trapGameObject.AddComponent<ObjectTrap>();
            // Damage is computed now from atk, so later stat or chain changes do not alter the
            // trap.
            ot.Initialize( atkVal, btlPrm.skillparam2 * _chara._skillChainRate );  // skillparam2 persistTime

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [HEAL] 回復・補助・付与・シールド
    /// </summary>
    /// <param name="motionEnd">If set to <c>true</c> motion end.</param>
    /// <param name="target">Target.</param>
    /// <param name="mode">Mode.</param>
    private void Exec_HEAL( bool motionEnd, eHealTarget target, eHealMode mode )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            List<CharaBehavior> plist = new List<CharaBehavior>();
            switch( target )
            {
            // All and the random and weak choices use the caster's own side, so these modes only
            // ever affect allies or the caster.
            case eHealTarget.All:
                plist = _battleManager.GetMemberList( _chara._type, true, false, true, false );
                break;
            case eHealTarget.Own:
                plist.Add( _chara );
                break;
            case eHealTarget.Rand:
                List<CharaBehavior> mlist = _battleManager.GetMemberList( _chara._type, true, false, true, false );
                // One ally is chosen uniformly; the caster can be picked if GetMemberList includes
                // it.
                plist.Add( mlist[ Random.Range( 0, mlist.Count ) ] );
                break;
            case eHealTarget.Weak:
                CharaBehavior tgt = null;
                float minRate = 1f;
                List<CharaBehavior> mems = _battleManager.GetMemberList( _chara._type, true, false, true, false );
                mems.ForEach( delegate( CharaBehavior cb ) {
                    // The first member is always taken because tgt is still null, so minRate
                    // starts from that member's ratio instead of the initial 1.
                    bool isOver = ( tgt == null );
                    // Example: A at 50/100 and x = 3, B at 25/50 and x = 1. Both ratios are 0.5;
                    // for a player caster B has the smaller x, so B is chosen.
                    float rate = (float)( cb._param.hp ) / (float)( cb._param.hpMax );

                    // HP割合が小さい味方、または割合が同じで距離が近い味方を対象とする
                    if( isOver == false && rate < minRate )
                    {
                        isOver = true;
                    }
                    if( isOver == false && rate == minRate )
                    {
                        // Ties go to the smaller x for player casters and the larger x for enemy
                        // casters.
                        if( _chara._type == eCharaType.PLAYER )
                        {
                            if( cb._transform.position.x < tgt._transform.position.x )
                            {
                                isOver = true;
                            }
                        }
                        else if( _chara._type == eCharaType.ENEMY )
                        {
                            if( cb._transform.position.x > tgt._transform.position.x )
                            {
                                isOver = true;
                            }
                        }
                    }

                    if( isOver )
                    {
                        tgt = cb;
                        minRate = rate;
                    }
                } );
                plist.Add( tgt );
                break;
            }

            plist.ForEach( delegate( CharaBehavior chr ) {
                switch( mode )
                {
                case eHealMode.Life:
                    // Life healing uses the same formula as attack damage: atk times skillparam1
                    // times the chain rate, floored.
                    chr.Heal( Mathf.FloorToInt(	btlPrm.atk                             // ATTACK * 
                                                    * btlPrm.skillparam1 					    // 攻撃倍率 *
                                                    * _chara._skillChainRate                     //*スキルチェイン中倍率
                                                ), btlPrm.skillflag, true );
                    break;
                case eHealMode.Support:
                    // Support mode passes skillflag in the support-attribute slot and 0 in the
                    // flag slot; Addition below swaps the two, passing 0 and then skillflag.
                    chr._charaStatus.SetSupport( _chara, 
                                                 btlPrm.skillparam1 * _chara._skillChainRate, 	// value
                                                 btlPrm.skillparam2 * _chara._skillChainRate, 	// baseValue
                                                 btlPrm.skillflag, 	// SupportAttrBit
                                                 0,
                                                 btlPrm.skillparam3 );	// limite
                    break;
                case eHealMode.Addition:
                    chr._charaStatus.SetSupport( _chara, 
                                                 btlPrm.skillparam1 * _chara._skillChainRate, 	// value
                                                 btlPrm.skillparam2 * _chara._skillChainRate, 	// baseValue
                                                 0,
                                                 btlPrm.skillflag, 	// FlagAttrBit
                                                 btlPrm.skillparam3 );	// limite
                    break;
                case eHealMode.Shield:
                    // Shield amount is scaled by the chain rate, but skillparam2 is passed
                    // truncated to int and not scaled.
                    chr._charaStatus.SetShield( btlPrm.skillparam1 * _chara._skillChainRate,   // value 
                                                btlPrm.skillflag, 	//SupportAttrBit
                                                (int)( btlPrm.skillparam2 ) );
                    break;
                }
            } );

            // ヒットSE登録
            _sePlayer.PlaySE( "SE_MAGIC_CURE_01" );

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [GATHER] 敵を引き寄せる
    /// </summary>
    private void Exec_GATHER( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            eCharaType tgtType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;
            List<CharaBehavior> plist = _battleManager.GetMemberList( tgtType, true, false, true, false );
            plist.ForEach( delegate( CharaBehavior chr ) {
                // Each opposing member is given this character through RequestEnemyTarget with
                // true, on every member GetMemberList returns.
                chr.RequestEnemyTarget( _chara, true );
            } );

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [SUMMON] 指定量召喚
    /// </summary>
    private void Exec_SUMMON( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            // skillParam1 召喚するクラスフラグ
            if( _chara._type == eCharaType.ENEMY )
            {
                // skillparam1 is truncated to int before it is passed to GenerateSummonEnemy.
                _enemyManager.GenerateSummonEnemy( (int)_chara._param.skillparam1 );
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [DAMAGED_ATTACK] 最大HP領域攻撃
    /// </summary>
    /// <param name="motionEnd">If set to <c>true</c> motion end.</param>
    private void Exec_DAMAGED_ATTACK( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            eCharaType tgtType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;

            // Damage scales with the caster's maximum HP, not atk. Example: hpMax 1000,
            // skillparam1 0.3, skillparam3 0.1, chain rate 1: each target takes 300 and the caster
            // 100.
            int atkVal = Mathf.FloorToInt( btlPrm.hpMax                     // (Max)LIMIT * 
                                           * btlPrm.skillparam1 				    // 攻撃倍率 *
                                           * _chara._skillChainRate                     //*スキルチェイン中倍率
                                         );

            int selfAtkVal = Mathf.FloorToInt( btlPrm.hpMax                     // (Max)LIMIT 
                                               * btlPrm.skillparam3 		            // 自ダメージ *
                                               * _chara._skillChainRate                   //*スキルチェイン中倍率
                                             );

            List<Pair<CharaBehavior,float>> plist = _battleManager.FindNear( _chara, tgtType, btlPrm.skillparam2 );

            plist.ForEach( delegate( Pair<CharaBehavior,float> tgt ) {
                _chara.Attack( eDamageType.Skill, tgt.Chara, atkVal, 0f, btlPrm.skillflag );
            } );

            // 自分へのダメージ
            CharaBehavior.AttackOther( eDamageType.Force, _chara, selfAtkVal, 0f, 0 );

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [DAMAGED_SHOOT] 最大HP領域射撃
    /// </summary>
    /// <param name="motionEnd">If set to <c>true</c> motion end.</param>
    private void Exec_DAMAGED_SHOOT( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            // Same hpMax-based damage and self cost as the damaged attack, delivered by a straight
            // bullet like the normal shot.
            int atkVal = Mathf.FloorToInt( btlPrm.hpMax                    // LIMIT * 
                                           * btlPrm.skillparam1 					// 攻撃倍率 *
                                           * _chara._skillChainRate                   //*スキルチェイン中倍率
                                         );

            int selfAtkVal = Mathf.FloorToInt( btlPrm.hpMax                     // LIMIT 
                                               * btlPrm.skillparam3 		            // 自ダメージ *
                                               * _chara._skillChainRate                   //*スキルチェイン中倍率
                                             );

            // 発射方向
            float dir = ( _chara._type == eCharaType.PLAYER ) ? -1f : 1f;

            //「直進する射撃」弾エフェクトを生成
            // 魔法か
            int effFlag = btlPrm.effectFlag;
            string effectName;
            bool isArr = false;

            if( btlPrm.jobType == JOB_TYPE.WIZARD )
            {
                isArr = false;
                effectName = "Prefab/BtEffect_SP_MgLance_Ene_a";
         
                if( Constants.GetEffectFlag( effFlag, EFFECT_FLAG.ICE ) )
                {
                    effectName = "Prefab/BtEffect_SP_MgLance_Ice_a";
                }
                else if( Constants.GetEffectFlag( effFlag, EFFECT_FLAG.FIRE ) )
                {
                    effectName = "Prefab/BtEffect_SP_MgLance_Fire_a";
                }
            }
            else
            {
                isArr = true;

                effectName = "Prefab/BtEffect_SP_ArrowHardNml_b";
         
                if( Constants.GetEffectFlag( effFlag, EFFECT_FLAG.ICE ) )
                {
                    effectName = "Prefab/BtEffect_SP_ArrowHardIce_b";
                }
                else if( Constants.GetEffectFlag( effFlag, EFFECT_FLAG.FIRE ) )
                {
                    effectName = "Prefab/BtEffect_SP_ArrowHardFire_b";
                }
            }

            GameObject bullet = new GameObject( "bullet" );
            GameObject eff = Object.Instantiate( Resources.Load( "Effect/" + effectName ) ) as GameObject;

            Bullet bulletScript = bullet.AddComponent<Bullet>();

            Vector2 bulletSpeed = new Vector2( btlPrm.shotSpeed * dir, 0f );
            bulletScript.Initialize( eff, _chara, _chara._type, bulletSpeed, atkVal, btlPrm.skillflag, eDamageType.Skill );
            bulletScript.isArrow = isArr;

            // 自分へのダメージ
            CharaBehavior.AttackOther( eDamageType.Force, _chara, selfAtkVal, 0f, 0 );

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [DAMAGED_SUPPORT] 最大HP領域補助
    /// </summary>
    /// <param name="motionEnd">If set to <c>true</c> motion end.</param>
    private void Exec_DAMAGED_SUPPORT( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            // Only the poison's duration uses this chain-scaled value; the support's last argument
            // is unscaled skillparam3.
            float	persistTime = btlPrm.skillparam2 * _chara._skillChainRate;

            // The support goes on the caster only, with baseValue 0 and skillflag in the
            // support-attribute slot.
            _chara._charaStatus.SetSupport( _chara, btlPrm.skillparam1 * _chara._skillChainRate,
                                            0f, btlPrm.skillflag, 0, btlPrm.skillparam3 );

            // ヒットSE登録
            _sePlayer.PlaySE( "SE_MAGIC_CURE_01" );

            // 4.2秒間隔の毒を自分に付与
            _chara._charaStatus.SetPoison( (int)( btlPrm.skillparam3/4.2f ), persistTime, 4.2f, 0, true );

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [ATTACK_FRONT] 全体攻撃_対前方のみ
    /// </summary>
    /// <param name="motionEnd">If set to <c>true</c> motion end.</param>
    private void Exec_ATTACK_FRONT( bool motionEnd )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            // dir turns the x gap into a forward distance that is positive in front of the caster
            // for either side.
            float dir = ( _chara._type == eCharaType.PLAYER ) ? -1f : 1f;
            eCharaType tgtType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;

            int atkVal = Mathf.FloorToInt( btlPrm.atk                       // ATTACK * 
                                           * btlPrm.skillparam1 			            // 攻撃倍率 *
                                           * _chara._skillChainRate                     //*スキルチェイン中倍率
                                         );

            List<CharaBehavior> plist = _battleManager.GetMemberList( tgtType, true, false, true, false );

            plist.ForEach( delegate( CharaBehavior tgt ) {
                // 向きの考慮
                float checkDis = ( tgt._transform.position.x - _chara._transform.position.x ) * dir;

                // Z方向距離チェック
                float checkZ = Mathf.Abs( tgt._transform.position.z - _chara._transform.position.z );
                float allowance = tgt._param.bodyRadius;

                // The hit zone is a box in front of the caster, skillparam2 long and skillparam3
                // wide, widened by each target's bodyRadius. Example: player at x = 5, target at x
                // = 2, so forward distance 3; with skillparam2 = 4 and radius 0.5 it is hit if its
                // z gap is within skillparam3/2 + 0.5.
                if( -allowance <= checkDis && checkDis <= btlPrm.skillparam2 + allowance && checkZ <= btlPrm.skillparam3 * 0.5f + allowance )
                {
                    _chara.Attack( eDamageType.Skill, tgt, atkVal, 0f, btlPrm.skillflag );
                }
            } );

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_HIT_01", _chara._transform.position );
                _bSeHit = true;
            }

            _bAttack		= true;
            _bAttackReq		= false;
        }
    }

    /// <summary>
    /// [LOCKED_SUPPORT] 補助
    /// </summary>
    /// <param name="motionEnd">If set to <c>true</c> motion end.</param>
    private void Exec_LOCKED_SUPPORT( bool motionEnd )
    {
        // The locked skills ignore motionEnd and _bAttack; effects apply on each action event and
        // duration is decided by battle time.
        BattleParam btlPrm = _chara._param;

        // 最初だけ処理
        if( _bAttackReq )
        {
            _bAttackReq = false;

            List<CharaBehavior> plist = _battleManager.GetMemberList( _chara._type, true, false, true, false );

            plist.ForEach( delegate( CharaBehavior chr ) {
                // 自分自身には補助が乗らない
                if( chr != _chara )
                {
                    chr._charaStatus.SetSupport( _chara, 
                                                 btlPrm.skillparam1 * _chara._skillChainRate, 	// value
                                                 btlPrm.skillparam2 * _chara._skillChainRate, 	// baseValue
                                                 btlPrm.skillflag, 	// SupportAttrBit
                                                 0,
                                                 _chara._animState.length + 1f  );	// limite
                }
            } );

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_START_01", _chara._transform.position );
                _bSeHit = true;
            }
        }

        // This is the only end condition while the animation loops: the skill ends once
        // skillparam3 seconds of battle time pass after the character's _behaviorTime.
        if( _battleManager.GetBattleTime() >= _chara._behaviorTime + btlPrm.skillparam3 )
            _bEndReq = true;
    }

    /// <summary>
    /// [LOCKED_CURSE] 妨害
    /// </summary>
    /// <param name="motionEnd">If set to <c>true</c> motion end.</param>
    private void Exec_LOCKED_CURSE( bool motionEnd )
    {
        BattleParam btlPrm = _chara._param;

        // 最初だけ処理
        if( _bAttackReq )
        {
            int atkFlag = btlPrm.skillflag;
            _bAttackReq = false;

            eCharaType tgtType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;

            List<CharaBehavior> plist = _battleManager.GetMemberList( tgtType, true, false, true, false );

            plist.ForEach( delegate( CharaBehavior chr ) {
                CharaStatus cst = chr._charaStatus;

                // 耐性処理
                int resist = cst.GetSupportRegist();
                // Resistance combines the status resistance bits with the flag of an ExtraGuard
                // ability when the target has one.
                skillParameter extraGuard = chr._param.GetAbility( ABILITY_TYPE.ExtraGuard, null );
                if( extraGuard != null )
                {
                    resist |= (int)(extraGuard.flag);
                }

                // 全部解けない
                if( Constants.GetAttackFlag( atkFlag, ATTACK_FLAG.FREEZE ) )
                {
                    cst.SetStop( _chara._animState.length + 1f, resist );
                }

                // 全部解けない
                if( Constants.GetAttackFlag( atkFlag, ATTACK_FLAG.POISON ) )
                {
                    // Poison count is the animation length plus one, divided by 4.2 and truncated:
                    // a 3.2-second animation gives 4.2 / 4.2 = 1.
                    cst.SetPoison( (int)( (_chara._animState.length+1f)/4.2f ), 0.05f, 4.2f, resist );
                }

                // 全部解けない
                if( Constants.GetAttackFlag( atkFlag, ATTACK_FLAG.SLOW ) )
                {
                    // 遅延の効力は0.5倍
                    cst.SetSlow( 0.5f, _chara._animState.length+1f, resist );
                }

                // 全部解けない
                if( Constants.GetAttackFlag( atkFlag, ATTACK_FLAG.BLIND ) )
                {
                    cst.SetBlind( _chara._animState.length+1f, resist );
                }

                // 全部解けない
                if( Constants.GetAttackFlag( atkFlag, ATTACK_FLAG.BONE ) )
                {
                    cst.SetBone( _chara._animState.length+1f, resist );
                }
            } );

            // ヒットSE登録
            if( !_bSeHit )
            {
                _sePlayer.PlaySE( "SE_HISSATSU_START_01", _chara._transform.position );
                _bSeHit = true;
            }
        }

        // Same battle-time end rule as the locked support, using skillparam3 seconds.
        if( _battleManager.GetBattleTime() >= _chara._behaviorTime + btlPrm.skillparam3 )
            _bEndReq = true;
    }

    /// <summary>
    /// [REGENERATION] HPを再生する
    /// </summary>
    private void Exec_REGENERATION( bool motionEnd, eHealTarget target )
    {
        if( _bAttack )
        {
            return;
        }

        if( motionEnd || _bAttackReq )
        {
            BattleParam btlPrm = _chara._param;
            // Every member of the caster's side receives the regeneration.
            List<CharaBehavior> plist = _battleManager.GetMemberList( _chara._type, true, false, true, false );

            // skillParam1 補助比率
            // skillparam2 持続時間
            // skillParam3 間隔
            plist.ForEach( delegate( CharaBehavior chr ) {
                // The interval is skillparam3 truncated to int and the duration is unscaled
                // skillparam2; only the amount, atk times skillparam1 times the chain rate,
                // follows the chain rate.
                chr._charaStatus.SetRegeneration( (int)btlPrm.skillparam3,	// 間隔
                                                  btlPrm.skillparam2,		// 持続時間
                                                  (int)( btlPrm.atk * btlPrm.skillparam1 * _chara._skillChainRate ),	// 回復量
                                                  btlPrm.skillflag );		// 効果属性
            } );

            // ヒットSE登録
            _sePlayer.PlaySE( "SE_MAGIC_CURE_01" );

            // One application per activation, like the other one-shot handlers.
            _bAttack		= true;
            _bAttackReq		= false;
        }
    }
}
