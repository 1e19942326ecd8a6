//-------------------------------------------------------------------------
// バトルのBGM情報（Constants._battleBGMList）
// A null name means the track is not used.
public struct sBattleBGM
{
	public int		_bgmID;			// daBattle.bgm と一致するID
	public string	_mainIntro;		// 通常戦闘
	public string	_mainLoop;
	public string	_bossIntro;		// ボス戦
	public string	_bossLoop;
	public string	_raidIntro;		// レイドボス戦
	public string	_raidLoop;
}
