//-------------------------------------------------------------------------
// キャラの状態
// The names double as animation clip names (CharacterFactory sets the clips by ToString()).
// NotStart is the default value: a fighter is in it until its first SetState.
public enum eCharaState
{
	NotStart = 0,		// 戦闘開始前
	None,				// 標準状態外（SetExtraState）/ 要求なし
	Wait,				// 待機
	WaitWarn,			// 待機（瀕死）
	Walk,				// 移動
	WalkWarn,			// 移動（瀕死）
	Attack,				// 攻撃
	SpAttack,			// 攻撃（クリティカル・カウンター）
	Shot,				// 射撃
	SpShot,				// 射撃（クリティカル）
	Guard,				// ガード
	Stun,				// 気絶
	ColliHit,			// 衝突
	DamageS,			// 被ダメージ（小）
	DamageL,			// 被ダメージ（大）
	Dead,				// 死亡
	Win,				// 勝利
	Skill,				// スキル
	Request,			// 指示待ち
}
