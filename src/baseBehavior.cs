/*
 * Provides the shared character behavior that subclasses extend through its virtual methods.
 * CheckEntry checks, in order, death, a requested state, a stun request, waiting, the battle
 * result and being off screen. It sets the matching character state and returns true so this
 * behavior takes over. Execute then advances that state and returns true when it has finished, or
 * when HP has reached zero. _ctr is reset when CheckEntry enters the death or stun state and
 * advanced by Execute. deadMode, chosen at death, controls how long the body stays. AdjustPosition
 * pushes overlapping characters apart and keeps players from moving past the boss line.
 */
using System.Collections.Generic;
using UnityEngine;

public class baseBehavior {
	protected CharaBehavior _chara;
	protected bool _onProcess;
	/// <summary>
	/// Seconds spent in the current death or stun state.
	/// </summary>
	protected float _ctr;
	protected SePlayer _sePlayer;
	protected BattleManager _battleManager;
	protected EnemyManager _enemyManager;
	/// <summary>
	/// 0 means normal removal. 1 means a boss-style death that Execute switches to 2 once the
	/// slow-motion pose begins.
	/// </summary>
	private int deadMode;
	protected Transform _charaTransform;
	protected BattleParam _charaBattleParam;
	protected float _animetionTime;

	public baseBehavior(CharaBehavior chr) {
		_sePlayer = SoundManager.GetSePlayer();
		_battleManager = BattleManager.Get();
		_enemyManager = EnemyManager.Get();
		mode = eBehaviorMode.Base;
		_chara = chr;
		_onProcess = false;

		_charaTransform = _chara._transform;
		_charaBattleParam = _chara._param;
	}

	public eBehaviorMode mode { get; set; }
	public virtual bool CheckEntry() {
		//死んだか？
		if(_charaBattleParam.hp <= 0){
			// The death side effects run once, on the first call that finds the character not yet
			// Dead. Later calls only clamp HP and return true.
			if(_chara.GetState() != eCharaState.Dead){
				_chara.SetState(eCharaState.Dead);
				//死んだので、死亡ボーナスを全滅させた同クラスの味方がいたら分配する
				List<CharaBehavior> memberList = _battleManager.GetMemberList(_chara._type, true, false, true, false);
				memberList.ForEach((chr) => 
					{
						chr.ExecDeadBonus();
					});
				// The else-if chain below is exclusive, so a dying player plays no death sound and
				// never gets a deadMode other than 0.
				if(_chara._type == eCharaType.PLAYER){
					InterfaceManager.Get().GetManaGagePanel().RefreshManaList();
					PlayerManager.Get().GenerateManaBonus(_charaTransform.position);
				}
				else if(_enemyManager.IsEnemyEmpty() && 
				        _enemyManager.IsBossMode() && 			//敵ボス2体用
				        _battleManager.GetMemberCount(eCharaType.ENEMY, false, false, true, false) <= 0){	//倒した時最後の1体だったら倒した時のアクションが違う
					_chara._anim.Stop();
					deadMode = 1;
				}
				else if(_charaBattleParam.isRaidBoss)
				{
					_chara._anim.Stop();
					deadMode = 1;

					// レイドボスが倒れたら、残りの敵もまとめて倒す
					var membersList = _battleManager.GetMemberList(eCharaType.ENEMY, false, false, true, false);
					membersList.ForEach((_enm) => {
						_enm._param.hp = 0;
					});

					_enemyManager.EndGenerate();

				}

				else{
					_sePlayer.PlaySE("SE_ENEMY_DIE", _charaTransform.position, 1.0f);
				}
				_ctr = 0.0f;
			}
			_charaBattleParam.hp = 0;
			return true;
		}

		// The else-if chain gives a requested state priority over a stun, and both take priority
		// over waiting, the battle result and the off-screen checks.
		if(_chara._isStateReq != eCharaState.None){
			if(_chara.GetState() != _chara._isStateReq){
				//指定された状態にする
				_chara.SetState(_chara._isStateReq);
				return true;
			}
		}else if(_chara._isDownReq){
			if(_chara.GetState() != eCharaState.Stun){
				//気絶する
				_chara.SetState(eCharaState.Stun);
				_ctr = 0.0f;
				//気絶エフェクト表示
				EffectManager.SetParticleSystem("Prefab/BtEffect_NM_Down", _charaTransform.position + GroundManager.GetOffsetEffect(), _chara._bodyTransform.localScale);
				return true;
			}
		}
		else{
			if(_chara._isWaitReq){
				// A character under a wait request keeps moving until it reaches _waitXLimit on x,
				// then waits there.
				if(_charaTransform.position.x >= _chara._waitXLimit){
					// 待機状態にする
					_chara.SetState(eCharaState.Wait);
					return true;
				}
			}
			if(_battleManager.GetBattleSequence() == BattleManager.eBattleSeq.ResultWin){
				//リザルト待機、バトルが終わってから少し待つ処理
				_chara.SetState(eCharaState.Win);
				//項目１３：向き変更
				_chara._charaMat.SetDirection(_chara._type);
				return true;
			}else if(_battleManager.GetBattleSequence() == BattleManager.eBattleSeq.ResultLose
				|| _battleManager.GetBattleSequence() == BattleManager.eBattleSeq.ReportWait){		//項目６:味方待機アニメーション
				_chara.SetState(eCharaState.Wait);
				//項目１３：向き変更
				_chara._charaMat.SetDirection(_chara._type);
				return true;
			}else if(!GroundManager.isInboundX(_charaTransform.position)){
				//とりあえず画面内に待機状態に移動
				_chara.SetState(eCharaState.Walk);
				return true;
			}
		}
		return false;
	}

