/*
 * Sets up and runs the player side of a battle: it loads assets for the party's cards, spawns the
 * main members, the optional helper and the sub-support members, and registers each one with
 * BattleManager. Start must run before GenerateParty, because GenerateParty uses the managers and
 * the charaBehaviors list that Start creates. GenerateParty also caches two ability flags, and the
 * stat-rate queries and the wave bonus read those flags. FixedUpdate counts down two timers: one
 * armed by RequestSwitch, which swaps a front member for a back member when it expires, and one
 * armed by ExecSkill, which clears the skill chain. ExecResult and SetExperience stage the members
 * for the result screen.
 */
#define DISP_DEBUG_LOG

using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// PlayerManagerN.cs からコピペし、遺物用に仕様変更。
/// 
/// プレイヤー側パーティとして、
///     配置と行動のコントロール、スキルテーブルの管理、
///     行動規制解除などのマネジメントを行う
/// </summary>
public class PlayerManager : MonoBehaviour
{
	private int _numLeft;
	/// <summary>
	/// Running index for spawned members. Each one gets it as _index and in its object name, and
	/// the skill chain uses it to tell members apart. It is reset to 0 in Awake and in
	/// ContinueParty.
	/// </summary>
	private int _idx;
	
	//! 切り替えタイマ（切り替え可能になるまでの残り時間）
	private float _switchTimer;
	//! 切り替えフラグ（敵の行動抑制用）
	private bool _switchFlag;
	//! 切り替え手前側エントリ
	private CharaBehavior _charaFront;
	//! 切り替え後側エントリ
	private CharaBehavior _charaBack;

	//! スキルチェーン管理リスト
	private List<int> _skillChain = new List<int>();
	//! 連携用タイマ（スキルチェーンのリミット）
	private float _skillTimer;
	//! スキル発動終了フラグ（敵の行動抑制用）
	private bool _skillFinish;
	//! 読み込みキャッシュリスト
	private List<string> _loadCacheList;
	
	private BattleManager _battleManager;

	/// <summary>
	/// Singleton that only the first Awake sets; a later instance leaves it as it is, and Get
	/// returns null until some Awake has run.
	/// </summary>
	private static PlayerManager _mgr = null;
	
	/// <summary>
	/// Set by GenerateParty when any spawned member has PartyUp, StrengthJob or Backup. While it is
	/// false, the three GetAbility rate methods return 1 without scanning members.
	/// </summary>
	private bool _bHaveParamUpAbility = false;
	/// <summary>
	/// Set by GenerateParty when any member has WaveHealAll, WaveUp, WaveHeal or WaveHealOne;
	/// ExecWaveBonus returns at once while it is false.
	/// </summary>
	private bool _bhaveWaveBonusAbility = false;
	
	void Awake()
	{
		if (_mgr == null) {
			_mgr = this;
		}
		
		_idx = 0;
	}
	
	public static PlayerManager Get()
	{
		return _mgr;
	}
	
	private InterfaceManager _interfaceManager;
	/// <summary>
	/// GenerateParty uses both managers and the list created here, so this must run first.
	/// </summary>
	void Start()
	{
		_battleManager = BattleManager.Get();
		_interfaceManager = InterfaceManager.Get();
		
		charaBehaviors = new List<CharaBehavior>();
	}

	/// <summary>
	/// 各種タイマー更新
	/// </summary>
	void FixedUpdate()
	{
		// When the one-second countdown crosses zero, the front member stops blinking. The swap
		// happens only if the front is alive and active and the back is alive and inactive. The
		// back then appears at grid cell (6,1), the sub-support cell, and walks to the front's
		// return target. Both entries are cleared either way, so IsSwitch stops matching them.
		if (_switchTimer > 0.0f) {
			_switchTimer -= BattleManager.GetDeltaTime();
			if (_switchTimer <= 0.0f) {
				if (_charaFront != null) {
					_charaFront._charaMat.SetBlink2(false);
				}
				
				// 切り替え（上向きの時だけ）
				if (_charaFront != null && _charaFront.IsAlive() && _charaFront._isActive
				&& _charaBack != null && _charaBack.IsAlive() && !_charaBack._isActive) {
					_charaFront.SetActive(false);
					
					_charaBack.SetActive(true);
					_charaBack.transform.position = GroundManager.GetPos(6, 1);
					_charaBack._returnTarget = _charaFront._returnTarget;
					_charaBack.RequestMoveTarget(_charaFront._returnTarget, true);

					_switchFlag = true;
				}
				
				_charaFront = null;	
				_charaBack = null;
			}
		}
		
		// Once the chain window runs out, the chain is emptied, so the next ExecSkill starts again
		// at chain count 1.
		if (_skillTimer > 0.0f) {
			_skillTimer -= BattleManager.GetDeltaTime();
			if (_skillTimer <= 0.0f) {
				// スキル連携できませんでしたの合図用のエフェクト出す
				_skillChain.Clear();
			}
		}
	}
	
