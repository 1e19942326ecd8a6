/*
 * Shows a pop-up with the player's currencies, card count and experience left to the next level.
 * It opens on a click on the _digestInfo object and closes on a background tap or the Android back
 * key. BringIn fills the labels from DataManager each time it opens. The tween's end events then
 * move _state from In to Stay, or from Out back to Max once the panel is hidden. The static onShow
 * flag is set on a click open and cleared by every Dismiss.
 */
using UnityEngine;

/// <summary>
/// パネル操作を行うクラス
/// </summary>
public class PanelPlayerInfo : MonoBehaviour
{
	/// ===================================================
	/// 外部参照用

	public UITweener _tweenPanel = null;

	/// 背景フェード
	public GameObject _fadeBG = null;

	/// 幻晶石
	public UILabel _stoneNum;
	/// チップ
	public UILabel _goldNum;
	/// アルカナコイン
	public UILabel _arcanaCoinNum;
	/// 石神
	public UILabel _ringNum;

	/// 持有カード
	public UILabel _ownCardNum;

	/// リボン(大人連クエスト開放可能)
	public GameObject _ribbon2;
	/// 種別
	public UILabel _infoRankUp;
	public UILabel _restExpVal;

	public GameObject _digestInfo;

	/// ==================================================

	enum PanelTweenState
	{
		In,
		Stay,
		Out,
		Max
	};

	/// <summary>
	/// Max means closed and idle; only Stay, reached when the opening tween ends, lets a background
	/// tap close the panel.
	/// </summary>
	PanelTweenState _state;

	/// ==================================================

	/// パネル表示状態
	public static bool onShow = false;

	/// <summary>
	/// 処理開始
	/// </summary>
	void Start ()
	{
		onShow = false;

		//表示しない
		_fadeBG.SetActive(false);

		//親オブジェクトも含めて非表示
		_tweenPanel.gameObject.SetActive(false);

		///パネル状態
		_state = PanelTweenState.Max;
	}

	/// ==================================================
	/// <summary>
	/// コンポーネントが有効化されたときに呼ばれる関数
	/// ===================================================
	/// </summary>
	void OnEnable()
	{
        // Added on enable and removed on disable, so the click handler is registered only while
        // the component is enabled.
        UIEventListener.Get(_digestInfo).onClick += OnClick_PlayerInfo;
	}

	/// ===================================================
	/// <summary>
	/// このコンポーネントが無効になったときに呼ばれる関数
	/// ===================================================
	/// </summary>
	void OnDisable()
	{
        UIEventListener.Get(_digestInfo).onClick -= OnClick_PlayerInfo;
	}

	/// <summary>
	/// 処理実行
	/// </summary>
	void Update ()
	{
		//デバイスバック確認
		if( SequenceManager.IsAndroidBack()){
			//ブロックされている
			if( SequenceManager.GetBlockFlag() ) return;

			//パネルが表示しているならば戻す
			Dismiss();
		}
	}

	/// ================================================
	/// <summary>
	/// パネル表示
	/// ================================================
	/// </summary>
	public void BringIn()
	{
		//表示
		_fadeBG.SetActive(true);
		
		//親オブジェクトも含めて有効にする
		_tweenPanel.gameObject.SetActive(true);
		
		int item0 = DataManager.user.player.soulStone;//幻晶石（スタミナ回復用）
		int item1 = DataManager.user.player.item[10];//通貨
		int item2 = DataManager.user.player.item[11];//課金コイン
		int item3 = DataManager.user.player.item[13];//SP召喚石
		
		/// ===================================================

		//スタミナ回復用
		_stoneNum.text = item0.ToString("#,0");
		//チップ
		_goldNum.text = item1.ToString("#,0");
		//課金コイン
		_arcanaCoinNum.text = item2.ToString("#,0");
		//SP召喚石
		_ringNum.text = item3.ToString("#,0");
		
		/// ===================================================
		
		int owncardNum = DataManager.user.player.card.Length;
		int maxcardNum = DataManager.user.player.cardMax;
		
		//カード所有数
		_ownCardNum.text = owncardNum + "/" + maxcardNum;
		
		/// ===================================================
		
		//経験値バー
		if(DataManager.user.player.next_exp < 0)
		{
			//MAXLvの場合は---を表示
			_restExpVal.text = "---";
		} else {
			//次の値まで
			int nextExp = DataManager.user.player.next_exp - DataManager.user.player.disp_exp;
			
			//文字で表示
			_restExpVal.text = nextExp.ToString();
		}
		/// ===================================================
		
		///パネル開く
		_tweenPanel.Play( true );
		_state = PanelTweenState.In;
	}

	/// ================================================
	/// <summary>
	/// パネル非表示
	/// ================================================
	/// </summary>
	public void Dismiss()
	{	
		onShow = false;
		///背景非表示
		_fadeBG.SetActive(false);
		
		//パネル閉じる
		_tweenPanel.Play( false );
		_state = PanelTweenState.Out;
	}

	/// <summary>
	/// When the forward tween ends, the panel becomes Stay; when the reverse tween ends, it is
	/// deactivated and set back to Max.
	/// </summary>
	void TweenEventReceiver()
	{
		///開くモーション終了
		if( _tweenPanel.direction == AnimationOrTween.Direction.Forward )
		{
			_state = PanelTweenState.Stay;
		}
		///閉じるモーション終了
		else	
		{
			//無効化
			_tweenPanel.gameObject.SetActive(false);
			_state = PanelTweenState.Max;
		}
	}
	
	/// <summary>
	/// プレイヤー情報パネルオープン
	/// </summary>
	private void OnClick_PlayerInfo( GameObject go )
    {
		//開く
		BringIn();
		// Set after BringIn, so onShow is true only for opens made by a click.
		onShow = true;
	}
	
	/// ================================================
	/// <summary>
	/// 背景タップで閉じる
	/// ================================================
	/// </summary>
	void OnTapBG()
	{
		//リストクリックを有効にするため、Stay状態でなければリターン
		if( _state != PanelTweenState.Stay )
		{
			return;
		}
		
		//非表示
		Dismiss();
	}
}
