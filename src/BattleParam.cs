/*
 * Builds and holds one combatant's battle stats. CreatePlayer fills them from a card and
 * CreateEnemy from an enemy entry, and both start from the character master row through
 * CreateByID. Numeric stats live in ParamS_ wrappers behind plain properties. Passive abilities
 * are gathered into _listSkill. setupAbilityFlag turns that list into a 45-bit table plus three
 * summary flags, so lookups can return early. The Get* methods filter that list by ability type,
 * attack flag and the live conditions in IsEnableAbility, such as HP ratio, stage, battle or
 * target. The attack, walk-speed and defence getters fold the enabled abilities into multipliers.
 */
using UnityEngine;
using System.Collections.Generic;
using static MemShuffle;


public class BattleParam
{
	/// <summary>
	/// Value-type snapshot of the healer settings, returned by getHealerParam so callers receive a
	/// copy that cannot change the wrapped fields.
	/// </summary>
	public struct sHealerParam
	{
		public float	_healRadius;		//	回復半径
		public float	_healSpeed;			//	回復速度
		public float	_healRate;			//	回復量の倍率
		public int		_healFlag;			//	治療の効果
	}

	/// <summary>
	/// Keeps the healer settings in ParamS_ wrappers. The constructor's defaults (radius 3.5, speed
	/// and rate 1.0, no flags) are the same values initHealerParam resets to before it applies
	/// healer abilities.
	/// </summary>
	class cHealerParam
	{
		ParamS_float __healRadius = new ParamS_float();
		ParamS_float __healSpeed = new ParamS_float();
		ParamS_float __healRate = new ParamS_float();
		ParamS_int __healFlag = new ParamS_int();

		public cHealerParam()
		{
			_healRadius = 3.5f;
			_healSpeed = 1.0f;
			_healRate = 1.0f;
			_healFlag = 0;
		}

		public float _healRadius { get { return __healRadius.Value; } set { __healRadius.Value = value; } }
		public float _healSpeed { get { return __healSpeed.Value; } set { __healSpeed.Value = value; } }
		public float _healRate { get { return __healRate.Value; } set { __healRate.Value = value; } }
		public int _healFlag { get { return __healFlag.Value; } set { __healFlag.Value = value; } }

		//	構造体に変換
		public sHealerParam toStruct()
		{
			// st is a struct local, so each call builds an independent copy; every field must be
			// assigned before it is returned, as C# requires for a struct local.
			sHealerParam	st;

			st._healRadius = _healRadius;
			st._healSpeed = _healSpeed;
			st._healRate = _healRate;
			st._healFlag = _healFlag;

			return	st;
		}
	}


	/// <summary>
	/// CreateByID clears both helper flags and CreatePlayer sets them afterwards. For a helper that
	/// is not a friend, every passive ability is ignored: setupAbilityFlag leaves the table empty
	/// and every lookup returns null or an empty list.
	/// </summary>
	public bool isHelper = false;
	public bool isFriend = false;
	public bool isRaidBoss = false;
	public string dispName;
	public string skillText;
	public string modelName;
	public string SPMotionName;

	/// <summary>
	/// Assigned from outside this class; FlagUp abilities read its status timers, and they never
	/// fire while it is null.
	/// </summary>
	public CharaStatus	charaStat;

	/// <summary>
	/// Summary flags computed by setupAbilityFlag. Each one gates the list scan in
	/// GetAbilityAttack, GetAbilityWalkSpeed or GetAbilityDefence, so a character with no
	/// stat-raising ability skips that loop.
	/// </summary>
	bool _bHaveAbilityAttackUp;
	bool _bHaveAbilityMoveUp;
	bool _bHaveAbilityDefenceUp;

	//	所持カード管理ID（裏IDとして使用）
	ParamS_long _cardIndex = new ParamS_long();
	/// <summary>
	/// Each stat is kept in a ParamS_ wrapper and reached only through the matching property below,
	/// so every read and write goes through its Value.
	/// </summary>
	ParamS_int _cid = new ParamS_int();
	ParamS_int _lv = new ParamS_int();
	ParamS_int _hpMax = new ParamS_int();
	ParamS_int _hp = new ParamS_int();
	ParamS_int _atk = new ParamS_int();
	ParamS_int _weaponAtk = new ParamS_int();
	ParamS_int _weaponFlag = new ParamS_int();
	ParamS_int _hpflag = new ParamS_int();
	ParamS_int _jobType = new ParamS_int();
	ParamS_int _moveType = new ParamS_int();
	ParamS_int _battleType = new ParamS_int();
	ParamS_int _genderType = new ParamS_int();
	ParamS_float _attackSpeed = new ParamS_float();
	ParamS_float _moveSpeed = new ParamS_float();
	ParamS_float _shotSpeed = new ParamS_float();
	ParamS_float _autoSkill = new ParamS_float();
	ParamS_float _criticalRate = new ParamS_float();
	ParamS_float _guardRate = new ParamS_float();
	ParamS_int _guardBonus = new ParamS_int();
	ParamS_float _bodyRadius = new ParamS_float();
	ParamS_float _attackRadius = new ParamS_float();
	ParamS_int _attackFlag = new ParamS_int();
	ParamS_int _weakFlag = new ParamS_int();
	ParamS_float _defphysics = new ParamS_float();
	ParamS_float _defmagic = new ParamS_float();
	ParamS_int _atvSkillID = new ParamS_int();
	ParamS_int _skillCost = new ParamS_int();
	ParamS_float _skillparam1 = new ParamS_float();
	ParamS_float _skillparam2 = new ParamS_float();
	ParamS_float _skillparam3 = new ParamS_float();
	ParamS_int _skillflag = new ParamS_int();
	/// <summary>
	/// CreateByID fills this from the master skill IDs after the first one. CreatePlayer then
	/// rebuilds it from the card's skills followed by the weapon skill. Skills that are not found,
	/// or whose ability is NONE, are never added.
	/// </summary>
	List<skillParameter> _listSkill = new List<skillParameter>();
	ParamS_int _weaponID = new ParamS_int();
	ParamS_int _weaponLV = new ParamS_int();
	ParamS_int _motionID = new ParamS_int();
	ParamS_int _effectFlag = new ParamS_int();
	ParamS_float _skillAtkRate = new ParamS_float();
	ParamS_float _skillMovRate = new ParamS_float();
	ParamS_float _skillDefRate = new ParamS_float();
	ParamS_float _chainStoryAtk = new ParamS_float();
	/// <summary>
	/// Reset and recomputed by initHealerParam at the end of both CreatePlayer and CreateEnemy.
	/// </summary>
	cHealerParam _healerParam = new cHealerParam();

