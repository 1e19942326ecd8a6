/*
 * Drives the main-story scenario panel, which has two pages: the list of episodes and the list of
 * quests in one episode. SetScenarioPage picks the page from the static _targetQuestID and the
 * selected episode index. SelectMenu either moves from the episode page to the quest page or
 * starts a quest drama through PanelScenario. Both list builders reuse pooled MainMenuItem
 * children, create more from a prefab when needed, hide leftovers, and mark rows Active, Current
 * or Disable from DataManager.quest.nextMainQuest. SetCurrentEffect, SetNextEffect and
 * IsEffectDone step a per-item effect forward from the quest at _targetQuestIdx.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * @brief メインストーリーカテゴリのシナリオ表示制御パネル
 */
public class PanelMainStory : PanelScenarioBase
{
	/// <summary>
	/// Static, so it keeps its value across panel instances; a value above 0 opens the quest list
	/// of the episode holding that quest and marks the quest Current.
	/// </summary>
	public static int _targetQuestID = -1;

    public GameObject _chapterLabel = null;
    public UILabel _txtEpisode = null;

    public GameObject _nullEpisodeNum = null;
    public UIDraggablePanel _panelScrollMenu = null;
    public UIGrid _scrollGrid = null;
    public UIScrollBar _scrollBar = null;

    /// <summary>
    /// Pool shared by both pages; entry i is the row at position i, and rows beyond the current
    /// list are hidden, not destroyed.
    /// </summary>
    private List<MainMenuItem> _menuItems;

    private int _targetEpisodeIdx;	// 現在表示中のEpisodeインデックス
    private int _targetQuestIdx;	// 既読部分ページめくり演出中のQuestインデックス
    /// <summary>
    /// Saved when the episode page is left for a quest page and restored when the episode list is
    /// rebuilt; zeroed by Back from the episode page.
    /// </summary>
    private float _lastEpisodeScrollVal = 0.0f;
    /// <summary>
    /// Set only by HideScrollBar and not cleared anywhere in this class; once set, neither list
    /// builder shows the scroll bar.
    /// </summary>
    private bool _hideScrollBar = false;

    //
    // from PanelScenarioBase
    //
    /**
     * @brief 初期化
     */
    public override void Initialize( PanelScenario panelScenario )
    {
        DebugUtils.Log( "PanelMainStory.InitPanel()", eDebugLogLevel.Verbose );
        
        base.Initialize( panelScenario );

        _menuItems = new List<MainMenuItem>();
        _targetEpisodeIdx = -1;
        _targetQuestIdx = -1;

        _lastEpisodeScrollVal = 0.0f;

        _scrollBar.gameObject.SetActive( false );
        _hideScrollBar = false;

        _type = MenuType.SelectEpisode;
    }

    /**
     * @brief シナリオ(クエスト)一覧ページの表示設定
     */
    public override void SetScenarioPage()
    {
        DebugUtils.Log( "SetScenarioPage(): _targetEpisodeIdx = " + _targetEpisodeIdx + ", _targetQuestID = " + _targetQuestID, eDebugLogLevel.Verbose );

        _panelScenario.SetCategory( PanelScenario.ScenarioType.MainStory );
        
        // A quest id takes precedence over a stored episode index; the episode index is derived
        // from it.
        if (_targetQuestID > 0)
        {
            EpisodeDesc ep = DataManager.episode.getEpisodeDesc (_targetQuestID);
            _targetEpisodeIdx = ep.index;
            CreateQuestList ();
        }
        else if (_targetEpisodeIdx >= 0)
        {
            CreateQuestList();
        }
        else
        {
            CreateEpisodeList();
        }
    }

    /**
     * 話を選択
     */
    public override void SelectMenu( GameObject menuItem )
    {
        MainMenuItem item = menuItem.GetComponent<MainMenuItem>();

        switch( _type )
        {
        case MenuType.SelectEpisode:
        	SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

	        // Clearing the quest id means the quest page is built from the episode index, with no
	        // quest marked as being read.
	        _targetEpisodeIdx = item.GetIndex();
	        _targetQuestID = -1;
		    _type = MenuType.SelectQuest;
            _lastEpisodeScrollVal = _scrollBar.scrollValue;

            _scrollBar.gameObject.SetActive( false );
			
			_panelScenario.ChangeScenario( PanelScenario.ScenarioType.MainStory );
		break;
        case MenuType.SelectQuest:
            {
                int idx = item.GetIndex();
                // A quest that is not playable is ignored, with no sound.
                if (_menuItems[idx].IsDramaPlayable())
                {
                    SoundManager.GetSePlayer().PlaySE("SE_FIX");

                    // Kept in the static field so the quest page reopens on this quest when the
                    // drama ends.
                    _targetQuestID = _menuItems[idx].GetQuestID();
                    _panelScenario.PlayQuestDrama((int)_targetQuestID);
                }
            }
		    break;
        }
    }

