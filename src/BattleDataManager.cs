//-------------------------------------------------------------------------
// 戦闘データ管理
// DataAccessor sets the enemy waves of the quest it has just entered; EnemyManager reads them.
public class BattleDataManager
{
	private static EnesetList[]	_enemyList = new EnesetList[0];	// 出現する敵（ウェーブ順）

	public static void SetEnemyList( EnesetList[] list )
	{
		_enemyList = list;
	}

	public static EnesetList[] GetEnemyList()
	{
		return _enemyList;
	}
}
