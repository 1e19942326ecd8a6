#define DISP_DEBUG_LOG

using UnityEngine;
using System;
using System.Net;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Shared state is static or lives in DataManager; the instance itself keeps only the card-append
/// buffer, the present merge flag and the purchase transaction guard.
/// </summary>
public class DataAccessor : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake only; a later instance leaves it pointing at the first, and
    /// CheckInstance asserts that it is non-null.
    /// </summary>
    private static DataAccessor _inst = null;
    /// <summary>
    /// Shared by all instances and created in Awake; getWebURL and isDayProceed use it without
    /// going through CheckInstance, so Awake must already have run.
    /// </summary>
    private static ServerProvider _provider = null;

    /// <summary>
    /// Cards from the last CARD_LIST node when that node was an APPEND; every CARD_LIST node resets
    /// it to null first, so after a dispatch it is non-null only if the final CARD_LIST node
    /// appended cards. receivePresent reads it right after dispatching to decide whether any cards
    /// arrived.
    /// </summary>
    private CardInfo[] _addCardArray = null;

    // 獲得時に呼ばれるAddするカード配列が1になってしまうバグの対策、取得する（取り込む）カードが1つの場合はマージモードにしない
    private bool _presentCardMergeMode = false;

    /**
     * 指定したURLのパスをセットアップ済みルートに付加して返す
     * @param   path    相対パス
     * @return          フルパス（絶対パス）
     */
    public string getWebURL(string path)
    {
        // Joins host and path with a single slash, so host H and path "user/all_data" give
        // "H/user/all_data"; a path that already starts with a slash would produce a double slash.
        return _provider.ServerHost + "/" + path;
    }

    void Awake()
    {
        // Only the first instance registers itself; a later one fails the assert and returns
        // before adding a second ServerProvider, but it stays on its GameObject and its methods
        // still use the shared static provider.
        if (_inst != null)
        {
            DebugUtils.Assert(false, "DataAccessor 被多重启动");
            return;
        }

        _inst = this;

        // Uses the string overload of AddComponent, which returns a Component, hence the as-cast;
        // the provider sits on the same GameObject as this component and is destroyed with it.
        _provider = gameObject.AddComponent("ServerProvider") as ServerProvider;

        // Starts outside merge mode, so each CARD_LIST APPEND builds a fresh reward list unless
        // receivePresent switches the mode on.
        _presentCardMergeMode = false;

    }

    /// <summary>
    /// 服务器控制类的提供者
    /// </summary>
    public ServerProvider provider
    {
        get
        {
            return _provider;
        }
    }


    #region 外界向け窗口DataAccessor

    /// <summary>
    /// Checks only through DebugUtils.Assert and never returns early, so the caller goes on to use
    /// _provider whatever the assert finds.
    /// </summary>
    void CheckInstance()
    {
        DebugUtils.Assert(_inst != null, "inst = NULL");
        DebugUtils.Assert(_provider != null, "prov = NULL");
    }


    /// <summary>
    /// Casts the numeric "res" field straight to DP_RESULT, so the server's codes must line up with
    /// the enum's values; a reply without "res" yields ERR_UNKNOWN and is logged. result must not
    /// be null, because ContainsKey is called on it directly.
    /// </summary>
    DP_RESULT getAPIResult(Dictionary<string, object> result )
	{
		DP_RESULT Ret = DP_RESULT.ERR_UNKNOWN;

		if ( result.ContainsKey( "res" ) == true )
		{
			// The value goes through ToString and int.Parse, so both a JSON number and a numeric
			// string work: "res": 3 gives (DP_RESULT)3, while a non-numeric value throws
			// FormatException.
			Ret = (DP_RESULT)( int.Parse( result["res"].ToString() ) );
		}
		else
		{
			DebugUtils.Log("未找到DataAccessor.getAPIResult [res]参数");
		}

		return Ret;
	}
	

    // ファイルダウンロード通信ハンドル破棄をServerProviderに実行させる
    public void releaseDownload2(int handle)
    {
        // Frees the handle inside ServerProvider; startDownload2's completion callback looks the
        // handle up again, so release it only after that callback has run.
        CheckInstance();
        _provider.releaseDownload2(handle);
    }

    public DownloadInfo getDownloadInfo(int handle)
    {
        // Returns the provider's record for a handle obtained from requestDownload2;
        // startDownload2 reads its info.dir and info.path for its log line.
        CheckInstance();
        return _provider.getDownloadInfo(handle);
    }

    public int requestDownload2(DeliverFileInfo fileinfo)
    {
        // Passes fileinfo to the provider's requestDownloadBundle and returns its int handle,
        // which startDownload2, getDownloadInfo and releaseDownload2 then take.
        CheckInstance();
        return _provider.requestDownloadBundle(fileinfo);
    }


    public void downloadFile(Action<WebClient> wc, DeliverFileInfo info)
    {
        // Runs the provider's downloadFile coroutine on this component; wc is passed through
        // untouched, and no result is dispatched into DataManager.
        CheckInstance();
		StartCoroutine(_provider.downloadFile(wc, info));
	}

    /// <summary>
    /// The handle must come from requestDownload2 and stay unreleased until resultCallBack fires,
    /// because the wrapper looks it up again to log the file's dir and path before forwarding the
    /// result.
    /// </summary>
    public void startDownload2(Action<DP_RESULT> resultCallBack, int handle)
    {
		CheckInstance();
        StartCoroutine(_provider.downloadFile2(result =>
            {
                var pInfo = _provider.getDownloadInfo( handle );
                var fileInfo = pInfo.info;

                DebugUtils.Log("****** File Download " + fileInfo.dir + "/" + fileInfo.path + " Result : " + result);
                resultCallBack(result);
            }, handle));
    }

    /// <summary>
    /// ServerProvider.checkLogin turns the raw login reply into a DP_RESULT; processError goes to
    /// the provider's login coroutine unchanged, and nothing is dispatched into DataManager here.
    /// </summary>
    public void startLogin(Action<DP_RESULT> resultCallBack, bool processError )
    {
		CheckInstance();
        StartCoroutine(_provider.login(delegate(object data)
            {
                DP_RESULT result = _provider.checkLogin(data);

                DebugUtils.Log("****** Login Result : " + result);
                resultCallBack(result);
            }, processError));
    }

    #endregion


    /// <summary>
    /// Applies one server node to client state. The node must hold "type", "proc" and "data"; a
    /// missing key returns TYPE_ERROR, PROC_ERROR or DATA_ERROR, checked in that order. Otherwise
    /// the type picks which DataManager slice is touched and the proc picks among replace,
    /// override, append and remove, each type handling only some of them. The parsed type is
    /// returned even when the proc was not handled, so a caller testing for a type learns only that
    /// such a node arrived.
    /// </summary>
    private RES_TYPE processServerData(Dictionary<string, object> node)
    {
        // バリデートチェック
        if (node.ContainsKey("type") == false)
        {
            DebugUtils.LogWarning("未指定Type");
            return RES_TYPE.TYPE_ERROR;
        }
        if (node.ContainsKey("proc") == false)
        {
            DebugUtils.LogWarning("未指定Proc");
            return RES_TYPE.PROC_ERROR;
        }
        if (node.ContainsKey("data") == false)
        {
            DebugUtils.LogWarning("无数据");
            return RES_TYPE.DATA_ERROR;
        }

        // Both codes go through ToString and int.Parse and are cast without a range check, so an
        // unknown type number lands in the outer default branch and an unknown proc in the inner
        // default.
        RES_TYPE codeType = ((RES_TYPE)int.Parse(node["type"].ToString()));
        RES_PROC codeProc = ((RES_PROC)int.Parse(node["proc"].ToString()));
        // Set only by handled type and proc pairs; it chooses the final OK or unsupported log line
        // and, for FRIEND_LIST, whether validtime is stored.
        bool processSuccess = false;

        switch (codeType)
        {
            case RES_TYPE.USER_DATA:        // type = 1
                PlayerInfo user = new PlayerInfo();
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:          // proc = 0
                        processSuccess = true;              
                        Json.ToObject(user, node["data"]);
                        // REPLACE installs a brand-new PlayerInfo, so whatever earlier nodes in
                        // the same body wrote onto the old player object, such as cards, deck or
                        // owned cards, is no longer reachable through DataManager.user.player.
                        DataManager.user.player = user;

                        // 旧マスターデータのままなバグ対応
                        if (DataManager.user.player.heroName == null)
                        {
                            DataManager.user.player.heroName = DataManager.user.player.name;
                        }

                        // チュートリアル経由カード増加対応
                        {
                            // data must be a dictionary here, since ContainsKey is called on the
                            // cast result; whenever a REPLACE reply lacks "tutorial", the player's
                            // tutorial step ends up as -1.
                            Dictionary<string, object> userData = node["data"] as Dictionary<string, object>;
                            if (userData.ContainsKey("tutorial") == false)
                            {
                                DataManager.user.player.tutorial = -1;
                            }
                        }
                        break;
                    case RES_PROC.OVERRIDE:         // proc = 1
                        processSuccess = true;
                        // OVERRIDE writes into the existing player instead of a new one, so fields
                        // that Json.ToObject leaves untouched keep their earlier values, and no
                        // tutorial fallback is applied.
                        Json.ToObject(DataManager.user.player, node["data"]);

                        // 旧マスターデータのままなバグ対応
                        if (DataManager.user.player.heroName == null)
                        {
                            DataManager.user.player.heroName = DataManager.user.player.name;
                        }
                        break;
                    // APPEND and REMOVE do nothing for user data; processSuccess stays false and
                    // only the unsupported warning is logged.
                    case RES_PROC.APPEND:           // proc = 2
                        break;
                    case RES_PROC.REMOVE:           // proc = 3
                        break;
                    default:
                        break;
                }
                break;
            case RES_TYPE.CARD_LIST:        // type = 2
                // Cleared for every CARD_LIST node whatever its proc, so _addCardArray never
                // carries cards over from an earlier node or an earlier dispatch.
                _addCardArray = null;
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:          // proc = 0
                        processSuccess = true;
                        // REPLACE swaps in the whole card array and then calls update() on every
                        // new card, the same follow-up that each path creating CardInfo objects in
                        // this method performs.
                        DataManager.user.player.card = Json.ToObjectArray<CardInfo[]>(node["data"]);

                        // 後片付け
                        foreach (CardInfo tmp in DataManager.user.player.card)
                        {
                            tmp.update();
                        }
                        break;
                    case RES_PROC.OVERRIDE:         // proc = 1
                        processSuccess = true;
                        // OVERRIDE treats data as a list of partial cards keyed by "idx": each is
                        // written into the owned card with that index and then updated. Entries
                        // without "idx" are skipped, and data that is not a list changes nothing
                        // while still counting as handled.
                        List<object> objCardList = node["data"] as List<object>;
                        if (objCardList != null)
                        {
                            foreach (object item in objCardList)
                            {
                                Dictionary<string, object> userCardData = item as Dictionary<string, object>;
                                if (userCardData.ContainsKey("idx"))
                                {
                                    // The index has to belong to an owned card, because the
                                    // looked-up result is passed on without a null check.
                                    CardInfo cInfo = DataManager.user.player.GetCardInfoByIndex(long.Parse(userCardData["idx"].ToString()));
                                    Json.ToObject(cInfo, userCardData);
                                    cInfo.update();
                                }
                            }
                        }
                        break;
                    case RES_PROC.APPEND:           // proc = 2
                        processSuccess = true;
                        // APPEND parses the new cards, updates them, merges them into the owned
                        // array by idx and then adds them to SeqReward's card list.
                        _addCardArray = Json.ToObjectArray<CardInfo[]>(node["data"]);

                        // 後片付け
                        foreach (CardInfo tmp in _addCardArray)
                        {
                            tmp.update();
                        }

                        if (_addCardArray != null)
                        {
                            if (DataManager.user.player.card == null)
                            {
                                DataManager.user.player.card = _addCardArray;
                            }
                            else
                            {
                                // Merges by idx: a card whose idx is already owned replaces that
                                // slot, otherwise the array grows by one. With owned idx 5 and 7
                                // and appended 7 and 9, slot 1 becomes the new 7 and 9 is added,
                                // giving 5, 7, 9. currentLength grows with each addition, so a
                                // repeated idx later in the same batch overwrites the copy added
                                // earlier instead of adding a second one.
                                int currentLength = DataManager.user.player.card.Length;
                                foreach (CardInfo card in _addCardArray)
                                {
                                    bool isOverWrite = false;
                                    for (int i = 0; i < currentLength; i++)
                                    {
                                        if (DataManager.user.player.card[i].idx == card.idx)
                                        {
                                            DataManager.user.player.card[i] = card;
                                            isOverWrite = true;
                                            break;
                                        }
                                    }
                                    if (isOverWrite)
                                    {
                                        continue;
                                    }

                                    // Array.Resize replaces the player's array through ref with a
                                    // copy one slot longer, and the new card fills that last slot.
                                    Array.Resize<CardInfo>(ref DataManager.user.player.card, currentLength + 1);
                                    DataManager.user.player.card[currentLength] = card;
                                    currentLength++;
                                }
                            }

                            // Outside merge mode each APPEND starts a new reward list;
                            // receivePresent turns merge mode on so that cards from several APPEND
                            // nodes in one reply collect in the list it created.
                            if (_presentCardMergeMode == false)
                            {
                                SeqReward.CreateNewCardList();
                            }
                            // Every appended card goes to the reward list, including ones that
                            // replaced an owned card with the same idx.
                            foreach (CardInfo card in _addCardArray)
                            {
                                SeqReward.AddCardList(card);
                            }
                        }
                        break;

                    case RES_PROC.REMOVE:           // proc = 3
                        processSuccess = true;
                        // REMOVE collects the "idx" of each listed entry and removes them all in
                        // one RemoveCards call; with data that is not a list, an empty array is
                        // passed.
                        List<long> deleteTargetIndices = new List<long>();
                        List<object> objMaterialIdxList = node["data"] as List<object>;
                        if (objMaterialIdxList != null)
                        {
                            foreach (object item in objMaterialIdxList)
                            {
                                Dictionary<string, object> userCardData = item as Dictionary<string, object>;
                                if (userCardData.ContainsKey("idx"))
                                {
                                    deleteTargetIndices.Add(long.Parse(userCardData["idx"].ToString()));
                                }
                            }
                        }
                        DataManager.user.player.RemoveCards(deleteTargetIndices.ToArray());
                        break;                                  
                    default:
                        break;
                }
                break;
            case RES_TYPE.ITEM_LIST:       // type = 3
                switch (codeProc)
                {
                    // All three procs set counts per item id, so an item absent from the list
                    // keeps its old count even on REPLACE.
                    case RES_PROC.REPLACE:          // proc = 0
                    case RES_PROC.OVERRIDE:         // proc = 1
                    case RES_PROC.APPEND:         // proc = 2
                        processSuccess = true;

                        List<object> itemListArray = node["data"] as List<object>;
                        if (itemListArray != null)
                        {
                            foreach (object item in itemListArray)
                            {
                                Dictionary<string, object> itemInfo = item as Dictionary<string, object>;
                                if (itemInfo.ContainsKey("item_id") && itemInfo.ContainsKey("cnt"))
                                {
                                    int itemID = int.Parse(itemInfo["item_id"].ToString());
                                    // Only ids 1 through 14 are written: item_id 3 with cnt 12
                                    // sets item[3] to 12, while ids 0, 15 and above are skipped
                                    // silently, as are entries lacking item_id or cnt.
                                    if (0 < itemID && itemID < 15)
                                    {
                                        DataManager.user.player.item[itemID] = int.Parse(itemInfo["cnt"].ToString());
                                    }
                                }
                            }
                        }
                        break;
                    case RES_PROC.REMOVE:           // proc = 3
                        break;
                    default:
                        break;
                }
                break;
            case RES_TYPE.FRIEND_LIST:     // type = 4
                // Friend data must be an object holding "list" and optionally "validtime"; any
                // other shape returns DATA_ERROR at once, so FRIEND_LIST is then absent from the
                // types dispatchServerData reports.
                Dictionary<string, object> friendObj = node["data"] as Dictionary<string, object>;
                if (friendObj == null)
                {
                    DebugUtils.LogWarning("数据格式不正确");
                    return RES_TYPE.DATA_ERROR;
                }

                switch (codeProc)
                {
                    case RES_PROC.REPLACE:
                        processSuccess = true;
                        // REPLACE installs the parsed list, updates each friend's card and resets
                        // friendCnt to the list length.
                        DataManager.user.friendList = Json.ToObjectArray<FriendInfo[]>(friendObj["list"]);

                        // 後片付け
                        foreach (FriendInfo tmp in DataManager.user.friendList)
                        {
                            tmp.card.update();
                        }
                        DataManager.user.player.friendCnt = DataManager.user.friendList.Length;
                        break;

                    case RES_PROC.OVERRIDE:
                        {
                            processSuccess = true;
                            // OVERRIDE keeps every cached friend whose uid is not in the reply and
                            // then appends only the first reply entry, because of the break below.
                            // With cached uids 1, 2, 3 and a reply for 2, the result is 1, 3 and
                            // the new 2, so an updated friend moves to the end.
                            FriendInfo[] rslt = Json.ToObjectArray<FriendInfo[]>(friendObj["list"]);

                            List<FriendInfo> newList = new List<FriendInfo>();
                            foreach (FriendInfo oldInfo in DataManager.user.friendList)
                            {
                                bool bFound = false;

                                foreach (FriendInfo newInfo in rslt)
                                {
                                    if (oldInfo.uid == newInfo.uid)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }

                                if (bFound == false)
                                {
                                    newList.Add(oldInfo);
                                }
                            }
                            // 実装的に１件サーバで作ってるから大丈夫、という事でまたまたループで無理やり突っ込む
                            foreach (FriendInfo tmp in rslt)
                            {
                                tmp.card.update();
                                newList.Add(tmp);
                                break;
                            }
                            DataManager.user.friendList = newList.ToArray();
                            DataManager.user.player.friendCnt = DataManager.user.friendList.Length;
                        }
                        break;

                    case RES_PROC.REMOVE:
                        {
                            processSuccess = true;
                            // REMOVE keeps the cached friends whose uid is absent from the reply,
                            // so the reply only has to name the uids to delete; friendCnt follows
                            // the new length.
                            FriendInfo[] rslt = Json.ToObjectArray<FriendInfo[]>(friendObj["list"]);

                            List<FriendInfo> newList = new List<FriendInfo>();
                            foreach (FriendInfo oldInfo in DataManager.user.friendList)
                            {
                                bool bFound = false;

                                foreach (FriendInfo newInfo in rslt)
                                {
                                    if (oldInfo.uid == newInfo.uid)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }

                                if (bFound == false)
                                {
                                    newList.Add(oldInfo);
                                }
                            }

                            DataManager.user.friendList = newList.ToArray();
                            DataManager.user.player.friendCnt = DataManager.user.friendList.Length;
                        }
                        break;

                    case RES_PROC.APPEND:
                        {
                            processSuccess = true;
                            // APPEND updates every reply friend's card and then merges by uid in
                            // the same way CARD_LIST APPEND merges by idx: a known uid overwrites
                            // its slot in place, a new one is added at the end.
                            FriendInfo[] rslt = Json.ToObjectArray<FriendInfo[]>(friendObj["list"]);

                            // 後片付け
                            foreach (FriendInfo tmp in rslt)
                            {
                                tmp.card.update();
                            }

                            if (rslt != null)
                            {
                                if (DataManager.user.friendList == null)
                                {
                                    DataManager.user.friendList = rslt;
                                }
                                else
                                {
                                    int currentLength = DataManager.user.friendList.Length;
                                    foreach (FriendInfo friend in rslt)
                                    {
                                        bool isOverWrite = false;
                                        for (int i = 0; i < currentLength; i++)
                                        {
                                            if (DataManager.user.friendList[i].uid == friend.uid)
                                            {
                                                DataManager.user.friendList[i] = friend;
                                                isOverWrite = true;
                                                break;
                                            }
                                        }
                                        if (isOverWrite)
                                        {
                                            continue;
                                        }

                                        Array.Resize<FriendInfo>(ref DataManager.user.friendList, currentLength + 1);
                                        DataManager.user.friendList[currentLength] = friend;
                                        currentLength++;
                                    }
                                }
                            }
                            // friendCnt is refreshed after every handled proc; getFriendList
                            // compares it with the cached list's length to decide whether to
                            // request again.
                            DataManager.user.player.friendCnt = DataManager.user.friendList.Length;
                        }
                        break;

                    default:
                        break;
                }


                // フレンドリストのExpire時間が来ているかだけ保存してく
                if (processSuccess && friendObj.ContainsKey("validtime"))
                {
                    // Stored only when a proc was handled; getFriendList treats the cache as stale
                    // once server time passes this value.
                    DataManager.user.FriendListExpire = int.Parse(friendObj["validtime"].ToString());
                }

                break;      // type RES_TYPE.FRIEND_LIST
            case RES_TYPE.PLACE_LIST: // type = 5
            case RES_TYPE.EVENT_PLACE_LIST:
                // PLACE_LIST and EVENT_PLACE_LIST share one handler; REPLACE, OVERRIDE and APPEND
                // all pass the list to updatePlaceFlag, and REMOVE is unsupported.
                List<object> placeData = node["data"] as List<object>;
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE:
                    case RES_PROC.APPEND:
                        processSuccess = true;
                        if (placeData != null)
                        {
                            DataManager.map.updatePlaceFlag(placeData);
                        }
                        break;
                    case RES_PROC.REMOVE:
                        break;
                    default:
                        break;
                }
                break;

            case RES_TYPE.MAIN_QUEST_LIST:	// type = 6
            case RES_TYPE.CHARA_QUEST_LIST: // type = 7
            case RES_TYPE.OTHER_QUEST_LIST:	// type = 8
                List<object> questData = node["data"] as List<object>;

                // Set before the proc is checked, so even an unsupported quest proc marks quests
                // as updated.
                DataManager.quest.isQuestUpdated = true;

                switch (codeProc)
                {
                    case RES_PROC.REPLACE:
                        processSuccess = true;
                        if (questData != null)
                        {
                            // REPLACE clears the current entries for this quest type before
                            // updating, while OVERRIDE and APPEND update without clearing;
                            // codeType tells the quest manager which of the three quest lists is
                            // meant.
                            DataManager.quest.clearCurrent(codeType);
                            DataManager.quest.updateCurrent(codeType, questData);
                        }
                        break;
                    case RES_PROC.OVERRIDE:
                    case RES_PROC.APPEND:
                        processSuccess = true;
                        if (questData != null)
                        {
                            DataManager.quest.updateCurrent(codeType, questData);
                        }
                        break;

                    case RES_PROC.REMOVE:
                        processSuccess = true;
                        if (questData != null)
                        {
                            DataManager.quest.removeCurrent(codeType, questData);
                        }
                        break;
                    default:
                        break;
                }
                break; // type = 6-8

            case RES_TYPE.HELP_LIST:	    // type = 9
                // Helper data has the same object-with-list shape as friend data and returns
                // DATA_ERROR otherwise.
                Dictionary<string, object> listObj = node["data"] as Dictionary<string, object>;
                if (listObj == null)
                {
                    DebugUtils.LogWarning("数据格式不正确");
                    return RES_TYPE.DATA_ERROR;
                }

                switch (codeProc)
                {
                    case RES_PROC.REPLACE:
                        processSuccess = true;
                        FriendInfo[] friendList = Json.ToObjectArray<FriendInfo[]>(listObj["list"]);
                        foreach (FriendInfo tmp in friendList)
                        {
                            tmp.card.update();
                        }
                        // REPLACE makes the parsed list the battle's helper master; getHelperList
                        // later derives the usable helper set from it through updateHelperList.
                        DataManager.battle.helperMaster = friendList;
                        if (listObj.ContainsKey("validtime"))
                        {
                            DataManager.battle.helperValidTime = int.Parse(listObj["validtime"].ToString());
                        }
                        else
                        {
                            // Without "validtime" the current server time is stored; getHelperList
                            // keeps using the cache while server time is less than or equal to
                            // this value, so such a list stays cached only until the clock moves
                            // past that second.
                            DataManager.battle.helperValidTime = DataManager.getServerTime();
                        }
                        break;

                    case RES_PROC.OVERRIDE:
                        {
                            processSuccess = true;
                            // OVERRIDE follows the FRIEND_LIST rule: cached helpers missing from
                            // the reply are kept, the first reply entry is appended, and
                            // helperValidTime is refreshed the same way as for REPLACE.
                            FriendInfo[] rslt = Json.ToObjectArray<FriendInfo[]>(listObj["list"]);

                            List<FriendInfo> newList = new List<FriendInfo>();
                            foreach (FriendInfo oldInfo in DataManager.battle.helperMaster)
                            {
                                bool bFound = false;

                                foreach (FriendInfo newInfo in rslt)
                                {
                                    if (oldInfo.uid == newInfo.uid)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }

                                if (bFound == false)
                                {
                                    newList.Add(oldInfo);
                                }
                            }
                            // 実装的に１件サーバで作ってるから大丈夫、という事でまたまたループで無理やり突っ込む
                            foreach (FriendInfo tmp in rslt)
                            {
                                tmp.card.update();
                                newList.Add(tmp);
                                break;
                            }
                            DataManager.battle.helperMaster = newList.ToArray();
                            if (listObj.ContainsKey("validtime"))
                            {
                                DataManager.battle.helperValidTime = int.Parse(listObj["validtime"].ToString());
                            }
                            else
                            {
                                DataManager.battle.helperValidTime = DataManager.getServerTime();
                            }
                        }
                        break;

                    // APPEND and REMOVE are unsupported for helpers and leave processSuccess
                    // false.
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;
            case RES_TYPE.FRIEND_OFFERED_LIST:
                // Offered friend requests use the same object-with-list shape; REPLACE and
                // OVERRIDE both replace the whole offeredList.
                Dictionary<string, object> offeredObj = node["data"] as Dictionary<string, object>;
                if (offeredObj == null)
                {
                    DebugUtils.LogWarning("数据格式不正确");
                    return RES_TYPE.DATA_ERROR;
                }

                switch (codeProc)
                {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE:
                        processSuccess = true;
                        DataManager.user.offeredList = Json.ToObjectArray<FriendInfo[]>(offeredObj["list"]);

                        // 後片付け
                        foreach (FriendInfo tmp in DataManager.user.offeredList)
                        {
                            tmp.card.update();
                        }

                        if (offeredObj.ContainsKey("validtime"))
                        {
                            // OfferedListExpire changes only when the reply carries validtime;
                            // otherwise the earlier expiry stays, and getFriendOfferedList
                            // compares that value with server time.
                            DataManager.user.OfferedListExpire = int.Parse(offeredObj["validtime"].ToString());
                        }


                        break;

                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;

            case RES_TYPE.USER_PARAM:	    // type = 10
                Dictionary<string, object> paramObj = node["data"] as Dictionary<string, object>;
                if (paramObj == null)
                {
                    DebugUtils.LogWarning("数据格式不正确");
                    return RES_TYPE.DATA_ERROR;
                }

                switch (codeProc)
                {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE:
                        processSuccess = true;
                        // Only the "friend_offered" entry is read; whenever it is present, a new
                        // FriendOfferedCount replaces the old one. Its validtime and cnt decide
                        // whether questEntry adds oc=1 and whether getFriendOfferedList fetches
                        // again.
                        if (paramObj.ContainsKey("friend_offered"))
                        {
                            DataManager.user.offeredCount = new FriendOfferedCount();
                            Json.ToObject(DataManager.user.offeredCount, paramObj["friend_offered"]);
                        }
                        break;

                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;

			case RES_TYPE.RAID_BOSS_LIST:  // type = 11
                List<object> bossList = node["data"] as List<object>;
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE:
                        processSuccess = true;
                        if (bossList != null)
                        {
                            // REPLACE and OVERRIDE replace the whole raid list and then fill each
                            // boss's name from the character master by boss_eneid, so
                            // DataManager.chara must already be loaded and hold every boss.
                            DataManager.raid.raidEventList = Json.ToObjectArray<RaidInfo[]>(bossList);

                            // bossのID -> 名前
                            foreach (RaidInfo raidinfo in DataManager.raid.raidEventList)
                            {
                                int bossID = raidinfo.boss_param.boss_eneid;
                                charaParameter charaInfo = DataManager.chara.get(bossID);
                                DebugUtils.Assert(charaInfo != null, "CharaInfo中无 Raid Boss的信息");
                                raidinfo.boss_param.name = charaInfo.name;
                            }
                        }
                        break;

                    case RES_PROC.REMOVE:
                        processSuccess = true;
                        if (bossList != null)
                        {
                            // REMOVE copies the current list and removes every entry whose boss_id
                            // appears in the reply; APPEND is unsupported for raid bosses.
                            RaidInfo[] currentArray = DataManager.raid.raidEventList;
                            RaidInfo[] removeArray = Json.ToObjectArray<RaidInfo[]>(bossList);
                            List<RaidInfo> rslt = new List<RaidInfo>(currentArray);
                            foreach (RaidInfo current in currentArray)
                            {
                                foreach (RaidInfo remove in removeArray)
                                {
                                    if (current.boss_id == remove.boss_id)
                                    {
                                        rslt.Remove(current);
                                    }
                                }
                            }
                            DataManager.raid.raidEventList = rslt.ToArray();
                        }
                        break;

                    default:
                        break;
                }
                break;
            case RES_TYPE.GET_CARD_ID:  // type = 12
                // Owned card ids arrive as a plain list of numbers; if data is not a list nothing
                // runs and processSuccess stays false.
                List<object> ownedCardData = node["data"] as List<object>;
                if (ownedCardData != null)
                {
                    switch (codeProc)
                    {
                        case RES_PROC.REPLACE:
                        case RES_PROC.OVERRIDE:
                            processSuccess = true;
                            // REPLACE and OVERRIDE both overwrite the whole id array.
                            DataManager.user.player.ownedCard = Json.ToObjectArray<int[]>(ownedCardData);
                            break;
                        case RES_PROC.APPEND:
                            processSuccess = true;
                            int[] rslt = Json.ToObjectArray<int[]>(ownedCardData);
                            if (rslt != null)
                            {
                                if (DataManager.user.player.ownedCard == null)
                                {
                                    DataManager.user.player.ownedCard = rslt;
                                }
                                else
                                {
                                    int currentLength = DataManager.user.player.ownedCard.Length;
                                    foreach (int ownedCard in rslt)
                                    {
                                        // Each id is added only if it is not yet present; the
                                        // check reads the growing array, so duplicates inside one
                                        // reply are skipped too. Owned 1, 2 plus a reply of 2, 3,
                                        // 3 gives 1, 2, 3.
                                        if (System.Linq.Enumerable.Contains(DataManager.user.player.ownedCard, ownedCard) == false)
                                        {
                                            Array.Resize<int>(ref DataManager.user.player.ownedCard, currentLength + 1);
                                            DataManager.user.player.ownedCard[currentLength] = ownedCard;
                                            currentLength++;
                                        }
                                    }
                                }
                            }
                            break;
                        case RES_PROC.REMOVE:
                        default:
                            break;
                    }
                }
                break;
            case RES_TYPE.TMP_DATA:
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:      // proc 0
                    case RES_PROC.OVERRIDE:     // proc 1
                        processSuccess = true;
                        // TMP_DATA carries small counters in an object; processSuccess is set even
                        // when data is not an object, in which case nothing changes.
                        Dictionary<string, object> tmpData = node["data"] as Dictionary<string, object>;
                        if (tmpData != null)
                        {
                            if (tmpData.ContainsKey( "present_cnt" ))
                            {
                                // プレゼントはまた別途要求を出す
                                DataManager.user.player.presentCnt = int.Parse( tmpData[ "present_cnt" ].ToString() );
                            }
                            // raid_flag is parsed with bool.Parse on its text, so it must read
                            // true or false; a missing flag counts as false, and changeOpenFlag is
                            // called with the outcome in either case.
                            bool raidFlag = tmpData.ContainsKey("raid_flag") && bool.Parse(tmpData["raid_flag"].ToString());
                            DataManager.raid.changeOpenFlag(raidFlag);

                            // An explicit raid_cnt sets the boss count; without it, a true
                            // raid_flag adds one to the current count and a false one leaves it
                            // alone.
                            if (tmpData.ContainsKey("raid_cnt"))
                            {
                                DataManager.raid.numBoss = int.Parse(tmpData["raid_cnt"].ToString());
                            }
                            else if (raidFlag)
                            {
                                DataManager.raid.numBoss++;
                            }
                        }
                        break;
                    case RES_PROC.APPEND:       // proc 2
                    case RES_PROC.REMOVE:       // proc 3
                    default:
                        break;
                }
                break;
            case RES_TYPE.PRESENT_LIST:
                // Presents arrive as a list; REPLACE and REMOVE keep presentCnt equal to the
                // resulting list length, and APPEND is accepted but ignored, leaving
                // processSuccess false.
                List<object> presentData = node["data"] as List<object>;
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:
                        processSuccess = true;
                        if (presentData != null)
                        {
                            DataManager.user.player.presentList = Json.ToObjectArray<PresentInfo[]>(presentData);
                            DataManager.user.player.presentCnt 
                                = (DataManager.user.player.presentList != null)
                                ? DataManager.user.player.presentList.Length : 0;
                        }
                        break;

                    case RES_PROC.APPEND:
                        break;

                    case RES_PROC.REMOVE:
                        processSuccess = true;
                        if (presentData != null)
                        {
                            PresentInfo[] currentArray = DataManager.user.player.presentList;
                            PresentInfo[] removeArray = Json.ToObjectArray<PresentInfo[]>(presentData);
                            // REMOVE matches on idx; the loops walk the original array while
                            // removing from a separate copy, so the removals cannot disturb the
                            // iteration.
                            List<PresentInfo> rslt = new List<PresentInfo>(currentArray);
                            foreach (PresentInfo current in currentArray)
                            {
                                foreach (PresentInfo remove in removeArray)
                                {
                                    if (current.idx == remove.idx)
                                    {
                                        rslt.Remove(current);
                                    }
                                }
                            }
                            DataManager.user.player.presentList = rslt.ToArray();
                            DataManager.user.player.presentCnt
                                = (DataManager.user.player.presentList != null)
                                ? DataManager.user.player.presentList.Length : 0;
                        }
                        break;
                    default:
                        break;
                }
                break;
			case RES_TYPE.GAME_DATA: // type = 15
                // Game data is an object of optional sections: each section present is read into a
                // new object, and sections absent from the reply keep their previous objects.
                // gameData must be an object, since ContainsKey is called on it without a null
                // check.
                Dictionary<string, object> gameData = node["data"] as Dictionary<string, object>;
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:  // proc 0
                    case RES_PROC.OVERRIDE: // proc 1
                        processSuccess = true;
                        if (gameData.ContainsKey("global"))
                        {
                            DataManager.gameinfo.settings = new GlobalInfo();
                            Json.ToObject(DataManager.gameinfo.settings, gameData["global"]);
                        }
                        if (gameData.ContainsKey("raid"))
                        {
                            DataManager.gameinfo.raid = new RaidEvent();
                            Json.ToObject(DataManager.gameinfo.raid, gameData["raid"]);
                        }
                        if (gameData.ContainsKey("cover"))
                        {
                            DataManager.gameinfo.cover = new CoverEvent();
                            Json.ToObject(DataManager.gameinfo.cover, gameData["cover"]);
                        }
                        if (gameData.ContainsKey("version"))
                        {
                            DataManager.gameinfo.version = new VersionInfo();
                            Json.ToObject(DataManager.gameinfo.version, gameData["version"]);
                        }

                        break;
                    default:                // Append, Remove
                        break;
                }
                break;
            // The stone count is a bare number in data; this ContainsKey check repeats the
            // validation at the top of the method, so it always passes here.
            case RES_TYPE.STONE_CNT: // type = 16
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:  // proc 0
                    case RES_PROC.OVERRIDE: // proc 1
                        processSuccess = true;
                        if (node.ContainsKey("data"))
                        {
                            DataManager.user.player.soulStone = int.Parse(node["data"].ToString());
                        }

                        break;
                    default:                // Append, Remove
                        break;
                }
                break;
            case RES_TYPE.EVENT_USER_DATA: // type = 17
                Dictionary<string, object> eventuserData = node["data"] as Dictionary<string, object>;
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:  // proc 0     
                    case RES_PROC.OVERRIDE: // proc 1
                        processSuccess = true;
                        if (eventuserData != null)
                        {
                            // Event user data is written into the existing DataManager.cover
                            // object for both REPLACE and OVERRIDE.
                            Json.ToObject(DataManager.cover, eventuserData);
                            if (eventuserData.ContainsKey("point") == false)
                            {
                                // Only REPLACE resets a missing point to -1; OVERRIDE without
                                // point keeps the old value.
                                if (codeProc == RES_PROC.REPLACE)
                                {
                                    DataManager.cover.point = -1;
                                }
                            }
                        }

                        break;
                    default:                // Append, Remove
                        break;
                }
                break;
            case RES_TYPE.RAID_USER_DATA:
                Dictionary<string, object> raiduserData = node["data"] as Dictionary<string, object>;
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:  // proc 0 
                    case RES_PROC.OVERRIDE: // proc 1
                        processSuccess = true;
                        if (raiduserData != null)
                        {
                            // Each REPLACE or OVERRIDE installs a new RaidDefeatInfo, so fields
                            // from the previous object are not carried over.
                            DataManager.raid.defeatInfo = new RaidDefeatInfo();
                            Json.ToObject(DataManager.raid.defeatInfo, raiduserData);
                        }
                        break;
                    default:                // Append, Remove
                        break;
                }
                break;
            case RES_TYPE.USER_DECK:        // type = 20
                switch (codeProc)
                {
                    case RES_PROC.REPLACE:          // proc = 0
                    case RES_PROC.OVERRIDE:         // proc = 1
                        processSuccess = true;
                        // REPLACE and OVERRIDE both rebuild the deck from data into a new
                        // PartyDeck and differ only in the flag passed to update(), which is true
                        // for REPLACE.
                        Dictionary<string, object> deck = node["data"] as Dictionary<string, object>;

                        DataManager.user.player.deck = new PartyDeck();
                        Json.ToObject(DataManager.user.player.deck, deck);
                        DataManager.user.player.deck.update(codeProc == RES_PROC.REPLACE);
                        break;
                    case RES_PROC.REMOVE:
                        processSuccess = true;
                        Dictionary<string, object> removeData = node["data"] as Dictionary<string, object>;
                        // REMOVE checks the keys mainForm0 through mainForm4 and removes each slot
                        // whose key is present, so a data object holding mainForm2 calls
                        // deck.remove(2); only the key's presence matters, not its value.
                        for (int i = 0; i < 5; i++ )
                        {
                            if (removeData.ContainsKey("mainForm" + i) == true)
                            {
                                DataManager.user.player.deck.remove(i);
                            }
                        }

                        break;
                    default:
                        break;
                }
                break;
            // Unknown types are logged, processSuccess stays false, and the parsed code is still
            // returned.
            default:
                DebugUtils.Log("Type:" + codeType + " 未被定义");
                break;
        }

        if (processSuccess == true)
        {
            DebugUtils.Log("Process " + codeType.ToString() + ":" + codeProc.ToString() + " OK");
        }
        else
        {
            DebugUtils.LogWarning("数据操纵" + codeType.ToString() + ":" + codeProc.ToString() + "不支持");
        }
        // Returns the parsed type whether or not anything was applied, so dispatch results list
        // every node's type, not just the applied ones.
        return codeType;
    }
    

    /// <summary>
    /// Expects the reply's top level to hold "body" and returns null without it, so callers that
    /// inspect the returned types must allow null. The types come back in processing order, one per
    /// dictionary node.
    /// </summary>
    public List< RES_TYPE > dispatchServerData( Dictionary<string, object> data)
    {
        // 預めサーバがエラーになっていない事が分かっているはず
        // エラー文が返ってきているようだったらここでエラー処理をする事
        if (data.ContainsKey("body") == false)
        {
            return null;
        }
        // processBattleEntry reuses this entry point by wrapping the battle's chara text as
        // {"body": …}.
        return dispatchServerDataReEnt(data["body"], null);
    }


    /*
     * 下請け
     * 適用しようとしているサーバデータから対象となるデータのみを適用処理にまわす
     * 通知されているタイプを集計して返す（動的要求のための振り分けに使われる）
     */
    private List<RES_TYPE> dispatchServerDataReEnt(object data, List<RES_TYPE> res)
    {
        // Walks the body depth-first: a list recurses into each element with the same result list,
        // a dictionary is one node, and anything else is logged as empty. For a body [A, [B, C]]
        // the nodes are applied A, B, C and their types returned in that order. Order matters
        // because nodes share state; for example, a USER_DATA REPLACE after CARD_LIST nodes
        // installs a new player object.
        List<RES_TYPE> ret
            = (res == null) ? new List<RES_TYPE>() : res;

        // 複数データ：次の配置へ
        if (data is List<object>)
        {
            List<object> wData = data as List<object>;
            foreach (object line in wData)
            {
                // The shared ret is filled in place, so the nested call's return value is not
                // needed.
                dispatchServerDataReEnt(line, ret);
            }
        }
        // 単体データ
        else if (data is Dictionary<string, object>)
        {
            Dictionary<string, object> wData = data as Dictionary<string, object>;
            ret.Add(this.processServerData(wData));
        }
        else
        {
            DebugUtils.LogError("[DispatchServerData] Data Empty!!");
        }
        return ret;
    }

    /********** API向け窗口 *************/

    /**
      * チュートリアルステータスを更新させる
      * @return            成否
      */
    public void proceedTutorialWithName(Action<DP_RESULT> resultCallBack, int step, string userName, string heroName )
    {
        // Builds /tutorial?tid=<step> plus optional name and hero parameters; a null name or hero
        // leaves that parameter out, so step 3 with only a user name yields
        // /tutorial?tid=3&name=<escaped name>.
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        string apiPath = "/tutorial?tid=" + step;
        if (userName != null)
        {
            // Uri.EscapeUriString percent-escapes characters not allowed in a URI, such as spaces
            // and non-ASCII letters.
            apiPath = apiPath + "&name=" + Uri.EscapeUriString(userName);
        }
        if (heroName != null)
        {
            apiPath = apiPath + "&hero=" + Uri.EscapeUriString(heroName);
        }
        // The reply is dispatched whatever its res value, and the tutorial check runs afterwards
        // so it sees the step that the reply just wrote.
        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
            {
                Dictionary<string, object> rslt = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(rslt);

                DebugUtils.Log("****** proceedTutorial Result : " + result);
                dispatchServerData(rslt);

                // A tutorial step above 256 after dispatch ends the tutorial through
                // TutorialManager before the caller hears the result.
                if (DataManager.user.player.tutorial > 256)
                {
                    TutorialManager.FinishTutorial();
                }

                resultCallBack(result);
            }, null, retryMode, null, false));
    }

    /**
      * チュートリアルステータスを更新させる
      * @return            成否
      */
     public void proceedTutorial(Action<DP_RESULT> resultCallBack, int step )
    {
        // Same flow as proceedTutorialWithName, without the name and hero parameters.
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        string apiPath = "/tutorial?tid=" + step;
        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
            {
                Dictionary<string, object> rslt = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(rslt);

                DebugUtils.Log("****** proceedTutorial Result : " + result);
                dispatchServerData(rslt);

                if (DataManager.user.player.tutorial > 256)
                {
                    TutorialManager.FinishTutorial();
                }

                resultCallBack(result);
            }, null, retryMode, null, false));
    }


    /**
     * 必要な時だけチェックしてくれる
     * 必ずデータは使われる
     * @return 		成否
     */
    public void checkDayProceed(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();
        // The request itself is built by the provider's checkDayProceed; this wrapper only
        // dispatches the reply and forwards its res.
        StartCoroutine(_provider.checkDayProceed(delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** checkDayProceed Result : " + result);
            dispatchServerData(rslt);
            resultCallBack(result);
        }));
    }

    /*
     * checkDayProceed(…)メソッドを行うべきか（行わなくて良いか）を判断するのに使う
     */
    public bool isDayProceed()
    {
        // Answers straight from ServerProvider.isNeedReLogin without CheckInstance, so _provider
        // must already exist.
        return _provider.isNeedReLogin();
    }
    /*
     * 全データを更新
     */
    public void updateAllData(Action<DP_RESULT> resultCallBack)
    {
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        // Fetches all user data in one call; after dispatch, the new-campaign quest list is
        // cleared and, when the reply lists finished quests, the quest manager checks them. The
        // clear runs even when res is not OK.
        StartCoroutine(_provider.callAPI("/user/all_data", delegate(object data)
            {
                Dictionary<string, object> rslt = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(rslt);

                DebugUtils.Log("****** userAllData Result : " + result);
                dispatchServerData(rslt);

                DataManager.quest.clearNewChampaignQuestList();

                if (rslt.ContainsKey("finished_quest"))
                {
                    DataManager.quest.CheckQuestFinished(rslt["finished_quest"]);
                }

                resultCallBack(result);
            }, null, retryMode, null, true));
    }

    /**
     * ユーザーフラグを更新
     */
    public void updateUserFlag(Action<DP_RESULT> resultCallBack, USER_FLAGS flag)
    {
        CheckInstance();
        // The flag is ORed into the local clientFlag before the request and the whole bitmask is
        // sent, so with clientFlag 5 and flag 2 the path ends in flag=7; the local bit stays set
        // even if the call fails.
        DataManager.user.player.clientFlag |= (int)flag;

        StartCoroutine(_provider.callAPIErrorIgnore("/user/set_flag?flag=" + DataManager.user.player.clientFlag, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** updateUserFlag Result : " + result);
            dispatchServerData(rslt);

            resultCallBack(result);
        }));
    }

    /**
     * 通信処理オプションをサーバーにアップロード
     */
    public void updateOptionFlag(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();

        // Sends whatever optionFlag holds at call time; unlike updateUserFlag, nothing is changed
        // locally here.
        StartCoroutine(_provider.callAPIErrorIgnore("/user/set_option?flag=" + DataManager.user.player.optionFlag, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** updateOptionFlag Result : " + result);
            dispatchServerData(rslt);

            resultCallBack(result);
        }));
    }


    /**
     * ヘルパーを再取得
     */
    public void getHelperList(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();

        DebugUtils.Log("HelperList ValidTime: " + DataManager.battle.helperValidTime);
        DebugUtils.Log("Current Time: " + DataManager.getServerTime());
        // The cache is used only when a helper master exists, its valid time has not passed, and
        // more than HelperMinimum helpers remain after updateHelperList; otherwise a fresh request
        // is made. Cache use is reported as ERR_API_NOT_MODIFIED, and the caller then reads
        // DataManager.battle.helper itself.
        if (
            DataManager.battle.helperMaster != null
            && DataManager.battle.helperValidTime >= DataManager.getServerTime()	// 時間過ぎたら取りに行け！
        )
        {
            DataManager.battle.updateHelperList();
            if (DataManager.battle.helper.Length > DataManager.battle.HelperMinimum)
            {
                DebugUtils.Log("****** getHelperList:  CACHE DATA Use !!");
                resultCallBack(DP_RESULT.ERR_API_NOT_MODIFIED);
                return;
            }
        }

        StartCoroutine(_provider.callAPI("/user/help", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** getHelperList: " + result);

            // Types are inspected only on an OK reply; a non-OK result is forwarded without
            // dispatching.
            if (result == DP_RESULT.OK)
            {
                List<RES_TYPE> resTypes = dispatchServerData(rslt);

                // HelperList取れて来ていなければ不正解
                if (resTypes != null && resTypes.Contains(RES_TYPE.HELP_LIST))
                {
                    // HELP_LIST counts even when its proc was unsupported, since processServerData
                    // returns the type either way; a malformed helper object returns DATA_ERROR
                    // instead and so leads to ERR_NOT_FOUND.
                    DataManager.battle.updateHelperList();
                }
                else
                {
                    result = DP_RESULT.ERR_NOT_FOUND;
                    // Clearing helper leaves the caller with no helpers instead of the set
                    // computed before the request.
                    DataManager.battle.helper = null;
                }
            }

            resultCallBack(result);

        }, null,
             ErrorRetry.Normal));

    }

    /**
     * 宝箱中身議事鯖取得
     * @param type		取得対象クエストタイプ
     * @param qid		取得対象クエストID
    */
    public void getTreasure(Action<DP_RESULT> resultCallBack,
            QuestType questType, int questID)
    {
        // enterQuest is called before the request, so the quest counts as entered even if the call
        // fails.
        CheckInstance();
        // 最後に挑戦したクエストの情報も確保しよう
        DataManager.quest.enterQuest(questID);

        // パラメータ
        string apiPath = "/quest/treasure?type=" + (int)questType + "&qid=" + questID;

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** getTreasure: " + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
                // 一応サーバ側はチェックしているらしいけど、ここでももちろんチェックを入れる
                ItemDetail lastRoute = null;
                // On an OK reply lastRouteTreasure is always reassigned, to the parsed treasure if
                // the reply has one and to null otherwise, so an old treasure never outlives a new
                // request.
                if (rslt.ContainsKey("treasure"))
                {
                    lastRoute = new ItemDetail();
                    Json.ToObject(lastRoute, rslt["treasure"]);
                }
                DataManager.map.lastRouteTreasure = lastRoute;
            }

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }

    /**
     * クエストスタート
     * 戻りがOKだったら更にコードを続けて戦闘を始められる
     * @param type		クエストタイプ
     * @param qid		クエストID
     * @param hid		ヘルパーID
    */
    public void questEntry(Action<DP_RESULT> resultCallBack,
            QuestType questType, int questID, int helperID = -1, int partyIdx = 0)
    {
        // The entry path depends on the tutorial: during it only the current tutorial step is sent
        // and questType, questID and helperID are ignored; otherwise type, qid and fid are sent,
        // fid being -1 when no helper was chosen.
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        // パラメータ
        string apiPath = string.Empty;
        if (SequenceManager.IsTutorial())
        {
            apiPath = "/tutorial/entry?tid=" + DataManager.user.player.tutorial;
        }
        else
        {
            apiPath = "/quest/entry?type=" + (int)questType + "&qid=" + questID
                + "&fid=" + helperID;

            // offeredCountが分からない（期限切れの）場合はoc=1を付けて送付する
            if (DataManager.user.offeredCount == null ||
                    DataManager.getServerTime() > DataManager.user.offeredCount.validtime)
            {
                // oc=1 is added when offeredCount is unknown or expired, for example when
                // validtime is 1000 and server time is 1001.
                apiPath += "&oc=1";
            }
        }
        // pt is appended with & in both branches, so the tutorial path becomes
        // /tutorial/entry?tid=<step>&pt=<party>.
        apiPath += "&pt=" + partyIdx;

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** getQuestInfo Result : " + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
                // result is replaced by processBattleEntry's outcome, so the caller gets
                // ERR_BATTLE_ENTRY_FAILURE when battleInfo is incomplete; the drama, refill time
                // and battle start below run either way.
                result = processBattleEntry(rslt);

                // drama is reset before reading, so a quest without one does not reuse the
                // previous quest's drama.
                DataManager.battle.drama = null;
                if (rslt.ContainsKey("drama"))
                {
                    DataManager.battle.drama = new daDrama();
                    Json.ToObject(DataManager.battle.drama, rslt["drama"]);
                }

                // stmRefillTime falls back to the current server time when the reply omits it.
                int t = DataManager.getServerTime();
                if ( rslt.ContainsKey( "stmRefillTime" ) == true )
                {
                    t = int.Parse( rslt[ "stmRefillTime" ].ToString() );
                }

                DataManager.user.player.stmRefillTime = t;

                // The quest is entered again once the reply succeeded, and only then does the
                // battle start in quest mode.
                DataManager.quest.enterQuest(questID);
                DataManager.battle.start(BattleMode.Quest);

            }
            resultCallBack(result);

        }, null, retryMode));
    }


    // Raid戦の準備
    // bossID:		Raid BossID
    // power:		Raidバトルの種類 power or normal
    // useSuper:	Raidバトル時のブースト使用or未使用 
    // helperID:	使用ヘルパーID
    // partyIdx:	パーティ編成番号
    public void raidEntry(Action<DP_RESULT> resultCallBack, int bossID, int power, bool useSuper,
                            int helperID, int partyIdx)
    {
        // The path carries bid, use (the power value), fid, an optional item=1 when useSuper is
        // true, then pt; boss 7, power 1, helper 42, party 0 without super gives
        // /raid/entry?bid=7&use=1&fid=42&pt=0.
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();

        // パラメータ
        string apiPath = "/raid/entry?bid=" + bossID + "&use=" + power + "&fid=" + helperID;
        if (useSuper)
        {
            apiPath += "&item=1";
        }
        apiPath += "&pt=" + partyIdx;

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** getRaidBattleInfo Result : " + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
                // Unlike questEntry, processBattleEntry's outcome is not assigned to result, so
                // the caller sees only the reply's res.
                processBattleEntry(rslt);

                DataManager.battle.drama = null;
                if (rslt.ContainsKey("drama"))
                {
                    DataManager.battle.drama = new daDrama();
                    Json.ToObject(DataManager.battle.drama, rslt["drama"]);
                }

                // enterQuest receives -1 here, as raidEntry takes no quest id.
                DataManager.quest.enterQuest(-1);
                DataManager.battle.start(BattleMode.RaidBoss);
            }

            resultCallBack(result);

        }, null, retryMode));
    }

    // Battle Entry用共通戻り値処理
    private DP_RESULT processBattleEntry(Dictionary<string, object> result)
    {
        // Returns ERR_BATTLE_ENTRY_FAILURE and changes nothing unless battleInfo exists and holds
        // eneset, chara and timestamp. battleInfo must be an object, since ContainsKey is called
        // on the result of the cast.
        DP_RESULT rslt = DP_RESULT.ERR_BATTLE_ENTRY_FAILURE;

        if (result.ContainsKey("battleInfo"))
        {
            Dictionary<string, object> battleInfo = result["battleInfo"] as Dictionary<string, object>;
            if (battleInfo.ContainsKey("eneset") &&
                battleInfo.ContainsKey("chara") &&
                battleInfo.ContainsKey("timestamp") )
            {

                // eneset and chara hold JSON text rather than nested objects, so they are read as
                // strings and parsed again below.
                string eneset = battleInfo["eneset"].ToString();
                string charaList = battleInfo["chara"].ToString();
                string timestamp = battleInfo["timestamp"].ToString();
                // Removing them before Json.ToObject keeps the raw strings away from
                // DataManager.battle; battleInfo is the same dictionary as result["battleInfo"],
                // so the removal shows there too, while timestamp stays in.
                battleInfo.Remove("eneset");
                battleInfo.Remove("chara");


                // カードデータ生成用疑似通信データ
                object enesetListData = Json.Deserialize(eneset);
                DataManager.battle.eneset = Json.ToObjectArray<EnesetList[]>(enesetListData);

                // Wrapping the chara text as {"body": …} lets dispatchServerData accept it: chara
                // text "[n1,n2]" becomes {"body":[n1,n2]} and both nodes are applied.
                string jsonStr = "{\"body\":" + charaList + "}";
                Dictionary<string, object> dataResult = Json.Deserialize(jsonStr) as Dictionary<string, object>;
                dispatchServerData(dataResult);
                // The remaining battleInfo fields are written onto DataManager.battle after the
                // character nodes have been applied.
                Json.ToObject(DataManager.battle, result["battleInfo"]);

                // Friend情報の上書き
                // eneset, chara, timestampの情報で他のフレンド情報が上書きされている場合の対策
                if (DataManager.battle.selectedHelper != null)
                {
                    // The helper chosen before entry is swapped for the cached entry with the same
                    // uid, searching friendList and then helperMaster; a match in helperMaster
                    // wins because it is checked last, and with no match the current selection
                    // stays.
                    int friendID = DataManager.battle.selectedHelper.uid;
                    FriendInfo currHelper = null;
                    if (DataManager.user.friendList != null)
                    {
                        foreach (FriendInfo fInfo in DataManager.user.friendList)
                        {
                            if (friendID == fInfo.uid) currHelper = fInfo;
                        }
                    }

                    if (DataManager.battle.helperMaster != null)
                    {
                        foreach (FriendInfo fInfo in DataManager.battle.helperMaster)
                        {
                            if (friendID == fInfo.uid) currHelper = fInfo;
                        }
                    }

                    if (currHelper != null)
                    {
                        DataManager.battle.selectedHelper = currHelper;
                    }
                }

                // The enemy list goes to BattleDataManager once everything else is in place, and
                // only then does the result become OK.
                BattleDataManager.SetEnemyList(DataManager.battle.eneset);
                rslt = DP_RESULT.OK;
            }
        }
        return rslt;
    }

    /**
     * サーバーからの準備完了通知（戦闘に入る前）
    */
    public void battleReady(Action<DP_RESULT> resultCallBack)
    {
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        // パラメータ
        string apiPath = "/quest/ready";

        // Only res is reported; the reply is not dispatched.
        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** questReady Result : " + result);

            resultCallBack(result);

        }, null, retryMode));
    }

    /**
     * 戦闘結果サーバー送信／報酬獲得処理（RaidBoss戦）
     * @param bossID	戦闘したBossのID
     * @return			成否
     */
    public void setRaidRecord(Action<DP_RESULT> resultCallBack, int bossID)
    {
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        // パラメータ
        string apiPath = "/raid/record?bid=" + bossID;

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** setRaidRecord Result : " + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);

                // A new RaidRecord is made for every OK reply; result and title fall back to an
                // empty string and a fixed title when missing, and defeatBonus is set only when
                // "text" exists. Values are read with "as string", so a field that is not a string
                // becomes null.
                DataManager.raid.record = new RaidRecord();
                if (rslt.ContainsKey("result"))
                {
                    DataManager.raid.record.result = rslt["result"] as string;
                }
                else
                {
                    DebugUtils.LogError("无击败Raid Boss时的各项详细数据");
                    DataManager.raid.record.result = String.Empty;
                }

                if (rslt.ContainsKey("title"))
                {
                    DataManager.raid.record.title = rslt["title"] as string;
                }
                else
                {
                    DebugUtils.LogError("无击败Raid Boss时的报酬统计信息");
                    DataManager.raid.record.title = "击败Boss所获得的报酬";
                }

                if (rslt.ContainsKey("text"))
                {
                    DataManager.raid.record.defeatBonus = rslt["text"] as string;
                }
            }

            resultCallBack(result);

        }, null, retryMode));
    }

    // Raidバトル通知
    // bossID:		対象RaidボスのID
    // memberList:	救援を依頼するフレンドのIDリスト
    public void callRaidRescue(Action<DP_RESULT> resultCallBack, int bossID, int[] memberList)
    {
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        // パラメータ
        string apiPath = "/raid/call?bid=" + bossID;
        // Each member adds its own fid parameter, so boss 12 with members 3 and 8 gives
        // /raid/call?bid=12&fid=3&fid=8; a null list sends only bid.
        if (memberList != null)
        {
            foreach (int member in memberList)
            {
                apiPath = apiPath + "&fid=" + member;
            }
        }

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** callRaidRescue Result : " + result);

            // The reply is dispatched even when res is not OK, unlike setRaidRecord, which
            // dispatches only on OK.
            dispatchServerData(rslt);

            resultCallBack(result);

        }, null, retryMode));
    }

    /**
	 * Raidボスの状態を更新
	 */
    public void updateRaidInfo(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();
        // Any RAID_BOSS_LIST node in the reply replaces DataManager.raid.raidEventList through
        // processServerData; the reply is dispatched whatever its res.
        StartCoroutine(_provider.callAPI("/raid/list", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** raidUpdate Result : " + result);

            dispatchServerData(rslt);
            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }


    // ゲーム結果をクライアントにセットする
    private daBattleEarning processBattleEarning(object data, PlayerInfo playerPrev)
    {
        // Compares the player snapshot taken before the result request with the player after
        // dispatch, so it must run after dispatchServerData. data must be an object.
        var rslt = data as Dictionary<string, object>;

        daBattleEarning ret = new daBattleEarning();
        if (rslt.ContainsKey("earns"))
        {
            Json.ToObject(ret, rslt["earns"]);
        }

        if (rslt.ContainsKey("recovery_val"))
        {
            ret.recoverAP = int.Parse(rslt["recovery_val"].ToString());
        }

        // BigReward
        int bigRewardStone = 0;
        if (rslt.ContainsKey("quest_reward"))
        {
            ItemDetail getData = new ItemDetail();
            Json.ToObject(getData, rslt["quest_reward"]);
            // Only a quest reward with id 10 counts here; its val is later subtracted from
            // nowMoney, so the reported money excludes that reward.
            if (getData.id == 10) // 磨き石
            {
                bigRewardStone = getData.val;
            }
        }

        // プレイヤー情報をゲットするために
        // プレイヤー情報修正後に呼ぶこと
        ret.prevLv = playerPrev.lv;
        ret.nowLv = DataManager.user.player.lv;

        // フレンド最大数
        ret.prevFriendMax = playerPrev.friendMax;
        ret.nowFriendMax = DataManager.user.player.friendMax;

        // 経験値
        int prevDispExp = playerPrev.disp_exp;
        int prevNextExp = playerPrev.next_exp;
        int nowDispExp = DataManager.user.player.disp_exp;
        int nowNextExp = DataManager.user.player.next_exp;

        // A next_exp of 0 is read as 1 to avoid dividing by zero; with disp_exp 30 and next_exp
        // 120 the rate is 0.25 and expToNext is 90.
        if (nowNextExp == 0) nowNextExp = 1;
        if (prevNextExp == 0) prevNextExp = 1;

        ret.nowExpRate = (float)nowDispExp / nowNextExp;
        ret.prevExpRate = (float)prevDispExp / prevNextExp;
        ret.expToNext = nowNextExp - nowDispExp;

        // Rates above 1, such as 150 of 120, are capped at 1.
        if (ret.nowExpRate > 1f)
            ret.nowExpRate = 1f;
        if (ret.prevExpRate > 1f)
            ret.prevExpRate = 1f;

        // スタミナ
        ret.prevStamina = playerPrev.staminaMax;
        ret.nowStamina = DataManager.user.player.staminaMax;

        // コスト
        ret.prevCost = playerPrev.costMax;
        ret.nowCost = DataManager.user.player.costMax;

        // 所持金
        ret.prevMoney = playerPrev.money;
        ret.nowMoney = DataManager.user.player.money - bigRewardStone;

        // キャラカード
        {
            int cnt = 0;
            // Uses the party from the pre-battle snapshot at DataManager.battle.partyIdx; the
            // array is sized for every slot and then trimmed to the filled ones, so main
            // [11,-1,13] and sub [14,-1] give a total of 5 and a final length of 3.
            PartyForm form = playerPrev.forms[DataManager.battle.partyIdx];

            int total = form.mainForm.Length + form.subForm.Length;
            ret.chara = new CharaResultInfo[total];

            foreach (long idx in form.mainForm)
            {
                if (idx != -1)
                {
                    ret.chara[cnt] = new CharaResultInfo();
                    // Each result pairs the card's before and after state, found by the same idx
                    // in the snapshot and in the live player.
                    ret.chara[cnt].Create(playerPrev.GetCardInfoByIndex(idx),
                        DataManager.user.player.GetCardInfoByIndex(idx));
                    checkNewBondQuest(ref ret.chara[cnt]);
                    cnt++;
                }
            }
            foreach (long idx in form.subForm)
            {
                if (idx != -1)
                {
                    ret.chara[cnt] = new CharaResultInfo();
                    ret.chara[cnt].Create(playerPrev.GetCardInfoByIndex(idx),
                        DataManager.user.player.GetCardInfoByIndex(idx));
                    checkNewBondQuest(ref ret.chara[cnt]);
                    cnt++;
                }
            }
            Array.Resize<CharaResultInfo>(ref ret.chara, cnt);
        }

        // Stored on DataManager.battle as well as returned; battleResult hands the returned value
        // to its callback.
        DataManager.battle.earning = ret;

        return ret;
    }

    /// <summary>
    /// Scans the character-quest diff for a quest whose episode belongs to this character and whose
    /// flags list the character at a level above 1. The outer loop does not stop on a match, so the
    /// last matching digest wins, and null means none matched.
    /// </summary>
    private void checkNewBondQuest(ref CharaResultInfo info)
    {
        List<QuestDigest> bondList = DataManager.quest.getCharaQuestDiff();
        info.newOpenedQuest = null;

        foreach (QuestDigest digest in bondList)
        {
            EpisodeDesc desc = DataManager.episode.getEpisodeDesc(digest.quest_id);
            if (desc.id == info.charaID
                && digest.flag != null && digest.flag.chara != null)
            {
                for (int i = 0; i < digest.flag.chara.Length; i++)
                {
                    if (digest.flag.chara[i].cid == info.charaID
                        && digest.flag.chara[i].lv > 1)
                    {
                        info.newOpenedQuest = digest;
                        break;
                    }
                }
            }
        }
    }

    /**
	 * 戦闘結果サーバー送信／報酬獲得処理
	 * @param resultCallBack
	 * @param battleResult
	 */
    public void battleResult(Action<DP_RESULT, daBattleEarning> resultCallBack, BattleResult battleResult)
    {
        // Short form for callers without win details: time "0.0" and all finish flags false.
        this.battleResult(resultCallBack, battleResult, "0.0", false, false);
    }

    /**
	 * 戦闘結果サーバー送信／報酬獲得処理
	 * @param resultCallBack
	 * @param battleResult
     * @param lossTime
     * @param noDeadFinish
	 */
    public void battleResult(Action<DP_RESULT, daBattleEarning> resultCallBack, BattleResult battleResult, string lossTime, bool noDeadFinish, bool skillFinish)
    {
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        BattleMode battleMode = DataManager.battle.getBattleMode();
        // The snapshot has to be taken before the request, because dispatch overwrites the live
        // player and processBattleEarning needs both states.
        PlayerInfo playerPrev = DataManager.user.player.DeepCopy();
        daBattleEarning earning = null;
        WWWForm wwWForm = new WWWForm();

        if (battleMode == BattleMode.Quest)
        {
            // QID stays 0 when no quest is recorded as last played.
            int QID = 0;
            if (DataManager.quest != null && DataManager.quest.lastPlayedQuest != null)
                QID = DataManager.quest.lastPlayedQuest.quest_id;

            string apiPath = "/quest/result?qid=" + QID + "&res=" + (int)battleResult;

            if (battleResult == BattleResult.WIN)
            {
                // Win-only parameters: time passes lossTime as given, and d and s encode the two
                // flags as 1 or 0, for example &time=12.5&d=1&s=0.
                apiPath = apiPath + "&time=" + lossTime + "&d=" + (noDeadFinish ? 1 : 0) + "&s=" + (skillFinish ? 1 : 0);
            }

            StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
            {
                var rslt = data as Dictionary<string, object>;
                DP_RESULT result = getAPIResult(rslt);

                DebugUtils.Log("****** battleResult QuestResult : " + result);

                if ( result == DP_RESULT.OK )
                {
                    // fever is applied to the event data before the reply's nodes are dispatched
                    // and the earnings computed.
                    if (rslt.ContainsKey("fever"))
                    {
                        DataManager.cover.setFeverMode(rslt["fever"].ToString());
                    }

                    dispatchServerData(rslt);
                    earning = processBattleEarning(rslt, playerPrev);

                    // must be inserted after "processBattleEarning".
                    if (rslt.ContainsKey("raid"))
                    {
                        Dictionary<string, object> areaData = rslt["raid"] as Dictionary<string, object>;
                        if (areaData.ContainsKey("boss_eneid"))
                        {
                            // When the reply reveals a raid boss, its enemy id and level become an
                            // owned boss; lv is read whenever boss_eneid is present.
                            int bossID = int.Parse(areaData["boss_eneid"].ToString());
                            int power = int.Parse(areaData["lv"].ToString());
                            DataManager.raid.setOwnedBoss(bossID, power);
                        }
                    }

                    // BigReward
                    if (rslt.ContainsKey("quest_reward"))
                    {
                        if (DataManager.quest.lastPlayedQuest != null)
                        {
                            ItemDetail getData = new ItemDetail();
                            Json.ToObject(getData, rslt["quest_reward"]);
                            // The parsed reward takes its treasure from the quest's
                            // reward_data.box and then becomes the last played quest's reward.
                            getData.treasure = DataManager.quest.lastPlayedQuest.reward_data.box;

                            DataManager.quest.lastPlayedQuest.reward = getData;
                        }
                    }

                    // 演出プレゼント
                    DataManager.quest.hasCampaignPresent = false;
                    // hasCampaignPresent is reset just before this check and set only when the
                    // reply carries campaign_present, so it reflects the latest result alone.
                    if (rslt.ContainsKey("campaign_present"))
                    {
                        DataManager.quest.hasCampaignPresent = true;
                    }

                    // exitQuest runs only on an OK reply; on failure the callback gets the error
                    // and a null earning.
                    DataManager.quest.exitQuest(battleResult);
                }

                resultCallBack(result, earning);

            }, wwWForm, retryMode, null, true));
        }
        else if (battleMode == BattleMode.RaidBoss)
        {
            // Raid results send the current boss id, the outcome and the damage dealt, plus one t
            // parameter per treasure owner index.
            string apiPath = "/raid/result?bid=" + DataManager.raid.execCurrent.boss_id
                + "&res=" + (int)battleResult
                + "&damage=" + DataManager.battle.raidDamage;

            if (DataManager.battle.treasureOwnerIndex != null)
            {
                int[] dataArray = DataManager.battle.treasureOwnerIndex.ToArray();

                if (dataArray != null)
                {
                    foreach (int index in dataArray)
                    {
                        apiPath = apiPath + "&t=" + index;
                    }
                }
            }

            StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
            {
                var rslt = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(rslt);

                DebugUtils.Log("****** battleResult QuestResult : " + result);

                if ( result == DP_RESULT.OK )
                {
                    if (rslt.ContainsKey("fever"))
                    {
                        DataManager.cover.setFeverMode(rslt["fever"].ToString());
                    }

                    dispatchServerData(rslt);

                    earning = processBattleEarning(rslt, playerPrev);
                }
         
                resultCallBack(result, earning);
            }, wwWForm, retryMode, null, true));
        }
        else
        {
            // Any other battle mode only trips the assert; no request is made and resultCallBack
            // is never called.
            DebugUtils.Assert(false, "Invalid Battle Mode");
        }

    }

    /**
    * プレイヤー名変更
    * 変えようとした文字列が強制的に空文字列になった場合、リネームはされない。
    * @param userName   ユーザー名（null：変更しない）
    * @param heroName   主人公名（null：変更しない）
    */
    public void playerRename(Action<DP_RESULT> resultCallBack, string userName, string heroName)
    {
        CheckInstance();
        string apiPath = "/user/rename";
        bool first = true;
        // The first non-null name opens the query with "?", so a hero name alone gives
        // /user/rename?hero=<escaped>; with both null the bare path is sent.
        if (userName != null || heroName != null)
        {
            if (userName != null)
            {
                apiPath = apiPath + "?name=" + Uri.EscapeUriString(userName);
                first = false;
            }
            if (heroName != null)
            {
                apiPath += (first ? "?" : "&") + "hero=" + Uri.EscapeUriString(heroName);
            }
        }
        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** setPlayerName: " + result);

            dispatchServerData(rslt);

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }


    /**
	*  APを回復します。
	* @param resultCallBack	実行結果保存先メソッド
    * @param type           回復の種類
    */
    public void recoverAP(Action<DP_RESULT> resultCallBack, ITEMUSE_TYPE type)
    {
        CheckInstance();
        // type is sent as its enum number; the reply is dispatched only when OK, so a refused
        // recovery leaves local data untouched.
        StartCoroutine(_provider.callAPI("/user/recover_ap?type=" + (int)type, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** recoverAP" + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
            }

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }
    

    /**
    *  （メインメニューの）コンティニューを行います。
    * @param resultCallBack	実行結果保存先メソッド
    * @param qid            コンティニュー対象のクエストID、-1の場合指定なし
    * @param bid            コンティニュー対象のBossのID、-1の場合指定なし
    * @param type           回復の種類
    */
    public void battleContinue(Action<DP_RESULT> resultCallBack, int qid, int bid, ITEMUSE_TYPE type)
    {
        CheckInstance();
        // qid and bid are each left out when -1, so type 2, qid 5 and bid -1 give
        // /user/continue?type=2&qid=5.
        string apiPath = "/user/continue?type=" + (int)type
                            + (qid != -1 ? "&qid=" + qid : string.Empty)
                            + (bid != -1 ? "&bid=" + bid : string.Empty);
        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** execContinue: " + result);

            dispatchServerData(rslt);

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }

    /**
	 * 練気を最大値に回復（魔石消費）
	 */
    public void recoverBP(Action<DP_RESULT> resultCallBack, ITEMUSE_TYPE type)
    {
        CheckInstance();
        // Same flow as recoverAP against /user/recover_bp.
        StartCoroutine(_provider.callAPI("/user/recover_bp?type=" + (int)type, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** recoverBP" + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
            }

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }

    /**
     * ガチャの単発結果取得
     * １．パーティ編成画面の汎用ボックス一杯エラーからも呼ばれる。（絶対何かのエラー返されると思うが）
     * ２．ガチャ演出画面からも呼ばれ、普通に重なってるとエラーが来る。張っていい時は大丈夫かも。
     * 
     * という訳でタイムアウト時の監視はしない。コールバック返ってくるのを待つ
     */
    public void execGacha(Action<DP_RESULT> resultCallBack, string param, string apiString)
    {
        CheckInstance();

        string apiPath;
        // A param containing tutorial=1 sends the current tutorial step instead and ignores
        // apiString; otherwise the path is "/" + apiString + "?" + param, so param must already be
        // a query string without its leading "?".
        if (param.IndexOf ("tutorial=1") >= 0) {
            apiPath = "/tutorial?tid=" + DataManager.user.player.tutorial;
        } else {
            apiPath = "/" + apiString + "?" + param;
        }

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
            {
                Dictionary<string, object> rslt = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(rslt);

                if ( result == DP_RESULT.OK )
                {
                    dispatchServerData(rslt);

                    // プレゼントボックス行き
                    if (rslt.ContainsKey("present_card_list"))
                    {
                        // Built after dispatch, so this new reward list replaces any list that
                        // CARD_LIST APPEND nodes created; each entry must be an object, since the
                        // foreach casts it, and only cid, type and is_new are taken from it.
                        List<object> presentCardList = rslt["present_card_list"] as List<object>;
                        SeqReward.CreateNewCardList();

                        foreach (Dictionary<string, object> presentCardData in presentCardList)
                        {
                            if (presentCardData.ContainsKey("cid"))
                            {
                                int cid = int.Parse(presentCardData["cid"].ToString());
                                int type = 0;
                                if (presentCardData.ContainsKey("type"))
                                {
                                    type = int.Parse(presentCardData["type"].ToString());
                                }
                                bool isNew = false;
                                if ( presentCardData.ContainsKey( "is_new" ))
                                {
                                    isNew = bool.Parse( presentCardData[ "is_new" ].ToString() );
                                }
                                // type defaults to 0 and is_new to false when the entry lacks
                                // them.
                                SeqReward.AddCardList(new CardInfo( cid, (CardType)type ) { is_new = isNew });
                            }
                        }
                    }
                }
               
                resultCallBack(result);

            }, null, ErrorRetry.Infinite, null, false));
    }

    /**
	 * カード合成確定
	 */
    public void execCompose(Action<DP_RESULT> resultCallBack, long baseidx, long[] materials)
    {
        CheckInstance();
        // The base card is copied before the request so cmpInfo can compare it with the card after
        // composition; the base card must exist, as DeepCopy is called directly on the lookup.
        CardInfo before = DataManager.user.player.GetCardInfoByIndex(baseidx).DeepCopy();
        string apiPath = "";

        if (SequenceManager.IsTutorial())
        {
            // During the tutorial only the step is sent; baseidx and materials are ignored, but
            // the snapshot above is still taken.
            apiPath = "/tutorial?tid=" + DataManager.user.player.tutorial;
        }
        else
        {
            DebugUtils.Assert(baseidx != 0, "指定了无效的CardIndex:" + baseidx);

            // Each material adds an mt parameter, so base 100 with materials 5 and 6 gives
            // /card/compose?ba=100&mt=5&mt=6.
            apiPath = "/card/compose?ba=" + baseidx;

            foreach (long index in materials)
            {
                DebugUtils.Assert(index != 0, "指定了无效的CardIndex:" + index);
                apiPath = apiPath + "&mt=" + index;
            }
        }

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
            {
                Dictionary<string, object> rslt = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(rslt);

                DebugUtils.Log("****** execCompose: " + result);

                if ( result == DP_RESULT.OK )
                {
                    dispatchServerData(rslt);

                    // after is read once the dispatched nodes have updated the cards.
                    CardInfo after = DataManager.user.player.GetCardInfoByIndex(baseidx);

                    // 合成演出情報
                    CharaResultInfo cmpInfo = new CharaResultInfo();
                    cmpInfo.Create(before, after);
                    checkNewBondQuest(ref cmpInfo);
                    if (rslt.ContainsKey("success"))
                    {
                        // successMode comes from "success" when present and is 0 otherwise.
                        cmpInfo.successMode = int.Parse(rslt["success"].ToString());
                    }
                    else
                    {
                        cmpInfo.successMode = 0;
                    }

                    DataManager.user.player.composeInfo = cmpInfo;
                    // composeInfo and SetCardInfo(after) are applied after the bond check, which
                    // reads the quest diff produced by the same dispatch.
                    DataManager.user.player.SetCardInfo(after);
                }
               
                resultCallBack(result);

            }, null, ErrorRetry.Infinite));
    }
    
    /**
     * パーティ編成を変えます
     * @param mainIdx			メインパーティフォーム番号
     * @param forms				保存対象フォルダ
     * @param lockCards			ロックをかけたカードのリスト
     * @param unlockCards		ロックを解除したカードのリスト
    */
    public void setParties(Action<DP_RESULT> resultCallBack, int mainIdx, PartyForm[] forms,
                                               long[] lockCards, long[] unlockCards)
    {
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        string apiPath = string.Empty;

        // During the tutorial the parties are not sent at all; only the tutorial step goes out,
        // and the method returns.
        if (SequenceManager.IsTutorial())
        {
            apiPath = "/tutorial?tid=" + DataManager.user.player.tutorial;
            StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
            {
                Dictionary<string, object> rslt = data as Dictionary<string, object>;
                DP_RESULT result = getAPIResult(rslt);
                DebugUtils.Log("****** setTutorialParty: " + result);
                dispatchServerData(rslt);
                resultCallBack(result);

            }, null, retryMode));
            return;
        }

        apiPath = "/user/parties?pt=" + mainIdx;

        WWWForm wwWForm = new WWWForm();  // カードIDデータ送信先

        // Loops over the player's stored forms, so forms needs at least that many entries, with
        // slot arrays as long as the stored ones. The main party is always sent; any other party
        // is sent only if a main or sub slot differs from the stored one.
        for (int i = 0; i < DataManager.user.player.forms.Length; i++)
        {
            bool needUpdate = false;
            PartyForm origForm = DataManager.user.player.GetPartyForm(i);
            PartyForm newForm = forms[i];

            if (i == mainIdx)
            {
                needUpdate = true;
            }
            else
            {
                for (int j = 0; j < origForm.mainForm.Length; j++)
                {
                    if (origForm.mainForm[j] != newForm.mainForm[j])
                    {
                        needUpdate = true;
                        break;
                    }
                }
                for (int j = 0; j < origForm.subForm.Length; j++)
                {
                    if (origForm.subForm[j] != newForm.subForm[j])
                    {
                        needUpdate = true;
                        break;
                    }
                }
            }
            if (needUpdate == true)
            {
                // A party whose first main slot is -1 is sent as the single field m<i> = -1, and
                // its sub slots are skipped.
                if (newForm.mainForm[0] == -1)
                {
                    wwWForm.AddField("m" + i, "-1");
                    continue;
                }

                // Each filled slot becomes a repeated field: main [21,-1,23] and sub [24] for
                // party 1 post m1=21, m1=23 and s1=24, with the empty slot dropped.
                foreach (long newIdx in newForm.mainForm)
                {
                    DebugUtils.Assert(newIdx != 0, "指定了无效的CardIndex:" + newIdx);
                    if (newIdx != -1)
                    {
                        wwWForm.AddField("m" + i, "" + newIdx);
                    }
                }
                foreach (long newIdx in newForm.subForm)
                {
                    DebugUtils.Assert(newIdx != 0, "指定了无效的CardIndex:" + newIdx);
                    if (newIdx != -1)
                    {
                        wwWForm.AddField("s" + i, "" + newIdx);
                    }
                }

            }
        }

        // Cards to lock and unlock go out as repeated lk and ul fields; null arrays are skipped.
        if (lockCards != null)
        {
            foreach (long newIdx in lockCards)
            {
                DebugUtils.Assert(newIdx != 0, "指定了无效的CardIndex:" + newIdx);
                if (newIdx != -1)
                {
                    wwWForm.AddField("lk", "" + newIdx);
                }
            }
        }

        if (unlockCards != null)
        {
            foreach (long newIdx in unlockCards)
            {
                DebugUtils.Assert(newIdx != 0, "指定了无效的CardIndex:" + newIdx);
                if (newIdx != -1)
                {
                    wwWForm.AddField("ul", "" + newIdx);
                }
            }
        }

        // The card fields travel in the form, while the path only names the main party.
        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** setParties: " + result);

            dispatchServerData(rslt);

            resultCallBack(result);

        }, wwWForm, retryMode));
    }

    /**
     * カード売却
     * cardList			売却するカードのインデックスリスト
     * return 			成否
     */
    public void sellCard(Action<DP_RESULT> resultCallBack, long[] cardList)
    {
        CheckInstance();
        bool first = true;
        string apiPath = "/card/sell";
        // Each index becomes a c parameter, the first one after "?", so 4 and 9 give
        // /card/sell?c=4&c=9; an empty array sends the bare path.
        foreach (long idx in cardList)
        {
            DebugUtils.Assert(idx != 0, "指定了无效的CardIndex:" + idx);
            apiPath = apiPath + (first ? "?" : "&") + "c=" + idx;
            first = false;
        }

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(rslt);
            DebugUtils.Log("****** sellCard: " + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
            }

            resultCallBack(result);

        }, null, ErrorRetry.Infinite, null, false));
    }

    /**
     * カード枠を拡張
     */
    public void extendCardBox(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();
        // Dispatches only on OK, so a refused extension leaves local data untouched.
        StartCoroutine(_provider.callAPI("/card/extend", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** extendCardBox: " + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
            }

            resultCallBack(result);

        }, null, ErrorRetry.Infinite, null, false));
    }
    

    /**
     * アイテムを使用
     * @param int    itemID     アイテムのタイプID
     */
    public void useItem(Action<DP_RESULT> resultCallBack, int itemID)
    {
        CheckInstance();
        // itemID is sent as the item parameter; the reply is dispatched only when OK.
        StartCoroutine(_provider.callAPI("/item/use?item=" + itemID, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** itemUse" + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
            }

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }


    #region 課金ここから
    /**
     * 石の課金アイテム情報を確認
     * @return 		成否
     */
    public void checkStoneItem(Action<DP_RESULT, StoneShopInfo[]> resultCallBack)
    {
        CheckInstance();
        // The provider builds this request; the reply is dispatched and, when it has itemlist, the
        // whole reply is read into a daStoneShopItem whose itemlist goes to the caller. Without
        // that key the caller gets the itemlist of a freshly constructed daStoneShopItem.
        StartCoroutine(_provider.checkStoneItem(delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** checkStoneItem " + result);

            dispatchServerData(rslt);

            daStoneShopItem info = new daStoneShopItem();
            if (rslt.ContainsKey("itemlist"))
            {
                Json.ToObject(info, rslt);
            }
            resultCallBack(result, info.itemlist);
        }));
    }

    /**
     * 磨き石の課金リスト
     * @param  トランザクションへのコールバック
     */
    public void checkStoneList(Action<DP_RESULT> resultCallBack)
    {
        // The os parameter is fixed to "android" here and in checkShopItem.
        const string key = "android";
        string apiPath = "/shop/purchase?os=" + key;
        CheckInstance();
        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** checkStoneList" + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);

                if (rslt.ContainsKey("purchase"))
                {
                    // The whole reply, not only its purchase field, is passed to Json.ToObject for
                    // DataManager.shop.
                    Json.ToObject(DataManager.shop, rslt);
                }
            }
            resultCallBack(result);

        }, null, ErrorRetry.Infinite, null, false));
    }

    /**
     * ショップの商品リスト
     * @param  トランザクションへのコールバック
     */
    public void checkShopItem( Action< DP_RESULT > resultCallBack )
    {
        CheckInstance();
        // Skips the request while the shop's validtime lies in the future, reporting
        // ERR_API_NOT_MODIFIED so the caller uses DataManager.shop as it stands.
        if (DataManager.shop.validtime > DataManager.getServerTime())
        {
            resultCallBack( DP_RESULT.ERR_API_NOT_MODIFIED );
            return;
        }

        const string key = "android";
        string apiPath = "/shop/list?os=" + key;
        
        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** checkShopItem " + result);

            dispatchServerData(rslt);
            if (rslt.ContainsKey("list"))
            {
                Json.ToObject(DataManager.shop, rslt);
            }
            // A reply without validtime sets it to 0, so the next call's "validtime > server time"
            // test fails and the list is fetched again.
            if( rslt.ContainsKey( "validtime" ) == false )
            {
                DataManager.shop.validtime = 0;
            }
			
            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    /**
     * ショップの商品購入
     * @param  トランザクションへのコールバック
     * @param  item     購入するアイテムID
     * @param  num      アイテム購入数
     */
    public void purchaseShopItem(Action<DP_RESULT> resultCallBack, int item, int num)
    {
        CheckInstance();

        // g carries the item id and c the count, so item 3 bought twice gives /shop/buy?g=3&c=2.
        string apiPath = "/shop/buy?g=" + item + "&c=" + num;

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** checkShopItem " + result);

            dispatchServerData(rslt);

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }

    #endregion


    #region フレンド



    /**
     * フレンドステータスを変更し、変更後の状態を返却します。
     * @param  string   FriendID    変更するフレンドのID
     */
    public void friendCommand( Action< DP_RESULT > resultCallBack, FRIEND_OPERATION ope, int FriendID )
    {
        CheckInstance();

        // ope is used as an index into this array, so its numeric value must be 0 to 3, meaning
        // accept, release, offer and remove_offer in that order.
        string[] mode = { "accept", "release", "offer", "remove_offer" };
        string apiPath = "/friend/" + mode[(int)ope] + "?fid=" + FriendID;

        StartCoroutine( _provider.callAPI( apiPath, delegate( object data )
            {
                var rslt = data as Dictionary< string, object >;

                DP_RESULT res = getAPIResult( rslt );

                DebugUtils.Log("****** friend_" + mode[(int)ope] + res);

                // The reply is dispatched even when res is not OK, so local friend data changes
                // only through the nodes the reply carries.
                dispatchServerData(rslt);

                resultCallBack(res);
            }, null, ErrorRetry.Infinite, null, false))
        ;
    }
    

    /**
	 * フレンドリストを返却します。
	 * @param resultCallBack	実行結果保存先メソッド
	 */
    public void getFriendList(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();

        // The list is fetched again when none is cached, its length differs from friendCnt, or
        // server time is past FriendListExpire; friendCnt 10 with 9 cached entries, for example,
        // forces a request.
        bool IsFriendListUpdated = DataManager.user.friendList == null
            || DataManager.user.friendList.Length != DataManager.user.player.friendCnt
            || DataManager.getServerTime() > DataManager.user.FriendListExpire;

        // Cache Data を使っているのが分かるように
        if (IsFriendListUpdated == false)
        {
            DebugUtils.Log("****** getFriendList:  CACHE DATA Use !!");
            resultCallBack(DP_RESULT.ERR_API_NOT_MODIFIED);
            return;			// Cacheは外から読みに来てくれる事を期待
        }
        
        StartCoroutine(_provider.callAPI("/friend/list", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);
            DebugUtils.Log("****** friend List" + result);

            List<RES_TYPE> resTypes = dispatchServerData(rslt);

            // FriendList取れて来ていなければ不正解
            if (resTypes != null && resTypes.Contains(RES_TYPE.FRIEND_LIST))
            {
            }
            else
            {
                // A reply without a FRIEND_LIST node, or whose friend node dispatch rejected as
                // DATA_ERROR, turns any result into ERR_NOT_FOUND.
                result = DP_RESULT.ERR_NOT_FOUND;
            }

            resultCallBack(result);

        }, null,
            ErrorRetry.Infinite));
    }

    /**
     * 戦闘後にフレンド申請（エラーは無視）
     * @param resultCallBack	コールバック
     * @param FriendID			フレンドID
     */
     public void friendOfferAfterBattle(Action<DP_RESULT> resultCallBack, int FriendID)
     {
        CheckInstance();

         string apiPath = "/friend/offer?fid=" + FriendID;
         // Same request as friendCommand's offer, but through callAPIErrorIgnore; the reply is
         // still dispatched and its res forwarded.
         StartCoroutine(_provider.callAPIErrorIgnore(apiPath, delegate(object data)
         {
             var rslt = data as Dictionary<string, object>;

             DP_RESULT result = getAPIResult(rslt);

             DebugUtils.Log("****** friend_offer" + result);

             dispatchServerData(rslt);

             resultCallBack(result);
         }));
     }


    /**
     * 自分に来ている申請数を取得
     * @param resultCallBack    リザルトを隊列で管理する変数
     */
     public void friendOfferedCount(Action<DP_RESULT> resultCallBack)
     {
         CheckInstance();
         // Any USER_PARAM node in the reply replaces offeredCount, whose cnt and validtime
         // getFriendOfferedList and questEntry rely on.
         StartCoroutine(_provider.callAPI("/friend/offered_cnt", delegate(object data)
         {
             var rslt = data as Dictionary<string, object>;

             DP_RESULT result = getAPIResult(rslt);

             DebugUtils.Log("****** friendOfferedCnt " + result);

             dispatchServerData(rslt);
             resultCallBack(result);
         }, null, ErrorRetry.Normal));
     }
     
    /**
     * 申請を受けたフレンドリストを取得
     * @param resultCallBack    リザルトを隊列で管理する変数
     */
     public void getFriendOfferedList(Action<DP_RESULT> resultCallBack)
     {
         CheckInstance();

         bool IsUpdated = false;
         // Fetches again when no list is cached, the list is past OfferedListExpire, the known
         // count is past its own validtime, or the known count differs from the cached length; cnt
         // 3 with 2 cached offers, for example, forces a request.
         if (DataManager.user.offeredList == null)
         {
             IsUpdated = true;
         }
         else
         {
             int serverTime = DataManager.getServerTime();
             IsUpdated = serverTime > DataManager.user.OfferedListExpire
                 || (DataManager.user.offeredCount != null
                     && serverTime > DataManager.user.offeredCount.validtime)
                 || (DataManager.user.offeredCount != null
                     && DataManager.user.offeredCount.cnt != DataManager.user.offeredList.Length);
         }

         // Cache Data を使っているのが分かるように
         if (IsUpdated == false)
         {
             DebugUtils.Log("****** getFriendOfferedList:  CACHE DATA Use !!");
             resultCallBack(DP_RESULT.ERR_API_NOT_MODIFIED);
             return;	    	// Cacheは外から読みに来てくれる事を期待
         }

         StartCoroutine(_provider.callAPI("/friend/offered", delegate(object data)
         {
             var rslt = data as Dictionary<string, object>;

             DP_RESULT result = getAPIResult(rslt);
             DebugUtils.Log("****** friend OfferedList" + result);

             List<RES_TYPE> resTypes = dispatchServerData(rslt);

             // FriendList取れて来ていなければ不正解
             if (resTypes != null && resTypes.Contains(RES_TYPE.FRIEND_OFFERED_LIST))
             {
             }
             else
             {
                 // A reply without FRIEND_OFFERED_LIST turns the result into ERR_NOT_FOUND, as in
                 // getFriendList.
                 result = DP_RESULT.ERR_NOT_FOUND;
             }

             resultCallBack(result);

         }, null,
             ErrorRetry.Normal));
     }



    /**
	 * IDによるフレンド情報を取得（ローカルには入っていないもの）
	 * @param resultCallBack	実行結果保存先メソッド
	 */
    public void searchFriend(Action<DP_RESULT, FriendInfo> resultCallBack, string FriendID)
    {
        CheckInstance();
        string apiPath = "/friend/search?oid=" + FriendID;

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            var rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** friend Info" + result);

            dispatchServerData(rslt);

            FriendInfo ret = null;
            #region フレンド情報

            // A friend object yields a FriendInfo whose card is updated; without one the result
            // becomes ERR_FRIEND_NON_EXIST_REQUEST_UID, replacing whatever res said.
            if (rslt.ContainsKey("friend"))
            {
                ret = new FriendInfo();
                Json.ToObject(ret, rslt["friend"]);

                // カード情報も更新してあげないと
                ret.card.update();
            }
            else
            {
                result = DP_RESULT.ERR_FRIEND_NON_EXIST_REQUEST_UID;
            }
            #endregion

            resultCallBack(result, ret);

        }, null, ErrorRetry.Normal));
    }
    #endregion


    /**
    *  プレゼント取得
    */
    public void getPresentList(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();
        // Any PRESENT_LIST node in the reply is applied through dispatch, which keeps presentCnt
        // in step with the list for REPLACE and REMOVE.
        StartCoroutine(_provider.callAPI("/present/list", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** Present List" + result);

            // データ転写
            dispatchServerData(rslt);

            resultCallBack(result);

        }, null, ErrorRetry.Normal));
    }

    /**
    *  プレゼント受取
    *  受け取るプレゼント配列 0～内数
    * サーバーからスタミナ、コストなどを受け取ることもあるので
    * 受取完了コールバックでは描画のリフレッシュをかける必要があります。
    */
    public void receivePresent(Action<DP_RESULT> resultCallBack, int[] getList)
    {
        const ErrorRetry retryMode = ErrorRetry.Infinite;

        CheckInstance();
        bool first = true;
        string apiPath = "/present/recv";
        // Each entry of getList becomes a p parameter, so 0 and 3 give /present/recv?p=0&p=3; an
        // empty array sends the bare path and takes the single-present branch below.
        foreach (int idx in getList)
        {
            apiPath = apiPath + (first ? "?" : "&") + "p=" + idx;
            first = false;
        }

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** Receive Present" + result);

            if (result == DP_RESULT.OK)
            {
                // For several presents, merge mode is switched on and one reward list is created
                // first, so cards from every CARD_LIST APPEND node in the reply collect in it
                // instead of each node starting its own list.
                if (getList.Length > 1)
                {
                    _presentCardMergeMode = true;
                    SeqReward.CreateNewCardList();
                    List<RES_TYPE> resTypes = dispatchServerData(rslt);
                    // _addCardArray reflects only the last CARD_LIST node; if it holds no cards
                    // the reward list is cleared, and the assert expects that no CARD_LIST node
                    // arrived in that case.
                    if (_addCardArray == null || _addCardArray.Length == 0)
                    {
                        DebugUtils.Assert(resTypes.Contains(RES_TYPE.CARD_LIST) == false
                                , "已取得卡片列表，但暂时没有卡片。");
                        SeqReward.ClearNewCardList();
                    }
                }
                else
                {
                    // A single present is dispatched normally, and any APPEND node then starts its
                    // own reward list.
                    dispatchServerData(rslt);
                }
                // Merge mode is switched off right after, so dispatches from other calls start
                // fresh lists again.
                _presentCardMergeMode = false;
            }

            resultCallBack(result);

        }, null, retryMode));
    }


    /**
    *  ＴＭＰデータ更新
    */
    public void refreshTmpData(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();
        // Any TMP_DATA node in the reply updates the present count, the raid flag and the boss
        // count; the call uses callAPIErrorIgnore and dispatches whatever comes back.
        StartCoroutine(_provider.callAPIErrorIgnore("/tmp", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** Refresh TMP Data: " + result);

            // データ転写
            dispatchServerData(rslt);

            resultCallBack(result);

        }));
    }

    /**
     * イベントデータ更新
     */
    public void updateCoverData(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();
        // Any EVENT_USER_DATA node in the reply is written into DataManager.cover; dispatch
        // happens whatever res is.
        StartCoroutine(_provider.callAPI("/event/data", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** Update CoverData: " + result);

            // データ転写
            dispatchServerData(rslt);

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }


    public void getCoverOpeninng(Action<DP_RESULT, daDrama> resultCallBack)
    {
        CheckInstance();
        // The reply is dispatched regardless of res, but a drama is returned only for an OK reply
        // that has one; otherwise the caller gets null.
        StartCoroutine(_provider.callAPI("/event/opening", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** Get CoverDrama Data: " + result);

            daDrama ret = null;

            // データ転写
            dispatchServerData(rslt);

            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("drama"))
                {
                    ret = new daDrama();
                    Json.ToObject(ret, rslt["drama"]);
                }
            }
            resultCallBack(result, ret);
        }, null, ErrorRetry.Infinite, null, false));
    }


    public void getCoverDrama(Action<DP_RESULT, daDrama> resultCallBack, int eventid, int mode)
    {
        CheckInstance();
        // mode 0 asks for the opening drama and any other value for the ending one, so eventid 7
        // with mode 1 gives /event/ending_drama?id=7.
        string apiPath = "/event/" + (mode == 0 ? "opening" : "ending") + "_drama?id=" + eventid;

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** Get CoverDrama Data: " + result);

            daDrama ret = null;

            // データ転写
            dispatchServerData(rslt);

            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("drama"))
                {
                    ret = new daDrama();
                    Json.ToObject(ret, rslt["drama"]);
                }
            }
            resultCallBack(result, ret);
        }, null, ErrorRetry.Infinite, null, false));

    }

    /*
     * シナリオ再生報告
     */
    public void reportScenarioPlay(int qid, string dramaName, int skipped)
    {
        CheckInstance();
        // type is looked up from the quest id; c carries the drama name and b the skipped value,
        // both unchanged.
        string apiPath = "/quest/skip?type=" + (int)DataManager.quest.getType(qid) + "&qid=" + qid
                         + "&c=" + dramaName + "&b=" + skipped;

        // Reports without using the outcome: the callback is empty and the reply is not
        // dispatched.
        StartCoroutine(_provider.callAPIErrorIgnore(apiPath, delegate(object data)
        {
            //void
        }));
    }

    /**
     * 章単位でのシナリオ内容を取得
     * @param resultCallBack	コールバック関数
     * @param qid				クエストID
     */
    public void getDramaData(Action<DP_RESULT, List<daDrama>> resultCallBack, int qid)
    {
        CheckInstance();
        string apiPath = "/quest/drama?type=" + (int)DataManager.quest.getType(qid) + "&qid=" + qid;

        StartCoroutine(_provider.callAPI(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** Get DramaData: " + result);

            List<daDrama> ret = new List<daDrama>();
            // A reply that is not OK gives an empty list, never null.
            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("drama_list"))
                {
                    List<object> tmp = rslt["drama_list"] as List<object>;
                    foreach (object line in tmp)
                    {
                        daDrama drama = new daDrama();
                        Dictionary<string, object> cDrama = line as Dictionary<string, object>;
                        int cp = -1;
                        if (cDrama.ContainsKey("chapter") && cDrama.ContainsKey("drama"))
                        {
                            // entries missing chapter or drama are skipped; for the rest, chapter
                            // 3 in the reply is stored as 2.
                            cp = int.Parse(cDrama["chapter"].ToString()) - 1;  // 章はNumber Baseが１オリジンなので補正
                            Json.ToObject(drama, cDrama["drama"]);

                            if (drama != null)
                            {
                                drama.chapter = cp;
                                // Every drama gets the quest id as its dramaID.
                                drama.dramaID = qid;
                                ret.Add(drama);
                            }
                        }
                    }
                }
            }
            resultCallBack(result, ret);
        }, null, ErrorRetry.Normal));
    }

    /**
     * プレイ済みの進捗を返却します。
     * @param resultCallBack	実行結果保存先メソッド
     */
    public void getUserPlayedProgress(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();

        StartCoroutine(_provider.callAPI("/user/book", delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** getPlayedProgress: " + result);

            // On OK the regular nodes are dispatched first, then finished quests, cover results
            // and card progress go to their managers when the reply has them.
            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);

                if (rslt.ContainsKey("finished_quest"))
                {
                    DataManager.quest.CheckQuestFinished(rslt["finished_quest"]);
                }

                if (rslt.ContainsKey("cover_list"))
                {
                    DataManager.cover.GetResult(rslt["cover_list"]);
                }

                if (rslt.ContainsKey("card_list"))
                {
                    DataManager.user.player.CheckCardProgress(rslt["card_list"]);
                }
            }
            resultCallBack(result);

        }, null, ErrorRetry.Normal));
    }


    /***************************************
	 *  課金リザルトを返します。
	 * @param resultCallBack	実行結果保存先メソッド
	 */
    public void stonePurchase(Action<DP_RESULT> resultCallBack,
            bool isAndroid,
            string transactionID,
            string receipt,
            string signature)
    {
        CheckInstance();
        // Transaction id, receipt and signature are handed to the provider's purchase request; the
        // reply is dispatched whatever its res.
        StartCoroutine(_provider.stonePurchase(delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** stonePurchase: " + result);

            dispatchServerData(rslt);

            resultCallBack(result);

        }, isAndroid, transactionID, receipt, signature) );
    }

    /// <summary>
    /// Id of the purchase currently being reported; another FinishPurchase for the same id is
    /// ignored until the first report's callback clears it.
    /// </summary>
    private string _nowTransactionID = string.Empty;

    /// <summary>
    /// Reports one store transaction to the server and then tells the purchase plugin and the
    /// purchase delegate how it went. Only one id is remembered, so a different id arriving while
    /// one is pending replaces it.
    /// </summary>
    private void FinishPurchase(string transactionId)
    {
        DebugUtils.Log("================================DataAccessor::FinishPurchase");

        if (_nowTransactionID == transactionId)
        {
            DebugUtils.LogError("因要处理相同交易ID的单据，因此忽略！" + transactionId);
            return;
        }
        _nowTransactionID = transactionId;
        
		// Sent through DataManager.accessor with true for isAndroid, together with the receipt and
		// signature that PurchasePlugin returns for this transaction.
		DataManager.accessor.stonePurchase(delegate(DP_RESULT res)
		{
		    if (res == DP_RESULT.OK)
		    {
		        // サーバ側での磨き石の付与が正常に完了すれば
		        // 課金が完了したことをPlugin側に知らせる
                PurchasePlugin.FinishTransaction( transactionId );

                // もっと早く復帰して良い
                PurchaseDelegate.SetPurchaseStatus(PurchaseDelegate.ePurchaseStatus.End);
            }
            else
            if ( res == DP_RESULT.ERR_PURCHASE_ALREADY_INSERTED )
            {
                // ERR_PURCHASE_ALREADY_INSERTED is handled exactly like OK: the transaction is
                // finished in the plugin and the status set to End.
                PurchasePlugin.FinishTransaction( transactionId );
                PurchaseDelegate.SetPurchaseStatus( PurchaseDelegate.ePurchaseStatus.End );
            }
            else
            {
                // 付与しなければ課金プラグイン側でポップアップメッセージが表示される
                // ここでは何もしない
                PurchaseDelegate.SetPurchaseStatus(PurchaseDelegate.ePurchaseStatus.Error);
            }

            // Cleared after every outcome, so the same id is accepted again once this report has
            // completed.
            _nowTransactionID = string.Empty;
		},
		true,
		transactionId,
		PurchasePlugin.GetReceipt(transactionId),
		PurchasePlugin.GetSignature(transactionId));
	}


    /**
     * バナーイメージ情報を更新する
     */
    public void getEventBanner(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();
        string apiPath = "/data/banner";
        StartCoroutine(_provider.callAPIErrorIgnore(apiPath, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** getEventBanner: " + result);

            dispatchServerData(rslt);

            // The banner list comes from the reply's result field rather than from a dispatched
            // node; without that field the previous banner array stays.
            if (rslt.ContainsKey("result"))
            {
                DataManager.gameinfo.banner = MiniJSON.Json.ToObjectArray<BannerInfo[]>(rslt["result"]);
            }
            resultCallBack(result);
        }));
    }



    /*
     * iOSの各atomで返したパラメータについての結果を取得
     */
    public void checkATOMReward(Action<DP_RESULT, string> resultCallBack, string param)
    {
        CheckInstance();
        // サーバからスタミナ、コストなどを受け取ることもあるので
        // 異常ステータス受取完了コールバックでは描画のリフレッシュをかける必要があります。
        const string COMMON_MESSAGE = "获得了活动奖励。\n请在礼物箱中确认";

        // param is appended directly after /atom, so it must carry its own separator such as "?"
        // or "/".
        StartCoroutine(_provider.callAPI("/atom" + param, delegate(object data)
        {
            string message = COMMON_MESSAGE;

            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** atom: " + result);

            dispatchServerData(rslt);

            // The default message is replaced only by the msg of an OK reply.
            if (result == DP_RESULT.OK && rslt.ContainsKey("msg"))
            {
                message = rslt["msg"].ToString();
            }

            resultCallBack(result, message);

        }, null, ErrorRetry.Infinite, null, false));

    }


    #region トランスファー

    /**
     * トランスファーIDとパスワードをサーバー側から取得
     * @param  resultCallBack    終了時に呼ばれる関数
     */
    public void getTransAccount(Action<DP_RESULT> resultCallBack)
    {
        CheckInstance();
        StartCoroutine(_provider.callAPI("/user/get_account", delegate(object data)
        {
            var rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** getAccount " + result);

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);

                // A reply with account gets a new UserAccount filled from the whole reply rather
                // than from the account field alone.
                if (rslt.ContainsKey("account"))
                {
                    DataManager.user.account = new UserAccount();
                    Json.ToObject(DataManager.user.account, rslt);
                }
            }
            resultCallBack(result);

        }, null, ErrorRetry.Normal, null, false));
    }


    /**
     * トランスファーIDのパスワードを設定（あるいは再設定）する
     * @param    resultCallBack  コールバック関数
     * @param    passwd          変更後のパスワード
     */
    public void setTransPassword(Action<DP_RESULT> resultCallBack, string passwd)
    {
        CheckInstance();
        StartCoroutine(
            _provider.transPassword(delegate(object data)
            {
                var rslt = data as Dictionary<string, object>;
                DP_RESULT result = getAPIResult(rslt);
                // DataManager.user.account must already exist, for example from getTransAccount,
                // since pass_validtime is written into it without a check.
                if (result == DP_RESULT.OK && rslt.ContainsKey("pass_validtime"))
                {
                    DataManager.user.account.pass_validtime = int.Parse(rslt["pass_validtime"].ToString());
                }
                resultCallBack(result);
            }, passwd)
        );
    }


    public void transAccount(Action<DP_RESULT> resultCallBack, string transferID, string passwd)
    {
        CheckInstance();

        // The reply is not dispatched; only its res reaches the caller.
        StartCoroutine(_provider.transAccount(delegate(object data)
        {
            var rslt = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(rslt);
            resultCallBack(result);
        }, transferID, passwd ));
    }

    #endregion


    public void getIncentive(Action<DP_RESULT> resultCallBack, string title)
    {
        CheckInstance();
        // title is sent as the type parameter, and only res is forwarded.
        StartCoroutine(_provider.callAPI("/user/incentive?type=" + title, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }


	#region マスターデータ取得

    /**
     * 定数情報の取得
     */
    public void getConstConfig(Action<DP_RESULT, Thread> resultCallBack)
    {
        // Runs without CheckInstance. On OK the reply's nodes are dispatched on the calling
        // thread, then a worker thread fills DataManager.config from the reply and is handed to
        // the caller, who has to wait for it to finish before reading the config; on failure the
        // thread is null.
        Action<object> callback = delegate(object data)
        {
            var rslt = data as Dictionary<string, object>;

			DP_RESULT result = getAPIResult(rslt);

            Thread ret = null;

            if (result == DP_RESULT.OK)
            {
                dispatchServerData(rslt);
                ret = new Thread(delegate()
                {
                    Json.ToObject(DataManager.config, rslt);
                });
                ret.Start();
                // Thread.Sleep(0) gives up the rest of the time slice so the new thread can get
                // going.
                Thread.Sleep( 0 );
            }
			
            resultCallBack(result, ret);
        };
        // Requests the const master with version 0.
        StartCoroutine(_provider.masterDataGet(callback, "const", 0));
    }


	/**
	 * マスターファイルリストを取得
	 */
    public void getMasterFileList(Action<DP_RESULT> resultCallBack, ErrorRetry retryMode)
    {
        CheckInstance();

        StartCoroutine(_provider.getDeliverList(delegate(object data, string hash)
        {
            var rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            if (result == DP_RESULT.OK)
            {

                // bundleinfo is stamped with server time for every OK reply, before the files
                // check.
                DataManager.gameinfo.version.bundleinfo = DataManager.getServerTime();

                if (rslt.ContainsKey("files") == false)
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("文件列表结构异常");
                    // A reply without files becomes ERR_DATA_MISMATCH even though res was OK, and
                    // neither updateDataFilePath nor the list processing runs.
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
                else
                {
                    // ローカルデータファイルが作られているか
                    DataManager.file.updateDataFilePath();

                    // ファイル部分だけを取り出す ＆ ｈａｓｈを書き込む
                    DataManager.file.processServerBundleFileList(rslt, hash);
                }
            }

            resultCallBack(result);

        }, retryMode ));
    }

    public void getMasterFileList2(Action<DP_RESULT, Thread> resultCallBack)
    {
        CheckInstance();

        // Same checks as getMasterFileList, but processServerBundleFileList runs on a worker
        // thread returned to the caller and the retry mode is fixed to Infinite; the data file
        // path is prepared first on the calling thread.
        StartCoroutine(_provider.getDeliverList(delegate(object data, string hash)
        {
            var rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            Thread ret = null;

            if (result == DP_RESULT.OK)
            {

                DataManager.gameinfo.version.bundleinfo = DataManager.getServerTime();

                if (rslt.ContainsKey("files") == false)
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("文件列表结构异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
                else
                {
                    // ローカルデータファイルが作られているか
                    DataManager.file.updateDataFilePath();

                    // ファイル部分だけを取り出す ＆ ｈａｓｈを書き込む
                    ret = new Thread(delegate()
                    {
                        DataManager.file.processServerBundleFileList(rslt, hash);
                    });
                    ret.Start();
                    Thread.Sleep( 0 );
                }
            }

            resultCallBack(result, ret);

        }, ErrorRetry.Infinite ));
    }


    /**
     * マスターリストを取得
     */
	public void getTutorialBundleFiles(Action<DP_RESULT, List< string >> resultCallBack)
    {
        CheckInstance();

        StartCoroutine(_provider.getTutorialFiles(delegate(object data)
        {
            var rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            List< string > wFiles = new List<string>();
            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("files") == false)
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("文件列表结构异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
                else
                {
                    // ファイル部分だけを取り出す
                    var wData = rslt[ "files" ] as Dictionary< string, object >;

                    // files maps a directory to a list of names, and each pair becomes dir/name,
                    // so {"img": ["a", "b"]} yields img/a and img/b; wData must be an object and
                    // each value a list.
                    foreach( var pair in wData )
                    {
                        var datas = pair.Value as List< object >;
                        foreach (var attachment in datas)
                        {
                            var path = pair.Key + "/" + attachment.ToString();
                            wFiles.Add(path);
                        }
                    }
                }
            }

            // The list is empty, not null, when res is not OK or files is missing.
            resultCallBack(result, wFiles);

        }));
    }

    /**
     * キャラデータリストを取得
     */
    public void getMasterCharaInfo( Action< DP_RESULT, Thread > resultCallBack )
    {
        CheckInstance();

        // Shared pattern for the master tables: on an OK reply holding the expected key, the table
        // is cleared on the calling thread and refilled on a worker thread returned to the caller,
        // while a missing key gives ERR_DATA_MISMATCH and a null thread. The version stored in
        // gameinfo for this table goes along with the request.
        StartCoroutine(_provider.masterDataGet(delegate(object data)
        {
            Thread ret = null;
            var rslt = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(rslt);
            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("charainfo"))
                {
                    // clear() runs before the thread starts, so readers see an empty table until
                    // the thread finishes.
                    DataManager.chara.clear();
                    ret = new Thread(delegate()
                    {
                        Json.ToObject(DataManager.chara, rslt);
                    });
                    ret.Start();
                    Thread.Sleep( 0 );
                }
                else
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("角色信息异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, ret);

        }, "charainfo", DataManager.gameinfo.version.charainfo ) );
    }

    /**
     * 武器リストを取得
     */
    public void getMasterWeaponList( Action< DP_RESULT, Thread > resultCallBack )
    {
        CheckInstance();

        // Weapon master, following the same pattern as getMasterCharaInfo.
        StartCoroutine(_provider.masterDataGet(delegate(object data)
        {
            Thread ret = null;
            var rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("weaponlist"))
                {
                    DataManager.weapon.clear();
                    ret = new Thread(delegate()
                    {
                        Json.ToObject(DataManager.weapon, rslt);
                    });
                    ret.Start();
                    Thread.Sleep( 0 );
                }
                else
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("武器信息异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, ret);

        }, "weaponlist", DataManager.gameinfo.version.weaponlist ) );
    }

    /**
     * スキルリストを取得
     */
    public void getMasterSkillList( Action< DP_RESULT, Thread > resultCallBack )
    {
        CheckInstance();

        // Skill master, following the same pattern as getMasterCharaInfo.
        StartCoroutine(_provider.masterDataGet(delegate(object data)
        {
            Thread ret = null;
            var rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("skilllist"))
                {
                    DataManager.skill.clear();
                    ret = new Thread(delegate()
                    {
                        Json.ToObject(DataManager.skill, rslt);
                    });
                    ret.Start();
                    Thread.Sleep( 0 );
                }
                else
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("技能信息异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, ret);

        }, "skilllist", DataManager.gameinfo.version.skilllist));
	}

    /**
     * ストーリーリストを取得
     */
    public void getMasterEpisodeData( Action< DP_RESULT, Thread > resultCallBack )
    {
        CheckInstance();

        // Episode master; createEpisodeList receives the whole reply on the worker thread.
        StartCoroutine(_provider.masterDataGet(delegate(object data)
        {
            Thread ret = null;
            var rslt = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(rslt);
            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("episodeinfo"))
                {
                    DataManager.episode.clear();
                    ret = new Thread(delegate()
                    {
                        DataManager.episode.createEpisodeList(rslt);
                    });
                    ret.Start();
                    Thread.Sleep( 0 );
                }
                else
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("故事章节信息异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, ret);

        }, "episodeinfo", DataManager.gameinfo.version.episodeinfo));
    }

    /**
     * クエスト一覧を取得
     */
    public void getMasterQuestData(Action<DP_RESULT, Thread> resultCallBack)
    {
        CheckInstance();

        // Quest master; the worker thread passes the questdigest list first to the episode
        // manager's mergeQuestInfo and then to createQuestDigest.
        StartCoroutine(_provider.masterDataGet(delegate(object data)
        {
            Thread ret = null;
            var rslt = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(rslt);
            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("questdigest"))
                {
                    DataManager.quest.clear();
                    ret = new Thread(delegate()
                    {
                        var wData = rslt["questdigest"] as List<object>;

                        // [v3.3]副章に何がどこに入っているのかを補完しておく
                        DataManager.episode.mergeQuestInfo(wData);

                        DataManager.quest.createQuestDigest(wData);
                    });
                    ret.Start();
                    Thread.Sleep( 0 );
                }
                else
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("任务信息异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, ret);

        }, "questdigest", DataManager.gameinfo.version.questdigest));
    }

    /**
     * 地域マップ情報一覧を取得
     */
    public void getMasterPlaceInfo( Action< DP_RESULT, Thread > resultCallBack )
    {
        CheckInstance();

        // Needs both area and place in the reply; createAreaInfo receives the whole reply on the
        // worker thread.
        StartCoroutine(_provider.masterDataGet(delegate(object data)
        {
            Thread ret = null;
            var rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("area") && rslt.ContainsKey("place"))
                {
                    DataManager.map.clear();
                    ret = new Thread(delegate()
                    {
                        DataManager.map.createAreaInfo(rslt);
                    });
                    ret.Start();
                    Thread.Sleep( 0 );
                }
                else
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("worldinfo信息异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, ret);

        }, "worldinfo", DataManager.gameinfo.version.worldinfo));
    }

    /**
     * アイテムリストを取得
     */
    public void getMasterItemList(Action<DP_RESULT, Thread> resultCallBack)
    {
        CheckInstance();

        // Item master, following the same pattern as getMasterCharaInfo.
        StartCoroutine(_provider.masterDataGet(delegate(object data)
        {
            Thread ret = null;
            var rslt = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(rslt);
            if (result == DP_RESULT.OK)
            {
                if (rslt.ContainsKey("itemlist"))
                {
                    DataManager.item.clear();
                    ret = new Thread(delegate()
                    {
                        Json.ToObject(DataManager.item, rslt);
                    });
                    ret.Start();
                    Thread.Sleep( 0 );
                }
                else
                {
                    // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                    DebugUtils.LogError("道具信息异常");
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, ret);

        }, "itemlist", DataManager.gameinfo.version.itemlist));
    }

    #endregion

    /**
    *  魔石買い足し（デバッグ）
    **/
    public void debugPurchase(Action<DP_RESULT> resultCallBack, int stoneNum)
    {
        CheckInstance();
        // Development endpoint that adds stones; the reply is dispatched, so any stone count node
        // updates the local value.
        string tmpURL = "/dev/debug_user/add_stone?add_cnt=" + stoneNum;

        StartCoroutine(_provider.callAPI(tmpURL, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** debugPurchase: " + result);

            dispatchServerData(rslt);

            resultCallBack(result);
        }, null, ErrorRetry.Infinite, null, false));
    }


    public void debugTutorialSkip(Action<DP_RESULT> resultCallBack, int step)
    {
        CheckInstance();
        // Development endpoint that moves the tutorial to the given step; the reply is dispatched
        // so the local step follows it.
        string tmpURL = "/dev/debug_user/skip_tutorial?step=" + step;

        StartCoroutine(_provider.callAPI(tmpURL, delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(rslt);

            DebugUtils.Log("****** debugTutorialSkip: " + result);

            dispatchServerData(rslt);

            resultCallBack(result);
        },  null, ErrorRetry.Infinite, null, false));
    }

    // デバッガ用：マスターデータ取得しないままマスター情報だけ使いたい人が使う
    public void getDebugQuestMaster(Action<DP_RESULT, QuestMaster[]> resultCallBack)
    {
        // Runs without CheckInstance and ignores res: the result is OK whenever questinfo is
        // present.
        StartCoroutine(_provider.masterDataGet(delegate(object data)
        {
            Dictionary<string, object> rslt = data as Dictionary<string, object>;

            DP_RESULT result = DP_RESULT.OK;

            QuestMaster[] eps = null;

            if (rslt.ContainsKey("questinfo"))
            {
                var pData = rslt["questinfo"] as List< object >;

                // One QuestMaster per list entry; entries without drama are left as parsed.
                eps = new QuestMaster[pData.Count];

                // 順番にアレをしなければ
                for (int i = 0; i < pData.Count; i++)
                {
                    var questData = pData[ i ] as Dictionary< string, object >;

                    eps[i] = new QuestMaster();
                    Json.ToObject(eps[i], questData);

                    var d = eps[i].drama;
                    if (d == null)
                        continue;

                    // 座長からあらためて落とす
                    int cc = d.chapter_list.Length;
                    // dramadata gets one slot per chapter name, each filled from chapter_data_list
                    // under that name. A name missing from the map leaves its slot null but still
                    // advances cp, so chapter_list [c1, c2] with only c2 mapped gives a null slot
                    // 0 and a filled slot 1.
                    d.dramadata = new string[cc][];
                    int cp = 0;
                    foreach( var item in d.chapter_list )
                    {
                        // These checks do not depend on the chapter, so either every chapter of a
                        // quest is skipped, with cp never advancing, or none is.
                        if (questData.ContainsKey( "drama" ) == false)
                            continue;
                        var dramaData = questData[ "drama" ] as Dictionary< string, object >;
                        if (dramaData.ContainsKey( "chapter_data_list" ) == false)
                            continue;
                        var cDramaMap = dramaData[ "chapter_data_list" ] as Dictionary< string, object >;
                        if (cDramaMap.ContainsKey( item ) == true)
                        {
                            var cDrama = cDramaMap[ item ] as List< object >;
                            d.dramadata[cp] = new string[cDrama.Count];
                            for (int j = 0; j < cDrama.Count; j++)
                            {
                                d.dramadata[cp][j] = cDrama[j] as string;
                            }
                        }
                        cp++;
                    }
                }
            }
            else
            {
                // 歯抜けにならないから失敗だとこの番組は宣言しちゃうよ
                DebugUtils.LogError("任务信息异常");
                result = DP_RESULT.ERR_DATA_MISMATCH;
            }

            resultCallBack(result, eps);

        }, "questinfo", 0));
    }


    /*
     * サービス情報
     */
    public void getServiceInfo( Action< DP_RESULT > resultCB )
    {
        // Reads return_code instead of res, defaulting to ERR_UNKNOWN when it is absent, and runs
        // without CheckInstance.
        StartCoroutine(_provider.serviceInfo(delegate(object data)
        {

            DP_RESULT result = DP_RESULT.ERR_UNKNOWN;

            Dictionary< string, object > rslt = data as Dictionary< string, object >;

            if (rslt.ContainsKey("return_code") == true)
            {
                result = (DP_RESULT)( int.Parse( rslt["return_code"].ToString() ) );
            }

            switch( result )
            {
            case DP_RESULT.OK:
                resultCB( result );
                break;
            // Unknown, invalid-session and wrong-format codes show an error window with
            // return_message and call resultCB only after the window is closed; OK and every other
            // code call resultCB at once.
            case DP_RESULT.ERR_UNKNOWN:
            case DP_RESULT.ERR_API_INVALID_SESSION:
                SequenceManager.SetErrorWindow(delegate(bool isOK)
                    {
                        DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                        // Unity's overloaded == makes a destroyed component compare equal to null,
                        // so the callback is skipped if this component was destroyed while the
                        // window was open.
                        if (this == null)
                        {
                            return;
                        }
                        resultCB(result);
                        
                    }, rslt["return_message"].ToString(), "OK", null);
                break;
            case DP_RESULT.ERR_API_WRONG_FORMAT:
                SequenceManager.SetErrorWindow(delegate(bool isOK)
                    {
                        DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                        if (this == null)
                        {
                            return;
                        }
                        resultCB(result);
                        
                    }, rslt["return_message"].ToString(), "OK", null);
                break;
            default:
                resultCB( result );
                break;
            }
        }));
    }


    /* サーバからワールドマップエリア情報の取得 */
    public void getWorldAreaInfo( Action< DP_RESULT > resultCB )
    {
        // Also reads return_code; resultCB runs for every code, and only OK touches the world area
        // data.
        StartCoroutine(_provider.worldAreaInfo(delegate(object data)
        {

            DP_RESULT result = DP_RESULT.ERR_UNKNOWN;

            Dictionary< string, object > rslt = data as Dictionary< string, object >;

            if (rslt.ContainsKey("return_code") == true)
            {
                result = (DP_RESULT)( int.Parse( rslt["return_code"].ToString() ) );
            }

            List< worldInfo > wInfo = null;

            switch( result )
            {
            case DP_RESULT.OK:
                var wData = rslt[ "data" ] as Dictionary< string, object >;
                wInfo = new List<worldInfo>();
                // data must hold areaInfo; the list is sorted by server_order parsed as an int, so
                // orders 3, 1, 2 become 1, 2, 3.
                wInfo = MiniJSON.Json.ToObjectArray< worldInfo[] >( wData[ "areaInfo" ] ).ToList();

                wInfo.Sort( delegate( worldInfo x, worldInfo y )
                    {
                        return int.Parse( x.server_order ) - int.Parse( y.server_order );
                    });

                DataManager.worldArea._worldInfo = wInfo.ToArray();	// ここで保持させているだけで大体みんなに活用されているようです
                break;
            default:
                break;
            }

            resultCB( result );
        }));
    }
}