	/// <summary>
	/// 味方キャラ群をAssetBundleから読み込む
	/// </summary>
	public void RequestAssetBundle()
	{
		// Gathers the asset names for every party card and skips indices with no card. The list is
		// stored and handed to ReleaseStaticWithIgnoreList before the helper is loaded, so the
		// helper's names are not part of it.
		List<string> loadList = new List<string>();
		
		long[] partyIds = DataManager.user.player.GetParty(DataManager.battle.partyIdx);
		for( int charaIdx = 0; charaIdx < partyIds.Length; charaIdx++ ) {
			CardInfo card = DataManager.user.player.GetCardInfoByIndex( partyIds[charaIdx] );
			if( card == null ) {
				continue;	// NOTE: カードデータが無い時は飛ばす
			}
			loadList.AddRange(CharacterFactory.LoadCharacter( card.ID, card.weaponid, true, eCharaType.PLAYER ));
		}
		_loadCacheList = loadList;
		AssetBundleManager.Get().ReleaseStaticWithIgnoreList(_loadCacheList);
		
		// ヘルパー用読み込み
		if( DataManager.battle.selectedHelper != null ) {
			CardInfo card = DataManager.battle.selectedHelper.card;
			CharacterFactory.LoadCharacter( card.ID, card.weaponid, false, eCharaType.PLAYER );	// NOTE: 防御力補正によるキャッシュ分けの為、ダメージに利くHPレベルはfalse渡し
		}
	}
	
