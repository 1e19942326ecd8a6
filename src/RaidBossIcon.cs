/*
 * Drives a raid icon button that shows the player's soul count as a horizontally scaled bar, a
 * countdown to the next soul recovery, and a boss counter, in an active or an inactive layout.
 * Initialize makes the button visible, resets the cached values and redraws through
 * UpdateRaidSoulInfo. Later calls to UpdateRaidSoulInfo read DataManager and change only the parts
 * whose cached value differs. SetInactiveMode moves and recolors the parts and records the mode,
 * which later updates and Select consult. Select either sends SelectRaidBoss to the parent object
 * or opens a web dialog.
 */
using UnityEngine;

public class RaidBossIcon : MonoBehaviour {

	public GameObject _nullSoul;			//Activeモードのときにタイマーを表示したとき用にオブジェクトを逃しておく場所

	public GameObject _nullTimer;																//タイマー無しのとき用の_nullSoul置き場

	public GameObject[] _raidEffect;
	public GameObject _nullBossCounter;

	public UILabel _txtBossCount;

	public UISprite _iconBase;				//アイコンの基礎（InactiveModeとActiveModeで色が違う）
	
	public Transform _soulIcon;				//魂トランスフォーム。InactiveModeとActiveModeで大きさが違う
	public UILabel _restTime;				//残り時間。InactiveModeとActiveモードで表示が違う

	private GameObject _parentObj;							//親オブジェクト(OnActiveメッセージの送信先)

	private UIButton _buttonIcon;							//ボタンアイコン

	/// <summary>
	/// A value of -1 means nothing has been drawn yet, so the next comparison in
	/// UpdateRaidSoulRecoveryTime redraws unless the data itself is -1.
	/// </summary>
	private int _curSoulNum;								//魂の残り数
	private int _soulFillTime;								//魂の残り数が増えるまでの秒数


	/// <summary>
	/// Starts at 0, which matches the hidden counter, so a boss count of 0 never counts as a
	/// change.
	/// </summary>
	private int _curBossNum;

	/// <summary>
	/// The soul bar's x scale is this size times the soul count; for example, 3 souls give a scale
	/// of 78.
	/// </summary>
	private readonly float _soulSize = 26f;				//魂１つ分のサイズ
	private readonly float _soulPosY = 20f;					//魂を下げているときのY位置
	
	private readonly Color _inactiveCol = new Color( 0.627f, 0.627f, 0.627f, 1 );			//_iconBase用のカラー調節

	private bool _isInactiveMode;							//Inactiveモードか                                          

