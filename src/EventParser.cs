/*
 * Turns drama data into a list of character IDs and an ordered list of QuestData blocks, where
 * each block is a tag plus its EventItem lines. The string constructor parses a line-based text
 * format with section headers. The daDrama constructor reads a character array plus opening and
 * ending line arrays. Both fill the same _charaList and _questList, which the accessors then read
 * by index or by tag. The command string tables map words to enum values by array position, so
 * each table must keep the order and length of its enum.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ドラマデータ解析用クラス
/// ※バージョンが上がった場合はVersionの異なるDrama.xmlは使えなくなる
/// それ以前のイベントは、ドラマ解析クラスのバージョンを上げるか（既存のやり方）、
/// ドラマのデータを上げる（＝バウンドルのアップか、再Exportデータ再配信）
/// </summary>
public class EventParser
{
    #region//--- 宣言関連

    //列挙
    //データタイプ
    private enum DataType
    {
        /// <summary>
        /// These are the section states for ParseData. Max is the starting state, so ordinary lines
        /// before any header are ignored.
        /// </summary>
        CharacterData = 0,  //キャラリスト
        QuestData,          //クエストデータ
        EventItem,          //各行
        Max
    }

    //立ち絵位置
    public enum CharaPosType
    {
        Left = 0,     //左
        Center,       //真ん中
        Right,        //右
        Max
    }

    //SPコマンドのタイプ
    //リストの数と並びを合わせること
    public enum SP_CommandType
    {
        /// <summary>
        /// Each value is the index of its word in _spCommand. IsSpCommand returns Max for any other
        /// word.
        /// </summary>
        Select = 0,         //選択肢
        SelectA,            //選択肢A
        SelectB,            //選択肢B
        SelectLoop,         //選択肢リトライ
        SelectEnd,          //選択肢終了
        Null,               //selectA,B,Loop,End終わり
        Auto,               //オート
        Empty,              //空白
        Max
    }

    public enum Window_CmmandType
    {
        None = 0,           //なし
        Roud,               //漁風
        TutorialPilica,     //チュートリアル：ピリカ
        FadeFront,          //こちら側にフェード
        Dialog_Fastest,     //Text：最速
        Dialog_Faster,      //Text：速い
        Dialog_Fast,        //Text：早い
        Max
    }

    //キャラクターのコマンド
    //リストの数と並びを合わせること
    public enum Chara_CommandType
    {
        /// <summary>
        /// Each value is the index of its word in _charaComand. IsCharaCommand lowercases its input
        /// before matching.
        /// </summary>
        In = 0,         //出現
        Out,            //退場
        Damage,         //ダメージ
        DeadEnemy,      //死亡：敵
        DeadZako,       //死亡：雑魚
        DeadFriend,     //死亡：味方
        Shake_V,        //シェイク強：縦
        Shake_H,        //シェイク強：横
        Shake_Random,   //シェイク強：ランダム
        SlowSlide_L,    //ゆっくりスライド→
        SlowSlide_R,    //ゆっくりスライド←
        FastSlide_L,    //早いスライド→
        FastSlide_R,    //早いスライド←
        Fall,           //落下
        Hide,           //非表示
        Show,           //表示
        Near,           //手前に表示
        SlideTo_L,      //スライドで指定位置（画面外からスライド）
        SlideTo_C,      //スライドで指定位置（画面外からスライド）
        SlideTo_R,      //スライドで指定位置（画面外からスライド）
        OutTo_L,        //退場から指定した位置へ行く
        OutTo_R,        //退場から指定した位置へ行く
        Max
    }

    //ドラマのコマンド
    //リストの数と並びを合わせること
    public enum Normal_CommandType
    {
        /// <summary>
        /// Each value is the index of its word in _normalCommand. The lookup is case-sensitive, so
        /// "fadeIn" matches and "fadein" returns Max.
        /// </summary>
        BGM = 0,        //BGM
        SE,             //SE
        BG,             //BG
        FadeIn,         //フェードイン
        FadeOut,        //フェードアウト
        MulCharaOut,    //多重発動,Character全員退場
        Flash,          //フラッシュ
        Wait,           //時間で待つ
        Item,           //アイテム表示
        ItemBG,         //アイテム表示BG
        ItemOut,        //アイテム表示終了
        Quake,          //画面揺れ
        QuakeStart,     //画面揺れ開始
        QuakeEnd,       //画面揺れ終わり
        Issen,          //全画面白フェードイン
        PastScene,      //回想シーン移行
        Music,          //こちらの曲だと思いませんか
        Rain,           //雨しとしと効果
        Snow,           //雪効果
        DarkAura,       //黒いオーラ
        Atk,            //アタック
        Max
    }

    //チュートリアルのコマンド
    //リストの数と並びを合わせること
    public enum Tutorial_CommandType
    {
        /// <summary>
        /// These values are matched to _tutorialCommand purely by position. The word at index 4,
        /// "hold", yields HoldDrama, and the word at index 7, "disableAllInput", yields
        /// EnableTouchBlock.
        /// </summary>
        SetWindowPosition = 0,  //setWindowPosition <y coordinate ratio:0.0(up)~1.0(down)>
        ExecSeqCommand,         //execSeqCommand <cmd> <param1> <param2>...
        SetTutorialTitle,       //setTutorialTitle <text>
        SetPointer,             //setPointer <x> <y> <dir(L,R,U,D)>
        HoldDrama,              //holdDrama <hold flag : true or false>
        WaitOnTap,              //waitOnTap タップ待ち
        DisableInputExcept,     //disableInputExcept <except text file name>
        EnableTouchBlock,       //enableTouchBlock タッチブロック
        EnableFadeBG,           //イベント背景のフェード表示を有効にする
        Max
    }

    //構造体
    //data
    public struct EventItem
    {
        /// <summary>
        /// Holds one dialogue line built from five comma-separated columns: nickname, character ID,
        /// dialog text, position letter (L/C/R) and window type number.
        /// </summary>
        public int _charaID;                //キャラID
        public string _charaNickName;       //キャラクター表示名
        public string _dialog;              //ダイアログ
        public CharaPosType _charaPosType;  //キャラクターの立ち位置
        public int _windowType;             //ウィンドウショット
        public EventItem(int id, string nickName, string dialog, CharaPosType type, int window)
        {
            _charaID = id;
            _charaNickName = nickName;
            _dialog = dialog;
            _charaPosType = type;
            _windowType = window;
        }
    }

    //データ
    public class QuestData
    {
        /// <summary>
        /// The tag comes from a &lt;QuestData=...&gt; header in text input. For daDrama input it is
        /// the chapter number, or the chapter number plus "E" for the ending block.
        /// </summary>
        public string                _tag;           //クエストタグ(なし,A,Bとか)
        public List<EventItem>       _eventList;     //クエストごとのイベントリスト
        //コンストラクター
        public QuestData(string tag)
        {
            _tag = tag;
            _eventList = new List<EventItem>();
        }
        //EventAdd
        public void AddEvent(EventItem item)
        {
            _eventList.Add(item);
        }
    }
    #endregion

    #region//---プロパティ

    //キャラリスト
    public ArrayList _charaList;                        //キャラのリスト
    #endregion

    #region//---メンバ変数

    /// <summary>
    /// Holds QuestData objects in parse order. Both parsers append each new event to the last
    /// entry.
    /// </summary>
    private ArrayList _questList;                       //クエストリスト
    private int _dramaID;                               //ドラマID
    /// <summary>
    /// Only ParseDataArray sets this value, so after text parsing it stays at its default of 0.
    /// </summary>
    private int _chapter;								//ドラマの章数

    /// <summary>
    /// The index of each word must equal its SP_CommandType value.
    /// </summary>
    private readonly string[] _spCommand =
    {
        "select",
        "selectA",
        "selectB",
        "selectLoop",
        "selectEnd",
        "null",
        "auto",
        "empty"
    };

    /// <summary>
    /// All entries are lowercase, which the ToLower call in IsCharaCommand relies on.
    /// </summary>
    private readonly string[] _charaComand =
    {
        "in",
        "out",
        "dmg",
        "dead_enemy",
        "dead_zako",
        "dead_friend",
        "shake_v",
        "shake_h",
        "shake_random",
        "slow_slide_l",
        "slow_slide_r",
        "fast_slide_l",
        "fast_slide_r",
        "fall",
        "hide",
        "show",
        "near",
        "slide_to_l",
        "slide_to_c",
        "slide_to_r",
        "out_to_l",
        "out_to_r"
    };

    private readonly string[] _normalCommand =
    {
        "bgm",
        "se",
        "bg",
        "fadeIn",
        "fadeOut",
        "MulCharaOut",
        "flash",
        "wait",
        "item",   
        "itemBg", 
        "itemOut",
        "quake",
        "quakeStart",
        "quakeEnd",
        "issen",
        "pastScene",
        "music",
        "rain",
        "snow",
        "dark_aura",
        "atk"
    };

    /// <summary>
    /// Unlike _charaComand, this table is matched case-sensitively and without lowercasing.
    /// </summary>
    private readonly string[] _tutorialCommand = 
    { 
        "setWindowPosition",
        "execSeqCommand", 
        "setTutorialTitle", 
        "setPointer", 
        "hold",
        "waitOnTap",
        "disableInputExcept",
        "disableAllInput",
        "enableFadeBG"
    };
    #endregion

    #region //--- コンストラクタ
    //コンストラクタ
    public EventParser(string eventTxt)
    {
        // Both lists must exist before parsing, because ParseData writes into them. Empty input
        // leaves both lists empty.
        _charaList = new ArrayList();
        _questList = new ArrayList();
        ParseData(eventTxt);
    }
    public EventParser(daDrama drama)
    {
        _charaList = new ArrayList();
        _questList = new ArrayList();
        ParseDataArray(drama);
    }
    #endregion

    #region //--- プロパティ アクセサ

    //キャラクターリスト取得
    public ArrayList GetCharaList()
    {
        return _charaList;
    }

    //ドラマID取得
    public int GetDramaID()
    {
        return _dramaID;
    }

    //章数取得
    public int GetChapterID()
    {
        return _chapter;
    }

    //クエスト数取得
    public int GetQuestNum()
    {
        return _questList.Count;
    }

    //クエストインデックス取得(名前指定)
    public int GetQuestIndex(string name)
    {
        // Does a linear search and returns the first block with this tag, or -1 after logging.
        int idx = 0;
        foreach (QuestData questValue in _questList)
        {
            if (questValue._tag == name)
            {
                return idx;
            }
            idx++;
        }
        DebugUtils.Log("QuestName = " + name + " not found", eDebugLogLevel.Verbose);
        return -1;
    }

    //クエスト名前取得(インデックス指定)
    public string GetQuestName(int idx)
    {
        // An out-of-range index returns an empty string instead of throwing.
        if (idx < 0 || idx >= _questList.Count)
        {
            return "";
        }
        //Eの場合、次の名前を返す
        QuestData data = (QuestData)_questList[idx];
        // An ending block (any tag containing "E") reports the tag of the block after it. For
        // example, with tags "3", "3E", "4", index 1 returns "4". If the ending block is last, an
        // empty string is returned.
        if (data._tag.Contains("E"))
        {
            //次が超えていたらとりあえずから返す
            if (idx == _questList.Count - 1)
            {
                return "";
            }
            data = (QuestData)_questList[idx + 1];
        }
        return data._tag;
    }

    //クエストデータ取得(インデックス指定)
    public QuestData GetQuestData(int idx)
    {
        // Out of range returns a new block tagged "empty" with an empty event list, not null, so
        // callers can iterate it directly.
        if (idx < 0 || idx >= _questList.Count)
        {
            return new QuestData("empty");
        }
        return (QuestData)_questList[idx];
    }

    //クエストデータ取得(名前指定)
    public QuestData GetQuestData(string name)
    {
        foreach (QuestData questValue in _questList)
        {
            if (questValue._tag == name)
            {
                return questValue;
            }
        }
		// An unknown tag is logged as an error and gets the same empty placeholder block as a bad
		// index.
		DebugUtils.LogError("QuestName = " + name + " not found");
        return new QuestData("empty");
    }

    //クエス指定名前があるか
    public bool IsQuestExist(string name)
    {
        foreach (QuestData questValue in _questList)
        {
            if (questValue._tag == name)
            {
                return true;
            }
        }
        return false;
    }

    //SPコマンドかどうか
    public SP_CommandType IsSpCommand(string cmd)
    {
        // Needs an exact, case-sensitive match. Unknown words return Max.
        for (int i = 0; i < _spCommand.Length; ++i)
        {
            if (cmd == _spCommand[i])
            {
                return (SP_CommandType)i;
            }
        }
        return SP_CommandType.Max;
    }

    //キャラコマンドかどうか
    public Chara_CommandType IsCharaCommand(string cmd)
    {
        // Lowercasing lets "In" or "SHAKE_V" match the lowercase table.
        cmd = cmd.ToLower();

        for (int i = 0; i < _charaComand.Length; ++i)
        {
            if (cmd == _charaComand[i])
            {
                return (Chara_CommandType)i;
            }
        }
        return Chara_CommandType.Max;
    }

    //共通コマンドかどうか
    public Normal_CommandType IsNormalCommand(string cmd)
    {
        for (int i = 0; i < _normalCommand.Length; ++i)
        {
            if (cmd == _normalCommand[i])
            {
                return (Normal_CommandType)i;
            }
        }
        return Normal_CommandType.Max;
    }

    public Tutorial_CommandType IsTutorialCommand(string cmd)
    {
        for (int i = 0; i < _tutorialCommand.Length; ++i)
        {
            if (cmd == _tutorialCommand[i])
            {
                return (Tutorial_CommandType)i;
            }
        }

        return Tutorial_CommandType.Max;
    }
    #endregion

    #region//---内部メソッド
    //データをパースする
    private void ParseData(string data)
    {
        // An empty string returns before anything is parsed, so both lists stay empty.
        if (0 == data.Length)
        {
            DebugUtils.Log("EventParser.ParseData(): data.Length == 0", eDebugLogLevel.Verbose);
            return;
        }

        // ドラマコマンドとして解析する

        char[] delimiterChars = { '\r', '\n' }; //ここで列を分解
        // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles CRLF and LF alike and
        // drops blank lines. As a result, lineNum in the error logs counts non-empty lines, not
        // file lines.
        String[] lines = data.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        
        string resultString = string.Empty;
        int lineNum = -1;
        _dramaID = 0;

        DataType lineType = DataType.Max;    //どういったデータか

        foreach (string line in lines)
        {
			++lineNum;
			if (line == null || line.Length == 0) 
            {
				DebugUtils.LogError("Empty Drama Line at line:" + lineNum);
				continue;
			}

            //<END>はEvent.txtの終了を意味する。
			if (line == ("<END>"))
            {
				break;
            }

            //ドラマIDを取得
			if (line.Contains("<DramaID=")) 
            {
				// Keeps the text after the first '=' and drops the last character. For example,
				// "<DramaID=12>" becomes "12>" and then "12". int.Parse throws if the remainder is
				// not a number.
				resultString = line.Remove (0, line.IndexOf ('=') + 1);
				resultString = resultString.Substring (0, resultString.Length - 1);
				_dramaID =  int.Parse (resultString);
                continue;
			} 

			//クエスト情報がかかれているか
			if (line.Contains("<QuestData=")) 
            {
				// Switches to the quest section and opens a new block, so the lines that follow
				// are added to it. "<QuestData=A>" creates a block tagged "A".
				lineType = DataType.QuestData;
				resultString = line.Remove (0, line.IndexOf ('=') + 1);
				resultString = resultString.Substring (0, resultString.Length - 1);
				AddQuest (resultString);
                continue;
			} 

			//キャラクターリスト
			if (line == ("<CharacterData>")) 
            {
				lineType = DataType.CharacterData;
                continue;
			} 

			//キャラクタ情報
			if (lineType == DataType.CharacterData) 
            {
				// A character line needs exactly three columns, and only column 1 (the ID) is
				// stored. A repeated ID is skipped through IsCharaExist, so the list holds each ID
				// once.
				string[] ary = line.Split(new char[] { ',' });
				if (ary.Length != 3) 
                {
					DebugUtils.LogError("Invalid line at: " + lineNum + ", str = " + line);
				} 
                else 
                {
					int charaID = 0;
					var result = int.TryParse (ary [1], out charaID);

					if (result == false) 
                    {
						DebugUtils.LogError("Invalid line at: " + lineNum + ", str = " + line);
					} 
                    else 
                    {
						if (IsCharaExist (charaID) == false) 
                        {
							_charaList.Add (charaID);
						}
					}
				}
			}

			//クエスト情報
			if (lineType == DataType.QuestData) 
            {
				// A quest line needs exactly five columns. Others are logged and skipped, which is
				// why literal commas in dialog must be written as <c>.
				string[] ary = line.Split(new char[] { ',' });
				if (ary.Length != 5) 
                {
					DebugUtils.LogError("Invalid line at: " + lineNum + ", str = " + line);
					continue;
				} 
                
                // The struct is filled field by field. Every field must be assigned before it is
                // passed to AddEvent, or C# definite assignment fails to compile.
                EventItem item;
                item._charaNickName = ary[0];

                //キャラ離れない実装
                int charaID = 0;
                var result = int.TryParse(ary[1], out charaID);
                if (result == false)
                {
                    DebugUtils.LogError("Invalid line at: " + lineNum + ", str = " + line);
                    continue;
                }

                // A positive ID with a nickname other than "null" must already be in _charaList.
                // This means the <CharacterData> section has to come before quest lines that use
                // those characters. IDs of 0 or below, and "null" nicknames, skip this check.
                if (0 < charaID && "null" != item._charaNickName)
                {
                    if (false == _charaList.Contains(charaID))
                    {
                        DebugUtils.Assert(false, "Character not found in the list! id = " + charaID);
                        DebugUtils.LogError("Character not found in the list: id = " + charaID + ", line = " + lineNum + ", str = " + line);
                        continue;
                    }
                }
                item._charaID = charaID;

                //改行
				resultString = ary [2];
				// Only "<br>" and "<Br>" become newlines; other capitalizations stay as text.
				// "<c>" becomes a full-width comma and "<d>" an apostrophe, so the dialog column
				// can hold characters that would otherwise break the comma split.
				resultString = resultString.Replace ("<br>", Environment.NewLine);
				resultString = resultString.Replace ("<Br>", Environment.NewLine);

                // 「，」と「'」が入力された時のため
                resultString = resultString.Replace("<c>", "，");
                resultString = resultString.Replace("<d>", "'");

                item._dialog = resultString;
                // An unrecognized position letter gives CharaPosType.Max, and the line is still
                // added.
                item._charaPosType = GetCharaPosType(ary[3]);

                //ウィンドウショットがに数値化
                int windowType = 0;
				result = int.TryParse (ary [4], out windowType);
				if (result == false) 
                {
					DebugUtils.LogError("Invalid line at: " + lineNum + ", str = " + line);
                    continue;
				} 

				//エラーでなければクエストリストに追加する
                item._windowType = windowType;
                // lineType can only be QuestData after AddQuest has run, so the list is non-empty
                // here, and the event goes to the most recent block.
                int num = _questList.Count - 1;
                QuestData questData = (QuestData)_questList[num];
                questData.AddEvent(item);
			}
		}
    }

    //javaScriptで書かれたものを解析する。
    private void ParseDataArray(daDrama data)
    {
        // An empty character array skips the whole drama, including the opening and ending, and
        // leaves _dramaID and _chapter unset.
        if (data.charaList.Length == 0)
        {
            DebugUtils.Log("EventParser.ParseData(): data.Length == 0", eDebugLogLevel.Verbose);
            return;
        }

        _dramaID = data.dramaID;
        _chapter = data.chapter;

        //キャラクター列挙位置
        foreach (string chara in data.charaList)
        {
            // Entries without exactly three columns are skipped silently. int.Parse throws on a
            // non-numeric ID instead of logging it.
            string[] ary = chara.Split(new char[] { ',' });
            //3つに別れていなかったら無視
            if (ary.Length != 3)
            {
                continue;
            }
            //キャラクター番号を足す
            int charaID = int.Parse(ary[1]);
            if (IsCharaExist(charaID) == false)
            {
                _charaList.Add(charaID);
            }
        }

        #region//---前劇
        //前劇セット
        if (data.opening != null && data.opening.Length > 0)
        {
            //前劇はチャプター番号
            AddQuest(_chapter.ToString());
            // Opening lines go into a block tagged with the chapter number, for example "3". These
            // lines get no column-count or character-list check. Each entry needs at least five
            // columns, and numeric columns 1 and 4, or indexing and parsing throw.
            foreach (string evt in data.opening)
            {
                string[] ary = evt.Split(new char[] { ',' });
                EventItem item;
                item._charaNickName = ary[0];
                item._charaID = int.Parse(ary[1]);
                string resultString;
                resultString = ary[2];
                resultString = resultString.Replace("<br>", Environment.NewLine);
                resultString = resultString.Replace("<Br>", Environment.NewLine);

                // 「，」と「'」が入力された時のため
                resultString = resultString.Replace("<c>", "，");
                resultString = resultString.Replace("<d>", "'");

                item._dialog = resultString;
                item._charaPosType = GetCharaPosType(ary[3]);
                //ウィンドウショットがに数値化
                item._windowType = int.Parse(ary[4]);
                // This is the block that AddQuest just created for the opening.
                int num = _questList.Count - 1;
                QuestData data2 = (QuestData)_questList[num];
                data2.AddEvent(item);
            }
        }
        #endregion

        #region//---後劇
        //後劇セット
        if (data.ending != null && data.ending.Length > 0)
        {
            //後劇はチャプター番号＋E
            AddQuest(_chapter.ToString() + "E");
            // Ending lines go into a block tagged with the chapter plus "E", for example "3E".
            // GetQuestName maps that tag to the following block's tag.
            foreach (string evt in data.ending)
            {
                EventItem item;
                string[] ary = evt.Split(new char[] { ',' });
                item._charaNickName = ary[0];
                item._charaID = int.Parse(ary[1]);
                string resultString;
                resultString = ary[2];
                resultString = resultString.Replace("<br>", Environment.NewLine);
                resultString = resultString.Replace("<Br>", Environment.NewLine);

                // 「，」と「'」が入力された時のため
                resultString = resultString.Replace("<c>", "，");
                resultString = resultString.Replace("<d>", "'");

                item._dialog = resultString;
                item._charaPosType = GetCharaPosType(ary[3]);
                //ウィンドウショットがに数値化
                item._windowType = int.Parse(ary[4]);
                // Appends to the ending block that AddQuest just created.
                int num = _questList.Count - 1;
                QuestData data2 = (QuestData)_questList[num];
                data2.AddEvent(item);
            }
        }
        #endregion
    }

    //クエストの情報を書き出す
    private QuestData AddQuest(string tag)
    {
        // Appends the new block, which becomes the target for the event lines that follow.
        QuestData data = new QuestData(tag);
        _questList.Add(data);
        return data;
    }

    //キャラクターデータがすでにあるか
	private bool IsCharaExist(int id)
    {
		// Does a linear scan of the boxed IDs. Each is unboxed to int and compared by value.
		foreach(int charaValue in _charaList)
        {
			if(charaValue == id)
            {
				return true;
            }
		}
		return false;
	}

    //立ち絵位置の取得
    private CharaPosType GetCharaPosType(string type)
    {
        // Needs an exact, case-sensitive single letter. Anything else, including lowercase,
        // returns Max.
        if (type == "L")
        {
            return CharaPosType.Left;
        }
        else if (type == "C")
        {
            return CharaPosType.Center;
        }
        else if (type == "R")
        {
            return CharaPosType.Right;
        }
        return CharaPosType.Max;
    }
    #endregion
}
