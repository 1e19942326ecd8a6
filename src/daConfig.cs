/*
 * Holds game settings with built-in defaults from the constructor, which stay in force until other
 * values are assigned. battleArcanaPoint picks the arcana reward for a finished battle.
 */
using MiniJSON;

public class daConfig
{
	// ■ ゲーム内設定
	public int	stamina_recover;	//スタミナ1回復にかかる秒数
	public int	power_recover;		//ユーザーランク表示場所1回復する秒数
	public int	normalgacha_rate;	//ノーマルガチャ排出率(doting)
	public int	card_limit;			//所持カード枚数上限
	public int	present_recv;		//プレゼント受取可能数
	public int	exp_up;				//フレンドリーダー経験値アップ生存期間(秒)
	public int	[] ring_cnt;		//コレクション黒カード強化用カードリスト所持枚数
	public sellRingRate sell_ring;	// Master : ユーザレベル毎売却比率補正
	public bool resume_update;		// マイページへの復帰を許すか
	public int [] battle_arcana;	// バトル完了後に付与するアルカナ量 0 : 通常 / 1 : フレンド
	public int helper_recycle;		// 助っ人取得間隔（秒数）
	public int friend_recycle;		// フレンドリクエスト送信間隔（秒数）
	public int friend_last;			// フレンドの有効期間（秒数）
	public bool friend;				// フレンド機能
	public float raid_cont_add_time;	// レイドイベントバトル勝利時の加算時間：s
	public int raid_rescue_max;			// レイド【救助】の最大同時掲示数

	public daConfig()
	{
		// 480 seconds means 8 minutes per stamina point by default.
		stamina_recover = 480;
		power_recover = 600;
		normalgacha_rate = 200;
		card_limit = 300;
		present_recv = 10;
		exp_up = 604800;
		ring_cnt = new int[0];
		sell_ring = new sellRingRate();
		resume_update = true;
		battle_arcana = new int[] { 10, 25 };
		helper_recycle = 43200;
		friend_recycle = 3600;
		friend_last = 86400;
		friend = false;
		raid_cont_add_time = 10f;
		raid_rescue_max = 5;
	}

	public int battleArcanaPoint(bool isFriend)
	{
		// Index 0 is a normal battle and index 1 a friend battle, so the defaults give 10 or 25;
		// the array needs at least two entries.
		return battle_arcana[isFriend ? 1 : 0];
	}
}