	// 戦闘中に有効になりうる特性があるかどうかのフラグテーブル
	System.Collections.BitArray _abilityHaveFlag = new System.Collections.BitArray(45);

	/// <summary>
	/// The four rates start at 1.0 so they act as neutral multipliers until something changes them.
	/// That can be AddSkillBonus, the raid bonus in CreatePlayer, or a chain-story match, which
	/// feeds the attack formula there.
	/// </summary>
	public BattleParam()
	{
		skillAtkRate = 1.0f;
		skillMovRate = 1.0f;
		skillDefRate = 1.0f;
		chainStoryAtk = 1.0f;
	}

	public long cardIndex { get { return _cardIndex.Value; } set { _cardIndex.Value = value; } } //	カード情報へのindex
	public int cid { get { return _cid.Value; } set { _cid.Value = value; } }
	public int lv { get { return _lv.Value; } set { _lv.Value = value; } }
	public int hpMax { get { return _hpMax.Value; } set { _hpMax.Value = value; } }
	public int hp { get { return _hp.Value; } set { _hp.Value = value; } }
	public int atk { get { return _atk.Value; } set { _atk.Value = value; } }
	public int weaponAtk { get { return _weaponAtk.Value; } set { _weaponAtk.Value = value; } }
	public int weaponFlag { get { return _weaponFlag.Value; } set { _weaponFlag.Value = value; } }
	public int hpflag { get { return _hpflag.Value; } set { _hpflag.Value = value; } }

	/// <summary>
	/// Enum properties store the enum's int value in the wrapper and cast back on read, so any int
	/// round-trips, including ones that match no named member.
	/// </summary>
	public JOB_TYPE jobType { get { return (JOB_TYPE)_jobType.Value; } set { _jobType.Value = (int)value; } }
	public MOVE_TYPE moveType { get { return (MOVE_TYPE)_moveType.Value; } set { _moveType.Value = (int)value; } }
	public BATTLE_TYPE battleType { get { return (BATTLE_TYPE)_battleType.Value; } set { _battleType.Value = (int)value; } }
	public GENDER_TYPE genderType { get { return (GENDER_TYPE)_genderType.Value; } set { _genderType.Value = (int)value; } }
	public float attackSpeed { get { return _attackSpeed.Value; } set { _attackSpeed.Value = value; } }
	public float moveSpeed { get { return _moveSpeed.Value; } set { _moveSpeed.Value = value; } }
	public float shotSpeed { get { return _shotSpeed.Value; } set { _shotSpeed.Value = value; } }
	public float autoSkill { get { return _autoSkill.Value; } set { _autoSkill.Value = value; } }
	public float criticalRate { get { return _criticalRate.Value; } set { _criticalRate.Value = value; } }
	public float guardRate { get { return _guardRate.Value; } set { _guardRate.Value = value; } }
	public int guardBonus { get { return _guardBonus.Value; } set { _guardBonus.Value = value; } }
	public float bodyRadius { get { return _bodyRadius.Value; } set { _bodyRadius.Value = value; } }
	public float attackRadius { get { return _attackRadius.Value; } set { _attackRadius.Value = value; } }
	public int attackFlag { get { return _attackFlag.Value; } set { _attackFlag.Value = value; } }
	public int weakFlag { get { return _weakFlag.Value; } set { _weakFlag.Value = value; } }
	public float defphysics { get { return _defphysics.Value; } set { _defphysics.Value = value; } }
	public float defmagic { get { return _defmagic.Value; } set { _defmagic.Value = value; } }
	public int atvSkillID { get { return _atvSkillID.Value; } set { _atvSkillID.Value = value; } }
	public int skillCost { get { return _skillCost.Value; } set { _skillCost.Value = value; } }
	public float skillparam1 { get { return _skillparam1.Value; } set { _skillparam1.Value = value; } }
	public float skillparam2 { get { return _skillparam2.Value; } set { _skillparam2.Value = value; } }
	public float skillparam3 { get { return _skillparam3.Value; } set { _skillparam3.Value = value; } }
	public int skillflag { get { return _skillflag.Value; } set { _skillflag.Value = value; } }
	public int weaponID { get { return _weaponID.Value; } set { _weaponID.Value = value; } }
	public int weaponLV { get { return _weaponLV.Value; } set { _weaponLV.Value = value; } }
	public int motionID { get { return _motionID.Value; } set { _motionID.Value = value; } }
	public int effectFlag { get { return _effectFlag.Value; } set { _effectFlag.Value = value; } }
	public float skillAtkRate { get { return _skillAtkRate.Value; } set { _skillAtkRate.Value = value; } }
	public float skillMovRate { get { return _skillMovRate.Value; } set { _skillMovRate.Value = value; } }
	public float skillDefRate { get { return _skillDefRate.Value; } set { _skillDefRate.Value = value; } }
	public float chainStoryAtk { get { return _chainStoryAtk.Value; } set { _chainStoryAtk.Value = value; } }

