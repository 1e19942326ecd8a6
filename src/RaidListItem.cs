/*
 * Displays one raid in a list, with boss icon, name, level, HP, discoverer and either a countdown
 * or an end-state label. InitRaidItem stores the texture manager, parent and RaidInfo and shows a
 * dummy icon. Update then polls the manager each frame until the real texture is ready. Unsmashed
 * raids get an HP gauge and a countdown that Update refreshes each frame. Smashed raids get reward
 * or history styling, depending on whether the session uid is among the attackers. Execute sends
 * the RaidInfo to the parent as SelectRaid.
 */
using UnityEngine;

public class RaidListItem : MonoBehaviour {

	public UISprite _baseSprite;

	public UITexture _iconTex;
	public UIFilledSprite _hpGage;

	public UILabel _bossName;
	public UILabel _bossLv;
	public UILabel _txtHP;
	public UILabel _discoverer;
	public UILabel _timeLeft;
	public UILabel _txtTimeState;

	public UILabel _txtEndInfo;
	public UISprite _endInfoBase;

	//テクスチャ名はマップテクスチャマネージャで管理
	private MapTextureManager _texManager;

	private string _iconTexName;					//アイコンテクスチャ名
	/// <summary>
	/// True while waiting for the real icon texture, and cleared once it is applied.
	/// </summary>
	private bool _setIcon;							//アイコンテクスチャを設定するか
	public RaidInfo _raidInfo;						

	private GameObject _parentObj;					//親オブジェクト(OnActiveメッセージ送信先)

	private readonly string _activeFrame = "main_gui_raid_list_01";
	private readonly string _finishedFrame = "main_gui_raid_list_02";
	/// <summary>
	/// Red marks the reward state and blue the history state of the end label.
	/// </summary>
	private readonly Color _colorBlue = new Color( 80f/255f, 45f/255f, 255f/255f, 1f );
	private readonly Color _colorRed = new Color( 255f/255f, 25f/255f, 200f/255f, 1f );
	private readonly Color _txtColOutline = new Color( 12f/255f, 0f/255f, 138f/255f, 1f );
	private readonly Color _txtCol = new Color( 0.85f, 0.86f, 0.95f, 1f );

	// Use this for initialization
	void Awake () {

		this._setIcon = false;

	}

	void Update()
	{
		if ( this._setIcon == true )
		{
			//アイコンテクスチャが作成済みならアイコンテクスチャを貼る
			Texture2D tex2d = this._texManager.GetIconTexture( this._iconTexName );
			// A null texture means it is not ready yet, so polling continues on the next frame.
			if ( tex2d != null )
			{
				//フラッシュ回避のため、テクスチャをセットする間tileはOFFにする
				this._iconTex.enabled = false;
				this._iconTex.mainTexture = tex2d;
				this._iconTex.enabled = true;

				this._setIcon = false;
			}
		}

		// Smashed raids have a fixed display, so only live raids recount their time.
		if ( this._raidInfo.smashed == false )
		{
			this.setTime();
		}
	}
	
