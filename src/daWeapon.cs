/*
 * Holds three weapon tables: base parameters, evolution entries and reinforcement entries. Each
 * lookup scans its table linearly by id and returns the first match, or null when none matches. A
 * table must be assigned before it is looked up, and clear sets all three back to null.
 */
using UnityEngine;
using MiniJSON;

// 武器パラメータ
public class weaponParameter
{
	public	int			id;
	public	string		name;
	public	int			rank;
	public	string		model;
	public	WeaponKind	type;
	public	int			attackMax;
	public	int			criticalMax;
	public	int			guardMax;
	public	int			skill;
};

// 武器進化ツリー
public class weaponEvolve
{
	public	int		evol_dst;
	public	int		id;
	public	string	name;
	public	string	profile;
	public	int		rank_limit;
	public	int		rarity;
	public	int[]	usable;
	
	/// <summary>
	/// Turns rarity into an index by CardInfo's shared rule, the same rule weaponReinforce uses.
	/// </summary>
	public int GetRarityIndex() { return CardInfo.GetRarityIndex(rarity); }
};

// 武器強化パラメータ
public class weaponReinforce
{
	public	int			id;
	public	string		name;
	public	string		profile;
	public	int			rank_limit;
	public	int			rarity;
	public	float		success_rate;
	public	WeaponKind	type;
	
	public int GetRarityIndex() { return CardInfo.GetRarityIndex(rarity); }
};





/// <summary>
/// 武器テーブル管理クラス
/// </summary>
public class daWeapon
{
	public weaponParameter[] weaponlist;		// 武器パラメータ
	public weaponEvolve[] evolve;				// 武器進化ツリー
	public weaponReinforce[] reinforce;			// 武器強化パラメータ


	public void clear() {
		weaponlist = null;
		evolve = null;
		reinforce = null;
	}
	
	// --------------------------------------
	// 武器パラメータ
	
	/// <summary>
	/// 武器パラメータ検索
	/// </summary>
	public weaponParameter get(int id)
	{
		// A negative id returns null without touching weaponlist; the other lookups have no such
		// guard.
		if ( id < 0 )
			return	null;
		
		foreach ( weaponParameter wp in weaponlist ) {
			if ( wp.id == id ) return wp;
		}
		
		return	null;
	}

	/// <summary>
	/// 武器進化パラメータ検索
	/// </summary>
	public weaponEvolve getEvolve(int id)
	{
		foreach ( weaponEvolve we in evolve ) {
			if ( we.id == id ) return we;
		}
		
		return	null;
	}

	/// <summary>
	/// 武器強化パラメータ検索
	/// </summary>
	public weaponReinforce getReinforce(int id)
	{
		foreach ( weaponReinforce wr in reinforce ) {
			if ( wr.id == id ) return wr;
		}
		
		return	null;
	}
}
