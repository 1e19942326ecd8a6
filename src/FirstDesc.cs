/*
 * Shows one-time help dialogs from a fixed table, where each entry pairs a title, a message and
 * the user flag it marks as read. ShowFirstDesc turns the eFirstDescID value straight into an
 * index into _itemList, so the entries must stay in the same order as the enum values. It builds
 * the common panel prefab under the given parent and sends the flag update to the data manager,
 * showing a progress icon until that request answers. Only then does it show the dialog, which
 * calls the caller's callback once OK is pressed.
 */
using System;
using UnityEngine;

public class FirstDesc
{

	/// <summary>
	/// Message texts switch to red with NGUIFontColorTag.red and go back to the previous color with
	/// NGUI's "[-]" tag, so each red span must keep its closing tag.
	/// </summary>
	public static readonly sFirstDescItem[] _itemList = new sFirstDescItem[]
	{
		new sFirstDescItem
		{
			title = "■关于邂逅任务■",
			message = "新任务已开启！去邂逅新的伙伴吧！\n任务过关的话，就会增加能成为新伙伴的角色哦！\n\n" + NGUIFontColorTag.red + "如果能成为伙伴的话，\n或许会比其他伙伴更强！？[-]",
			flag = USER_FLAGS.READ_MEET_QUEST
		},
		new sFirstDescItem
		{
			title = "■关于任务■",
			message = "伙伴增加时，将会有新的任务开放！\n" + NGUIFontColorTag.red + "任务过关的话，就能获取各式宝物或\n特殊的奖励哦！[-]\n\n逐渐增加伙伴，来完成任务吧！",
			flag = USER_FLAGS.READ_CHARA_QUEST
		},
		new sFirstDescItem
		{
			title = "■关于羁绊任务■",
			message = "伙伴的等级提升时，将会有新的任务开放！\n任务过关的话，会加深与伙伴之间的羁绊，\n" + NGUIFontColorTag.red + "伙伴的技能也会随之觉醒！？[-]",
			flag = USER_FLAGS.READ_LVUP_QUEST
		},
		new sFirstDescItem
		{
			title = "■关于新手引导■",
			message = "当故事中的重要人物成为伙伴时，\n会开放特别的任务。\n" + NGUIFontColorTag.red + "锁链故事过关时，\n可能会有好事发生！？[-]\n\n※任务的开放条件在「菜单」的\n可以在故事一览中确认。",
			flag = USER_FLAGS.READ_CHAIN_QUEST
		},
		new sFirstDescItem
		{
			title = "■关于魔神袭来■",
			message = "游戏中，黑之军团的强大将领\n『魔神』也会侵袭过来哟。\n与好友齐心协力，去击败魔神吧！\n\n" + NGUIFontColorTag.red + "※详细请看活动信息！[-]",
			flag = USER_FLAGS.READ_RAID_SYSTEM
		},
		new sFirstDescItem
		{
			title = "■关于突破界限■",
			message = "使用与基础卡片相同的卡片作为素材\n合成之后，会突破原有的界限哦！\n" + NGUIFontColorTag.red + "突破了界限的角色，\n最高等级会有所提升！[-]\n另外，HP和ATK也会在突破界限时得到提升\n属性会进一步提升！",
			flag = USER_FLAGS.READ_LIMIT_BREAK
		},
		new sFirstDescItem
		{
			title = "■关于武器进化■",
			message = "将武器进化卡片作为合成的素材，\n让被选为基础卡片的伙伴进行武器进化吧！\n\n" + NGUIFontColorTag.red + "进行武器进化的同时，能力最大值也会提高！\n还会附加特殊的能力！？[-]\n试着探索角色与武器间最强的组合吧！",
			flag = USER_FLAGS.READ_WEAPON_EVOLVE
		},
		new sFirstDescItem
		{
			title = "■关于武器强化■",
			message = "将武器进化卡片作为合成的素材，\n强化伙伴的武器吧！\n\n・武器强化存在成功率，所以有时候也会失败\n・只要成功，攻击伤害等就会UP!\n・使用多张一起合成后，可以提高成功率",
			flag = USER_FLAGS.READ_WEAPON_REINFORCE
		},
		new sFirstDescItem
		{
			title = "■■",
			message = string.Empty,
			flag = USER_FLAGS.READ_CHAIN_COMBO
		},
		new sFirstDescItem
		{
			title = "■关于商店■",
			message = "在商店中，可以买到精灵石或恢复道具\n哦！\n\n请在公告中查找商品优惠信息。",
			flag = USER_FLAGS.READ_SHOP_GUIDE
		},
		new sFirstDescItem
		{
			title = "■关于故事一览■",
			message = NGUIFontColorTag.red + "至今发生过的故事情节，\n均可回放观看哦！[-]\n\n也可以确认未开放任务的必要条件，\n或查看活动的结果。",
			flag = USER_FLAGS.READ_SCENARIO_GUIDE
		},
		new sFirstDescItem
		{
			title = "■玩家升级■",
			message = "玩家经验值积累到一定程度之后，\n玩家等级会提升！\n\n" + NGUIFontColorTag.red + "等级提升之后，AP将全部恢复！[-]\n还有，AP最大值和团队COST\n以及最大好友数会增加。",
			flag = USER_FLAGS.READ_USER_LVUP
		},
		new sFirstDescItem
		{
			title = "■关于聊天■",
			message = NGUIFontColorTag.red + "使用聊天室，来增进沟通吧！[-]\n除了可在官方群组上与其他玩家交流，\n也可以建立自己的群组，与好友交流哦。",
			flag = USER_FLAGS.READ_NAKAMAP
		},
		new sFirstDescItem
		{
			title = "■关于戒指交换所■",
			message = "可使用幸运戒指交换稀有级卡片或\n宝物哦！\n\n" + NGUIFontColorTag.red + "幸运戒指可在卖出稀有级以上的卡片\n时获取。[-]",
			flag = USER_FLAGS.READ_FORTUNE_RING
		},
		new sFirstDescItem
		{
			title = "■关于一键下载■",
			message = "事先下载游戏数据，\n可减少联机通讯，让游戏进行得更顺畅。",
			flag = USER_FLAGS.READ_DATA_DOWNLOAD
		},
		new sFirstDescItem
		{
			title = "■武器强化的成功率■",
			message = "成功率超过100%时，可针对超出的部分，\n汇总进行强化！\n\n※例如，成功率为２００％的话\n请务必分2次强化武器！",
			flag = USER_FLAGS.READ_WEAPON_REIN_OVER_100
		},
		new sFirstDescItem
		{
			title = "■关于超气合果实■",
			message = "使用超气合之果后，\n可在不消耗魂力，攻击力提升的状态下，\n全力进行攻击！",
			flag = USER_FLAGS.READ_SUPER_GUTS
		},
		new sFirstDescItem
		{
			title = "■关于邂逅物语■",
			message = "这是能体验到与已成为伙伴的角色间邂逅情节\n的任务！\n\n" + NGUIFontColorTag.red + "过关时，伙伴的技能也会随之觉醒！？[-]",
			flag = USER_FLAGS.READ_MEET_EVENT
		},
		new sFirstDescItem
		{
			title = "■关于复活果实■",
			message = NGUIFontColorTag.red + "游戏结束时使用的话，\n可当场复活哦！[-]\n被强敌打败时，\n就放胆地使用看看吧！",
			flag = USER_FLAGS.READ_REVIVAL_ITEM
		}
	};