	/// <summary>
	/// 特性配列のセットアップ
	/// </summary>
	void setupAbilityFlag()
	{
		// Clearing first matters because this runs twice for a player, once in CreateByID and
		// again in CreatePlayer; bits from the earlier list must not survive.
		_abilityHaveFlag.SetAll(false);

		// For non-friend helpers every bit stays clear, which makes the fast check at the top of
		// each lookup fail at once.
		if ( isHelper == false || isFriend == true ) {
			if ( _listSkill.Count > 0 ) {
				_listSkill.ForEach( (skillParameter skillParam) => {
					int abilityIndex = (int)skillParam.ability;
					// Ability values of 45 or more do not fit the table and are not recorded.
					if ( abilityIndex < 45 ) {
						_abilityHaveFlag.Set( abilityIndex, true);
					}
				});
			}
		}

		// The three flags are rebuilt from the table. Their type lists must match the case lists
		// in GetAbilityAttack, GetAbilityWalkSpeed and GetAbilityDefence, or a matching skill
		// would be skipped or scanned for nothing. The move-up list leaves out TargetCID,
		// TargetCategory and FlagKiller, the three types that need a target.
		_bHaveAbilityAttackUp = false;
		_bHaveAbilityMoveUp = false;
		_bHaveAbilityDefenceUp = false;
		if ( 
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.LowHP ) || 
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.FullHP ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.BossBattle ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetCID ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetCategory ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetStage ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.Always ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.FlagKiller ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.FlagUp ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.HighHP ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetEneset ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetRaidID )
		) {
			// 攻撃力アップ
			_bHaveAbilityAttackUp = true;
		}
		if ( 
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.LowHP ) || 
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.FullHP ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.BossBattle ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetStage ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.Always ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.FlagUp ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.HighHP ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetEneset ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetRaidID )
		) {
			// 移動速度アップ
			_bHaveAbilityMoveUp = true;
		}
		if ( 
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.LowHP ) || 
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.FullHP ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.BossBattle ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetCID ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetCategory ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetStage ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.Always ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.FlagKiller ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.FlagUp ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.HighHP ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetEneset ) ||
			_abilityHaveFlag.Get( (int)ABILITY_TYPE.TargetRaidID )
		) {
			// 防御力アップ
			_bHaveAbilityDefenceUp = true;
		}
	}

	/// <summary>
	/// プレイヤー生成
	/// </summary>
	public void CreatePlayer(CardInfo info, bool bHelper, bool bFriend)
	{
		DebugUtils.Assert ( info != null, "CardInfo is null");
		
		// CreateByID must run first: it loads the master stats, sets cid and resets isHelper and
		// isFriend, so the two flags are assigned only after it returns.
		CreateByID ( info.ID );
		isHelper = bHelper;
		isFriend = bFriend;
		
		// The chain-story attack multiplier becomes 1.5 only when three things hold: the battle is
		// not a raid-boss battle, the card is not a non-friend helper, and its cid appears in
		// relation_id of the digest for the last played quest. Missing quest, digest or relation
		// data leaves chainStoryAtk unchanged.
		bool chainStoryAppliesFlag = true;
		// レイドボスバトルの場合はカードの属性にかかわらず適用しない
		bool raidBossBattleFlag = DataManager.battle.getBattleMode() == BattleMode.RaidBoss;
		if(raidBossBattleFlag){
			chainStoryAppliesFlag = false;
		}
		// ヘルパーの場合は適用しない
		if ( chainStoryAppliesFlag && isHelper && !isFriend ){
			chainStoryAppliesFlag = false;
		}
		
		if ( chainStoryAppliesFlag ) {
			daQuest quest = DataManager.quest;
			if (quest != null && quest.lastPlayedQuest != null) {
				QuestDigest digest = quest.findDigest(quest.lastPlayedQuest.quest_id);
				if (digest != null) {
					
					int[] relationID = digest.relation_id;
					if(relationID != null && relationID.Length >= 1){
						// cid was set by CreateByID from the master row; the loop stops at the
						// first equal id.
						int logged_in_id = cid;
						foreach (int target_id in relationID) {
							if(logged_in_id == target_id){
								chainStoryAtk = 1.5f;
								break;
							}
						}
					}
					
				}
			}
		}
		
		// Replaces the -1 that CreateByID wrote.
		cardIndex = info.idx;
		DebugUtils.Assert ( cardIndex != 0, "指定了无效的CardIndex:" + cardIndex );
		lv		= info.lv;
		hpMax	= info.HP;
		hp		= info.HP;
		// The card ATK is scaled by the chain-story rate and by 0.1, then truncated: ATK 1234 with
		// a match gives 1234 × 1.5 × 0.1 = 185.1, stored as 185.
		atk		= (int)(info.ATK * chainStoryAtk * 0.1f);

		// 装備スキルの取得
		weaponParameter param = DataManager.weapon.get( info.weaponid );
		// If the weapon is not found the skill id is 0, and the skill lookup below receives 0.
		int weaponskillid = ( param != null ) ? param.skill : 0;

		// スキルの取得
		if ( info.skillid == null ) {
			// スキル0だけ
			_listSkill = new List<skillParameter>(1);

			// With no card skill array the list holds at most the weapon skill. Otherwise card
			// skills come first and the weapon skill last. GetAbility returns the first match and
			// GetAbilityLast the last, so this order decides which one they pick.
			skillParameter skillParam =  DataManager.skill.get( weaponskillid );
			if( skillParam != null && skillParam.ability != ABILITY_TYPE.NONE ){
				_listSkill.Add( skillParam );
			}
		} else {
			// 最大各4取得
			_listSkill = new List<skillParameter>(4);

			foreach( int skillid in info.skillid ){
				skillParameter skillParam =  DataManager.skill.get( skillid );
				if( skillParam != null && skillParam.ability != ABILITY_TYPE.NONE ){
					_listSkill.Add( skillParam );
				}
			}

			// 装備スキル
			skillParameter weaponSkillParam = DataManager.skill.get( weaponskillid );
			if( weaponSkillParam != null && weaponSkillParam.ability != ABILITY_TYPE.NONE ){
				_listSkill.Add( weaponSkillParam );
			}
		}


		weaponID = info.weaponid;
		weaponLV = info.weaponlv;

		//	Flag用配列作成
		setupAbilityFlag();

		// The ability table was just rebuilt from the new list with the final helper flags, and
		// every GetAbilityList call below reads it, so that rebuild must stay ahead of them.
		// weaponFlag copies the weapon skill's flag only for the five listed ability types;
		// otherwise it keeps the 0 from CreateByID. In the bonuses that follow, weaponAtk is
		// assigned outright, while guardBonus and criticalRate add to the master values;
		// weaponCritical 4, for example, adds 0.02.
		skillParameter type = DataManager.skill.get( weaponskillid );
		if(type != null)
		{
			if ( type.ability == ABILITY_TYPE.Bullet ||
				type.ability == ABILITY_TYPE.HighCritical ||
				type.ability == ABILITY_TYPE.CriticalFlag ||
				type.ability == ABILITY_TYPE.ArtsFlag ||
				type.ability == ABILITY_TYPE.ExtraFlag ) {
				weaponFlag = (int)type.flag;
			}
		}

		//	上昇率
		weaponAtk = 10 * info.weaponAttack;
		//	減少率
		guardBonus += 10 * info.weaponGuard;
		//	増減値
		criticalRate += 0.005f * info.weaponCritical;

		//	HPアップ系処理
		List<skillParameter> listSkillStage = GetAbilityList( ABILITY_TYPE.TargetStage );	// 出現するステージ
		// GetAbilityList passes no target, so only the stage, battle-set, raid and always
		// conditions are tested here, against the battle that is loading. Each enabled skill
		// multiplies hpMax by its param4 and truncates at every step, and hp is refilled to the
		// new maximum. Example: hpMax 1000 with Always skills of 1.1 and 1.2 becomes 1100, then
		// 1320.
		List<skillParameter> listSkillEneset = GetAbilityList( ABILITY_TYPE.TargetEneset ); //出現する敵セット
		List<skillParameter> listSkillRaid = GetAbilityList( ABILITY_TYPE.TargetRaidID );	// 出現するレイド
		List<skillParameter> listSkillAlways = GetAbilityList( ABILITY_TYPE.Always );		//常駐パッシブ
		if ( listSkillStage.Count > 0 ) {
			listSkillStage.ForEach( (skillParameter skillStage) => {
				hpMax = (int)(((float)hpMax) * skillStage.param4);
			});
			hp = hpMax;
		}
		if ( listSkillEneset.Count > 0 ) {
			listSkillEneset.ForEach( (skillParameter skillEneset) => {
				hpMax = (int)(((float)hpMax) * skillEneset.param4);
			});
			hp = hpMax;
		}
		if ( listSkillRaid.Count > 0 ) {
			listSkillRaid.ForEach( (skillParameter skillRaid) => {
				hpMax = (int)(((float)hpMax) * skillRaid.param4);
			});
			hp = hpMax;
		}
		if ( listSkillAlways.Count > 0 ) {
			listSkillAlways.ForEach( (skillParameter skillAlways) => {
				hpMax = (int)(((float)hpMax) * skillAlways.param4);
			});
			hp = hpMax;
		}

		// This raid bonus replaces skillAtkRate instead of multiplying it. It applies only when
		// useSuperSoul is set, raidAttackUp exceeds 1.0 and the battle mode is RaidBoss.
		if ( DataManager.raid.useSuperSoul && 
			DataManager.battle.raidAttackUp > 1.0f && 
			DataManager.battle.getBattleMode() == BattleMode.RaidBoss ) {
			skillAtkRate = DataManager.battle.raidAttackUp;
		}

		//	回復特化情報
		initHealerParam();
	}

	/// <summary>
	/// 特性を持っているかチェック
	/// ※パフォーマンス用
	/// </summary>
	public bool haveAbility( ABILITY_TYPE ab )
	{
		// Reads only the table, with no HP, stage or target condition, so a true result does not
		// mean GetAbility will return a skill.
		return _abilityHaveFlag.Get( (int)ab );
	}

	/// <summary>
	/// エネミー生成
	/// </summary>
	public void CreateEnemy( EnemyInfo info )
	{
		DebugUtils.Assert ( info != null, "EnemyInfo is null");
		
		// CreateByID sets the base stats, the ability list and the table; the steps below only
		// rescale stats and rebuild the flags.
		CreateByID ( info.eneid );

		// 攻撃力補正
		DebugUtils.Assert ( info.attack > 0, "[EnemyID:" + cid + "] Attack比率设定无效！ =>" + info.attack + "%");
		// info.attack and info.hp are percentages, and each step truncates to int. Master atk 200
		// with attack 150 gives 300; a rule strength of 1.2 then gives 360.
		atk = (int)(((float)atk) * (info.attack / 100f));
		
		// HP補正
		DebugUtils.Assert ( info.hp > 0, "[EnemyID:" + cid + "] HP比率设定无效！ =>" + info.hp + "%");
		hp = (int)(((float)hp)  * (info.hp / 100f));
		hpMax = hp;
		
		// With no rule the strength is 1.0, and the stats stay as the percentages left them;
		// guardBonus is scaled by strength only.
		float strength = DataManager.battle.rule != null ? DataManager.battle.rule.strength : 1.0f;
		atk = (int)(((float)atk) * strength);
		hp = (int)(((float)hp)  * strength);
		hpMax = hp;
		guardBonus = (int)(((float)guardBonus) * strength);
		
		// When both current and max HP are supplied, they override the computed HP completely and
		// mark this enemy as a raid boss.
		if ( info.hpCrnt >= 0 && info.hpMax > 0 ) {
			hp = info.hpCrnt;
			hpMax = info.hpMax;

			// レイドボス
			isRaidBoss = true;
		}
		
		//	Flag用配列作成
		setupAbilityFlag();

		//	回復特化情報
		initHealerParam();
	}
	
	/// <summary>
	/// Always resets to the defaults first, so calling it again does not stack earlier bonuses.
	/// Only HEALER jobs then apply StrengthHealer abilities, which pass IsEnableAbility through its
	/// default case.
	/// </summary>
	void initHealerParam()
	{
		//	回復特化情報
		{
			_healerParam._healRadius = 3.5f;
			_healerParam._healSpeed = 1.0f;
			_healerParam._healRate = 1.0f;
			_healerParam._healFlag = 0;

			if( jobType == JOB_TYPE.HEALER )
			{
				List<skillParameter> listSkillHealer = GetAbilityList( ABILITY_TYPE.StrengthHealer );			//回復専用術技
				listSkillHealer.ForEach( ( skillParameter skillHealer )=>{
					{
						// param0 acts as an absolute radius, and its distance from the 3.5 default
						// is what gets added. Skills with param0 4.0 and 5.0 give 3.5 + 0.5 + 1.5
						// = 5.5. Rate and speed multiply by param1 and param2, and the flag bits
						// are OR-ed together.
						float def = 3.5f;
						float rad = _healerParam._healRadius;
						rad += ( skillHealer.param0 - def );
						_healerParam._healRadius = rad;
					}
					_healerParam._healRate = _healerParam._healRate * skillHealer.param1;
					_healerParam._healSpeed = _healerParam._healSpeed * skillHealer.param2;
					_healerParam._healFlag = _healerParam._healFlag | (int)skillHealer.flag;
				} );
			}
		}
	}

	/// <summary>
	/// 指定したCIDからデータ生成
	/// </summary>
	public void CreateByID( int chara_id )
	{
		charaParameter charaParam = DataManager.chara.get( chara_id );
		DebugUtils.Assert ( charaParam != null, "charaParameter not found! ID:" + chara_id );

		// Identity is reset here (cardIndex -1, both helper flags false), so CreatePlayer has to
		// set these after calling this method.
		cardIndex = -1;
		isHelper = false;
		isFriend = false;
		
		dispName = charaParam.name;
		cid = charaParam.cid;
		hpflag = charaParam.hpflag;
		jobType	= (JOB_TYPE)charaParam.jobtype;
		moveType = (MOVE_TYPE)charaParam.movetype;
		battleType = (BATTLE_TYPE)charaParam.battletype;
		genderType = (GENDER_TYPE)charaParam.gender;
		attackSpeed = charaParam.atkspeed;
		moveSpeed = charaParam.movspeed;
		shotSpeed = charaParam.shotspeed;
		autoSkill = charaParam.autoskill;
		criticalRate = charaParam.critical;
		guardRate = charaParam.guard;
		guardBonus = charaParam.defbonus;
		bodyRadius = charaParam.bodyrange;
		attackRadius = charaParam.atkrange;
		attackFlag = charaParam.attackflag;
		weakFlag = charaParam.weakflag;
		defphysics = charaParam.defphysics;
		defmagic = charaParam.defmagic;
		// The first master skill ID becomes the active skill; the rest are loaded below as passive
		// abilities.
		atvSkillID = ( charaParam.skillid != null ) ? charaParam.skillid[0] : 0;
		skillCost = charaParam.skill_cost;
		skillparam1 = charaParam.skillparam1;
		skillparam2 = charaParam.skillparam2;
		skillparam3 = charaParam.skillparam3;
		skillflag = charaParam.skillflag;
		skillText = charaParam.sptext;
		modelName = charaParam.model_name;
		motionID = charaParam.motionid;
		effectFlag = charaParam.effectid;
		SPMotionName = charaParam.spmotname;
		
		// Master attack is scaled by 0.1 and truncated, the same scale CreatePlayer applies to the
		// card ATK.
		atk = (int)(charaParam.iniap * 0.1f);
		weaponAtk = 0;
		weaponFlag = 0;
		hp = charaParam.inihp;
		hpMax = charaParam.inihp;
		weaponID = charaParam.weaponid;
		weaponLV = 1;
		lv = 1;
		
		if ( charaParam.skillid != null )
		{
			//	最大各4取得
			int max = charaParam.skillid.Length - 1;
			_listSkill = new List<skillParameter>(4);
			
			for(int i = 0; i < max; ++i)
			{
				skillParameter param = DataManager.skill.get( charaParam.skillid[i+1] );
				if ( param != null && param.ability != ABILITY_TYPE.NONE ) {
					_listSkill.Add ( param );
				}
			}

			//	Flag用配列作成
			setupAbilityFlag();
		}
	}

	/// <summary>
	/// 指定特性の取得
	/// </summary>
	public skillParameter GetAbility( ABILITY_TYPE type, CharaBehavior target )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		// The first enabled match in list order wins. TargetCID, TargetCategory and FlagKiller
		// skills can only match when target is not null.
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			foreach( skillParameter skillParam in _listSkill ) {
				if ( skillParam.ability == type && IsEnableAbility ( skillParam, target ) ) {
					return skillParam;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// 指定特性の取得
	/// </summary>
	public skillParameter GetAbilityLast( ABILITY_TYPE type, CharaBehavior target = null )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		// ret is overwritten on every enabled match, so the last one in list order is returned;
		// for a player that favours the weapon skill, which is appended last.
		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			foreach( skillParameter skillParam in _listSkill ) {
				if ( skillParam.ability == type && IsEnableAbility ( skillParam, target ) ) {
					ret = skillParam;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// 指定特性の取得（攻撃フラグ有り）
	/// </summary>
	public skillParameter GetAbility( ABILITY_TYPE type, ATTACK_FLAG flag )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			foreach( skillParameter skillParam in _listSkill ) {
				// The attack-flag overloads pass a null target, so TargetCID, TargetCategory and
				// FlagKiller skills never pass here. The skill's flag must also satisfy
				// Constants.GetAttackFlag for the requested flag.
				if ( skillParam.ability == type && Constants.GetAttackFlag( (int)skillParam.flag, flag ) && IsEnableAbility ( skillParam, null ) ) {
					return skillParam;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// 指定特性の取得（攻撃フラグ有り）
	/// </summary>
	public skillParameter GetAbilityLast( ABILITY_TYPE type, ATTACK_FLAG flag )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			foreach( skillParameter skillParam in _listSkill ) {
				// Same filter as the attack-flag GetAbility, but it keeps the last match instead
				// of the first.
				if ( skillParam.ability == type && Constants.GetAttackFlag( (int)skillParam.flag, flag ) && IsEnableAbility ( skillParam, null ) ) {
					ret = skillParam;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// 指定特性の取得（param0で高いモノを取る）
	/// </summary>
	public skillParameter GetAbility_Param0( ABILITY_TYPE type, CharaBehavior target = null, bool bHigh = true )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && IsEnableAbility ( skillParam, target ) ) {
					// The condition parses as (skillParam.param0 >= ret.param0) == bHigh. With
					// bHigh true, a later skill replaces ret when its value is greater or equal,
					// so ties go to the last. With bHigh false, it replaces ret only when strictly
					// smaller, so ties keep the first. For values 2, 5, 5, high picks the third
					// skill and low picks the first.
					if ( ret == null ||
						skillParam.param0 >= ret.param0 == bHigh ){

						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}

	/// <summary>
	/// 指定特性の取得（param0で高いモノを取る「攻撃フラグ有り」）
	/// </summary>
	public skillParameter GetAbility_Param0( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && Constants.GetAttackFlag( (int)skillParam.flag, flag ) && IsEnableAbility ( skillParam, null ) ) {
					// Same highest-or-lowest selection as the target overload, restricted by
					// attack flag and evaluated with no target.
					if ( ret == null ||
						skillParam.param0 >= ret.param0 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}

	/// <summary>
	/// 指定特性の取得（param1で高いモノを取る）
	/// </summary>
	public skillParameter GetAbility_Param1( ABILITY_TYPE type, CharaBehavior target = null, bool bHigh = true )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && IsEnableAbility ( skillParam, target ) ) {
					// Same selection rule as GetAbility_Param0, compared on param1.
					if ( ret == null ||
						skillParam.param1 >= ret.param1 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}

	/// <summary>
	/// 指定特性の取得（param1で高いモノを取る）
	/// </summary>
	public skillParameter GetAbility_Param1( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && Constants.GetAttackFlag( (int)skillParam.flag, flag ) && IsEnableAbility ( skillParam, null ) ) {
					if ( ret == null ||
						skillParam.param1 >= ret.param1 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}

	/// <summary>
	/// 指定特性の取得（param2で高いモノを取る）
	/// </summary>
	public skillParameter GetAbility_Param2( ABILITY_TYPE type, CharaBehavior target = null, bool bHigh = true )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && IsEnableAbility ( skillParam, target ) ) {
					// Same selection rule as GetAbility_Param0, compared on param2.
					if ( ret == null ||
						skillParam.param2 >= ret.param2 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}
	
	/// <summary>
	/// 指定特性の取得（param2で高いモノを取る「攻撃フラグ有り」）
	/// </summary>
	public skillParameter GetAbility_Param2( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && Constants.GetAttackFlag( (int)skillParam.flag, flag ) && IsEnableAbility ( skillParam, null ) ) {
					if ( ret == null ||
						skillParam.param2 >= ret.param2 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}
	
	/// <summary>
	/// 指定特性の取得（param3で高いモノを取る）
	/// </summary>
	public skillParameter GetAbility_Param3( ABILITY_TYPE type, CharaBehavior target = null, bool bHigh = true )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && IsEnableAbility ( skillParam, target ) ) {
					// Same selection rule as GetAbility_Param0, compared on param3.
					if ( ret == null ||
						skillParam.param3 >= ret.param3 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}
	
	/// <summary>
	/// 指定特性の取得（param3で高いモノを取る「攻撃フラグ有り」）
	/// </summary>
	public skillParameter GetAbility_Param3( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && Constants.GetAttackFlag( (int)skillParam.flag, flag ) && IsEnableAbility ( skillParam, null ) ) {
					if ( ret == null ||
						skillParam.param3 >= ret.param3 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}
	
	/// <summary>
	/// 指定特性の取得（param4で高いモノを取る）
	/// </summary>
	public skillParameter GetAbility_Param4( ABILITY_TYPE type, CharaBehavior target, bool bHigh )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}
		
		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && IsEnableAbility ( skillParam, target ) ) {
					// Same selection rule as GetAbility_Param0, compared on param4; this overload
					// gives target and bHigh no defaults.
					if ( ret == null ||
						skillParam.param4 >= ret.param4 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}
	
	/// <summary>
	/// 指定特性の取得（param4で高いモノを取る「攻撃フラグ有り」）
	/// </summary>
	public skillParameter GetAbility_Param4( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return null;
		}

		skillParameter ret = null;
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && Constants.GetAttackFlag( (int)skillParam.flag, flag ) && IsEnableAbility ( skillParam, null ) ) {
					if ( ret == null ||
						skillParam.param4 >= ret.param4 == bHigh ){
						
						ret = skillParam;
					}
				}
			});
		}
		return ret;
	}
	
	/// <summary>
	/// 指定特性の取得
	/// </summary>
	public List<skillParameter> GetAbilityList( ABILITY_TYPE type )
	{
		// Always returns a new list, empty when the type is absent, so callers can use Count and
		// ForEach without a null check. Conditions are evaluated with no target.
		List<skillParameter> ret = new List<skillParameter>(4);

		// 高速化用(配列アクセス)
		if ( !_abilityHaveFlag.Get( (int)type ) ) {
			return ret;
		}
		
		if ( (isHelper == false || isFriend == true) && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				if ( skillParam.ability == type && IsEnableAbility ( skillParam, null ) ) {
					ret.Add( skillParam );
				}
			});
		}
		
		return ret;
	}

	/// <summary>
	/// 特性を適応できるかどうかの判定
	/// ※param0指定だけのものは個別でやってるので注意
	/// </summary>
	bool IsEnableAbility( skillParameter skill, CharaBehavior target )
	{
		// Each case tests whether the ability's condition holds right now. Types with no case,
		// such as Always, reach the default and count as enabled.
		bool bResult = false;

		//	特性タイプごとの処理
		switch( skill.ability )
		{
			case ABILITY_TYPE.LowHP:
				{
					//	低HPで発動
					if( ((float)hp / (float)hpMax) <= skill.param0 )
					{
						bResult = true;
					}
				}
				break;
			case ABILITY_TYPE.HighHP:
				{
					//	高HPで発動
					if( ((float)hp / (float)hpMax) >= skill.param0 )
					{
						bResult = true;
					}
				}
				break;
			case ABILITY_TYPE.FullHP:
				{
					//	HP全快で発動
					if( hp >= hpMax )
					{
						bResult = true;
					}
				}
				break;
			case ABILITY_TYPE.BossBattle:
				{
					//	ボスバトルのみ
					if( EnemyManager.Get().IsBossMode() )
					{
						bResult = true;
					}
				}
				break;
			case ABILITY_TYPE.TargetCID:
				{
					//	指定キャラのみ有効
					if( target != null )
					{
						// param0 is a float holding an id and is truncated by the cast before
						// comparing.
						if( target._param.cid == (int)skill.param0 )
						{
							bResult = true;
						}
					}
				}
				break;
			case ABILITY_TYPE.TargetCategory:
				{
					//	指定ジェンダーのみ有効
					if( target != null )
					{
						if( (int)target._param.genderType == (int)skill.param0 )
						{
							bResult = true;
						}
					}
				}
				break;
			case ABILITY_TYPE.TargetStage:
				{
					//	指定ステージのみ有効
					if( GroundManager.Get().GetStageNo() == (int)skill.param0 )
					{
						bResult = true;
					}
				}
				break;
			case ABILITY_TYPE.TargetEneset:
				{
					//	指定バトルのみ有効
					if( DataManager.battle.id == (int)skill.param0 )
					{
						bResult = true;
					}
				}
				break;
			case ABILITY_TYPE.TargetRaidID:
				{
					//	指定レイドのみ有効
					if( DataManager.gameinfo.raid != null &&
						DataManager.gameinfo.raid.raid_id == (int)skill.param0 &&
						DataManager.battle.getBattleMode() == BattleMode.RaidBoss )
					{
						bResult = true;
					}
				}
				break;
			case ABILITY_TYPE.FlagKiller:
				{
					// 対象の異常状態に対して攻撃
					if ( target != null )
					{
						// One requested status on the target with time remaining is enough; the
						// else-if chain stops at the first hit.
						int flag = (int)skill.flag;
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.FREEZE ) && target._charaStatus._stopTime > 0.0f ) {
							bResult = true;
						} else
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.POISON ) && target._charaStatus._poisonTime > 0.0f ) {
							bResult = true;
						} else
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.SLOW ) && target._charaStatus._slowTime > 0.0f ) {
							bResult = true;
						} else
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.BONE ) && target._charaStatus._boneTime > 0.0f ) {
							bResult = true;
						} else
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.BLIND ) && target._charaStatus._blindTime > 0.0f ) {
							bResult = true;
						}
					}
				}
				break;
			case ABILITY_TYPE.FlagUp:
				{
					// 自身の異常状態で発動
					if ( charaStat != null )
					{
						// The same status test as FlagKiller, but on this character's own
						// charaStat timers.
						int flag = (int)skill.flag;
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.FREEZE ) && charaStat._stopTime > 0.0f ) {
							bResult = true;
						} else
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.POISON ) && charaStat._poisonTime > 0.0f ) {
							bResult = true;
						} else
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.SLOW ) && charaStat._slowTime > 0.0f ) {
							bResult = true;
						} else
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.BONE ) && charaStat._boneTime > 0.0f ) {
							bResult = true;
						} else
						if ( Constants.GetAttackFlag( flag, ATTACK_FLAG.BLIND ) && charaStat._blindTime > 0.0f ) {
							bResult = true;
						}
					}
				}
				break;
			default:
				bResult = true;
				break;
		}

		return bResult;
	}

	/// <summary>
	/// アタック補正取得
	/// </summary>
	public float GetAbilityAttack( eCharaType ctype, CharaBehavior target )
	{
		// The rate starts from skillAtkRate, and each enabled stat-type ability multiplies in its
		// param1. Example: rate 1.0 with an active LowHP of 1.5 and an Always of 1.2 gives 1.8.
		// Players then get an extra factor from PlayerManager, applied even when the ability scan
		// was skipped.
		float rate = skillAtkRate;

		//	特性取得
		if ( (isHelper == false || isFriend == true) && _bHaveAbilityAttackUp && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				switch ( skillParam.ability ) {				
				case ABILITY_TYPE.LowHP:
				case ABILITY_TYPE.FullHP:
				case ABILITY_TYPE.BossBattle:
				case ABILITY_TYPE.TargetCID:
				case ABILITY_TYPE.TargetCategory:
				case ABILITY_TYPE.TargetStage:
				case ABILITY_TYPE.Always:
				case ABILITY_TYPE.FlagKiller:
				case ABILITY_TYPE.FlagUp:
				case ABILITY_TYPE.HighHP:
				case ABILITY_TYPE.TargetEneset:
				case ABILITY_TYPE.TargetRaidID:
					if ( IsEnableAbility( skillParam, target ) ) {
						rate *= skillParam.param1;
					}
					break;
				default:
					break;
				}
			} );
		}

		//	プレイヤーにだけ適用
		if( ctype == eCharaType.PLAYER )
		{
			rate *= PlayerManager.Get().GetAbilityAttack( this );
		}

		return rate;
	}

	/// <summary>
	/// 移動補正取得
	/// </summary>
	public float GetAbilityWalkSpeed( eCharaType ctype )
	{
		float rate = skillMovRate;

		//	特性取得
		if ( (isHelper == false || isFriend == true) && _bHaveAbilityMoveUp && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				switch ( skillParam.ability ) {				
				case ABILITY_TYPE.LowHP:
				case ABILITY_TYPE.FullHP:
				case ABILITY_TYPE.BossBattle:
				case ABILITY_TYPE.TargetStage:
				case ABILITY_TYPE.Always:
				case ABILITY_TYPE.FlagUp:
				case ABILITY_TYPE.HighHP:
				case ABILITY_TYPE.TargetEneset:
				case ABILITY_TYPE.TargetRaidID:
					// Walk speed passes a null target and multiplies in param2; its case list
					// leaves out the types that need a target.
					if ( IsEnableAbility( skillParam, null ) ) {
						rate *= skillParam.param2;
					}
					break;
				default:
					break;
				}
			} );
		}
		
		//	プレイヤーにだけ適用
		if( ctype == eCharaType.PLAYER )
		{
			rate *= PlayerManager.Get().GetAbilityWalkSpeed( this );
		}
		
		return rate;
	}

	/// <summary>
	/// 防御補正取得
	/// </summary>
	public float GetAbilityDefence( eCharaType ctype, CharaBehavior target )
	{
		// Same pattern as GetAbilityAttack, starting from skillDefRate and multiplying in param3
		// of each enabled ability.
		float rate = skillDefRate;

		//	特性取得
		if ( (isHelper == false || isFriend == true) && _bHaveAbilityDefenceUp && _listSkill.Count > 0 ) {
			_listSkill.ForEach( (skillParameter skillParam) => {
				switch ( skillParam.ability ) {				
				case ABILITY_TYPE.LowHP:
				case ABILITY_TYPE.FullHP:
				case ABILITY_TYPE.BossBattle:
				case ABILITY_TYPE.TargetCID:
				case ABILITY_TYPE.TargetCategory:
				case ABILITY_TYPE.TargetStage:
				case ABILITY_TYPE.Always:
				case ABILITY_TYPE.FlagKiller:
				case ABILITY_TYPE.FlagUp:
				case ABILITY_TYPE.HighHP:
				case ABILITY_TYPE.TargetEneset:
				case ABILITY_TYPE.TargetRaidID:
					if ( IsEnableAbility( skillParam, target ) ) {
						rate *= skillParam.param3;
					}
					break;
				default:
					break;
				}
			} );
		}
		
		//	プレイヤーにだけ適用
		if( ctype == eCharaType.PLAYER )
		{
			rate *= PlayerManager.Get().GetAbilityDefence( this );
		}
		
		return rate;
	}

	//	スキルによる補正をかける
	public void AddSkillBonus( float atk, float mov, float def )
	{
		// Bonuses accumulate across calls. The attack and move rates are capped at 2.0, and the
		// defence rate is lowered with a floor of 0.5. Two calls with def 0.3, starting from 1.0,
		// give about 0.7 and then 0.5 instead of 0.4.
		skillAtkRate = Mathf.Min(skillAtkRate + atk, 2.0f);
		skillMovRate = Mathf.Min(skillMovRate + mov, 2.0f);
		skillDefRate = Mathf.Max(skillDefRate - def, 0.5f);
	}

	public sHealerParam getHealerParam()
	{
		// Returns a fresh struct copy each call, so later changes from initHealerParam are not
		// seen by an earlier result.
		return	_healerParam.toStruct();
	}
}
