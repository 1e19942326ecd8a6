namespace chUtils
{
	//-------------------------------------------------------------------------
	// 検索結果の組（対象キャラと距離）
	// Used as Pair<CharaBehavior,float>: BattleManager.FindNear/FindLine and the near-enemy lists.
	public class Pair<T1, T2>
	{
		public T1	Chara;		// 対象
		public T2	Length;		// 距離

		public Pair( T1 first, T2 second )
		{
			Chara = first;
			Length = second;
		}
	}
}
