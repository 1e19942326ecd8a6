//-------------------------------------------------------------------------
// ローディング中のTips（TipsText._data）
// InterfaceManager.GetTipsInfo picks entries by raid/cover, else by enemy set, town, then area.
public struct sTipsInfo
{
	public int[]	area;		// 表示するエリアID
	public int[]	town;		// 表示するタウンID
	public int[]	eneset;		// 表示する戦闘ID（DataManager.battle.id）
	public string	text;		// 本文
	public bool		cover;		// 進軍イベント中に表示
	public bool		raid;		// レイドボス戦で表示
}