	/// <summary>
	/// パーティを発生させる
	/// </summary>
	public void GenerateParty(bool isContinue)
	{
		// Each entry is a preferred grid cell {row, column}, tried in order. Warriors and shields
		// use mainTable, healers use healerTable, and every other job uses defaultTable. posFlag
		// marks taken cells as [row-3][column]. For example, two warriors take (3,1) then (3,2), a
		// healer then takes (4,1), and an archer-type job then takes (5,1).
		int[][] mainTable = new int[][] {
			new int[] { 3, 1 },
			new int[] { 3, 2 },
			new int[] { 3, 0 },
			new int[] { 4, 1 },
			new int[] { 4, 2 },
		};
		int[][] defaultTable = new int[][] {
			new int[] { 5, 1 },
			new int[] { 5, 0 },
			new int[] { 5, 2 },
			new int[] { 4, 1 },
			new int[] { 4, 0 },
		};
		int[][] healerTable = new int[][] {
			new int[] { 4, 1 },
			new int[] { 4, 0 },
			new int[] { 4, 2 },
			new int[] { 3, 0 },
			new int[] { 3, 2 },
		};
		bool[][] posFlag = new bool[][] {
			new bool[3],
			new bool[3],
			new bool[3],
		};

		// パーティ情報取得
		PartyForm pf = DataManager.user.player.GetPartyForm(DataManager.battle.partyIdx);
		long[] mainForm = pf.mainForm;
		long[] subForm = pf.subForm;
		
		_bHaveParamUpAbility = false;
		_bhaveWaveBonusAbility = false;
		
		// The loop below dereferences mainForm, so a party form without one is caught here first.
		DebugUtils.Assert(mainForm != null, "Start Party Not Assigned");
		
		// キャラクタの発生
		//     パーティに入れるキャラクター情報テーブル
		for( int i = 0; i < mainForm.Length + 1; i++ ) {
			CardInfo card = null; // 0 < 編成カード数 ならば、ヘルパー情報
			bool isHelper = false;
			bool helperLink = false;
			if( i == mainForm.Length ) {
				// ヘルパー情報取得が有効でなければ回す
				if( DataManager.battle.selectedHelper == null ) {
					continue;
				}
				card = DataManager.battle.selectedHelper.card;
				isHelper = true;
				helperLink = DataManager.battle.selectedHelper.isFriend;
			}
			else {
				// 領地拡張により任意に編成カードを決めれるため分岐を消す。
				card = DataManager.user.player.GetCardInfoByIndex( mainForm[i] );
			}
			
			// カード情報が無い場合は回す
			if( card == null ) {
				continue;
			}
			
			DebugUtils.Log("PlayerChara " + i + ":ID:" + card.ID + "Lv:" + card.lv);
			
			BattleParam param = new BattleParam();
			param.CreatePlayer(card, isHelper, helperLink);
			
			int[][] usedTable = defaultTable;
			int posRoll = 0;

			if( param.jobType == JOB_TYPE.WARRIOR || param.jobType == JOB_TYPE.SHIELD ) {
				usedTable = mainTable;
			}
			else if( param.jobType == JOB_TYPE.HEALER ) {
				usedTable = healerTable;
			}
			
			// Skips cells already taken in the chosen table; five entries per table and at most
			// five members (four formed plus helper), so a free cell is always left. Row index is
			// the table's first number minus 3, so tables must hold only 3..5 and columns 0..2.
			for( ; posFlag[usedTable[posRoll][0] - 3][usedTable[posRoll][1]]; posRoll++ );
			posFlag[usedTable[posRoll][0] - 3][usedTable[posRoll][1]] = true;
			
			int[] pos = usedTable[posRoll];
			// Only main and helper members go through the grid tables; sub-support members below
			// all share one fixed cell.
			GameObject clone = CharacterFactory.CreateCharacterByParam(eCharaType.PLAYER, param, "Chara #" + _idx, pos[0], pos[1]);
			CharaBehavior chrbehav = clone.GetComponent<CharaBehavior>();
			chrbehav._index = _idx;
			charaBehaviors.Add(chrbehav);

			_idx = _idx + 1;
			
			// The second argument is true for main and helper members and false for sub-support
			// members.
			_battleManager.addCharaBehavior(chrbehav, true);
			
			// 周りにパラメータアップ出す系があるかどうか特殊能力を元に判定しておく
			if (!_bHaveParamUpAbility) {
				var charaParam = chrbehav._param;
				if (charaParam.haveAbility(ABILITY_TYPE.PartyUp) 
				|| charaParam.haveAbility(ABILITY_TYPE.StrengthJob)
				|| charaParam.haveAbility(ABILITY_TYPE.Backup)) {
					_bHaveParamUpAbility = true;	// 有意能力保持者を見つけたらフラグをたてる。
				}
			}
			
			// ウェーブ特殊能力があるかどうか特殊能力を元に判定しておく
			if (!_bhaveWaveBonusAbility) {
				var charaParam = chrbehav._param;
				if (charaParam.haveAbility(ABILITY_TYPE.WaveHealAll) 
				|| charaParam.haveAbility(ABILITY_TYPE.WaveUp)
				|| charaParam.haveAbility(ABILITY_TYPE.WaveHeal)
				|| charaParam.haveAbility(ABILITY_TYPE.WaveHealOne)) {
					_bhaveWaveBonusAbility = true;	// 有意能力保持者を見つけたらフラグをたてる。
				}
			}
			
			// マナ初期取得
			if (isContinue) {
				// コンティニューでAP0で参加するやつはマナもセットしない(スクショ[0001]参照)
				if (!chrbehav._param.isHelper || chrbehav._param.isFriend) {
					_interfaceManager.GetManaGagePanel().ProduceMana(Constants.GetJobMana(chrbehav._param.jobType));
				}
			} else {
				List<skillParameter> tblList = chrbehav._param.GetAbilityList(ABILITY_TYPE.ManaGet);
				foreach (var tblData in tblList) {
					for (int count = (int)tblData.param0; count > 0; count--) {
						_interfaceManager.GetManaGagePanel().ProduceMana(Constants.GetJobMana(chrbehav._param.jobType));
					}
				}
			}
			
			// 入って無かったらメインに入れる
			if (_interfaceManager.GetCharaInfo().GetCurrentChara() == null) {
				_interfaceManager.GetCharaInfo().BringPanelIn(chrbehav);
			}
			
			// Craeted->AppearRight
			chrbehav.SetExBehaviorMode(eBehaviorMode.exAppearRight);
		}
		
		// "補助サポ" サブスター
		if (subForm != null)
		{
			// Reads sub slots until the first negative index. Every sub member spawns at (6,1)
			// without a posFlag check. Sub members are not added to charaBehaviors, get no
			// starting mana and get no appear mode.
			for (int i = 0; i < subForm.Length; ++i)
			{
				// sub枠は-1の時に、格納終了
				if (subForm[i] < 0) {
					break;
				}
				
				// サブサポ枠の座標
				int[] pos = new int[]{6, 1};
				
				DebugUtils.Log("Sub Chara " + i + ":ID:" + subForm[i]);
				
				BattleParam param = new BattleParam();
				
				CardInfo card = DataManager.user.player.GetCardInfoByIndex(subForm[i]);
				
				// カード情報が無い場合は回す
				if( card == null ) {
					DebugUtils.LogWarning("CardIndex " + subForm[i] + "的信息无法取得");
					continue;
				}
				// プレイヤー専用
				param.CreatePlayer(card, false, false);
				
				GameObject clone = CharacterFactory.CreateCharacterByParam(eCharaType.PLAYER, param, "Chara #" + _idx, pos[0], pos[1]);
				CharaBehavior chrbehav = clone.GetComponent<CharaBehavior>();
				chrbehav._index = _idx;
				
				_idx = _idx + 1;
				
				_battleManager.addCharaBehavior(chrbehav, false);
				
				// 周りにパラメータアップ出す系があるかどうか特殊能力を元に判定しておく
				if (!_bHaveParamUpAbility) {
					var charaParam = chrbehav._param;
					if (charaParam.haveAbility(ABILITY_TYPE.PartyUp) 
					|| charaParam.haveAbility(ABILITY_TYPE.StrengthJob)
					|| charaParam.haveAbility(ABILITY_TYPE.Backup)) {
						_bHaveParamUpAbility = true;	// 有意能力保持者を見つけたらフラグをたてる。
					}
				}
				
				// ウェーブ特殊能力があるかどうか特殊能力を元に判定しておく
				if (!_bhaveWaveBonusAbility) {
					var charaParam = chrbehav._param;
					if (charaParam.haveAbility(ABILITY_TYPE.WaveHealAll) 
					|| charaParam.haveAbility(ABILITY_TYPE.WaveUp)
					|| charaParam.haveAbility(ABILITY_TYPE.WaveHeal)
					|| charaParam.haveAbility(ABILITY_TYPE.WaveHealOne)) {
						_bhaveWaveBonusAbility = true;	// 有意能力保持者を見つけたらフラグをたてる。
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Filled only with main and helper members in GenerateParty.
	/// </summary>
	public List<CharaBehavior> charaBehaviors;
	
	/// <summary>
	/// マナボーナス生成
	/// </summary>
	public void GenerateManaBonus( Vector3 pos )
	{
		// Picks one active element uniformly at random (the int Range excludes its upper bound)
		// and produces field mana at pos. Nothing happens when the list is empty.
		List<ELEMENT_TYPE> list = _battleManager.GetActiveManaList(false);
		if( list.Count > 0 ) {
			int ran = UnityEngine.Random.Range( 0, list.Count );
			_interfaceManager.GetManaGagePanel().ProduceManaFromField(list[ran], pos);
		}
	}
	
	/// <summary>
	/// ウェーブボーナス
	/// </summary>
	public void ExecWaveBonus()
	{
		// ウェーラー系がいなければなにもしない
		if (!_bhaveWaveBonusAbility) {
			return;
		}
		// For each member, first its own wave bonus runs. Then every WaveHealAll entry heals every
		// listed member by hpMax times param0, truncated; for example, hpMax 1000 and param0 0.1
		// heal 100. Each WaveHealOne entry heals the member with the lowest hp/hpMax ratio, and on
		// a tie the earlier member in the list wins. Because earlier heals change these ratios,
		// later entries may pick a different target.
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, true, false, true, false);
		
		list.ForEach(
		(CharaBehavior chr) => {
			// オレ小技
			chr.ExecWaveBonus();
			// オレ回復が
			List<skillParameter> skillList;
			
			skillList = chr._param.GetAbilityList(ABILITY_TYPE.WaveHealAll);
			skillList.ForEach(
			(skillParameter skillparam) => {
				// 全体回復
				list.ForEach(
					(CharaBehavior tgt) => {
						tgt.Heal((int)(tgt._param.hpMax * skillparam.param0), 0, false);
					}
				);
			});
			
			skillList = chr._param.GetAbilityList(ABILITY_TYPE.WaveHealOne);
			skillList.ForEach(
			(skillParameter skillparam) => {
				// 単体回復
				CharaBehavior tgtOne = null;
				list.ForEach(
					(CharaBehavior tgt) => {
						if((tgtOne == null) || (((float)tgtOne._param.hp / (float)tgtOne._param.hpMax) > ((float)tgt._param.hp / (float)tgt._param.hpMax))) {
							tgtOne = tgt;
						}
						
					}
				);
				if(tgtOne != null) {
					tgtOne.Heal((int)(tgtOne._param.hpMax * skillparam.param0), 0, false);
				}
			});
		});
	}
	
	/// <summary>
	/// 特殊能力による攻撃力の倍率を取得
	/// </summary>
	/// <returns>The ability attack.</returns>
	public float GetAbilityAttack(BattleParam param)
	{
		// 威力倍率
		float rate = 1.0f;
		// Multiplies rate as follows. Each other active member's StrengthJob applies param1 when
		// the bit for param's job is set in iParam0; for example, job 1 tests mask 2, which
		// 0b01011 contains. Each inactive member's Backup entries each apply their param1. PartyUp
		// applies its param1 only once, and only if another active member holds a PartyUp with the
		// same skillid as param's own. For example, StrengthJob 1.2 with a matched PartyUp 1.1
		// gives 1.32.
		if (!_bHaveParamUpAbility) {
			return 1.0f;
		}
		
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, false, false, true, false);
		
		// bug78470の対応。パーティ攻守2重発動防止
		var skillPartyUp = param.GetAbility_Param1(ABILITY_TYPE.PartyUp);
		bool partyUpFlag = false;

		list.ForEach(
			(CharaBehavior chr) => {
			if( chr._isActive ) {
				// 攻撃力挙動の実装ここから
				if (param != chr._param) { // 自分のは除外
					// 前衛活性化
					var skillStJob = chr._param.GetAbility_Param1(ABILITY_TYPE.StrengthJob);
					if (skillStJob != null) {
						if ((1 << (int)param.jobType & skillStJob.iParam0) != 0) { // 0b01011なら攻撃と命中が増える。
							rate *= skillStJob.param1;	// 攻撃力の倍率
						}
					}
					
					// 攻撃力アップ
					if (skillPartyUp != null) {
						var skillStUp = chr._param.GetAbility_Param1(ABILITY_TYPE.PartyUp);
						if (skillStUp != null) {
							if (skillPartyUp.skillid == skillStUp.skillid) {
								partyUpFlag = true;
							}
						}
					}
				}
				// 攻撃力挙動の実装ここまで
			} else {
				// サブサポで攻撃と命中が上がるやつら対応。
				List<skillParameter> listSkillBuff = chr._param.GetAbilityList(ABILITY_TYPE.Backup);
				listSkillBuff.ForEach(
				(skillParameter skillBackup) => {
					rate *= skillBackup.param1;		// 攻撃力は2に格納されている。
				});
			}
		});
		
		// 攻撃力アップ攻撃力を2回上げない様に調整。
		if (partyUpFlag) {
			rate *= skillPartyUp.param1;	// 攻撃力の倍率
		}
		return rate;
	}
	
	/// <summary>
	/// 特殊能力による移動力の倍率を取得
	/// </summary>
	/// <returns>The ability walk speed.</returns>
	public float GetAbilityWalkSpeed(BattleParam param)
	{
		// 威力倍率
		float rate = 1.0f;
		// Same scheme as GetAbilityAttack, but it uses the Param2 lookups and each multiplier's
		// param2.
		if (!_bHaveParamUpAbility) {
			return 1.0f;
		}
		
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, false, false, true, false);
		
		// bug78470の対応。パーティ攻守2重発動防止
		var skillPartyUp = param.GetAbility_Param2(ABILITY_TYPE.PartyUp);
		bool partyUpFlag = false;

		list.ForEach(
			(CharaBehavior chr) => {
			if( chr._isActive ) {
				// 移動力挙動の実装ここから
				if (param != chr._param) { // 自分のは除外
					// 前衛活性化
					var skillStJob = chr._param.GetAbility_Param2(ABILITY_TYPE.StrengthJob);
					if (skillStJob != null) {
						if ((1 << (int)param.jobType & skillStJob.iParam0) != 0) { // 0b01011なら攻撃と命中が増える。
							rate *= skillStJob.param2;	// 移動力の倍率
						}
					}
					
					// 移動力アップ
					if (skillPartyUp != null) {
						var skillStUp = chr._param.GetAbility_Param2(ABILITY_TYPE.PartyUp);
						if (skillStUp != null) {
							if (skillPartyUp.skillid == skillStUp.skillid) {
								partyUpFlag = true;
							}
						}
					}
				}
				// 移動力挙動の実装ここまで
			} else {
				// サブサポで移動力と命中が上がるやつら対応。
				List<skillParameter> listSkillBuff = chr._param.GetAbilityList(ABILITY_TYPE.Backup);
				listSkillBuff.ForEach(
				(skillParameter skillBackup) => {
					rate *= skillBackup.param2;
				});
			}
		});
		
		// 移動力アップ移動力を2回上げない様に調整。
		if (partyUpFlag) {
			rate *= skillPartyUp.param2;	// 移動力の倍率
		}
		return rate;
	}

	/// <summary>
	/// 特殊能力による防御力の倍率を取得
	/// </summary>
	/// <returns>The ability defence.</returns>
	public float GetAbilityDefence(BattleParam param)
	{
		// 威力倍率
		float rate = 1.0f;
		
		// Same scheme as GetAbilityAttack, but it uses the Param3 lookups and each multiplier's
		// param3.
		if (!_bHaveParamUpAbility) {
			return rate;
		}
		
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, false, false, true, false);
		
		// bug78470の対応。パーティ攻守2重発動防止
		var skillPartyUp = param.GetAbility_Param3(ABILITY_TYPE.PartyUp);
		bool partyUpFlag = false;

		list.ForEach(
			(CharaBehavior chr) => {
			if( chr._isActive ) {
				// 防御力挙動の実装ここから
				if (param != chr._param) { // 自分のは除外
					// 前衛活性化
					var skillStJob = chr._param.GetAbility_Param3(ABILITY_TYPE.StrengthJob);
					if (skillStJob != null) {
						if ((1 << (int)param.jobType & skillStJob.iParam0) != 0) { // 0b01011なら攻撃と命中が増える。
							rate *= skillStJob.param3;	// 防御力の倍率
						}
					}
					
					// 防御力アップ
					if (skillPartyUp != null) {
						var skillStUp = chr._param.GetAbility_Param3(ABILITY_TYPE.PartyUp);
						if (skillStUp != null) {
							if (skillPartyUp.skillid == skillStUp.skillid) {
								partyUpFlag = true;
							}
						}
					}
				}
				// 防御力挙動の実装ここまで
			} else {
				// サブサポで防御力が上がるやつら対応。
				List<skillParameter> listSkillBuff = chr._param.GetAbilityList(ABILITY_TYPE.Backup);
				listSkillBuff.ForEach(
				(skillParameter skillBackup) => {
					rate *= skillBackup.param3;
				});
			}
		});
		
		// 防御力アップ防御力を2回上げない様に調整。
		if (partyUpFlag) {
			rate *= skillPartyUp.param3;	// 防御力の倍率
		}
		return rate;
	}

	/// <summary>
	/// 特殊能力によるマナ付加能力を取得
	/// </summary>
	public void GetAbilityManaLotRate(ref float prize1, ref float prize2, ref float prize3)
	{
		// Moves probability from prize1 into prize2 and prize3. For each member, the Param0
		// lookup's param0 goes to prize2 and the Param1 lookup's param1 goes to prize3, and prize1
		// loses their sum. For example, 0.8/0.2/0 with one member adding 0.05 to prize2 becomes
		// 0.75/0.25/0.
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, true, false, true, false);
		float rate1 = prize1;
		float rate2 = prize2;
		float rate3 = prize3;
		list.ForEach(
			(CharaBehavior chr) => {
				// マナ付加能力を発動する
				var skillMana0 = chr._param.GetAbility_Param0(ABILITY_TYPE.ManaLot);
				var skillMana1 = chr._param.GetAbility_Param1(ABILITY_TYPE.ManaLot);
				float add2 = 0.0f;
				float add3 = 0.0f;
				if (skillMana0 != null) {
					add2 = skillMana0.param0;
				}
				if (skillMana1 != null) {
					add3 = skillMana1.param1;
				}
				if (skillMana0 != null || skillMana1 != null) {
					// 獲得率を減らし、付加率に加算する
					rate2 += add2;
					rate3 += add3;
					rate1 -= add2 + add3;
				}
			}
		);
		prize1 = rate1;
		prize2 = rate2;
		prize3 = rate3;
	}
	
