/*
 * Turns a cumulative experience total into a level and into the fraction of that level completed;
 * exp[0] is a base and each later entry is the cost of one level.
 */
using UnityEngine;

// データ保管クラス
public class LevelInfoParameter
{
	public int[] exp;

	/// <summary>
	/// With exp {0,100,200}, a total of 150 gives level 2, and 300 or more gives 3.
	/// </summary>
	public int GetCurrentLevel( int curExp )
	{
		int lv = exp[0];
		for( int i = 1; i < exp.Length; ++i ){
			lv += exp[i];
			if( curExp < lv ){
				return i;
			}
		}
		
		return exp.Length;
	}
	
	public float GetExpRate( int curExp )
	{
		int ExpSum = exp[0];
		for( int i = 1; i < exp.Length; ++i ){
			if( curExp < ExpSum+exp[i] ){
				return (float)(curExp-ExpSum)/exp[i];
			}
			ExpSum += exp[i];
		}
		return 1.0f;
	}
}
