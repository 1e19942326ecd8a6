/*
 * Fills a raid boss window for the reward, log or soul-choice view, or for a rescue request, and
 * reports each button press to the caller's callback as a SelectType after a click sound.
 * InitWindow must store the texture manager before SetBossInfo, because the icon name and
 * placeholder come from it. Update then polls for the real icon until the manager returns it. The
 * window never closes itself; the caller decides and calls Dismiss.
 */
using UnityEngine;
using System;

/// <summary>
/// レイドボスのウインドウ(PanelTown)。報酬受け取り・履歴・ソウル数選択・救援要請を表示し、
/// 押されたボタンを SelectType でコールバックに返す。閉じるのは呼び出し側(Dismiss)。
/// </summary>
public class PanelRaidBossWindow : MonoBehaviour
{
	public enum SelectType
	{
		Close,			// 閉じる / OK
		Soul_1,			// ソウル1つで攻撃
		Soul_3,			// ソウル3つで攻撃
		SuperSoul,		// 超ソウルで攻撃
		CallFriend,		// 救援を呼ぶ
		AnotherFriend,	// 別の好友を選び直す
	}

	public enum RaidBossWindowType
	{
		RewardGet,		// 討伐報酬の受け取り
		ViewLog,		// 記録の確認
		SelectSoulNum,	// 攻撃に使うソウル数の選択
	}

	public UILabel		_txtTitle;
	public UILabel		_txtMessage;
	public GameObject	_nullBossInfo;
	public UITexture	_bossIcon;
	public UILabel		_txtBossName;
	public UILabel		_txtBossLv;
	public UILabel		_txtBossHP;
	public UIFilledSprite _hpGage;
	public GameObject	_nullSoulButtons;	// Soul_1 / Soul_3 / SuperSoul
	public GameObject	_nullRescue;		// 救援要請の好友リストとボタン
	public UILabel[]	_friendNames;

	private Action<SelectType>	_callback;
	private MapTextureManager	_texManager;
	private string				_iconTexName;
	private bool				_setIcon;

	void Update()
	{
		// _setIcon becomes true only after SetBossInfo found a non-empty icon name, and Dismiss
		// clears it so a hidden window stops polling.
		if (_setIcon) {
			Texture2D tex = _texManager.GetIconTexture(_iconTexName);
			if (tex != null) {
				_bossIcon.enabled		= false;
				_bossIcon.mainTexture	= tex;
				_bossIcon.enabled		= true;
				_setIcon = false;
			}
		}
	}

	public void InitWindow(MapTextureManager texManager, RaidBossWindowType type, RaidInfo info, Action<SelectType> callback)
	{
		gameObject.SetActive(true);
		_texManager	= texManager;
		_callback	= callback;

		SetBossInfo(info);
		// Hidden here because InitRescueCall may have shown it on an earlier use of the same
		// window.
		_nullRescue.SetActive(false);

		RaidRecord record = DataManager.raid.record;
		switch (type) {
		case RaidBossWindowType.RewardGet:
			_txtTitle.text		= record.title;
			_txtMessage.text	= record.result + "\n" + record.defeatBonus;
			_nullSoulButtons.SetActive(false);
			break;
		case RaidBossWindowType.ViewLog:
			_txtTitle.text		= record.title;
			_txtMessage.text	= record.result;
			_nullSoulButtons.SetActive(false);
			break;
		case RaidBossWindowType.SelectSoulNum:
			PlayerInfo player = DataManager.user.player;
			_txtTitle.text		= "选择魂力";
			_txtMessage.text	= "魂力 " + player.powerNow + "/" + player.powerMax
								+ "\n超魂力 " + player.item[(int)ItemCode.GUTS_02] + "个";
			_nullSoulButtons.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// 救援要請。members は呼ぶ好友(呼び出し側で抽選済み)。
	/// </summary>
	public void InitRescueCall(FriendInfo[] members, Action<SelectType> callback)
	{
		gameObject.SetActive(true);
		_callback = callback;

		_nullBossInfo.SetActive(false);
		_nullSoulButtons.SetActive(false);
		_nullRescue.SetActive(true);

		_txtTitle.text		= "求救请求";
		_txtMessage.text	= "要向以下好友发出求救请求吗？";
		UpdateRescueFriendList(members);
	}

	public void UpdateRescueFriendList(FriendInfo[] members)
	{
		for (int i = 0; i < _friendNames.Length; i++) {
			// Labels beyond the member count are hidden, and members beyond the label count are
			// not shown; with three labels and two members, two names show and the third label is
			// hidden.
			bool exist = (i < members.Length);
			_friendNames[i].gameObject.SetActive(exist);
			if (exist) {
				_friendNames[i].text = members[i].name + "  Lv." + members[i].lv;
			}
		}
	}

	public void Dismiss(bool destroy)
	{
		_setIcon = false;
		gameObject.SetActive(false);
		if (destroy) {
			NGUITools.Destroy(gameObject);
		}
	}

	void SetBossInfo(RaidInfo info)
	{
		_nullBossInfo.SetActive(true);

		BossParam boss = info.boss_param;
		_txtBossName.text	= boss.name;
		_txtBossLv.text		= "Lv:" + boss.lv;
		// A smashed boss shows zero HP whatever boss.hp holds. Example: hp 300 of hpMax 1200 fills
		// 0.25 of the gauge, and hpMax 0 gives an empty gauge rather than a division by zero.
		int hp = info.smashed ? 0 : boss.hp;
		_txtBossHP.text		= hp + "/" + boss.hpMax;
		_hpGage.fillAmount	= (boss.hpMax > 0) ? (float)hp / (float)boss.hpMax : 0.0f;

		// アイコンは読み込まれるまでダミー
		_iconTexName			= _texManager.GetIconTexName(boss.boss_eneid);
		_bossIcon.enabled		= false;
		_bossIcon.mainTexture	= _texManager.GetDummyIconTex();
		_bossIcon.enabled		= true;
		// An empty icon name leaves the placeholder in place and starts no polling.
		_setIcon = (_iconTexName.Length > 0);
	}

	void Select(SelectType type)
	{
		SoundManager.GetSePlayer().PlaySE(type == SelectType.Close ? "SE_CANCEL" : "SE_FIX");
		// InitWindow or InitRescueCall must have supplied the callback before any button can be
		// pressed.
		_callback(type);
	}

	//----------------------------------------------------------
	// ボタン

	void OnClickClose()			{ Select(SelectType.Close); }
	void OnClickSoul1()			{ Select(SelectType.Soul_1); }
	void OnClickSoul3()			{ Select(SelectType.Soul_3); }
	void OnClickSuperSoul()		{ Select(SelectType.SuperSoul); }
	void OnClickCallFriend()	{ Select(SelectType.CallFriend); }
	void OnClickAnotherFriend()	{ Select(SelectType.AnotherFriend); }
}
