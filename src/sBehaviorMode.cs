//-------------------------------------------------------------------------
// 行動パターン定義（Constants._BehaviorModeArray）
// キャラ種別・移動タイプ・戦闘タイプの組に、優先順位順の行動モードを割り当てる
public struct sBehaviorMode
{
	/// <summary>
	/// With _moveType and _battleType, picks the row.
	/// </summary>
	public eCharaType		_charaType;		// キャラ種別
	public MOVE_TYPE		_moveType;		// 移動タイプ
	public BATTLE_TYPE		_battleType;	// 戦闘タイプ
	/// <summary>
	/// The first entry has the highest priority.
	/// </summary>
	public eBehaviorMode[]	_modeArray;		// 行動モード（優先順位順）
}
