/*
 * Builds a scrolling list of the player's items from DataManager's player data, reusing existing
 * rows, destroying extra ones, and showing a "no items" message when nothing qualifies. OnTapItem
 * takes a row and builds description text for its item code. It then opens either an info-only
 * dialog through SetItemInfo or a use-confirmation dialog through UseRecoverItem. Confirming calls
 * RecoverAP, RecoverSoul or UseItem, whose server callbacks close the dialog and rebuild the list
 * with InitItemList. One dialog at a time is held in _commonDialog; it is created lazily and set
 * back to null whenever it is dismissed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelItemList : MonoBehaviour {

    public GameObject		_msgItemNone;
    public UIDraggablePanel	_dragPanel;
    public UIGrid			_listRoot;
    /// <summary>
    /// Null means no dialog is open. CreateCommonDialog fills it, and every dismiss path clears it
    /// so the next tap builds a new one.
    /// </summary>
    private PanelCommonDialog		_commonDialog = null;
	/// <summary>
	/// Rows in display order, kept across InitItemList calls. Index 0 is the soul-stone row
	/// whenever soulStone is above zero.
	/// </summary>
	private List<ItemListItem>	_listItems;

	/// <summary>
	/// 初期化.
	/// </summary>
	private void Awake() {
		_commonDialog = null;

		// Created here because InitItemList reads its Count before adding anything.
		_listItems = new List<ItemListItem>();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	private void Update() {
	}

    /// <summary>
    /// 道具リストの初期化
    /// </summary>
    public void InitItemList() {
        int soulStone = DataManager.user.player.soulStone;
        int[] items = DataManager.user.player.item;

        GameObject go = null;
        ItemListItem item = null;

		// The row count is captured before any rows are added. The fill loops compare cnt against
		// it to choose reuse or create, and the trim loop starts from it. Example: with 5 rows
		// already present and 3 entries now, rows 0–2 are reused and rows 4 and 3 are destroyed.
		int itemListItemCnt = _listItems.Count;
		int cnt = 0;

        // 精霊石からリストに追加
        if(soulStone > 0) {
            // Any existing row 0 is reused whatever it showed before, because InitSoulStone sets
            // it up again.
            if (itemListItemCnt == 0) {
				go = NGUITools.AddChild(_listRoot.gameObject, UnityEngine.Resources.Load("2D/Prefab/Option/ItemListItem") as GameObject);
				go.name = string.Format("ItemListItem_00");
				item = go.GetComponent<ItemListItem>();
				_listItems.Add(item);
			} else {
				item = _listItems[0];
			}

            item.InitSoulStone(gameObject, soulStone);
            cnt++;
        }

        // アイテムをリストに追加
        for(int i = 1 ; i < items.Length ; i ++) {
            // 神像アイテム・・・発動しているなら表示
            bool isStatueItem =
                (i == (int)ItemCode.STATUE_01) && (DataManager.user.player.onStatueAffect);

            // アイテムが1つ以上ある or 神像のバフがかかっている場合はリストに追加
            if(items[i] > 0 || isStatueItem) {
				// cnt is the next free slot, so rows fill in order. The loop index starts at 1, so
				// items[0] never produces a row. The statue shows even at zero count while its
				// buff is active.
				if(cnt >= itemListItemCnt) {
					go = NGUITools.AddChild(_listRoot.gameObject, UnityEngine.Resources.Load("2D/Prefab/Option/ItemListItem") as GameObject);
					// cnt is padded to two digits, so cnt 3 gives "ItemListItem_03".
					go.name = string.Format("ItemListItem_{0:D2}", cnt);
					item = go.GetComponent<ItemListItem>();
					_listItems.Add(item);
				} else {
					item = _listItems[cnt];
				}
                item.InitItem(gameObject, i, items[i]);
                cnt ++;
            }
        }

		// 余剰分は削除
		for (int i = itemListItemCnt - 1; i >= cnt; i --) {
			// Walks backward so RemoveAt never shifts an index still to be visited.
			// DestroyImmediate removes the row from the grid's children before Reposition runs
			// below.
			GameObject.DestroyImmediate(_listItems[i].gameObject);
			_listItems.RemoveAt(i);
		}

        // アイテムが一つもないなら「アイテム無し」の吹き出しを出す
        if(cnt == 0) {
			// With no entries, the grid is hidden and only the empty-list message is shown.
			_listRoot.gameObject.SetActive(false);
            _msgItemNone.SetActive(true);
        }
        else {
            _msgItemNone.SetActive(false);
			_listRoot.gameObject.SetActive(true);

            // Lays out the reused and remaining rows, then stops any scroll spring and snaps the
            // panel back to its start position.
            _listRoot.Reposition();

			// ドラッグを止める
			_dragPanel.DisableSpring();
			_dragPanel.ResetPosition();
		}
    }

    /// <summary>
    /// 道具選択
    /// </summary>
    private void OnTapItem(ItemListItem item) {
        // The soul stone only ever gets an info dialog with fixed text.
        if(item.IsSoulStone()) {
            string effectInfo = "寄宿着精灵之力的神奇之石。\n\n";
            effectInfo += "恢复AP时，或进行抽卡时\n";
            effectInfo += "都可使用！";
            SetItemInfo(item, effectInfo);
        }
        else {
            ItemCode code = (ItemCode)item.GetItemId();

            switch(code) {
            case ItemCode.STAMINA_01:
			case ItemCode.GUTS_01:
			case ItemCode.STAMINA_02:
            {
                string effectInfo = "一旦使用，";
				if(code == ItemCode.STAMINA_01) {
                	effectInfo += "AP就会恢复的神奇果实。\n\n";
				} else if(code == ItemCode.STAMINA_02) {
                	effectInfo += "AP恢复，\n";
					effectInfo += "进军机会时间会延长的\n";
					effectInfo += "超不可思议果实。\n\n";
				}else {
                	effectInfo += "魂力会恢复的神奇果实。\n\n";
				}
                // IsUseable chooses between the confirm dialog and the info dialog. In the info
                // case, the AP or soul value shows the maximum on both sides, so a maximum of 50
                // reads "50/50".
                if(item.IsUseable()) {
                    UseRecoverItem(item, effectInfo);
                }
                else {
                    if(code == ItemCode.STAMINA_01 || code == ItemCode.STAMINA_02) {
                        int staminaMax = DataManager.user.player.staminaMax;
                        effectInfo += "（现在的AP " + staminaMax + "/" + staminaMax + "）";
						if(code == ItemCode.STAMINA_02 ) {
							// For STAMINA_02, a red note is added when no fever mode is active.
							if(DataManager.cover.feverMode == FeverType.None) {
								effectInfo += "\n\n" + NGUIFontColorTag.red + "※现在的进军机会为\n";
								effectInfo += "未发生！[-]";
							}
						}
                    }
                    else {
						int powerMax = DataManager.user.player.powerMax;
						effectInfo += "（现在的魂力 " + powerMax + "/" + powerMax + "）";
                    }
                    SetItemInfo(item, effectInfo);
                }
                
                break;
            }
            case ItemCode.GUTS_02:
            {
                string effectInfo = "可使用于与魔神战斗的神奇果实。\n\n";
                effectInfo += "在攻击力UP的状态下，不会消耗魂力，\n";
                effectInfo += "能进行1次的全力攻击！";
                SetItemInfo(item, effectInfo);
                break;
            }
            case ItemCode.REVIVAL_01:
			case ItemCode.REVIVAL_02:
            {
                string effectInfo = "使负伤者痊愈的神奇果实。\n\n";
                effectInfo += "战斗持续时，\n";
                effectInfo += "都可使用！";
                SetItemInfo(item, effectInfo);
                break;
            }
			case ItemCode.TICKET_01:
			case ItemCode.TICKET_02:
			case ItemCode.TICKET_03:
            {
                string effectInfo = "酒场内进行抽卡时，\n";
                effectInfo += "都可使用！";
                SetItemInfo(item, effectInfo);
                break;
            }
            case ItemCode.RING_01:
            {
                string effectInfo = "在幸运戒指交换所，与道具或卡片\n";
                effectInfo += "交换时，即可使用。";
                SetItemInfo(item, effectInfo);
                break;
            }
            case ItemCode.STATUE_01:
            {
                string time = string.Empty;
                // exp_up is split by 86400, 3600 or 60 into days, hours or minutes, using integer
                // division. For example, 90000 gives 1 day, and 5400 gives 1 hour, not 1.5.
                int exp_up = DataManager.config.exp_up;
                if(exp_up >= 86400) {
                    time = exp_up / 86400 + "天";
                } else if(exp_up >= 3600) {
                    time = exp_up / 3600 + "时";
                } else {
                    time = exp_up / 60 + "分钟";
                }
                string effectInfo = "增加在战斗中获得的角色经验值！\n";
                effectInfo += "使用后立刻生效" + NGUIFontColorTag.red + time + "[-]。";
                // A usable statue goes through the confirm dialog, with blank lines added before
                // the question text.
                if(item.IsUseable()) {
					effectInfo += "\n\n";
                    UseRecoverItem(item, effectInfo);
                }
                else {
                    SetItemInfo(item, effectInfo);
                }
                break;
            }
            }
        }
    }
	
	/// <summary>
	/// 道具情報セット
	/// </summary>
	private void SetItemInfo(ItemListItem item, string msg) {
        // Reuses an open dialog or creates one. Its OK callback plays a sound, dismisses and
        // clears the dialog, and re-enables the tapped row's button.
        CreateCommonDialog();

        _commonDialog.SetCommonDialog(
			(bool ret)=>{
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				// Unity's overloaded == returns true for a destroyed object, so this callback
				// returns early if the panel has been destroyed.
				if(this == null) {
					return;
				}

            	SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

				_commonDialog.Dismiss(true);
				_commonDialog = null;

				item.EnableButton(true);
			}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false);
		_commonDialog.SetOKButtonTxt("OK");
	}

    /// <summary>
    /// 回復系のアイテムを使用するときのメッセージ差し替え
    /// </summary>
    private void UseRecoverItem(ItemListItem item, string effectInfo) {
        ItemCode code = (ItemCode)item.GetItemId();
        string msg = effectInfo;

		#region APの時だけ表示されるフィーバー中情報
		// CBフィーバー状態表示
		if(code == ItemCode.STAMINA_02){
			// The fever banner is added only for STAMINA_02, and only in the two fever modes; any
			// other mode adds nothing.
			switch(DataManager.cover.feverMode){
				case FeverType.GreatFever:
					msg += NGUIFontColorTag.red + "绝佳进军机会中！[-]\n";
					break;
					
				case FeverType.Fever:
					msg += NGUIFontColorTag.red + "进军机会中！[-]\n";
					break;
			}
		}
		#endregion
		
        // The item's display name is looked up in DataManager.item by its code.
        msg += NGUIFontColorTag.green + DataManager.item.GetName((int)code) + "要使用[-]吗？\n";

        // Unlike the info path in OnTapItem, this shows the current value against the maximum.
        if (code == ItemCode.STAMINA_01 ||
			code == ItemCode.STAMINA_02) {
            int current = DataManager.user.player.staminaNow;
            int max = DataManager.user.player.staminaMax;
			msg += "（现在的AP " + current + "/" + max + "）";
			if(code == ItemCode.STAMINA_02 ) {
				if(DataManager.cover.feverMode == FeverType.None) {
					msg += "\n\n" + NGUIFontColorTag.red + "※现在的进军机会为\n";
					msg += "未发生！[-]";
				}
			}
        }
        else if (code == ItemCode.GUTS_01) {
            int current = DataManager.user.player.powerNow;
            int max = DataManager.user.player.powerMax;
			msg += "（现在的魂力 " + current + "/" + max + "）";
        }

        // The dialog is created only after the full message is built, and it reuses any instance
        // already open.
        CreateCommonDialog();
		
        _commonDialog.SetCommonDialog(
			(bool sel)=>{
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null) {
					return;
				}

        		// On confirm, the dialog stays open; RecoverAP, RecoverSoul or UseItem dismisses
        		// it from their server callbacks. The four codes handled here are exactly the ones
        		// OnTapItem sends to this method.
        		if(sel) {
					SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
					
					switch(code) {
						case ItemCode.STAMINA_01: {
							RecoverAP();
							break;
						}
						case ItemCode.GUTS_01: {
							RecoverSoul();
							break;
						}
						case ItemCode.STAMINA_02:
						case ItemCode.STATUE_01: {
							UseItem((int)code);
							break;
						}
					}
				}
				else {
					// Cancel closes the dialog at once and makes the row tappable again.
					SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
					
					_commonDialog.Dismiss(true);
					_commonDialog = null;

					item.EnableButton(true);
				}
			}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, true);
		_commonDialog.SetOKButtonTxt("使用");
		_commonDialog.SetCancelButtonTxt("放弃");
	}
	
    /// <summary>
    /// CommonDialogの生成
    /// </summary>
    private void CreateCommonDialog() {
        // A panel is built only when none exists. It is attached to this panel's parent, making it
        // a sibling, and its local z is set to -10.
        if (_commonDialog == null) {
            GameObject obj =
                NGUITools.AddChild(transform.parent.gameObject, UnityEngine.Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
            obj.name = "Panel_Common";
            Vector3 pos = obj.transform.localPosition;
            pos.z = -10f;
            obj.transform.localPosition = pos;

	        _commonDialog = obj.GetComponent<PanelCommonDialog>();
        }
    }

	/// <summary>
	/// APの回復
	/// </summary>
	private void RecoverAP() {
		// The progress icon shows during the request and is hidden first thing in the callback,
		// even if the panel is gone.
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.recoverAP(
			(DP_RESULT res)=>{
				SequenceManager.ShowProgressIcon(false);

				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null) {
					return;
				}
				
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				
				// On success, the list is rebuilt so the new item count shows. On failure,
				// ERR_USER_FULL_STAMINA gets its own message, and the list is still rebuilt once
				// the error window closes.
				if(res == DP_RESULT.OK) {
					InitItemList();
				} else {
					string msg = "由于无法使用道具，\n" +
						"所以AP没有恢复。\n\n" +
						"请重新选择。";
					if(res == DP_RESULT.ERR_USER_FULL_STAMINA) {
						msg = "AP已达MAX，\n无法使用道具。";
					}
					SequenceManager.SetErrorWindow(
						(bool isOK)=>{
							DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
							if(this == null) {
								return;
							}

							InitItemList();
						},
						msg, "OK", null
					);
				}
			},
			ITEMUSE_TYPE.USE_ITEM);
	}
	
	/// <summary>
	/// 魂力の回復
	/// </summary>
	private void RecoverSoul() {
		SequenceManager.ShowProgressIcon(true);
		// Same flow as RecoverAP, but for soul power. ERR_USER_FULL_POWER gets its own message.
		DataManager.accessor.recoverBP(
			(DP_RESULT res)=>{
				SequenceManager.ShowProgressIcon(false);

				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null) {
					return;
				}

				_commonDialog.Dismiss(true);
				_commonDialog = null;

				if(res == DP_RESULT.OK) {
					InitItemList();
				} else {
					string msg = "由于无法使用道具，\n" +
						"所以魂力没有恢复。\n\n" +
						"请重新选择。";
					if(res == DP_RESULT.ERR_USER_FULL_POWER) {
						msg = "魂力已达MAX，\n无法使用道具。";
					}
					SequenceManager.SetErrorWindow(
						(bool isOK)=>{
							DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
							if(this == null) {
								return;
							}

							InitItemList();
						},
						msg, "OK", null
					);
				}
			},
		ITEMUSE_TYPE.USE_ITEM);
	}
	
	/// <summary>
	/// アイテムの使用
	/// </summary>
	private void UseItem(int itemCode) {
		// The item code is sent to the server. Any result other than OK shows one generic error,
		// and both outcomes end by rebuilding the list.
		DataManager.accessor.useItem((DP_RESULT res)=>{
			SequenceManager.ShowProgressIcon(false);

			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) {
				return;
			}

			_commonDialog.Dismiss(true);
			_commonDialog = null;

			if (res == DP_RESULT.OK) {
				/* 表示を更新 */
				InitItemList();
			}
			else {
				SequenceManager.SetErrorWindow(
					(bool isOK)=>{
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if(this == null) {
							return;
						}

						InitItemList();
					},
					"发生错误。\n请重新尝试选择", "OK", null
				);
			}
        }, itemCode);
	}
}
