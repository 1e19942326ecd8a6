//-------------------------------------------------------------------------
// キャラ種別（陣営）
// PLAYER is the default value: the player rows of Constants._BehaviorModeArray leave _charaType unset.
// LEFT/RIGHT name the same two sides by the way they face: players face -x, enemies +x.
public enum eCharaType
{
	PLAYER = 0,			// 味方
	ENEMY,				// 敵
	ALL,				// 全て（検索用）

	LEFT = PLAYER,
	RIGHT = ENEMY,
}
