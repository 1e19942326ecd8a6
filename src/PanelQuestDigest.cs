/*
 * Lists the quests of one map place as a horizontal, draggable row of icons, and shows or hides
 * that list. InitDigest reuses the icon items already made and adds new ones from a prefab when
 * there are more quests. It then destroys any surplus items, choosing each icon, name prefix,
 * chapter and section from the quest type. It also requests textures for all icon IDs and widens
 * the grid's box collider to cover the row. BringIn lays out the grid and resets the scroll
 * position.
 */
using UnityEngine;
using System.Collections.Generic;
//==============================================================================
/// <summary>
/// クエストダイジェストパネルを制御するクラス
/// </summary>
public class PanelQuestDigest : MonoBehaviour
{
	public GameObject			_nullPanel	= null;
	public UILabel				_placeName	= null;

	public UIDraggablePanel		_dragPanel	= null;
	public UIGrid				_listGrid	= null;
	
	List<QuestDigestItem> _questIcons;
	BoxCollider _dragCollider = null;
	//==========================================================================
	/// <summary>
	/// 処理開始
	/// </summary>
	void Awake()
	{
		_questIcons = new List<QuestDigestItem>();
		
		// The grid's collider is the drag area that InitDigest resizes; the as-cast gives null if
		// it is not a BoxCollider.
		_dragCollider = _listGrid.collider as BoxCollider;
	}
	//--------------------------------------------------------------------------
	void Start()
	{
	}
	//--------------------------------------------------------------------------
	void Update()
	{
	}
	//--------------------------------------------------------------------------
	public void InitDigest(MapTextureManager texManager, daPlaceInfo placeInfo)
	{
		//場所名
		_placeName.text	= placeInfo.name;

		QuestDigest[] questInfo	= placeInfo.getQuests();

		//_questIcons更新
		int iconTexNum	= _questIcons.Count;
		int questNum	= 0;
		// A null quest array counts as zero quests, so every existing item is destroyed below.
		if( questInfo != null ){
			questNum	= questInfo.Length;
		}
		DebugUtils.Log("Place: " + placeInfo.name + ": questNum = " + questNum, eDebugLogLevel.Verbose);

		//テクスチャ準備
		GameObject	go = null;
		QuestDigestItem item = null;
		List<int> iconIds	= new List<int>();

		int		iconId			= 0;
		bool	isOwnedCard		= false;
		for( int i = 0; i < questNum; i++ ){
			if( i >= iconTexNum ){
				go		= NGUITools.AddChild(_listGrid.gameObject, Resources.Load("2D/Prefab/Map/QuestIcon") as GameObject);
				item	= go.GetComponent<QuestDigestItem>();
				_questIcons.Add(item);
			}
			else {
				item	= _questIcons[i];
			}

			// Only Main and Campaign quests set chapter and section; all other types pass -1 for
			// both.
			isOwnedCard	= true;
			int chapter	= -1;
			int sec		= -1;
			int type	= 0;
			if( questInfo[i].type == QuestType.Main ){
				iconId	= MapTextureManager._iconIdMain;
				EpisodeDesc ep	= DataManager.episode.getEpisodeDesc(questInfo[i].quest_id);
				// Main quests use 1-based numbers: ep.index 0 and step 2 give chapter 1, section
				// 3.
				chapter	= ep.index + 1;
				sec		= ep.step + 1;
				type	= 0;
			}
			else if( questInfo[i].type == QuestType.Campaign ){
				iconId	= MapTextureManager._iconIdChain;
				type	= 1;
				DataManager.episode.getCampaginIndex(questInfo[i].quest_id, out chapter, out sec);
			}
			else if( questInfo[i].type == QuestType.Other ){
				iconId	= MapTextureManager._iconIdSpQuest;
				type	= 4;
			}
			else if( questInfo[i].type == QuestType.Chara ){
				// Chara quests use the episode's id as the icon ID, and type 9 instead of 2 marks
				// a card the player does not own.
				EpisodeDesc ep	= DataManager.episode.getEpisodeDesc(questInfo[i].quest_id);
				iconId	= ep.id;
				isOwnedCard	= DataManager.user.player.IsOwnedCard(iconId);
				if( isOwnedCard ){
					type	= 2;
				}
				else{
					type	= 9;
				}
			}
			else if( questInfo[i].type == QuestType.Event ){
				// Event quests that have treasure data use the free-quest icon and type 5.
				if( questInfo[i].eneset_treasure == null ){
					iconId	= MapTextureManager._iconIdEvent;
					type	= 3;
				}
				else {
					iconId	= MapTextureManager._iconIdFree;
					type	= 5;
				}
			}
			else {
				iconId	= MapTextureManager._iconIdFree;
				type	= 5;
			}

			iconIds.Add(iconId);

			// The type code leads the object name: type 2 at index 7 gives "02_QuestIcon_0007".
			item.gameObject.name	= string.Format("{0:D2}_QuestIcon_{1:D4}", type, i);
			item.Initialize(texManager, iconId, isOwnedCard, chapter, sec);
		}

		// Textures are requested once for the whole list; IDs may repeat when quests share an
		// icon.
		if( iconIds.Count > 0 ){
			texManager.CreateIconTextures(iconIds, null);
		}

		// Surplus items are removed backwards from the end, so RemoveAt never shifts an item still
		// to be visited; with 5 old items and 3 quests, indices 4 and 3 are removed.
		for( int i = iconTexNum-1; i >= questNum; i-- ){
			_questIcons[i].DestroyItem();
			_questIcons.RemoveAt(i);
		}

		//COLLIDER調整
		if( questNum > 0 ) {
		    float x = _listGrid.cellWidth * questNum;
		    float cx = _listGrid.cellWidth * ((questNum - 1) / 2.0f);

		    Vector3 cen = _dragCollider.center;
		    Vector3 siz = _dragCollider.size;
		    siz.x = x;
		    cen.x = cx;
		    _dragCollider.center = cen;
		    _dragCollider.size = siz;
		}
	}
	//--------------------------------------------------------------------------
	public void DestroyItems()
	{
		foreach( QuestDigestItem item in _questIcons ){
			item.DestroyItem();
		}
		_questIcons.Clear();
	}
	//--------------------------------------------------------------------------
	public void BringIn()
	{
		_nullPanel.SetActive(true);

		// Layout and scroll reset are skipped when the list is empty.
		if( _questIcons.Count > 0 ){
		    // REPOSITIONED
		    _listGrid.Reposition();

		    // POSITION SETUP
		    _dragPanel.DisableSpring();
		    _dragPanel.ResetPosition();
		}
	}
	//--------------------------------------------------------------------------
	public void Dismiss()
	{
		_nullPanel.SetActive(false);
	}
	//--------------------------------------------------------------------------
	public bool IsPanelIn()
	{
		// Reports the panel as shown while _nullPanel is active.
		return _nullPanel.activeSelf;
	}

	//************************
	// イベント系
	//************************
	/// <summary>
	/// Close
	/// </summary>
	void Close()
	{
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");

		Dismiss();
	}
}