    /**
     * @brief メニュー状態(Page Index)を初期化
     */
    public override void ResetPanel()
    {
        _type = MenuType.SelectEpisode;
        _targetQuestID = -1;
        _targetEpisodeIdx = -1;
    }
    
    /**
     * @brief 前の画面に戻る
     */
    public override bool Back()
    {
        // Captured before ResetPanel overwrites _type.
        MenuType lastType = _type;
        ResetPanel();
        switch (lastType)
        {
        case MenuType.SelectEpisode:
            _lastEpisodeScrollVal = 0.0f;
            break;
        case MenuType.SelectQuest:
            // From the quest page, MainStory is shown again with the episode index already reset.
            // Back always returns true.
            _panelScenario.ChangeScenario( PanelScenario.ScenarioType.MainStory );
            break;
        }

        _scrollBar.gameObject.SetActive( false );

        return true;
    }

    public override void HideScrollBar()
    {
        _scrollBar.gameObject.SetActive( false );
        _hideScrollBar = true;
    }

    public override void SetCurrentEffect()
    {
        if( _targetQuestIdx < 0 || _targetQuestIdx >= _menuItems.Count )
        {
            DebugUtils.Assert( false, "PanelMainStory.SetCurrentEffect(): idx = " + _targetQuestIdx );
            return;
        }

        // Only valid rows get the effect; an out-of-range index just asserts and returns.
        _menuItems[ _targetQuestIdx ].SetEffect( 0.05f, MainMenuItem.MenuState.Active );


    }

    /// <summary>
    /// Returns false, after clearing _targetQuestIdx and resetting the scroll, when isLastEpisode
    /// is true for _targetQuestID. Otherwise it moves to the next row, starts its effect, marks it
    /// Current, sets its title and returns true; an out-of-range next row asserts and still returns
    /// true.
    /// </summary>
    public override bool SetNextEffect()
    {
        if( DataManager.episode.isLastEpisode( _targetQuestID ) )
        {
            EpisodeDesc ep = DataManager.episode.getEpisodeDesc( _targetQuestID );
            if (ep != null)
            {
            }

            _targetQuestIdx = -1;
            _panelScrollMenu.ResetPosition();
            return false;
        }

        EpisodeInfo epInfo = DataManager.episode.getMainEpisodeInfo( _targetEpisodeIdx );

        int idx = _targetQuestIdx + 1;
        DebugUtils.Log( "Episode: " + _targetEpisodeIdx + ", NextQuestIdx = " + idx + ", questNum = " + epInfo.title.Length, eDebugLogLevel.Verbose );

        if( epInfo == null || idx < 0 || idx >= _menuItems.Count )
        {
            DebugUtils.Assert( false, "PanelMainStory.SetNextEffect(): idx = " + idx );
            return true;
        }

        _menuItems[ idx ].SetEffect();

        _targetQuestIdx = idx;
        _menuItems[ idx ].SetMenuState( MainMenuItem.MenuState.Current, true );

        // Titles are 1-based: idx 2 gives "第3话" and a line break, followed by title[2].
        string sep = "第" + (idx+1) + "话\n";
        sep += epInfo.title[ idx ];
        _menuItems[ idx ].SetTitle( sep );
        
        return true;
    }

    public override bool IsEffectDone()
    {
        // A bad index yields true, so a caller polling for the end of the effect does not wait on
        // it.
        if( _targetQuestIdx < 0 || _targetQuestIdx >= _menuItems.Count )
        {
            DebugUtils.Assert( false, "PanelMainStory.IsEffectDone(): _targetQuestIdx = " + _targetQuestIdx );
            return true;
        }

        return _menuItems[ _targetQuestIdx ].IsEffectEnd();
    }