	/// <summary>
	/// Update reads _raidInfo and _texManager, so this should run before the item's first frame.
	/// </summary>
	public void InitRaidItem( MapTextureManager mapTexManager, GameObject parent, RaidInfo info )
	{

		this._texManager = mapTexManager;
		this._parentObj = parent;
		this._raidInfo = info;

		//テクスチャをダミーにセットする
		this._iconTexName = this._texManager.GetIconTexName( info.boss_param.boss_eneid );

		this._iconTex.enabled = false;
		this._iconTex.mainTexture = this._texManager.GetDummyIconTex();
		this._iconTex.enabled = true;
		
		// An empty texture name means no polling, and the dummy icon stays.
		if ( _iconTexName.Length > 0 )
		{
			this._setIcon = true;
		}
		else
		{
			this._setIcon = false;
		}

		string discoverer = "发现者不明";
		if ( info.discoverer_name != null )
		{
			discoverer = info.discoverer_name;
		}
		//発見者を設定
		this._discoverer.text = "发现者:" + discoverer;

		//ボスの名前を設定
		this._bossName.text = info.boss_param.name;
		//ボスのレベルを設定
		this._bossLv.text = "Lv:" + info.boss_param.lv.ToString();
		//ボスの残りHPを設定

		if ( info.smashed == true )
		{
			//攻撃者リストに自分が入っているか確認
			bool brt = false;
			// The loop stops at the first attacker whose uid matches the session uid.
			foreach ( RaidAttacker attacker in info.attacker )
			{
				if ( DataManager.session.uid == attacker.uid )
				{
					brt = true;
					break;
				}
			}


			// Each number is right-aligned to 5 characters, for example "    0/ 1200".
			this._txtHP.text = string.Format( "{0,5}/{1,5}", 0, info.boss_param.hpMax );
			this._hpGage.fillAmount = 0f;
			this._timeLeft.gameObject.SetActive( false );

			this._endInfoBase.gameObject.SetActive( true );
			this._txtEndInfo.gameObject.SetActive( true );

			//被攻勢リストに入っている場合は「報酬取得」、入っていない場合は「記録確認」
			if ( brt == true )
			{
				this._endInfoBase.color = this._colorRed;
				this._txtEndInfo.text = "收取报酬";
				this._txtTimeState.gameObject.SetActive( false );

				this._baseSprite.spriteName = this._activeFrame;
			}
			else
			{
				this._endInfoBase.color = this._colorBlue;
				this._txtEndInfo.text = "确认历史记录";
				this._txtTimeState.gameObject.SetActive( true );
				this._txtTimeState.text = "未参加";
				this._txtTimeState.effectColor = this._txtColOutline;
				this._txtTimeState.color = this._txtCol;

				this._baseSprite.spriteName = this._finishedFrame;
			}
		}
		else
		{
			this._txtHP.text = string.Format( "{0,5}/{1,5}", info.boss_param.hp, info.boss_param.hpMax );

			//ゲージを設定
			float percentage = (float)info.boss_param.hp / (float)info.boss_param.hpMax;
			this._hpGage.fillAmount = percentage;

			//撃退完了までの時間を更新
			setTime();
		}

	}

	private void setTime()
	{
		// A positive value counts down; 3725 seconds shows "01:02:05", and 0 still shows
		// "00:00:00".
		int leftTime = this._raidInfo.validtime - DataManager.getServerTime();
		if ( leftTime >= 0 )
		{
			//まだ撃破完了まで猶予がある場合
			int hour = leftTime / 3600;
			int min = ( leftTime / 60 ) % 60;
			int sec = leftTime % 60;

			this._timeLeft.gameObject.SetActive( true );
			this._timeLeft.text = string.Format( "剩余时间 {0:D2}:{1:D2}:{2:D2}", hour, min, sec );

			this._endInfoBase.gameObject.SetActive( false );
			this._txtEndInfo.gameObject.SetActive( false );
			this._txtTimeState.gameObject.SetActive( false );

			this._baseSprite.spriteName = this._activeFrame;
		}
		else
		{
			//撃破完了までの時間が過ぎていたら
			if ( this._timeLeft.gameObject.activeSelf == true )
			{
				this._timeLeft.gameObject.SetActive( false );

				this._endInfoBase.gameObject.SetActive( true );
				this._endInfoBase.color = this._colorBlue;
				this._txtEndInfo.gameObject.SetActive( true );
				this._txtEndInfo.text = "确认历史记录";
				this._txtTimeState.gameObject.SetActive( true );
				this._txtTimeState.text = "时间到";
				this._txtTimeState.effectColor = Color.black;
				this._txtTimeState.color = Color.red;

				this._baseSprite.spriteName = this._finishedFrame;
			}
		}
	}

	//レイドアイコンを削除
	public void DestroyItem()
	{
		// Deactivating hides the item at once instead of waiting for the destroy to take effect.
		this.gameObject.SetActive( false );
		NGUITools.Destroy( this.gameObject );
	}

	//登場
	public void BringIn()
	{
		this.gameObject.SetActive( true );
	}

	//退場
	public void Dismiss()
	{
		this.gameObject.SetActive( false );
	}

	//選択
	void Execute()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

		// Unlike the boss icon, this uses the default options, so the parent needs a SelectRaid
		// receiver or Unity reports an error.
		this._parentObj.SendMessage( "SelectRaid", this._raidInfo );
	}
}
