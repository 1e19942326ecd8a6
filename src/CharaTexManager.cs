/*
 * Queues face, whole-body and icon texture loads from the asset bundle manager and remembers, per
 * character ID, the asset name to fetch later. LoadBattleCharaTexture collects cards from the
 * party's main and sub slots plus the selected helper, and queues each distinct ID once.
 * LoadExtraCharaFaceAndBody adds face and body entries for one more ID. The getters look up the
 * first entry matching the ID and fetch its asset by name, or return null when the ID was never
 * registered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CharaTexManager : MonoBehaviour
{
	/// <summary>
	/// Pairs a character ID with the asset name built for it; the three lists below each hold one
	/// such pair per requested texture.
	/// </summary>
	private struct CharaTexData
	{
		public	int 		_cid;
		public	string		_texName;

		public	CharaTexData( int id, string name )
		{
			_cid			= id;
			_texName	= name;
		}
	}
	
	private List<CharaTexData> _faceData;
	private List<CharaTexData> _bodyData;
	private List<CharaTexData> _iconData;
	
	private AssetBundleManager	_pAssetBundleManager;
	#region MonoBehaviourメンバ

	void Awake()
	{
		_faceData = new List<CharaTexData>();
		_bodyData = new List<CharaTexData>();
		_iconData = new List<CharaTexData>();
		
		_pAssetBundleManager	= AssetBundleManager.Get();
	}

	#endregion
	
	
	public void LoadBattleCharaTexture()
	{
		// キャラクターアイコンの読み込み.
		PartyForm partyForm = DataManager.user.player.GetPartyForm(DataManager.battle.partyIdx);
		long[] main = partyForm.mainForm;
		long[] sub = partyForm.subForm;
		List<CardInfo> cardList = new List<CardInfo>();
		for (int i = 0; i < main.Length; i++)
		{
			// Negative slot values are treated as empty slots and skipped.
			if (0 <= main[i])
			{
				CardInfo ci = DataManager.user.player.GetCardInfoByIndex(main[i]);
				if (ci == null)
				{
					DebugUtils.LogWarning("CardIdx [" + main[i] + "] 的信息无法取得");
					continue;
				}
				cardList.Add(ci);
			}
	    }
	
		for (int i = 0; i < sub.Length; i++)
		{
			if (0 <= sub[i])
			{
				CardInfo ci = DataManager.user.player.GetCardInfoByIndex(sub[i]);
				if (ci == null)
				{
					DebugUtils.LogWarning("CardIdx [" + sub[i] + "] 的信息无法取得");
					continue;
				}
				cardList.Add(ci);
			}
		}
		
		// The helper's card joins the same list, so its textures are requested alongside the
		// party's.
		if (DataManager.battle.selectedHelper != null) {
			CardInfo ci = DataManager.battle.selectedHelper.card;
			cardList.Add(ci);
		}
		
	
		// カード情報から必要なアイコンを読む
		List<int> cids = new List<int>();
		int cid = 0;
		string texName = string.Empty;
		foreach (CardInfo ci in cardList)
		{
			cid = ci.ID;
			// Two cards of the same character, for example one in the party and one as helper,
			// produce only one set of three requests.
			if( cids.Contains( cid ))
			{
				// 既に読み込み済み.
				continue;
			}
			cids.Add(cid);
			
			// 顔別枠.
			texName = string.Format("cha_2d_face_{0:D5}", cid);
			_pAssetBundleManager.LoadRequest( typeof( Texture2D ), "Bundle/Trimmed_BustUp", texName );
			_faceData.Add( new CharaTexData( cid, texName ) );
			
			
			// ボディ枠.
			texName = string.Format("cha_2d_whole_{0:D5}", cid);
			_pAssetBundleManager.LoadRequest( typeof(Texture2D), "Bundle/Trimmed_Whole", texName );
			_bodyData.Add( new CharaTexData( cid, texName ) );
			
			// スキルアイコン.
			texName = string.Format("cha_2d_icon_{0:D5}", cid);
			_pAssetBundleManager.LoadRequest( typeof(Texture2D), "Bundle/Card_Icon", texName );
			_iconData.Add( new CharaTexData( cid, texName ) );
		}
	}
	
	/**
	 * 追加キャラクター顔グラを読み込む.
	 * @date 2014/04/25
	 */
	public void LoadExtraCharaFaceAndBody( int cid )
	{
		// 顔枠.
		string	faceName = string.Format( "cha_2d_face_{0:D5}", cid );
		// Only requests textures not already loaded, but lists the ID either way, so the getters
		// find a texture loaded earlier by a different path.
		if( _pAssetBundleManager.GetObject( typeof( Texture2D ), faceName, null ) == null )
		{
			_pAssetBundleManager.LoadRequest( typeof( Texture2D ), "Bundle/Trimmed_BustUp", faceName );
		}
		_faceData.Add( new CharaTexData( cid, faceName ) );
		
		// ボディ枠.
		string	bodyName = string.Format( "cha_2d_whole_{0:D5}", cid );
		if( _pAssetBundleManager.GetObject( typeof(Texture2D), bodyName, null ) == null )
		{
			_pAssetBundleManager.LoadRequest( typeof(Texture2D), "Bundle/Trimmed_Whole", bodyName );
		}
		_bodyData.Add( new CharaTexData( cid, bodyName ) );
	}
	
	/**
	 * キャラ顔グラを取得.
	 */
	public Texture2D GetFaceTexture( int cid )
	{
		// Names depend only on the ID, so repeated entries for one ID, as
		// LoadExtraCharaFaceAndBody can add, all resolve to the same asset.
		foreach( CharaTexData data in _faceData )
		{
			if( data._cid == cid )
			{
				return _pAssetBundleManager.GetObject( typeof(Texture2D), data._texName, null ) as Texture2D;
			}
		}
		
		return null;
	}
	
	/**
	 * キャラボディのテクスチャを取得.
	 */
	public Texture2D GetBodyTexture( int cid )
	{
		foreach( CharaTexData data in _bodyData )
		{
			if( data._cid == cid )
			{
				return _pAssetBundleManager.GetObject( typeof(Texture2D), data._texName, null ) as Texture2D;
			}
		}
		
		return null;
	}
	
	/**
	 * スキルアイコンのテクスチャを取得.
	 */
	public Texture2D GetIconTexture( int cid )
	{
		foreach( CharaTexData data in _iconData )
		{
			if( data._cid == cid )
			{
				return _pAssetBundleManager.GetObject(typeof(Texture2D), data._texName, null) as Texture2D;
			}
		}
		
		return null;
	}
}