    // ルートクエストの最終チャプターまでクリアしているか
    private bool isClearedRouteQuest(QuestDigest quest)
    {
        // True only for a route quest that is on its last chapter.
        return (quest.isRouteQuest && quest.isLastChapter());
    }

    /// <summary>
    /// Shows episodes from index 0 up to and including the episode of the next main quest, which is
    /// marked Current. With no next main quest, nextMainEpIdx stays at infoList.Length, so every
    /// episode is shown as Active. Example: next main in episode 3 gives rows 0 to 3, with row 3
    /// Current; if that quest is a finished route quest in the last episode, the index becomes 4.
    /// </summary>
    private void CreateEpisodeList()
    {
        _panelScenario.SetPageType( true );
        _chapterLabel.SetActive( false );

        EpisodeInfo[] infoList = DataManager.episode.getMainEpisode();
        QuestDigest nextMain = DataManager.quest.nextMainQuest;
        int nextMainEpIdx = infoList.Length;
        if (nextMain != null)
        {
        	EpisodeDesc ed = DataManager.episode.getEpisodeDesc(nextMain.quest_id);

        	nextMainEpIdx = ed.index;
            if (isClearedRouteQuest(nextMain) && DataManager.episode.isLastEpisode(nextMain.quest_id))
                nextMainEpIdx++;
		    DebugUtils.Log( "NextMain id = " + nextMain.quest_id + ", nextMainIndex = " + nextMainEpIdx, eDebugLogLevel.Verbose );
        }

        int menuItemMax = _menuItems.Count;
        int itemNum = 0;
        for (int i = 0; i < infoList.Length; i++)
        {
        	// Stops after the Current episode, so later episodes get no row.
        	if (i > nextMainEpIdx)
        		break;

            GameObject itemObj = null;
            MainMenuItem itemCon = null;
            // Rows past the pool size come from the prefab; named e.g. "MainMenuItem_007", they
            // join the pool for later reuse.
            if ( i >= menuItemMax )
            {
                itemObj = NGUITools.AddChild(_scrollGrid.gameObject, Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
                itemObj.name = string.Format("MainMenuItem_{0:D3}", i);
                itemCon = itemObj.GetComponent<MainMenuItem>();
                itemCon.InitMenuItem(this);
                _menuItems.Add(itemCon);
            }
            else
            {
                itemCon = _menuItems[i];
                itemCon.gameObject.SetActive(true);
            }

            MainMenuItem.MenuState state = MainMenuItem.MenuState.Active;
            if (nextMainEpIdx == i)
                state = MainMenuItem.MenuState.Current;

            itemCon.SetEpisode(i, infoList[i], state);
            itemNum++;
        }

        // Hides pooled rows left over from a longer earlier list.
        for (int i = itemNum; i < menuItemMax; i++)
        {
            _menuItems[i].gameObject.SetActive(false);
        }
            
        _scrollGrid.Reposition();
        _panelScrollMenu.ResetPosition();

        if (!_hideScrollBar) {
            _scrollBar.gameObject.SetActive( true );

            // Shown with alpha 0, and the scroll position saved when the page was last left is
            // restored.
            _scrollBar.alpha = 0.0f;
            _scrollBar.scrollValue = _lastEpisodeScrollVal;
        }
    }

	/// <summary>
	/// Builds the quest rows of _targetEpisodeIdx. Rows below clearStep are Active, the row at
	/// clearStep is Current, and later rows are Disable. Episodes before the next main quest's
	/// episode count as fully cleared (all Active); otherwise clearStep is the next main quest's
	/// step, plus one for a finished route quest. Example: step 2 gives rows 0 and 1 Active, row 2
	/// Current, rows 3 and up Disable.
	/// </summary>
	private void CreateQuestList()
	{
        EpisodeInfo[] episodeInfo = DataManager.episode.getMainEpisode();
		EpisodeInfo infoList = episodeInfo[ _targetEpisodeIdx ];

        _chapterLabel.SetActive( true );

        int ep = _targetEpisodeIdx + 1;
        _txtEpisode.text = ep.ToString();

        int[] questList = infoList.quest;

        bool bAllClear = false;
        int clearStep = 0;

        QuestDigest nextMain = DataManager.quest.nextMainQuest;
        EpisodeDesc nextMainEpDesc = null;
        int nextMainEpIdx = episodeInfo.Length;
        if (nextMain != null)
        {
            nextMainEpDesc = DataManager.episode.getEpisodeDesc(nextMain.quest_id);
            nextMainEpIdx = nextMainEpDesc.index;
            // Unlike the episode list, the bump to the next episode is skipped when the quest
            // being targeted is the next main quest itself.
            if (_targetQuestID != nextMain.quest_id && isClearedRouteQuest(nextMain) && DataManager.episode.isLastEpisode(nextMain.quest_id))
                nextMainEpIdx++;
            DebugUtils.Log("nextMain step = " + nextMainEpDesc.step, eDebugLogLevel.Verbose);
        }

        if (_targetEpisodeIdx < nextMainEpIdx)
        {
            bAllClear = true;
            clearStep = questList.Length;
        } // 現在のシナリオが、最新のシナリオクエストよりも前にあれば全クリアとする
        else if (nextMainEpDesc != null)
        {
        	clearStep = nextMainEpDesc.step;
            // ルートクエストの最終チャプターをクリア済みなら次を指す
            if (isClearedRouteQuest (nextMain))
				clearStep++;
        }
            

        _targetQuestIdx = -1;
        int menuItemMax = _menuItems.Count;
        int itemNum = 0;
        for( int i=0 ; i<questList.Length ; ++i )
        {
            GameObject itemObj = null;
            MainMenuItem itemCon = null;
            if( i >= menuItemMax )
            {
                itemObj = NGUITools.AddChild(_scrollGrid.gameObject, Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
                itemObj.name = string.Format("MainMenuItem_{0:D3}", i);
                itemCon = itemObj.GetComponent<MainMenuItem>();
                itemCon.InitMenuItem(this);
                _menuItems.Add(itemCon);
            }
            else
            {
                itemCon = _menuItems[i];
                itemCon.gameObject.SetActive(true);
            }

            MainMenuItem.MenuState state = MainMenuItem.MenuState.Disable;
            if (_targetQuestID == questList[i])
            {
                state = MainMenuItem.MenuState.Current;
                _targetQuestIdx = i;
                // The decrement affects only later rows. Example: clearStep 5 with the target at
                // row 1 leaves rows 2 and 3 Active, row 4 Current and row 5 Disable.
                clearStep -= 1; // 現在読んでいるクエストは未クリア扱い
                bAllClear = false;
            }
            else if( i < clearStep  )
                state = MainMenuItem.MenuState.Active;
            else if( i == clearStep  )
                state = MainMenuItem.MenuState.Current;

            itemCon.SetQuest( i, questList[i], state );
            itemNum++;
        }

        for( int i=itemNum ; i<menuItemMax ; ++i )
        {
            _menuItems[i].gameObject.SetActive(false);
        }

		_scrollGrid.Reposition();
        _panelScrollMenu.ResetPosition();

        // When a target quest is on this page, the list scrolls to it, it is marked Current again,
        // and the drama icon is turned off on every pooled row, hidden ones included.
        if ( _targetQuestIdx >= 0)
        {
            SetFocus( _targetQuestIdx );
            _menuItems[ _targetQuestIdx ].SetMenuState( MainMenuItem.MenuState.Current, true);

            foreach( MainMenuItem menuItem in _menuItems )
            {
                menuItem.SetDramaIcon( false );
            }
        }

        // The page type is true only when the episode is fully cleared and no targeted quest was
        // found on it.
        _panelScenario.SetPageType( bAllClear );

        if (!_hideScrollBar) {
            _scrollBar.gameObject.SetActive( true );
            _scrollBar.alpha = 0.0f;
        }
    }

    // 先頭3件以内ならスクロールしない
    private void SetFocus( int index )
    {
        // Indexes 0 to 2 are already visible; further rows move by cellHeight × (index−1) − 10,
        // e.g. cellHeight 100 and index 5 give 390.
        if( index <= 2 )
            return;

        float dist = _scrollGrid.cellHeight * (index-1);
		dist -= 10.0f;
        _panelScrollMenu.MoveRelative( new Vector3(0, dist, 0) );
    }

    /// <summary>
    /// Destroys the pooled rows in reverse order and empties the pool, so the next build creates
    /// every row again.
    /// </summary>
    private void DestroyMenuItems()
    {
        for( int i=_menuItems.Count-1 ; i>=0 ; --i )
        {
            GameObject.DestroyImmediate( _menuItems[i].gameObject );
        }

        _menuItems.Clear();
    }
}