	public virtual bool Execute() {
		eCharaState iStateCurrent = _chara.GetState();
		if(iStateCurrent == eCharaState.Dead){
			//死亡
			_ctr += BattleManager.GetDeltaTime();
			// Normal death hides the status gauge after 1 second and removes the character after 2
			// seconds, but only once the death animation has stopped.
			if(deadMode == 0){
				if(_ctr > 1.0f){
					if(_chara._statusGage != null){
						_chara._statusGage.SetActive(false);
					}
				}
				if(_ctr > 2.0f && !_chara._anim.isPlaying){
					//とりあえず2秒で削除
					_battleManager.deleteCharaBehavior(_chara);
					return true;
				}
			}
			else {
				//ボスバトルの時は死亡モーションを残す
				if(deadMode == 1 && _ctr > 0.8f){
					deadMode++;
					_chara.SetState(eCharaState.Dead);
					_chara._animState.speed = 0.3f;
					if(_chara._statusGage != null){
						_chara._statusGage.SetActive(false);
					}
				}
				if(_ctr > 5.0f && !_chara._anim.isPlaying){
					//5秒で死亡モーション削除
					_battleManager.deleteCharaBehavior(_chara);
					return true;
				}
			}
		}
		else if(iStateCurrent == _chara._isStateReq){
			// A requested state finishes when its animation ends or a counter is requested, which
			// clears the request.
			if(!_chara._anim.isPlaying || _chara._isCounterReq){
				//指定された状態になった
				_chara._isStateReq = eCharaState.None;
				return true;
			}
		}
		else if(iStateCurrent == eCharaState.Stun){
			//ダウン状態
			_ctr += BattleManager.GetDeltaTime();
			// Once the stun has lasted _downTime, the down request is cleared and the action timer
			// is reset with 1.0, handing control back.
			if(_ctr >= _chara._charaStatus._downTime){
				_chara._isDownReq = false;
				_chara.ResetActionTime(1.0f);
				return true;
			}
		}else{
			// Waiting states finish only when the battle sequence is back in Battle. An off-screen
			// character keeps moving toward _moveTarget until it is inside the bounds.
			if(!_chara._isWaitReq || _charaTransform.position.x < _chara._waitXLimit){
				if(iStateCurrent == eCharaState.Wait
					|| iStateCurrent == eCharaState.WaitWarn){
					if(_battleManager.GetBattleSequence() == BattleManager.eBattleSeq.Battle){
						return true;
					}
				}else if(!GroundManager.isInboundX(_charaTransform.position)){
					//とりあえず画面内に待機状態に移動
					//項目６実装番待機進行
					_chara.MoveTo(_chara._moveTarget, false);
					if(GroundManager.isInboundX(_charaTransform.position)){
						return true;
					}
				}
			}
		}

		//死亡の可能性があるので反映する
		if(_charaBattleParam.hp <= 0){
			return true;
		}

		return false;
	}

