/*
 * Sorts pairs by their Length value in ascending order, so the smallest comes first.
 */
using System.Collections.Generic;

namespace chUtils
{
	//-------------------------------------------------------------------------
	// 検索結果を距離の近い順に並べる
	public class CompareFindList : IComparer<Pair<CharaBehavior, float>>
	{
		public int Compare( Pair<CharaBehavior, float> a, Pair<CharaBehavior, float> b )
		{
			return a.Length.CompareTo( b.Length );
		}
	}
}