	/// <summary>
	/// Removes every player member through BattleManager, then regenerates the party in continue
	/// mode, so starting mana follows the continue rule.
	/// </summary>
	public void ContinueParty()
	{
		// ここに先にすべてのキャラクタを消す処理を載せてる
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, false, false, false, false);
		list.ForEach((CharaBehavior cb) => {
			_battleManager.deleteCharaBehavior(cb, true);
		});
		
		_idx = 0;
		
		GenerateParty( true );
	}
	
	/// <summary>
	/// 指定キャラを入れ替え
	/// </summary>
	public void RequestSwitch(CharaBehavior front, CharaBehavior back)
	{
		// Arms a one-second delay before the swap runs in FixedUpdate; the front member blinks
		// until then.
		_switchTimer = 1.0f;
		_charaFront = front;
		_charaBack = back;
		_charaFront._charaMat.SetBlink2(true);
	}
	
	/// <summary>
	/// チェンジ可能か判定
	/// </summary>
	/// <returns><c>true</c> チェンジ可能<c>false</c> チェンジ不能</returns>
	public bool IsEnableSwitch()
	{
		return false;
	}
	
	/// <summary>
	/// チェンジ対象か判定
	/// </summary>
	/// <returns><c>true</c> チェンジ対象<c>false</c> チェンジ対象外</returns>
	public bool IsSwitch(CharaBehavior chr)
	{
		return (chr == _charaFront || (chr == _charaBack));
	}
	
	/// <summary>
	/// スキル発動
	/// </summary>
	public void ExecSkill(CharaBehavior chara)
	{
		// Only player-type characters chain. Each skill restarts the 15-second window. If this
		// member is already in the chain, the chain restarts at this member. The table index is
		// the chain count minus 1, capped at 4; for example, the third distinct member uses index
		// 2 and the sixth uses 4, so SKILLCHAIN_TABLE needs at least five entries.
		if (chara._type == eCharaType.PLAYER) {
			// スキルは15秒くらいのはずの調整
			_skillTimer = 15.0f;
			
			// 連続しての発動はできないように
			if (_skillChain.Contains(chara._index)) {
				_skillChain.Clear();
			}
			_skillChain.Add(chara._index);
			
			// 今日からスキルチェーンは固定値になるため、配列から取りに行く
			chara.RequestSkill(Constants.SKILLCHAIN_TABLE[Mathf.Min(_skillChain.Count - 1, 4)]);
		}
	}
	
	/// <summary>
	/// スキルチェーン数を取得
	/// </summary>
	public int GetSkillChainNum()
	{
		// Capped at 5 to match the table index cap in ExecSkill.
		return Mathf.Min(_skillChain.Count, 5);
	}
	
	/// <summary>
	/// スキルチェーンの発動残り秒数
	/// </summary>
	public float GetSkillChainTime(CharaBehavior chara)
	{
		float chainTimer = 0.0f;
		// Returns the remaining window only while a chain is running and this member has not yet
		// joined it; otherwise it returns 0.
		if (_skillChain.Count > 0 && !_skillChain.Contains(chara._index)) {
			chainTimer = _skillTimer;
		}
		
		return chainTimer;
	}
	
	/// <summary>
	/// キャラが倒れている数を返す
	/// </summary>
	public int GetDeadNum()
	{
		int num = 0;
		
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, false, false, false, false);
		
		list.ForEach(
		(CharaBehavior chr) => {
			if (! chr.IsAlive()) {
				num += 1;
			}
		});
		
		return num;
	}
	
	/// <summary>
	/// スキル発動終了フラグ
	/// </summary>
	public bool skillFinish {
		get {
			return _skillFinish;
		}
		set {
			_skillFinish = value;
		}
	}
	
	// 切り替えが行われたかどうかを返す
	public bool GetSwitchFlag()
	{
		return _switchFlag;
	}

	/// <summary>
	/// リザルト遷移
	/// </summary>
	public void ExecResult()
	{
		// Makes every member active and visible and hides its marker, scope child and status gauge
		// before switching it to result mode. Inactive members are first moved to (6,1).
		// Non-helpers take slots in list order: the first three stand at x 2.1, 3.7 and 5.3 with z
		// -7.5, and later ones stand at x 2.9, 4.5 and so on with y 8.9 and z -5.8. Helpers keep
		// (6.9, 10, -7.5).
		int posIndex = 0;
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, false, false, false, false);
		list.ForEach(
		(CharaBehavior chr) => {
			charaBehaviors.Clear();
			
			if (! chr._isActive) {
				// NOTE: SetExResultPositionで横に持ってくるとブレるので、遺物と同じくここで補正
				chr.transform.position = GroundManager.GetPos(6, 1);
			}
			
			chr.SetActive(true);
			chr.SetVisible(true);
			chr._marker.SetVisible( (false) );
			chr._charaStatus.ResetStatus();
			Transform scopeTrans = chr.transform.FindChild( "Scope" );
			if( scopeTrans != null )
			{
				scopeTrans.gameObject.SetActive( false );
			}

			chr._statusGage.SetActive(false);
			var behavior = (exResult)chr.SetExBehaviorMode(eBehaviorMode.exResult);
			
			// ヘルパーじゃないキャラが1～3人ある時だけだ（スクショ[0138]）
			Vector3 pos = new Vector3(6.9f, 10.0f, -7.5f);
			if (!chr._param.isHelper) {
				if (posIndex < 3) {
					pos = new Vector3(2.1f + 1.6f * posIndex, 10.0f, -7.5f);
				}
				else {
					pos = new Vector3(2.9f + 1.6f * (posIndex - 3), 8.9f, -5.8f);
				}
				posIndex++;
			}
			behavior.SetTargetPosition(pos);
		});
	}
	
	/// <summary>
	/// 経験値を入れる
	/// </summary>
	public void SetExperience( daBattleEarning earning )
	{
		// Matches each result entry to non-helper members by cardIndex, and does so only when
		// chara_exp is positive. The label is "EXP+n", or a colour-tagged multiplier with one
		// decimal when the statue effect's rate is above 1; for example, 1.5 shows x1.5. is_silver
		// is true when level plus expRate did not change and the character is at max level. The
		// gauge animates from the previous value to the current one, and the body texture is
		// stored on the entry.
		if (earning == null || earning.chara == null)
			return;
		
		List<CharaBehavior> list = _battleManager.GetMemberList(eCharaType.PLAYER, false, false, false, false);
		
		CharaTexManager charaTexMgr = _interfaceManager.GetCharaTexManager();
		PlayerInfo player_info = DataManager.user.player;
		
		foreach( CharaResultInfo info in earning.chara ) {
			
			list.ForEach(
			(CharaBehavior cb) => {
				if( cb._param.cardIndex == info.cardIdx
				&& !cb._param.isHelper ) {
					if( earning.chara_exp > 0 ) {
						cb._statusGage.SetActive(true);
						string name = "EXP+" + earning.chara_exp.ToString();
						if( player_info.onStatueAffect ) {
							if( player_info.exp_up.rate > 1.0f ) {
								name = "EXP[ff8000]x" + string.Format("{0:f1}[-]", player_info.exp_up.rate);
							}
						}
						bool is_silver = ((info.prev.lv + info.prev.expRate) == (info.now.lv + info.now.expRate)) && (info.now.maxlv == info.now.lv);
						cb._statusGage.SetExperience(info.prev.lv + info.prev.expRate, info.now.lv + info.now.expRate, name, is_silver);
						info.charaTex = charaTexMgr.GetBodyTexture( cb._param.cid );
					}
				}
			});
		}
	}
}
