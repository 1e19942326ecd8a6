/*
 * Lists a character's episode quests as buttons, lets the player pick one to play its drama, and
 * animates the panel in and out. Initialize fills the buttons from DataManager episode and quest
 * data and keeps the quest IDs in button order. BringIn opens the panel only if that list is
 * non-empty and disables the caller's drama button. Select sends PlayQuestDrama to the parent
 * object. TweenEventReceiver hides the panel and re-enables the drama button once the closing
 * tween ends. Initialize must run before BringIn.
 */
using UnityEngine;

/// <summary>
/// ドラマ視聴画面
/// </summary>
public class PanelDramaSelect : MonoBehaviour
{
	public UITweener		_panelTweener = null;
	public UIButton[]		_menuButton = null;
	public UILabel[]		_txtMenu = null;

	private GameObject		_parentObj = null;
	private UIButton		_btnDrama = null;
	private int				_charaID = 0;
	private System.Collections.Generic.List<int>	_questID = null;
	private bool			_playDrama = false;
	
	void Awake()
	{
		_parentObj = null;
		_btnDrama = null;
		_charaID = 0;
		_questID = new System.Collections.Generic.List<int>();
		_playDrama = false;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {			
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Initialize( GameObject parentObj , int charaID , UIButton btnDrama )
	{
		_parentObj = parentObj;
		_btnDrama = btnDrama;

		// The parent and drama button are always refreshed, but the button list is rebuilt only
		// when the character changes.
		if ( _charaID == charaID )
		{
			// 前回と同じキャラ
			return;
		}
		_charaID = charaID;
		_questID.Clear();

		// エピソードリストを取得
		EpisodeInfo[] epInfo = DataManager.episode.getCharaEpisode( charaID );
		if ( epInfo == null )
		{
			return;
		}

		// エピソード内のクエストから1話分を取得してリストに登録
		int[] quest;
		bool bCleared = false;
		int idx = 0;
		foreach( var ep in epInfo )
		{
			if ( idx >= _menuButton.Length )
			{
				break;
			}
			quest = ep.quest;
			if ( quest == null )
			{
				continue;
			}
			for( int i=0 ; i < quest.Length ; i++ )
			{
				if ( idx >= _menuButton.Length )
				{
					break;
				}
				// 中にはクエスト情報がない＆内容のパターンもあるようなので
				// クエスト情報が取れなかった場合はボタン表示を行わない
				QuestDigest qd = DataManager.quest.findDigest( quest[i] );
				// Skipping here adds neither a button nor a list entry, so button index idx stays
				// equal to the quest's position in _questID.
				if ( qd == null )
				{
					continue;
				}
				
				// 一回でもクリアしていたら選択可能
				// 一回もクリアしていないと再生してもクラッシュする
				_questID.Add( quest[i] );
				_menuButton[idx].gameObject.SetActive( true );
				string strBtn = ep.name + "\n";
				strBtn += "「" + qd.name + "」";
				_txtMenu[idx].text = strBtn;
				bCleared = DataManager.quest.isCleared( quest[i] );
				// Uncleared quests still get a visible button, but with its collider off it cannot
				// be tapped.
				_menuButton[idx].gameObject.collider.enabled = bCleared;
				_menuButton[idx].UpdateColor( bCleared , true );
				idx++;
			}
		}
		// Hides buttons left over from a character with more quests.
		for( int j=idx ; j < _menuButton.Length ; j++ )
		{
			_menuButton[j].gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// 呼び出し.
	/// </summary>
	public void BringIn()
	{
		if ( _questID.Count == 0 )
		{
			DebugUtils.Log( "Chara Episode Num == 0! cid = " + _charaID , eDebugLogLevel.Verbose );
			return;
		}

		this.gameObject.SetActive( true );
		_panelTweener.Play( true );
		if ( _btnDrama != null )
		{
			_btnDrama.isEnabled = false;	// アニメ終了後にTweenイベントで戻す
		}
		_playDrama = false;
	}

	/// <summary>
	/// 隠れる
	/// </summary>
	public void Dismiss()
	{
		_panelTweener.Play( false );
	}

	/// <summary>
	/// Window status
	/// </summary>
	/// <returns>
	/// The window open.
	/// </returns>
	public bool IsWindowOpen()
	{
		DebugUtils.Log( "TweenDirection = " + _panelTweener.direction.ToString() , eDebugLogLevel.Verbose );
		// True from BringIn's Play(true) until Dismiss plays the tween back.
		return ( _panelTweener.direction == AnimationOrTween.Direction.Forward );
	}
	
	/// <summary>
	/// Window status
	/// </summary>
	/// <returns>
	/// The window active.
	/// </returns>
	public bool IsWindowActive()
	{
		return( this.gameObject.activeSelf );
	}

	/// <summary>
	/// Check Drama played
	/// </summary>
	/// <returns>
	/// The drama played.
	/// </returns>
	public bool IsDramaPlayed()
	{
		return ( _playDrama );
	}

	/// <summary>
	/// Hide the specified hide.
	/// </summary>
	/// <param name='hide'>
	/// Hide.
	/// </param>
	public void Hide( bool hide )
	{
		this.gameObject.SetActive( ! hide );
	}

	/// <summary>
	/// ドラマボタンの選択
	/// </summary>
	private void Select( GameObject obj )
	{				
		string btnName = obj.name;
		// For example, "Btn_2" yields "2" and idx 2.
		btnName = btnName.Substring( btnName.LastIndexOf('_') + 1 );
		int idx =0;
		// If parsing fails, TryParse sets idx to 0, so the first quest is chosen.
		int.TryParse( btnName , out idx );
		if ( idx < 0 || idx >= _questID.Count )
		{
			return;
		}

		DebugUtils.Log( "DramaSelect: idx= " + idx + ", questID = " + _questID[idx] , eDebugLogLevel.Verbose );
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_parentObj.SendMessage( "PlayQuestDrama" , _questID[idx] , SendMessageOptions.DontRequireReceiver );
		// The flag is read through IsDramaPlayed and cleared again by BringIn.
		_playDrama = true;
	}

	/// <summary>
	/// Animation End.
	/// </summary>
	private void TweenEventReceiver()
	{
		// Only the end of the closing (reverse) tween needs handling.
		if ( _panelTweener.direction == AnimationOrTween.Direction.Forward )
		{
		}else{
			this.gameObject.SetActive( false );
			if ( _btnDrama != null )
			{
				_btnDrama.isEnabled = true;
			}
		}
	}
}