	private void Awake()
	{
		this._buttonIcon = this.gameObject.GetComponent< UIButton >();
		this._curSoulNum = -1;
		this._soulFillTime = -1;
		this._curBossNum = 0;
		this._isInactiveMode = false;
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// ShowButton must come first, because UpdateRaidSoulInfo returns early while the object is
	/// inactive. Resetting the caches and hiding the counter makes that call redraw the counter,
	/// bar and timer from scratch.
	/// </summary>
	public void Initialize( GameObject parent )
	{
		this.ShowButton( true );
		this._parentObj = parent;

		this._curSoulNum = -1;
		this._soulFillTime = -1;
		this._nullBossCounter.SetActive( false );
		this._curBossNum = 0;
		this.SetButtonActive( true );
		this.UpdateRaidSoulInfo();
	}


	public void UpdateRaidSoulInfo()
	{
		if ( this.gameObject.activeSelf == false )
		{
			return;
		}

		//ボスの残り数を確認

		if ( DataManager.raid.listEnable == false )
		{
			// While the raid list is disabled, the boss counter keeps whatever it last showed, and
			// only souls and timer are refreshed.
			this.UpdateRaidSoulRecoveryTime();
			return;
		}

		// Inactive mode leaves the counter alone. SetInactiveMode hid it and zeroed _curBossNum,
		// so on return to active mode any nonzero count shows it again.
		if ( this._isInactiveMode == false )
		{
			int bossNum = DataManager.raid.numBoss;

			if ( this._curBossNum != bossNum )
			{
				if ( bossNum == 0 )
				{
					this._nullBossCounter.SetActive( false );
				}
				else
				{
					this._nullBossCounter.SetActive( true );
					this._txtBossCount.text = "" + bossNum;
				}

				this._curBossNum = bossNum;
			}
		}

		this.UpdateRaidSoulRecoveryTime();
	}

	

	private void UpdateRaidSoulRecoveryTime()
	{
		int curSoulNum = DataManager.user.player.powerNow;
		int fillTime = DataManager.user.player.powerFillTime;
		if ( curSoulNum != this._curSoulNum )
		{
			if ( curSoulNum > 0 )
			{
				this._soulIcon.gameObject.SetActive( true );
				float width = _soulSize * (float)curSoulNum;
				Vector3 scale = this._soulIcon.localScale;
				scale.x = width;
				this._soulIcon.localScale = scale;
			}
			else
			{
				this._soulIcon.gameObject.SetActive( false );
			}

			this._curSoulNum = curSoulNum;
		}

		if ( fillTime != this._soulFillTime )
		{
			// With no recovery pending, active mode hides the timer and drops the souls back to y
			// 0, while inactive mode keeps the timer visible with a placeholder.
			if ( fillTime <= 0 )
			{
				if ( this._isInactiveMode == true )
				{
					//非アクティブモードの場合は表示を序数にする。
					this._restTime.text = "--:--";
				}
				else
				{
					//非アクティブボタンの回復タイマーを表示しない
					this._nullTimer.SetActive( false );
					this._nullSoul.transform.localPosition = Vector3.zero;
				}

			}
			else
			{
				//非アクティブボタンの回復タイマーを表示する
				if ( this._nullTimer.activeSelf == false )
				{
					this._nullTimer.SetActive( true );
				}

				// In active mode the souls are raised by _soulPosY (20) to make room for the
				// timer. In inactive mode SetInactiveMode has already positioned them.
				if ( this._isInactiveMode == false )
				{
					Vector3 pos = this._nullSoul.transform.localPosition;
					pos.y = this._soulPosY;
					this._nullSoul.transform.localPosition = pos;
				}

				// The remainder is shown as the seconds left in the current recovery step, and an
				// exact multiple shows a full step. With power_recover 300, fillTime 650 gives 50
				// and " 0:50", while 600 gives 0, then 300 and " 5:00".
				int recoverRest = fillTime % DataManager.config.power_recover;

				if ( recoverRest == 0 )
				{
					recoverRest = DataManager.config.power_recover;
				}

				int restM = recoverRest / 60;
				int restS = recoverRest % 60;

				this._restTime.text = string.Format( "{0,2}:{1:D2}", restM, restS );
			}

			this._soulFillTime = fillTime;
		}
	}

	/// <summary>
	/// Stopping alone would leave the pose wherever the animation was, so the clip is sampled at
	/// time 0 to reset it to the first frame.
	/// </summary>
	public void SetButtonActive( bool active )
	{
		if ( active == true )
		{
			this.gameObject.animation.Play();
		}
		else
		{
			this.gameObject.animation.Stop();
			this.gameObject.SampleAnimation( this.gameObject.animation.clip, 0f );
		}
	}

	public void ShowButton( bool show )
	{
		if ( this.gameObject.activeSelf == show )
		{
			return;
		}

		this.gameObject.SetActive( show );
	}

	/// <summary>
	/// Reads the current positions, changes only some components in each branch, and writes them
	/// all back at the end. The mode flag is stored last.
	/// </summary>
	public void SetInactiveMode( bool inactive )
	{
		Vector3 pos = this.transform.localPosition;
		Vector3 scale = this._iconBase.transform.localScale;
		Vector3 soulPos = this._nullSoul.transform.localPosition;
		Vector3 timerPos = this._nullTimer.transform.localPosition;

		if ( inactive == true )
		{
			this._nullBossCounter.SetActive( false );
			this._curBossNum = 0;

			//魂の残り数が０の場合は、表示を序数にする。
			this._nullTimer.SetActive( true );
			// Only the placeholder case is rewritten here. Otherwise the label keeps the text last
			// drawn, which UpdateRaidSoulRecoveryTime replaces only when the fill time changes.
			int fillTime = DataManager.user.player.powerFillTime;
			if ( fillTime <= 0 )
			{
				this._restTime.text = "--:--";
			}


			this._iconBase.color = this._inactiveCol;
			this._buttonIcon.disabledColor = this._inactiveCol;

			pos.y = 10f;

			scale.y = 90f;

			soulPos.x = -10f;
			soulPos.y = 0f;

			timerPos.x = -190;
			timerPos.y = 13f;
		}
		else
		{
			this._iconBase.color = Color.white;
			this._buttonIcon.disabledColor = Color.white;

			pos.y = 0f;

			scale.y = 110f;

			soulPos.x = 0f;
			// The timer stays only if it is already visible and recovery is still pending.
			// Otherwise it is hidden and the souls go back to y 0.
			if ( this._nullTimer.activeSelf == true && DataManager.user.player.powerFillTime > 0 )
			{
				soulPos.y = this._soulPosY;
			}
			else
			{
				this._nullTimer.SetActive( false );
				soulPos.y = 0f;
			}

			timerPos.x = 0f;
			timerPos.y = 0f;
		}

		// Only the first two effects are toggled, so the array needs at least two elements.
		this._raidEffect[ 0 ].SetActive( !inactive );
		this._raidEffect[ 1 ].SetActive( !inactive );

		this.transform.localPosition = pos;
		this._iconBase.transform.localScale = scale;
		this._nullSoul.transform.localPosition = soulPos;
		this._nullTimer.transform.localPosition = timerPos;

		this._isInactiveMode = inactive;
	}


	void Select()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );


		if ( this._isInactiveMode == false )
		{
			//アクティブな場合はボスの選択パネルを開く
			PanelAreaMap._setRouteOpenEffect = false;
			// DontRequireReceiver avoids an error when the parent has no SelectRaidBoss handler.
			this._parentObj.SendMessage( "SelectRaidBoss", SendMessageOptions.DontRequireReceiver );
		}
		else
		{
			//非アクティブな場合はレイドボスの情報ページを開く
			GameObject webDialogObj = (GameObject)GameObject.Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web"));
			webDialogObj.name = "Panel_Web";
			PanelWebDialog webDialog = webDialogObj.GetComponent<PanelWebDialog>();
			webDialog.SetWebViewDialog( ( sel ) =>
			{
				// Unity's overloaded == makes a destroyed component compare equal to null, so the
				// callback does nothing if the icon is gone before the dialog closes.
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效" );
				if ( this == null )
				{
					return;
				}

				webDialog.Dismiss( true );

			    DataManager.session.setNewsShown();
			}, "【战略头目活动信息】", DataManager.accessor.getWebURL( "web/raid" ) );
		}
	}
}