	/// <summary>
	/// resultCallBack runs only after the user confirms, while the flag update starts at once, so
	/// the flag is set even if the dialog is never closed.
	/// </summary>
	public static void ShowFirstDesc(Action resultCallBack, eFirstDescID id, GameObject parent, bool resetPosition)
	{
		GameObject gameObject = NGUITools.AddChild(parent, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		gameObject.name = "Panel_Common";
		SequenceManager.ShowProgressIcon(true);
		// The progress icon is hidden when the request answers whatever the result, because res is
		// never looked at, and the dialog does not wait for this call.
		global::DataManager.accessor.updateUserFlag(delegate(DP_RESULT res)
		{
			SequenceManager.ShowProgressIcon(false);
		}, FirstDesc._itemList[(int)id].flag);
		// The world position is reset before the local z is set, so the z offset below is applied
		// in both cases.
		if (resetPosition)
		{
			gameObject.transform.position = Vector3.zero;
		}
		Vector3 localPosition = gameObject.transform.localPosition;
		// Only z is forced, to -5; the x and y from the parent or from the reset stay as they are.
		localPosition.z = -5f;
		gameObject.transform.localPosition = localPosition;
		PanelCommonDialog currG = gameObject.GetComponent<PanelCommonDialog>();
		// currG is captured by the closure, which checks it again when OK is pressed.
		currG.SetCommonDialog(delegate(bool ret)
		{
			DebugUtils.Assert(currG != null, "在Lambda演算中对象无效");
			if (currG == null)
			{
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			currG.Dismiss(true);
			// The callback runs after Dismiss, so a null resultCallBack throws a
			// NullReferenceException only once the panel is already closed.
			resultCallBack();
		}, PanelCommonDialog.TitleType.TextOnly, FirstDesc._itemList[(int)id].title, FirstDesc._itemList[(int)id].message, true, false);
		currG.SetOKButtonTxt("OK");
	}
}