	public virtual bool Interrupted() {
		// Both exits clear _onProcess; Terminate always reports 0.
		_onProcess = false;
		return true;
	}

	public virtual int Terminate() {
		_onProcess = false;
		return 0;
	}

	public virtual void ExecActionEvent() {
		//NOTHING TO DO
	}

	public virtual void finishTask()
	{
		// NOTHING TO DO
	}

	//---- ヘルパメソッド

	//移動先の位置を微調整する（敵味方がめり込んだ際に使う）
	public void AdjustPosition(){
		//ボスは対象外（動かさない）
		if(_charaBattleParam.moveType == MOVE_TYPE.BOSS) return;

		eCharaState iStateCurrent = _chara.GetState();
		// By operator precedence this reads as "moving (not Wait, WalkWarn or Dead) or touching a
		// wall". Members are skipped by the same test unless they touch a wall, and bosses are
		// never pushed.
		if(iStateCurrent != eCharaState.Wait && iStateCurrent != eCharaState.WalkWarn && iStateCurrent != eCharaState.Dead
			|| _chara._charaStatus._wallContact) {
			List<CharaBehavior> memberList = _battleManager.GetMemberList(eCharaType.ALL, true, false, true, false);
			memberList.ForEach(member => 
			{
				if(member == _chara)
					return;
				if(!member._charaStatus._wallContact){
					//対象が移動中で無い場合スキップ
					eCharaState memberState = member.GetState();
					if(memberState == eCharaState.Wait)
						return;
					if(memberState == eCharaState.WalkWarn)
						return;
					if(memberState == eCharaState.Dead)
						return;
					//ボスも対象外
					if(member._param.moveType == MOVE_TYPE.BOSS)
						return;
				}

				//Ｚ距離で矩形判定
				Vector3 my_pos = _charaTransform.position - member._transform.position;
				// The contact distance is the average of the two body radii. A cheap square test
				// on x and z comes before the exact circle distance.
				float contactDist = (_charaBattleParam.bodyRadius + member._param.bodyRadius) * 0.5f;
				if(Mathf.Abs(my_pos.x) < contactDist && Mathf.Abs(my_pos.z) < contactDist){
					//円
					float distance = my_pos.magnitude;
					if(distance < contactDist){
						//重なってるので押し出す
						float moveLength = Mathf.Min(0.5f * BattleManager.GetDeltaTime(), contactDist - distance);
						// The push is along z unless the move target, or else the enemy target,
						// lies more along z than along x; then it is along x. When the offset on
						// the chosen axis is exactly 0, this character goes toward the negative
						// side.
						bool moveTypeFrontPos = true;
						if(_chara._isMoveReq){
							Vector3 dis = _chara._moveTarget - _charaTransform.position;
							if(Mathf.Abs(dis.x) < Mathf.Abs(dis.z)){
								moveTypeFrontPos = false;
							}
						}
						else if(_chara._enemyTarget != null){
							Vector3 dis = _chara._enemyTarget._transform.position - _charaTransform.position;
							if(Mathf.Abs(dis.x) < Mathf.Abs(dis.z)){
								moveTypeFrontPos = false;
							}
						}

						if(moveTypeFrontPos){
							//指定された方向
							float move_value = (my_pos.z > 0) ? moveLength : -moveLength;
							_chara.MoveCore(new Vector3(0, 0, move_value));
							member.MoveCore(new Vector3(0, 0, -move_value));
						}else{
							//横
							float move_value = (my_pos.x > 0) ? moveLength : -moveLength;
							_chara.MoveCore(new Vector3(move_value, 0, 0));
							member.MoveCore(new Vector3(-move_value, 0, 0));
						}
					}
				}
			});
		}

		//壁衝突防止
		if (_chara._type == eCharaType.PLAYER) {
			//１章ボスの左は壁
			float boss_position = _battleManager.GetBossLine();
			// A boss line of 0 or less means there is no line. A player found further toward -x is
			// put back on the line and damaged through CharaBehavior.AttackOther.
			if(boss_position > 0.0f){
				if (_charaTransform.position.x < boss_position) {
					//ダメージをあたえて追い返す
					_charaTransform.position = new Vector3(boss_position, _charaTransform.position.y, _charaTransform.position.z);
					CharaBehavior.AttackOther(eDamageType.Skill,_chara, 10, 2.0f, 0);
				}
			}
		}
	}
}
