using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------------------
// キャラクターレベルアップ演出
// SetLevelUpInfo shows the character with its level, ATK and HP before and after, for DISP_TIME
// seconds; IsDone then turns true. The weapon effect reuses the panel for the picture only.
public class PanelLvUpChara : MonoBehaviour {
	public GameObject	_nullInfoPanel;		// 情報パネル
	public UITexture	_charaTex;			// キャラ画像
	public UILabel		_txtLv;				// レベル
	public UILabel		_txtAtk;			// 攻撃力
	public UILabel		_txtHp;				// HP
	public GameObject	_nullNewQuest;		// 新クエスト出現のお知らせ

	// 新クエスト出現を知らせたキャラ（charaID）。マップに戻ると消去される
	public static List<int> _newQuestCharaList = new List<int>();

	private const float DISP_TIME = 2.5f;

	private float	_counter;
	private bool	_done;

	void Awake()
	{
		_counter = 0f;
		_done = false;
	}

	void Update()
	{
		if( !_done && _counter > 0f ) {
			_counter -= Time.deltaTime;
			if( _counter <= 0f ) {
				_done = true;
			}
		}
	}

	public void SetLevelUpInfo( CharaResultInfo info )
	{
		_nullInfoPanel.SetActive( true );
		SetCharaTex( info.charaTex );

		_txtLv.text = "Lv " + info.prev.lv + " → " + info.now.lv;
		_txtAtk.text = info.prev.atk + " → " + info.now.atk;
		_txtHp.text = info.prev.hp + " → " + info.now.hp;

		// The new-quest notice is shown once per character until the map clears the list.
		bool newQuest = ( info.newOpenedQuest != null ) && !_newQuestCharaList.Contains( info.charaID );
		if( newQuest ) {
			_newQuestCharaList.Add( info.charaID );
		}
		_nullNewQuest.SetActive( newQuest );

		SoundManager.GetSePlayer().PlaySE( "SE_EXP_UP" );

		_counter = DISP_TIME;
		_done = false;
	}

	public bool IsDone()
	{
		return _done;
	}

	public void HideInfoPanel()
	{
		_nullInfoPanel.SetActive( false );
	}

	public void SetCharaTex( Texture tex )
	{
		_charaTex.mainTexture = tex;
	}
}
