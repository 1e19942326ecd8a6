/*
 * Keeps an editable working copy of the player's party formations and card collection for the
 * party-edit, compose and sell screens, along with static sort and filter settings that those
 * screens share. The constructor deep-copies each stored form and builds one MemberData list per
 * party slot: that form's main members, then its subs, then every other owned card tagged None for
 * characters or SP for other card types. Screens request filtered, sorted views through the Get*
 * methods. Each of those copies the entries, sets the static sort-list mode from the filter, and
 * then runs FilterCards and SortCards in that order. Swaps, removals and compose or sell marks
 * change the per-party lists directly. ResetPartyMember then rewrites the copied form arrays from
 * list order and raises the flags that callers poll through IsFormationChanged,
 * IsPartyMemberChanged and IsOtherMemberChanged.
 */
#define DISP_DEBUG_LOG

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class for managing the PartyForm, AS WELL AS
/// the resources for the compose process
/// </summary>
public class PartyManager
{
    #region メニューアイテム表示形式設定
    /// <summary>
    /// カードリスト表示ソートのスキル種類
    /// </summary>
	private skillParameter.eSkillFilterType[] _sortAbilityTypeList_enum = null;

	//データ用(並び開始時リストに対して割り当てる)
	public static readonly string[] _sortTypeTxt = {
		"按团队顺序" ,
		"按获取顺序",
		"稀有度由高至低" ,
		"稀有度由低至高" ,
		"COST由高至低" ,
		"COST由低至高" ,
		"等级由高至低" ,
		"等级由低至高" ,
		"HP由高至低" ,
		"攻击力由高至低" ,
		"按名字顺序" ,
		"张数由多至少" ,
		"交易额由高至低" ,
		"交易额由低至高" ,
	};
	
	/// <summary>
	/// Filter-menu labels, one per FilterType value from None through GraphicDesigner in the same
	/// order, so a FilterType cast to int indexes its label; the 12 entries match FilterType.Max.
	/// </summary>
	public static readonly string[] _filterTypeTxt = {
		"全部显示" ,
		"仅显示战士" ,
		"仅显示骑士" ,
		"仅显示弓箭手" ,
		"仅显示魔法师" ,
		"仅显示牧师" ,
		"仅显示界限突破" ,
		"仅显示成长素材" ,
		"仅显示武器强化" ,
		"仅显示武器进化" ,
        "按声优分类" ,
		"按插画家分类" , 
	};

    
    /// <summary>
    /// 表示するカードリスト種別
    /// </summary>
    private static eSortListType _kSortListType = eSortListType.kNormal;
    /// <summary>
    /// ソートリスト種別を返す
    /// </summary>
    public static eSortListType sortListType
    { get{ return _kSortListType; } private set{ } }
    /// <summary>
    /// フィルターtypeに応じてソートリスト表示形式を設定する
    /// </summary>
    /// <param name="filter_type"></param>
    public static void setSortListType( FilterType filter_type )
    {
        // Only the two name-grouping filters select a non-normal mode; every other filter, None
        // included, resets the mode to kNormal, so a later sortTextArray read goes back to the
        // SortType labels. kAbilityType is never chosen by this method.
        switch (filter_type)
        {
            // A default label listed first still catches only values that no other case matches,
            // so its position does not change the result.
            default:
                _kSortListType = eSortListType.kNormal;
                break;
            case FilterType.VoiceActor:
                _kSortListType = eSortListType.kVoiceActor;
                break;
            case FilterType.GraphicDesigner:
                _kSortListType = eSortListType.kGraphicDesigner;
                break;
        }
    }
    /// <summary>
    /// フィルターtypeから適切な表示形式の種類を返す
    /// </summary>
    /// <param name="filter_type"></param>
    /// <returns></returns>
    public static eSortListType getSortListType(FilterType filter_type)
    {
        // Uses the same mapping as setSortListType but only reports the mode and leaves the static
        // _kSortListType untouched.
        switch (filter_type)
        {
            default:
                return eSortListType.kNormal;
            case FilterType.VoiceActor:
                return eSortListType.kVoiceActor;
            case FilterType.GraphicDesigner:
                return eSortListType.kGraphicDesigner;
        }
    }
    /// <summary>
    /// 声優一覧を記録
    /// </summary>
    private static string[] _sortVoiceActorList = null;
    /// <summary>
    /// 声優一覧を返す
    /// </summary>
	public static string[] sortVoiceActorList
    { get { return _sortVoiceActorList; } private set {} }

    /// <summary>
    /// 絵師一覧を記録
    /// </summary>
    private static string[] _sortGraphicDesignerList = null;
    /// <summary>
    /// 絵師一覧を返す
    /// </summary>
	public static string[] sortGraphicDesignerList
    { get { return _sortGraphicDesignerList; } private set {} }

    /// <summary>
    /// アビリティ一覧を記録
    /// </summary>
	private static string[] _sortAbilityTypeList = null;
    /// <summary>
    /// アビリティ一覧を返す
    /// </summary>
	public static string[] sortAbilityTypeList
    { get { return _sortAbilityTypeList; } private set { } }
    
    /// <summary>
    /// 現在有効な表示形式のリストを返す
    /// </summary>
    public static string[] sortTextArray
    {
        get
        {
            // Returns the label array for the current mode. In voice actor or illustrator mode the
            // entries are person names built by makeVoiceActorList or makeGraphicDesignerList, so
            // a chosen index selects a person rather than a SortType. Those arrays stay null until
            // a PartyManager has been constructed.
            switch (sortListType)
            {
                case eSortListType.kNormal :
                    return _sortTypeTxt;
                case eSortListType.kVoiceActor :
                    return _sortVoiceActorList;//声優
                case eSortListType.kGraphicDesigner :
                    return _sortGraphicDesignerList;//絵師
                case eSortListType.kAbilityType :
                    return _sortAbilityTypeList;
                default:
                    return _sortTypeTxt;
            }
        }
        // The empty private setter discards assignments; the value is always derived from
        // sortListType on each read.
        private set {}
    }
    
    /// <summary>
    /// 指定された表示形式・リスト類似の現在のソート index
    /// </summary>
    /// <param name="sort_list_type"></param>
    /// <param name="list_type"></param>
    /// <returns></returns>
    public static int getCardSortIndex(eSortListType sort_list_type, ListType list_type)
    {
        // Reads the stored choice for an explicitly given mode and, unlike the one-argument
        // overload, does not consult PlayerPrefs. list_type indexes arrays of length ListType.Max
        // (5), so passing ListType.Max itself throws IndexOutOfRangeException.
        int _sortType = 0;
        switch (sort_list_type)
        {
            case eSortListType.kNormal: 
            default:
			    //通常リストのソート index
                _sortType = (int)_cardSortType[(int)list_type];
                break;
            case eSortListType.kVoiceActor:
                //声優リストのソート index
                _sortType = _cardSortType_VoiceActor[(int)list_type];
                break;
            case eSortListType.kGraphicDesigner:
                //絵師リストのソート index
                _sortType = _cardSortType_GraphicDesigner[(int)list_type];
                break;
            case eSortListType.kAbilityType:
                _sortType = _cardSortType_AbilityType[(int)list_type];
                break;
        }
        return _sortType;
    }
    /// <summary>
    /// 現在の表示形式に応じたリストソート index を返す
    /// </summary>
    /// <param name="list_type"></param>
    /// <returns></returns>
    public static int getCardSortIndex(ListType list_type)
    {
        
        // Uses the current static mode instead of a parameter.
        int _sortType = 0;
        switch (sortListType)
        {
            case eSortListType.kNormal: 
            default:
                //これまでの形式を再チェック
                string _sp = "CardSortNormal_" + (int)list_type;
                if (PlayerPrefs.HasKey(_sp))
                {
                    _cardSortType[(int)list_type] = (SortType)PlayerPrefs.GetInt(_sp);
                }
			    //通常リストのソート index
                _sortType = (int)_cardSortType[(int)list_type];
                break;
            case eSortListType.kVoiceActor:
                //声優リストのソート index
                _sortType = _cardSortType_VoiceActor[(int)list_type];
                break;
            case eSortListType.kGraphicDesigner:
                //絵師リストのソート index
                _sortType = _cardSortType_GraphicDesigner[(int)list_type];
                break;
            case eSortListType.kAbilityType:
                _sortType = _cardSortType_AbilityType[(int)list_type];
                break;
        }
        return _sortType;
    }
    /// <summary>
    /// 指定された sort index を記録する
    /// </summary>
    /// <param name="list_type"></param>
    /// <param name="index"></param>
    public static void setCardSortIndex(ListType list_type, int index)
    {
        // Writes only into the slot for the current mode. Only normal-mode choices go to
        // PlayerPrefs; voice actor, illustrator and ability positions are kept in the static
        // arrays alone and are lost when the process ends.
        switch(sortListType)
        {
            case eSortListType.kNormal: 
            default:
                // The key format must match the one read back by getCardSortIndex(ListType).
                PlayerPrefs.SetInt("CardSortNormal_" + (int)list_type, index);
                _cardSortType[(int)list_type] = (SortType)index;
                break;
            case eSortListType.kVoiceActor:
                _cardSortType_VoiceActor[(int)list_type] = index;
                break;
            case eSortListType.kGraphicDesigner:
                _cardSortType_GraphicDesigner[(int)list_type] = index;
                break;
            case eSortListType.kAbilityType:
                _cardSortType_AbilityType[(int)list_type] = index;
                break;
        }
    }
    /// <summary>
    /// カードリスト表示ソートの表示形式種別
    /// </summary>
    public enum eSortListType
    {
        kNormal = 0,
        kVoiceActor = 1,
        kGraphicDesigner = 2,
        kAbilityType = 3,
    }

    /// <summary>
    /// 通常リストのカードリスト表示ソートの index
    /// </summary>
    private static SortType[] _cardSortType = {
        SortType.Default,//Party_Select
        SortType.Default,//Party_Other
        SortType.Default,//Compose_Base
        SortType.GetOrder,//Compose_Resource
        SortType.GetOrder,//Selling
    };
	
	/// <summary>
	/// Per-ListType positions chosen in the voice actor, illustrator and ability menus. The default
	/// of 0 selects the first name after makeVoiceActorList or makeGraphicDesignerList has sorted
	/// the names.
	/// </summary>
	private static int[] _cardSortType_VoiceActor = new int[(int)ListType.Max];
	private static int[] _cardSortType_GraphicDesigner = new int[(int)ListType.Max];
    private static int[] _cardSortType_AbilityType = new int[(int)ListType.Max];

	/// <summary>
    /// カードリストフィルタの index
    /// </summary>
	public static FilterType[] _cardFilterType =
        new FilterType[(int)ListType.Max];
    
    /// <summary>
    /// 声優リストをつくる
    /// </summary>
    /// <param name="org"></param>
	private void makeVoiceActorList(List<MemberData> org)
	{
        // Collects the distinct voice actors of character cards. Non-character cards and
        // characters whose voice_artist is null or empty are skipped. Only the dictionary keys are
        // used afterwards; the per-name member lists serve just to gather distinct names.
        Dictionary<string, List<MemberData>> _dic
            = new Dictionary<string, List<MemberData>>();
        foreach (var x in org)
        {
            if (x._cardInfo.type != CardType.Chara)
            {
                continue;
            }
            
            int _cid = x._cardInfo.ID;
            charaParameter _chara = DataManager.chara.get(_cid);
            string _voice = _chara.voice_artist;
            if (!(_voice != null && _voice.Length > 0))
            {
                continue;
            }

            bool _contains = _dic.ContainsKey(_voice);
            if (!_contains)
            {
                // A new name gets an empty list at once, so the lookup that follows always finds a
                // non-null entry.
                _dic.Add(_voice, new List<MemberData>());
            }

            List<MemberData> _list = _dic[_voice];
            {
                if (_list == null)
                {
                    _list = new List<MemberData>();
                    _dic.Add(_voice, _list);
                }
            }
            _list.Add(x);
        }
        // Copies the distinct names into the static array that sortTextArray exposes and
        // sort_voice_actor indexes, then orders them with string.CompareTo. For example, cards
        // voiced by "B", "A" and "B" give ["A", "B"], so menu position 0 means "A".
        _sortVoiceActorList = new string[_dic.Keys.Count];
        int _n = 0;
        foreach (string x in _dic.Keys)
        {
            _sortVoiceActorList[_n] = x;
            _n++;
        }
        System.Array.Sort(_sortVoiceActorList,
            ( x, y ) => { return x.CompareTo(y); }
        );
    }
    /// <summary>
    /// 絵師リストをつくる
    /// </summary>
    /// <param name="org"></param>
	private void makeGraphicDesignerList(List<MemberData> org)
	{
        // Works the same way as makeVoiceActorList but keys on the illustrator field and fills
        // _sortGraphicDesignerList.
        Dictionary<string, List<MemberData>> _dic
            = new Dictionary<string, List<MemberData>>();
        foreach (var x in org)
        {
            if (x._cardInfo.type != CardType.Chara)
            {
                continue;
            }

            int _cid = x._cardInfo.ID;
            charaParameter _chara = DataManager.chara.get(_cid);
			string _graphicDesigner = _chara.illustrator;
			if(!(_graphicDesigner != null && _graphicDesigner.Length > 0) )
			{
				continue;
			}
			
			bool _contains = _dic.ContainsKey(_graphicDesigner);
			if(!_contains)
			{
				_dic.Add(_graphicDesigner, new List<MemberData>());
			}
			
			List<MemberData> _list = _dic[_graphicDesigner];
			{
				if(_list == null)
				{
					_list = new List<MemberData>();
					_dic.Add(_graphicDesigner, _list);
				}
			}
			_list.Add(x);
        }
		// Each call rebuilds the static array from scratch, so constructing another PartyManager
		// replaces the names built by any earlier instance.
		_sortGraphicDesignerList = new string[_dic.Keys.Count];
        int _n=0;
        foreach (string x in _dic.Keys)
        {
			_sortGraphicDesignerList[_n] = x;
			_n++;
        }
        // Names are distinct dictionary keys, so the unstable Array.Sort still gives a
        // deterministic order.
        System.Array.Sort(_sortGraphicDesignerList,
            (x, y) => { return x.CompareTo(y); }
        );
	}
    #endregion

    /// <summary>
    /// Sizes _memberList and bounds the other-party loop in SortCards; _noStr has one numeral label
    /// per party slot, five entries to match.
    /// </summary>
    public static readonly int _maxPartySetNum = 5;
    public static readonly string[] _noStr =
    {
        "I", "II", "III", "IV", "V"
    };

	//役割・状態
	public enum CharacterType 
	{ 
		/// <summary>
		/// Party and Sub mark a card placed in a form's main or sub slots; the constructor uses
		/// None for any other character card and SP for any non-character card.
		/// </summary>
		Party, 
        Sub, 
        None, 
        SP, 
        Max,
	}
	/// <summary>
	/// A per-card mark, read and written on the main party's list only: Base is the card being
	/// upgraded, Resource marks a material, Sell marks a card queued for sale, and None means
	/// unmarked.
	/// </summary>
	public enum ComposeType 
	{ 
		Base, 
        Resource, 
        Sell, 
        None, 
        Max,
	}

	/// <summary>
	/// Identifies a list screen. Its int value indexes _cardSortType and the other per-list sort
	/// and filter arrays, and Max gives their length.
	/// </summary>
	public enum ListType
    {
		Party_Select,
		Party_Other,
		Compose_Base,
		Compose_Resource,
		Selling,
		Max,
	}

    /// <summary>
    /// Character ID of the card last marked Base through ChangeTypeCompose, or -1 until then. The
    /// LimitBreak filter keeps cards that share this ID.
    /// </summary>
    int _compBaseID;

    /// <summary>
    /// The order matches _sortTypeTxt label by label, so a menu position cast to SortType selects
    /// the sort. In name-grouping modes SortCards passes the same int on as a position in the name
    /// list.
    /// </summary>
    public enum SortType
    {
        //一般
        Default = 0,       //所持しているキャラ枠の順番
        GetOrder,       //入手した順（新しい順）
        Rarity_High,
        Rarity_Low,
        Cost_High,
        Cost_Low,
        Lv_High,
        Lv_Low,
        HP_High,
        Atk_High,

        //合成用
        //特選MIN以下で並び替え
        Name,
        /// <summary>
        /// Groups cards by character ID, with larger groups first (see SortCards).
        /// </summary>
        CardNum_High,       //カードの所持枚数順
        //特選MIN専用
        SellValue_High,
        SellValue_Low,
        Max
    }

    /// <summary>
    /// The order matches _filterTypeTxt. Warrior through Healer select by job index. LimitBreak
    /// selects copies of the compose base. CharaRein, WeaponRein and WeaponEvo select SP cards of
    /// the matching card type. VoiceActor and GraphicDesigner keep every card and switch the sort
    /// menu to names.
    /// </summary>
    public enum FilterType
    {
        None = 0,
        Warrior,
        Shield,
        Archery,
        Wizard,
        Healer,
        LimitBreak,
        CharaRein,
        WeaponRein,
        WeaponEvo,
	    VoiceActor,//声優単位で分ける
	    GraphicDesigner,//絵師単位で分ける
	    Max
    }

    /// <summary>
    /// One entry in a party's list: the CardInfo plus its party role and compose mark. The Get*
    /// methods return lists holding these same instances, so a mark set through a returned list is
    /// visible in _memberList too.
    /// </summary>
    public class MemberData
    {
		public CardInfo _cardInfo;
		public CharacterType _type;
		public ComposeType _composeType;

        public MemberData(CardInfo info, CharacterType type)
        {
            _cardInfo = info;
            _type = type;
            // The two-argument constructor always starts the card unmarked for compose.
            _composeType = ComposeType.None;
        }
        public MemberData(CardInfo info, CharacterType type, ComposeType composeType)
        {
            _cardInfo = info;
            _type = type;
            _composeType = composeType;
        }

        /// <summary>
        /// Looks up the rarity in the master table for the card's type. A card type not listed
        /// here, or a missing table row, yields 1.
        /// </summary>
        public int GetRarity()
        {
            int _cID = _cardInfo.ID;
            if (_cardInfo.type == CardType.Chara)
            {
                charaParameter _param = DataManager.chara.get(_cID);
                if(_param!=null)
                    return _param.rarity;
            }
            else if (_cardInfo.type == CardType.CharaReinforce)
            {
                charaReinParam _param = DataManager.chara.getReinforce(_cID);
                if(_param!=null)                
                    return _param.rarity;
            }
            else if (_cardInfo.type == CardType.WeaponEvolve)
            {
                weaponEvolve _param = DataManager.weapon.getEvolve(_cID);
                if(_param!=null)
                    return _param.rarity;
            }
            else if (_cardInfo.type == CardType.WeaponReinforce)
            {
                weaponReinforce _param = DataManager.weapon.getReinforce(_cID);
                if(_param!=null)                
                    return _param.rarity;
            }
            return 1;
        }
    }

    public PartyManager()
    {
        // Must run after DataManager.user.player is loaded, because it reads the card list, lock
        // flags, current form index and every stored form.
        DebugUtils.Log("PartyManager()", eDebugLogLevel.Verbose);
        CardInfo[] _playerCards = DataManager.user.player.card;
        // One list per party slot, each presized to the whole collection, because every owned card
        // ends up in every list.
        _memberList = new List<MemberData>[_maxPartySetNum];
        for (int i = 0; i < _maxPartySetNum; i++)
        {
            _memberList[i] = new List<MemberData>(_playerCards.Length);
        }

        // Snapshot of the card indices that are locked at construction. IsLockMemberChanged
        // compares the live lock flags against it, and nothing here refreshes it afterwards.
        _curLockedCard = new List<long>();
        for (int i = 0; i < _playerCards.Length; i++)
        {
            if (_playerCards[i].locked)
            {
                _curLockedCard.Add(_playerCards[i].idx);
            }
        }

        //メインパーティの特定
        _mainPartyIdx = DataManager.user.player.nowFormIdx;

        CardInfo _card = null;
        int _formNum = 0;
        bool _isContain = false;

        // Only the DeepCopy results are stored and later rewritten by ResetPartyMember; the form
        // returned by GetPartyForm is read only for membership.
        _forms = new PartyForm[DataManager.user.player.forms.Length];

        for (int i = 0; i < _forms.Length; i++)
        {
            _formNum = 0;
            PartyForm _form = DataManager.user.player.GetPartyForm(i);
            _forms[i] = _form.DeepCopy();

            //パーティ編成のメンバーを並び替える
            for (int j = 0; j < _form.mainForm.Length; j++)
            {
                // A negative slot value marks an empty slot and is skipped. Slots whose index
                // resolves to no card are skipped as well.
                if (_form.mainForm[j] < 0)
                {
                    continue;
                }
                _card = DataManager.user.player.GetCardInfoByIndex(_form.mainForm[j]);
                if (_card != null)
                {
                    // Main members are added first and subs second, so the head of each list
                    // reflects the formation in slot order. GetMainMemberArray and
                    // GetSubMemberArray rely on that list order.
                    _memberList[i].Add(new MemberData(_card, CharacterType.Party));
                    _formNum++;
                }
            }

            //サブキャラ
            for (int j = 0; j < _form.subForm.Length; j++)
            {
                if (_form.subForm[j] < 0)
                {
                    continue;
                }
                _card = DataManager.user.player.GetCardInfoByIndex(_form.subForm[j]);
                if (_card != null)
                {
                    _memberList[i].Add(new MemberData(_card, CharacterType.Sub));
                    _formNum++;
                }
            }

            //パーティ編成以外のメンバー
            for (int j = 0; j < _playerCards.Length; j++)
            {
                _isContain = false;
                _card = _playerCards[j];
                // Checking only the first _formNum entries is enough, because exactly those are
                // the main and sub members added above. The cost is cards times formation size for
                // each party.
                for (int k = 0; k < _formNum; k++)
                {
                    if (_memberList[i][k]._cardInfo.idx == _card.idx)
                    {
                        _isContain = true;
                        break;
                    }
                }
                if (!_isContain)
                {
                    // Cards outside the formation become None if they are characters and SP
                    // otherwise. As a result GetPartySelectMember and the compose base list can
                    // drop non-characters simply by excluding SP.
                    if (_card.type == CardType.Chara)
                    {
                        _memberList[i].Add(new MemberData(_card, PartyManager.CharacterType.None));
                    }
                    else
                    {
                        _memberList[i].Add(new MemberData(_card, PartyManager.CharacterType.SP));
                    }
                }
            }
        }

        // _mainPartyIdx must be a valid slot below _maxPartySetNum, or this indexing throws.
        DebugUtils.Log("cardNum = " + _playerCards.Length + ", listNum = " + _memberList[_mainPartyIdx].Count, eDebugLogLevel.Verbose);

        // Resets every per-list filter to None on each construction. Sort choices are left as they
        // were; InitSortType resets those.
        for (int i = 0; i < _cardFilterType.Length; i++)
        {
           _cardFilterType[i] = FilterType.None;
        }

        _changeTarget = null;
        // -1 means no compose base has been chosen yet.
        _compBaseID = -1;
        _isPartyMemberChanged = false;
        _isOtherMemberChanged = false;
        _needRegistParty = false;

		//声優・絵師リストをつくる
		makeVoiceActorList(_memberList[_mainPartyIdx]);
		// The name lists are built from the main party's list, which holds every owned card, so
		// they cover the whole collection regardless of formation.
		makeGraphicDesignerList(_memberList[_mainPartyIdx]);
    }
    
    /// <summary>
    /// 現状のメンバー総数を取得
    /// </summary>
    /// <returns></returns>
    public int GetTotalCardNum()
    {
        // Counts entries in the main party's list. The constructor makes that one entry per owned
        // card, and RemoveComposedCards lowers the count.
        return _memberList[_mainPartyIdx].Count;
    }
	
	/// <summary>
    /// メインパーティ番号を返す
    /// </summary>
    /// <returns></returns>
    public int MainPartyIdx 
    { 
        get
        {
            return _mainPartyIdx;
        }
    }
	
    /// <summary>
    /// メンバー全リストを返す
    /// パーティ編成・合成で使用
    /// </summary>
    /// <param name="sort"></param>
    /// <returns></returns>
    public List<MemberData> GetAllCards(SortType sort, FilterType filter)
    {
        // Builds a new list so that filtering and sorting never reorder _memberList itself, even
        // though the entries are shared.
        List<MemberData> _list = new List<MemberData>();
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
            _list.Add(_memberList[_mainPartyIdx][i]);
        }

        //フィルタ
        PartyManager.setSortListType( filter );
        if (filter != FilterType.None)
        {
            _list = FilterCards(ref _list, filter);
        }
        // An empty result comes back as null rather than an empty list, so callers must check for
        // null.
        if (_list.Count == 0)
        {
            return null;
        }

        //ソート
        SortCards(ref _list, sort, _mainPartyIdx);

        return _list;
    }

    /// <summary>
    /// メインメンバのCardIndex配列を返す
	/// <param name="partyIdx"></param>
    /// </summary>
    /// <returns></returns>
    public long[] GetMainMemberArray(int partyIdx)
    {
        // Returns four fixed slots filled in list order, with -1 for empty ones. For example, two
        // main members with indices 10 and 7 give {10, 7, -1, -1}. More than four Party entries
        // would throw IndexOutOfRangeException.
        long[] _mainMemArray = { -1, -1, -1, -1 };
        int _index = 0;
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == CharacterType.Party)
            {
                _mainMemArray[_index++] = _memberList[partyIdx][i]._cardInfo.idx;
            }
        }

        return _mainMemArray;
    }

    /// <summary>
    /// サブメンバのCardIndex配列を返す
	/// <param name="partyIdx"></param>
    /// </summary>
    /// <returns></returns>
    public long[] GetSubMemberArray(int partyIdx)
    {
        // Returns two fixed slots for subs, filled in list order with -1 for empty ones. A third
        // Sub entry would throw IndexOutOfRangeException.
        long[] _subMemArray = { -1, -1 };
        int _index = 0;
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == CharacterType.Sub)
            {
                _subMemArray[_index++] = _memberList[partyIdx][i]._cardInfo.idx;
            }
        }

        return _subMemArray;
    }

    /// <summary>
    /// パーティメンバーを返す
	/// <param name="partyIdx"></param>
    /// </summary>
    /// <returns></returns>
    public List<MemberData> GetPartyMember(int partyIdx)
    {
        List<MemberData> _list = new List<MemberData>();
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == CharacterType.Party)
            {
                _list.Add(_memberList[partyIdx][i]);
            }
        }
        // Returns null rather than an empty list; SortCards checks for null before iterating.
        if (_list.Count == 0)
        {
            return null;
        }
        return _list;
    }

    /// <summary>
    /// パーティメンバー数を返す
	/// <param name="partyIdx"></param>
    /// </summary>
    /// <returns></returns>
    public int GetPartyMemberNum(int partyIdx)
    {
        // Counts Party entries without building a list, so an empty party gives 0 rather than
        // null.
        int _cnt = 0;
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == CharacterType.Party)
            {
                _cnt++;
            }
        }
        return _cnt;
    }

    /// <summary>
    /// サブキャラを返す
	/// <param name="partyIdx"></param>
    /// </summary>
    /// <returns></returns>
    public List<MemberData> GetSubMember(int partyIdx)
    {
        List<MemberData> _list = new List<MemberData>();
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == CharacterType.Sub)
            {
                _list.Add(_memberList[partyIdx][i]);
            }
        }
        if (_list.Count == 0)
        {
            return null;
        }
        return _list;
    }

    /// <summary>
    /// サブキャラ数を返す
	/// <param name="partyIdx"></param>
    /// </summary>
    /// <returns></returns>
    public int GetSubMemberNum(int partyIdx)
    {
        int _cnt = 0;
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == CharacterType.Sub)
            {
                _cnt++;
            }
        }
        return _cnt;
    }

    /// <summary>
    /// パーティ選択用メンバーを返す
    /// </summary>
    /// <returns></returns>
    public List<MemberData> GetPartySelectMember(int partyIdx, SortType sort, FilterType filter)
    {
        // Excludes SP cards, so only characters are offered: main members, subs and unassigned
        // characters of that form.
        List<MemberData> _list = new List<MemberData>();
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type != CharacterType.SP)
            {
                _list.Add(_memberList[partyIdx][i]);
            }
        }

        //フィルタ
        setSortListType(filter);
        if (filter != FilterType.None)
        {
            _list = FilterCards(ref _list, filter);
        }

        if (_list.Count == 0)
        {
            return null;
        }

        SortCards(ref _list, sort, partyIdx);
        return _list;
    }

    /// <summary>
    /// その他のメンバーを返す
    /// </summary>
    /// <returns></returns>
    public List<MemberData> GetOtherMember(int partyIdx, SortType sort, FilterType filter)
    {
        // Returns everything outside the given form's main and sub slots, meaning None characters
        // plus SP cards. Note that setSortListType below changes the shared static mode even when
        // this is called from inside SortCards.
        List<MemberData> _list = new List<MemberData>();
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type != CharacterType.Party
                && _memberList[partyIdx][i]._type != CharacterType.Sub)
            {
                _list.Add(_memberList[partyIdx][i]);
            }
        }

        //フィルタ
        setSortListType(filter);
        if (filter != FilterType.None)
        {
            _list = FilterCards(ref _list, filter);
        }

        if (_list.Count == 0)
        {
            return null;
        }

        SortCards(ref _list, sort, partyIdx);

        return _list;
    }

    /// <summary>
    /// 合成基礎選択用リストを返す
    /// </summary>
    /// <returns></returns>
    public List<MemberData> GetComposeBaseList(SortType sort, FilterType filter)
    {
        // Offers every non-SP card of the main party as a compose base, including characters
        // currently in a formation.
        List<MemberData> _list = new List<MemberData>();
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
			if(_memberList[_mainPartyIdx][i]._type != CharacterType.SP)
			{
				_list.Add(_memberList[_mainPartyIdx][i]);
			}
        }

        //フィルタ
		setSortListType( filter );//ソートリスト表示形式をフィルターに合わせて変更
        if (filter != FilterType.None)
        {
            _list = FilterCards(ref _list, filter);
        }

        if (_list.Count == 0)
        {
            return null;
        }

        SortCards(ref _list, sort, _mainPartyIdx);

        return _list;
    }

    /// <summary>
    /// 合成用に選択中のカードリストを返す
    /// </summary>
    /// <returns></returns>
    public List<MemberData> GetComposeCharaList(SortType sort, FilterType filter)
    {
        // Unlike the base list, this keeps SP material cards as well as characters.
        List<MemberData> _list = new List<MemberData>();
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
			// Every card but the base can be offered as material.
			if(_memberList[_mainPartyIdx][i]._composeType != ComposeType.Base)
			{
				_list.Add(_memberList[_mainPartyIdx][i]);
			}
        }

        //フィルタ
		setSortListType( filter );//ソートリスト表示形式をフィルターに合わせて変更
        if (filter != FilterType.None)
        {
            _list = FilterCards(ref _list, filter);
        }

        if (_list.Count == 0)
        {
            return null;
        }

        SortCards(ref _list, sort, _mainPartyIdx);

        return _list;
    }

    /// <summary>
    /// 合成素材選択中のカードを配列で返す
    /// </summary>
    /// <returns></returns>
    public MemberData[] GetComposeResources()
    {
        // Returns null when nothing is marked Resource. The array is new, but its elements are the
        // live entries.
        List<MemberData> _list = new List<MemberData>();
		for (int i = 0; i < (int)_memberList[_mainPartyIdx].Count; i++)
        {
            if (_memberList[_mainPartyIdx][i]._composeType
                == ComposeType.Resource)
            {
                _list.Add(_memberList[_mainPartyIdx][i]);
            }
        }
        if (_list.Count == 0)
        {
            return null;
        }

        return _list.ToArray();
    }

    /// <summary>
    /// Counts entries marked Resource without allocating; returns 0 when none are marked.
    /// </summary>
    public int GetComposeResourceNum()
    {
        int _cnt = 0;
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
            if (_memberList[_mainPartyIdx][i]._composeType 
                == ComposeType.Resource)
            {
               _cnt ++;
            }
        }
        return _cnt;
    }

    /// <summary>
    /// 売却選択中のカードを配列で返す
    /// </summary>
    /// <returns></returns>
    public MemberData[] GetSellingCards()
    {
        // Returns null when nothing is marked Sell; otherwise a new array of the live entries.
        List<MemberData> _list = new List<MemberData>();
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
            if (_memberList[_mainPartyIdx][i]._composeType
                == ComposeType.Sell)
            {
                _list.Add(_memberList[_mainPartyIdx][i]);
            }
        }
        if (_list.Count == 0)
        {
            return null;
        }
        return _list.ToArray();
    }

    public int GetSellingCardNum()
    {
        int _cnt = 0;
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
            if (_memberList[_mainPartyIdx][i]._composeType
                == ComposeType.Sell)
            {
                _cnt++;
            }
        }
        return _cnt;
    }

    /// <summary>
    /// Clears every mark on the main list, Base included. _compBaseID keeps its last value.
    /// </summary>
    public void ResetComposeState()
    {
        DebugUtils.Log("ResetComposeState()", eDebugLogLevel.Verbose);
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
            _memberList[_mainPartyIdx][i]._composeType = ComposeType.None;
        }
    }

    /// <summary>
    /// Keeps the Base mark and clears Resource and Sell marks on every other entry.
    /// </summary>
    public void ResetResourceList()
    {
        DebugUtils.Log("ResetResourceList()", eDebugLogLevel.Verbose);
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
            if (_memberList[_mainPartyIdx][i]._composeType == ComposeType.Base)
            {
                continue;
            }
            _memberList[_mainPartyIdx][i]._composeType = ComposeType.None;
        }
    }

    /// <summary>
    /// Sums the master-table cost of main and sub members. Only character cards can hold those
    /// roles, so each lookup is a character row.
    /// </summary>
    public int GetTotalPartyCost(int partyIdx)
    {
        int _sumCost = 0;
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == PartyManager.CharacterType.Party
                || _memberList[partyIdx][i]._type == PartyManager.CharacterType.Sub)
            {
                charaParameter _cp = DataManager.chara.get(_memberList[partyIdx][i]._cardInfo.ID);
                _sumCost += _cp.cost;
            }
        }
        return _sumCost;
    }

    /// <summary>
    /// Compares character ID rather than card index, so owning a second copy of a character that is
    /// already in the party still returns true.
    /// </summary>
    public bool IsExistInParty(int partyIdx, int charaID)
    {
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == PartyManager.CharacterType.Party
                || _memberList[partyIdx][i]._type == PartyManager.CharacterType.Sub)
            {
                if (_memberList[partyIdx][i]._cardInfo.ID == charaID)
                {
                    DebugUtils.Log("Exist in Party: id = " + charaID, eDebugLogLevel.Verbose);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Looks the card up by index in the main list. It returns false both for a card without the
    /// Resource mark and for an index that is not in the list. The assert treats index 0 as
    /// invalid.
    /// </summary>
    public bool IsComposeResource(long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
            if (_memberList[_mainPartyIdx][i]._cardInfo.idx == cardIdx)
            {
                if (_memberList[_mainPartyIdx][i]._composeType == ComposeType.Resource)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Follows the same lookup as IsComposeResource but tests the Sell mark.
    /// </summary>
    public bool IsSellingCard(long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        for (int i = 0; i < _memberList[_mainPartyIdx].Count; i++)
        {
            if (_memberList[_mainPartyIdx][i]._cardInfo.idx == cardIdx)
            {
                if (_memberList[_mainPartyIdx][i]._composeType == ComposeType.Sell)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the card's 0-based position among Party entries in list order; _p starts at -1 and
    /// is incremented before the match test. For example, the third Party entry returns 2, and a
    /// card outside the main slots returns -1.
    /// </summary>
    public int GetMainPartyIdx(int partyIdx, long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        int _p = -1;
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == PartyManager.CharacterType.Party)
            {
                _p++;
                if (_memberList[partyIdx][i]._cardInfo.idx == cardIdx)
                {
                    return _p;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Sub positions are offset by 4, the length of the main array. The first Sub entry returns 0 +
    /// 4 = 4 and the second returns 5.
    /// </summary>
    public int GetSubPartyIdx(int partyIdx, long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        int _p = -1;
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._type == PartyManager.CharacterType.Sub)
            {
                _p++;
                if (_memberList[partyIdx][i]._cardInfo.idx == cardIdx)
                {
                    return _p + 4;
                }
            }
        }
        return -1;
    }

    public PartyManager.CharacterType GetCharaType(int partyIdx, long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._cardInfo.idx == cardIdx)
            {
                return _memberList[partyIdx][i]._type; ;
            }
        }
        // A card that is not found reports None, which cannot be told apart from an unassigned
        // character.
        return PartyManager.CharacterType.None;
    }

    /// <summary>
    /// Scans every party. The first entry with this index decides for that party: if it is not
    /// Party or Sub, the inner loop breaks and the search moves on to the next party.
    /// </summary>
    public bool ExistInAnyPartyDeck(long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        for (int j = 0; j < _memberList.Length; j++)
        {
            for (int i = 0; i < _memberList[j].Count; i++)
            {
                if (_memberList[j][i]._cardInfo.idx == cardIdx)
                {
                    if (_memberList[j][i]._type == PartyManager.CharacterType.Party
                        || _memberList[j][i]._type == PartyManager.CharacterType.Sub)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same scan as ExistInAnyPartyDeck but counts only main slots.
    /// </summary>
    public bool ExistInAnyMainMember(long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        for (int j = 0; j < _memberList.Length; j++)
        {
            for (int i = 0; i < _memberList[j].Count; i++)
            {
                if (_memberList[j][i]._cardInfo.idx == cardIdx)
                {
                    if (_memberList[j][i]._type == PartyManager.CharacterType.Party)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same scan as ExistInAnyPartyDeck but counts only sub slots.
    /// </summary>
    public bool ExistInAnySubMember(long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        for (int j = 0; j < _memberList.Length; j++)
        {
            for (int i = 0; i < _memberList[j].Count; i++)
            {
                if (_memberList[j][i]._cardInfo.idx == cardIdx)
                {
                    if (_memberList[j][i]._type == PartyManager.CharacterType.Sub)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        return false;
    }

    public void SetChangeTarget(CardListItem target)
    {
        // Selecting a different item raises both refresh flags so the party and other lists get
        // redrawn; re-selecting the current item changes nothing. Passing null clears the
        // selection.
        if (_changeTarget != target)
        {
            _isPartyMemberChanged = true;
            _isOtherMemberChanged = true;
        }
        _changeTarget = target;
    }

    public CardListItem GetChangeTarget()
    {
        return _changeTarget;
    }

    public bool RemoveFromParty(int partyIdx)
    {
        // Returns false without changing anything when nothing is selected.
        if (_changeTarget == null)
        {
            DebugUtils.Log("PartyManager.ChangeTypeParty(): PartyChangeTarget == null", eDebugLogLevel.Verbose);
            return false;
        }
        PartyManager.CharacterType _t1 = _changeTarget.GetCharaType();
        // The selected card must be in this party's list; otherwise RemoveAt receives -1 and
        // throws ArgumentOutOfRangeException.
        int _idx = GetMemberDataIdx(partyIdx, _changeTarget.GetCardInfo().idx);
        _memberList[partyIdx].RemoveAt(_idx);
        // The entry moves to the end of the list as a fresh None entry, so any compose mark it had
        // is dropped. ResetPartyMember then rebuilds the slot arrays without it.
        _memberList[partyIdx].Add(new MemberData(_changeTarget.GetCardInfo(), PartyManager.CharacterType.None));
        DebugUtils.Log("Removing MemberData at: " + _idx + ", charaID = " + _changeTarget.GetCardInfo().ID + ", type = " + _t1.ToString(), eDebugLogLevel.Verbose);
        ResetPartyMember(partyIdx);
        _changeTarget = null;
        return true;
    }

    public bool ChangeTypeParty(int partyIdx, CardListItem target)
    {
        if (_changeTarget == null || target == null)
        {
            DebugUtils.Log("PartyManager.ChangeTypeParty(): PartyChangeTarget == null", eDebugLogLevel.Verbose);
            return false;
        }

        // target must be in this party's list; -1 here would make RemoveAt or the indexer below
        // throw.
        int _idx1 = GetMemberDataIdx(partyIdx, target.GetCardInfo().idx);
        //ターゲットがリスト要素でないとき
        if (_changeTarget.GetCardInfo() == null)
        {
            // The selected item is an empty slot. The target's entry is removed and re-added at
            // the end with the slot's role, so it becomes the last member of that role in list
            // order and in the rebuilt form array.
            _memberList[partyIdx].RemoveAt(_idx1);
            _memberList[partyIdx].Add(new MemberData(target.GetCardInfo(), _changeTarget.GetCharaType()));
        }
        //ターゲットがリスト要素
        else
        {
            // Both items are list entries. The CardInfo references are exchanged between the two
            // entries instead of their roles, so each position keeps its role and compose mark
            // while the cards trade places. For example, a main entry holding card A and a None
            // entry holding card B become main B and None A.
            int _idx2 = GetMemberDataIdx(partyIdx, _changeTarget.GetCardInfo().idx);

            DebugUtils.Log("idx(" + _idx2 + "): id = " + _memberList[partyIdx][_idx2]._cardInfo.ID
                + ", idx(" + _idx1 + "): id = " + _memberList[partyIdx][_idx1]._cardInfo.ID, eDebugLogLevel.Verbose);
            CardInfo _i1 = target.GetCardInfo();
            CardInfo _i2 = _changeTarget.GetCardInfo();

            _memberList[partyIdx][_idx2]._cardInfo = _i1;
            _memberList[partyIdx][_idx1]._cardInfo = _i2;

            DebugUtils.Log("idx(" + _idx2 + "): id = " + _memberList[partyIdx][_idx2]._cardInfo.ID
                + ", idx(" + _idx1 + "): id = " + _memberList[partyIdx][_idx1]._cardInfo.ID, eDebugLogLevel.Verbose);
        }

        ResetPartyMember(partyIdx);
        _changeTarget = null;
        return true;
    }

    private void ResetPartyMember(int partyIdx)
    {
        // Commit step after any formation edit. It must follow every role or order change, or the
        // arrays in _forms will disagree with _memberList.
        _isPartyMemberChanged = true;
        _isOtherMemberChanged = true;
        _forms[partyIdx].mainForm = GetMainMemberArray(partyIdx);
        _forms[partyIdx].subForm = GetSubMemberArray(partyIdx);
        _needRegistParty = true;
    }

    public void ResetMainPartyList(int partyIdx)
    {
        // Also writes the index straight into player data. Compose marks are stored per list, so
        // marks set on the previous main list stay there and are not visible from the new one.
        _mainPartyIdx = partyIdx;
        DataManager.user.player.nowFormIdx = partyIdx;
        _isPartyMemberChanged = true;
        _isOtherMemberChanged = true;
        _needRegistParty = true;
    }

    int GetMemberDataIdx(int partyIdx, long cardIdx)
    {
        DebugUtils.Assert(cardIdx != 0, "指定了无效的CardIndex:" + cardIdx);
        // _c always equals i, so this returns the list position of the first entry with the given
        // card index, or -1 if there is none.
        int _c = 0;
        for (int i = 0; i < _memberList[partyIdx].Count; i++)
        {
            if (_memberList[partyIdx][i]._cardInfo.idx == cardIdx)
            {
                return _c;
            }
            _c++;
        }
        return -1;
    }

    public bool IsFormationChanged()
    {
        // Raised by ResetPartyMember and ResetMainPartyList; only the constructor sets it back to
        // false.
        return _needRegistParty;
    }

    public long[] setLocked
    {
        get
        {
            // Returns a fresh array of the newly locked indices from the latest
            // IsLockMemberChanged call, or null before that call has run.
            return _locked == null
                ? null : _locked.ToArray();
        }
    }
    public long[] setUnlocked
    {
        get
        {
            // Returns the newly unlocked indices in the same way, or null before
            // IsLockMemberChanged has run.
            return _unlocked == null
                ? null : _unlocked.ToArray();
        }
    }
    public PartyForm[] setForm
    {
        get
        {
            // Returns the internal array itself, not a copy, so a caller's changes to the forms
            // affect this manager too.
            return _forms;
        }
    }

    /// <summary>
    /// Compares current lock flags against the construction snapshot and refills _locked and
    /// _unlocked on every call. For example, a snapshot of {5, 9} with {9, 12} locked now gives
    /// locked {12} and unlocked {5}. Cards that are no longer in the player's card list are not
    /// reported.
    /// </summary>
    public bool IsLockMemberChanged()
    {
        if (_curLockedCard == null)
        {
            return false;
        }

        CardInfo[] _playerCards = DataManager.user.player.card;
        _locked = new List<long>();
        _unlocked = new List<long>();
        for (int i = 0; i < _playerCards.Length; i++)
        {
            if (_playerCards[i].locked)
            {
                //追加
                if (!_curLockedCard.Contains(_playerCards[i].idx))
                {
					_locked.Add(_playerCards[i].idx);
                }

            }
            else
            {
                if (_curLockedCard.Contains(_playerCards[i].idx))
                {
                    _unlocked.Add(_playerCards[i].idx);
                }
            }
        }

        return (_locked.Count > 0 || _unlocked.Count > 0);
    }

    public bool IsPartyMemberChanged()
    {
        return _isPartyMemberChanged;
    }

    /// <summary>
    /// Screens clear each flag after redrawing. SetChangeTarget, ResetPartyMember and
    /// ResetMainPartyList raise them again.
    /// </summary>
    public void ClearChangedFlgParty()
    {
        _isPartyMemberChanged = false;
    }

    public bool IsOtherMemberChanged()
    {
        return _isOtherMemberChanged;
    }

    public void ClearChangedFlgOther()
    {
        _isOtherMemberChanged = false;
    }

    /// <summary>
    /// Marks a card in the main list only. A card index that is not found is logged and ignored,
    /// yet a Base request still records the ID. Setting Base does not clear an earlier Base mark on
    /// another card.
    /// </summary>
    public void ChangeTypeCompose(CardInfo target, ComposeType typeTo)
    {
        DebugUtils.Assert(target != null, "PartyManager.ChangeTypeCompose: target == null");

        int _idx = GetMemberDataIdx(_mainPartyIdx, target.idx);
        DebugUtils.Log("ChangeTypeCompose: targetID = " + target.ID + ", targetIdx = " + target.idx + ", memberIdx = " + _idx + ", typeTO = " + typeTo.ToString(), eDebugLogLevel.Verbose);
        if (_idx >= 0)
        {
            _memberList[_mainPartyIdx][_idx]._composeType = typeTo;
        }

        if (typeTo == ComposeType.Base)
        {
           _compBaseID = target.ID;
        }
    }

    /// <summary>
    /// ComposeSetで設定したカードを除外
    /// </summary>
    /// <param name="type"></param>
    public void RemoveComposedCards(ComposeType type)
    {
        // Walks the list backwards so that RemoveAt only shifts entries that have already been
        // visited.
        bool _needResetPMList = false;
        for (int i = _memberList[_mainPartyIdx].Count - 1; i >= 0; i--)
        {
            if (_memberList[_mainPartyIdx][i]._composeType == type)
            {
                if (_memberList[_mainPartyIdx][i]._type == PartyManager.CharacterType.Party
                    || _memberList[_mainPartyIdx][i]._type == PartyManager.CharacterType.Sub)
                {
                    _needResetPMList = true;
                }
                // Only the main party's list loses the card; the other parties' lists keep their
                // entries for it.
                _memberList[_mainPartyIdx].RemoveAt(i);
            }
        }
        // The form arrays are rebuilt only if a removed card held a main or sub slot.
        if (_needResetPMList)
        {
            ResetPartyMember(_mainPartyIdx);
        }
    }

    /// <summary>
    /// Restores the in-memory defaults: GetOrder for the resource and sell lists, Default for the
    /// others, and no filter anywhere. Values saved in PlayerPrefs remain, so
    /// getCardSortIndex(ListType) reloads them the next time normal mode is read.
    /// </summary>
    public static void InitSortType()
    {
        for (int i = 0; i < _cardSortType.Length; i++)
        {
            if (i == (int)ListType.Compose_Resource
                || i == (int)ListType.Selling)
            {
                _cardSortType[i] = SortType.GetOrder;
            }
            else
            {
                _cardSortType[i] = SortType.Default;
            }
        }

        for (int i = 0; i < _cardFilterType.Length; i++)
        {
            _cardFilterType[i] = FilterType.None;
        }
    }

    /// <summary>
    /// カード一覧をフィルタで絞り込んで返す
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    private List<MemberData> FilterCards(ref List<MemberData> org, FilterType type)
    {
        if (type == FilterType.None)
        {
            return org;
        }

        // The mode goes back to normal first; only the VoiceActor and GraphicDesigner branches set
        // it to anything else.
        PartyManager._kSortListType = eSortListType.kNormal;
        List<MemberData> _filterd = new List<MemberData>(org.Count);

        //強化・進化素材フィルタ
        if (type == FilterType.CharaRein
            || type == FilterType.WeaponRein
            || type == FilterType.WeaponEvo)
        {
            // Material filters keep only SP cards whose card type matches: CharaRein gives
            // CharaReinforce (the initial value), WeaponRein gives WeaponReinforce, and WeaponEvo
            // gives WeaponEvolve.
            CardType _t;
            CardType _FILTER_TYPE = CardType.CharaReinforce;
            if (type == FilterType.WeaponRein)
            {
                _FILTER_TYPE = CardType.WeaponReinforce;
            }
            else if (type == FilterType.WeaponEvo)
            {
                _FILTER_TYPE = CardType.WeaponEvolve;
            }
            foreach (var x in org)
            {
                if (x._type != CharacterType.SP)
                {
                    continue;
                }

                _t = x._cardInfo.type;
                if (_t == _FILTER_TYPE)
                {
                    _filterd.Add(x);
                }

            }
        }
        //特選品MIN影響元フィルタ
        else if (type == FilterType.LimitBreak)
        {
            // Without a base selected in SeqCompose this returns an empty list, which callers turn
            // into null. Otherwise it keeps non-SP cards whose character ID equals _compBaseID,
            // including the base card itself if it is in the input.
            if (SeqCompose._baseCharaIdx < 0)
            {
                return _filterd;
            }
            foreach (var x in org)
            {
                if (x._type == CharacterType.SP)
                {
                    continue;
                }

                if (x._cardInfo.ID == _compBaseID)
                {
                    _filterd.Add(x);
                }
            }
        }
        //声優
        else if (type == FilterType.VoiceActor)
        {
            // The name-grouping filters return the input unchanged and only switch the mode;
            // SortCards then keeps just one person's cards.
            PartyManager._kSortListType
                = PartyManager.eSortListType.kVoiceActor;
            return org;
        }
        //絵師
        else if (type == FilterType.GraphicDesigner)
        {
            PartyManager._kSortListType
                = PartyManager.eSortListType.kGraphicDesigner;
            return org;
        }
        //キャラフィルタ
        else
        {
            // Maps the filter to the master-table job index: Archery 1, Wizard 2, Healer 3, Shield
            // 4, and 0 for Warrior or any other value that reaches this branch.
            int _FILTER_JOB_INDEX = 0;
            if (type == FilterType.Shield)
            {
                _FILTER_JOB_INDEX = 4;
            }
            else if (type == FilterType.Archery)
            {
                _FILTER_JOB_INDEX = 1;
            }
            else if (type == FilterType.Wizard)
            {
                _FILTER_JOB_INDEX = 2;
            }
            else if (type == FilterType.Healer)
            {
                _FILTER_JOB_INDEX = 3;
            }

            charaParameter _c = null;
            charaReinParam _r = null;
            foreach (var x in org)
            {
                // SP cards take part only if they are character reinforcement cards whose own
                // jobtype matches; every other SP card is dropped.
                if (x._type == CharacterType.SP)
                {
                    if (x._cardInfo.type != CardType.CharaReinforce)
                    {
                        continue;
                    }

                    _r = DataManager.chara.getReinforce(x._cardInfo.ID);
                    if (_r != null)
                    {
                        if (_r.jobtype == _FILTER_JOB_INDEX)
                        {
                            _filterd.Add(x);
                        }
                    }

                }
                else
                {
                    _c = DataManager.chara.get(x._cardInfo.ID);
                    if (_c != null)
                    {
                        if (_c.jobtype == _FILTER_JOB_INDEX)
                        {
                            _filterd.Add(x);
                        }
                    }

                }
            }
        }
        return _filterd;
    }

    //声优シートのデータを直接を返す
	void sort_voice_actor(ref List<MemberData> org, int index)
	{
        // index is the position chosen in the voice actor menu, and values past the end fall back
        // to 0. With no names at all, reading index 0 throws IndexOutOfRangeException.
        if (index >= _sortVoiceActorList.Length)
        {
            index = 0;
        }
        string _name = _sortVoiceActorList[index];

        List<MemberData> _list = new List<MemberData>();

        foreach (var x in org)
        {
            if (x._cardInfo.type != CardType.Chara)
            {
                continue;
            }

            int _cid = x._cardInfo.ID;
            charaParameter _chara = DataManager.chara.get(_cid);
            string _voice = _chara.voice_artist;
            // Keeps only character cards voiced by exactly that name, ordered by name.
            if (_voice == _name)
            {
                _list.Add(x);
            }
        }

        //キャラ情報で名前で比較
        _list.Sort(
            (x,y) => 
            {
                string _nX = getNameFromMemberData(x);
                string _nY = getNameFromMemberData(y);
                int _n = _nX.CompareTo(_nY);
                return _n;
            }
        );
        // Replaces the caller's list through ref even when it is empty, so the Get* methods can
        // return an empty list here rather than null.
        org = _list;
	}
    //絵師を直接を返す
	void sort_graphic_designer(ref List<MemberData> org, int index)
	{
        // Works the same way as sort_voice_actor, using the illustrator list and each character's
        // illustrator field.
        if (index >= _sortGraphicDesignerList.Length)
        {
            index = 0;
        }
        string _name = _sortGraphicDesignerList[index];

        List<MemberData> _list = new List<MemberData>();

        foreach (var x in org)
        {
            if (x._cardInfo.type != CardType.Chara)
            {
                continue;
            }

            int _cid = x._cardInfo.ID;
            charaParameter _chara = DataManager.chara.get(_cid);
            string _voice = _chara.illustrator;
            if (_voice == _name)
            {
                _list.Add(x);
            }
        }

        //キャラ情報で名前で比較
        _list.Sort(
            (x,y) => 
            {
                string _nX = getNameFromMemberData(x);
                string _nY = getNameFromMemberData(y);
                int _n = _nX.CompareTo(_nY);
                return _n;
            }
        );
        org = _list;
	}
    
    private void SortCards(ref List<MemberData> org, SortType type, int partyIdx)
    {
        // In name-grouping modes the SortType switch is skipped and type's int is treated as a
        // name position. Other types sort org in place, except Default and CardNum_High, which
        // build new lists and replace org only when the result is non-empty.
        DebugUtils.Log("SortCards: type = " + type.ToString(), eDebugLogLevel.Verbose);

        //声優
        switch (sortListType)
        {
            case eSortListType.kVoiceActor:
                sort_voice_actor(ref org, (int)type);
                return;
            case eSortListType.kGraphicDesigner:
                sort_graphic_designer(ref org, (int)type);
                return;
            default:
                break;
        }


        switch (type)
        {
            case SortType.Lv_High:
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareLvDscending));
                break;

            case SortType.Lv_Low:
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareLvAscending));
                break;

            case SortType.HP_High:
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareHpDescending));
                break;

            case SortType.Atk_High:
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareAtkDescending));
                break;

            case SortType.Rarity_High:
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareRarityDscending));
                break;

            case SortType.Rarity_Low:
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareRarityAscending));
                break;

            case SortType.Cost_High:
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareCostDscending));
                break;

            case SortType.Cost_Low:
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareCostAscending));
                break;

            case SortType.Default:
                // Builds the display order: the selected change target first, then this party's
                // main members, its subs, members of other parties, and finally everything else.
                // Each card is added only if it is in org and not already placed.
                List<MemberData> _tmp = new List<MemberData>(org.Count);
                //選択したプレーヤー
                if (_changeTarget != null)
                {
                    MemberData _target = _changeTarget.GetMemberData();
                    if (_target._cardInfo != null)
                    {
                        if (IsExist(org, _target))
                        {
                            _tmp.Add(_target);
                        }
                    }
                }

                //パーティ
                List<PartyManager.MemberData> _list = GetPartyMember(partyIdx);
                List<PartyManager.MemberData> _subList = GetSubMember(partyIdx);
                // This call resets the static mode to kNormal through setSortListType(None) and
                // sorts _other by ascending card index, so the final group comes out in index
                // order.
                List<PartyManager.MemberData> _other = GetOtherMember(partyIdx, SortType.Max, FilterType.None);

                if (_list != null)
                {
                    for (int i = 0; i < _list.Count; i++)
                    {
                        if (IsExist(org, _list[i]) && !IsExist(_tmp, _list[i]))
                        {
                            _tmp.Add(_list[i]);
                        }
                    }
                }
                if (_subList != null)
                {
                    for (int i = 0; i < _subList.Count; i++)
                    {
                        if (IsExist(org, _subList[i]) && !IsExist(_tmp, _subList[i]))
                        {
                            _tmp.Add(_subList[i]);
                        }
                    }
                }

                //他のパーティ
                int _idx = -1;
                // Members of other formations are placed using the matching entry from _other
                // rather than the other party's own entry. That keeps this party's role and
                // compose mark on what is added.
                for (int i = 0; i < _maxPartySetNum; i++)
                {
                    if (i == partyIdx)
                    {
                        //既にリスト化しているので、スキップ
                        continue;
                    }

                    _list = GetPartyMember(i);
                    if (_list != null)
                    {
                        for (int j = 0; j < _list.Count; j++)
                        {
                            if (IsExist(org, _list[j]) && !IsExist(_tmp, _list[j]))
                            {
                                //GetPartyMember, GetSubMemberは、_memberListを参照しているだけだから、idx で検索できない
                                _idx = FindMemberDataIdx(_other, _list[j]._cardInfo.idx);
                                if (_idx >= 0)
                                {
                                    _tmp.Add(_other[_idx]);
                                }
                            }
                        }
                    }
                    _subList = GetSubMember(i);
                    if (_subList != null)
                    {
                        for (int j = 0; j < _subList.Count; j++)
                        {
                            if (IsExist(org, _subList[j]) && !IsExist(_tmp, _subList[j]))
                            {
                                _idx = FindMemberDataIdx(_other, _subList[j]._cardInfo.idx);
                                if (_idx >= 0)
                                {
                                    _tmp.Add(_other[_idx]);
                                }
                            }
                        }
                    }
                }

                //その他
                if (_other != null)
                {
                    for (int i = 0; i < _other.Count; i++)
                    {
                        if (IsExist(org, _other[i]) && !IsExist(_tmp, _other[i]))
                        {
                            _tmp.Add(_other[i]);
                        }
                    }
                }

                // If none of org's cards were placed, org is left in its original order.
                if (_tmp.Count > 0)
                {
                    org = _tmp;
                }

                break;

            case SortType.GetOrder:
                // Newest first, by descending card index.
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareIdxDescending));
                break;

            //タップ選で使う
            case SortType.Name:
                // string.CompareTo puts "A" before "B", so names come out in ascending order.
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareNameDescending));
                break;

            case SortType.CardNum_High:
                // Groups cards by character ID, orders groups by size with ties broken by the
                // first member's name, and then orders each group by descending exp. For example,
                // three copies of ID 7 and one of ID 3 list the three ID-7 cards by exp before the
                // ID-3 card.
                System.Collections.Generic.Dictionary<int, List<MemberData>> _dic
                    = new System.Collections.Generic.Dictionary<int, List<MemberData>>();
                foreach (var x in org)
                {
                    int _key = x._cardInfo.ID;
                    bool _contains = _dic.ContainsKey(_key);
                    if (!_contains)
                    {
                        _dic.Add(_key, new List<MemberData>());
                    }

                    List<MemberData> _keyList = _dic[_key];
                    {
                        if (_keyList == null)
                        {
                            _keyList = new List<MemberData>();
                            _dic.Add(_key, _keyList);
                        }
                    }
                    _keyList.Add(x);
                }

                List<System.Collections.Generic.KeyValuePair<int, List<MemberData>>> _sortObj
                    = new List<System.Collections.Generic.KeyValuePair<int, List<MemberData>>>(_dic);

                _sortObj.Sort(
                    (x, y) =>
                    {
                        List<MemberData> _xList = x.Value;
                        List<MemberData> _yList = y.Value;

                        int _xCnt = _xList.Count;
                        int _yCnt = _yList.Count;

                        if (_xCnt != _yCnt)
                        {
                            //所持数で判定
                            //所持数多い順
                            if (type == SortType.CardNum_High)
                            {
                                // Negating the comparison reverses it: a group of 3 against a
                                // group of 1 gives -1 × 1 = -1, so the larger group sorts first.
                                return -1*(_xCnt.CompareTo(_yCnt));
                            }
                            return (_xCnt.CompareTo(_yCnt));
                        }

                        //キャラ情報で名前で比較
                        int _result = 0;
                        if (_xCnt > 0 && _yCnt > 0)
                        {
                            string _nX = getNameFromMemberData(_xList[0]);
                            string _nY = getNameFromMemberData(_yList[0]);
                            _result = _nX.CompareTo(_nY);
                        }
                        else
                        {
                            _result = x.Key.CompareTo(y.Key);
                        }

                        return _result;
                    }
                );
                List<MemberData> _ary = new List<MemberData>();
                foreach (var x in _sortObj)
                {
                    List<MemberData> _xList = x.Value;
                    _xList.Sort(
                        (i, j) =>
                        {
                            // Within a group, higher exp comes first, so the most trained copy is
                            // listed first.
                            return -1 * i._cardInfo.exp.CompareTo(j._cardInfo.exp);
                        }
                    );
                    foreach (var i in _xList)
                    {
                        _ary.Add(i);
                    }
                }
                if (_ary.Count > 0)
                {
                    org = _ary;
                }
                break;

            case SortType.SellValue_High:
                // CompareSellValueAscending negates the price comparison, so this places higher
                // sellPrice first; SellValue_Low uses the other comparer and places lower prices
                // first. Equal prices fall back to name order.
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareSellValueAscending));
                break;
            case SortType.SellValue_Low:
				org.Sort(new System.Comparison<PartyManager.MemberData>(CompareSellValueDescending));
                break;

            default:
                // Also handles SortType.Max, as in the call from GetOtherMember, ordering by
                // ascending card index.
                org.Sort(new System.Comparison<PartyManager.MemberData>(CompareIdxAscending));
                break;
        }
    }

    /// <summary>
    /// このカードが存在するか
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    bool IsExist(List<MemberData> list, MemberData tgt)
    {
        // Matches by card index rather than by reference, so an entry from another party's list
        // counts as present. A null list is treated as empty.
        if (list == null)
        {
            return false;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i]._cardInfo.idx == tgt._cardInfo.idx)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// idxで検索
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    int FindMemberDataIdx(List<MemberData> list, long cardIdx)
    {
        // Returns the list position of the first entry with the given card index; a null list or
        // no match gives -1.
        if (list == null)
        {
            return -1;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i]._cardInfo.idx == cardIdx)
            {
                return i;
            }
        }

        return -1;
    }

    private static int CompareLvDscending(MemberData a, MemberData b)
    {
        // Higher level comes first, and equal levels fall back to ascending character ID. For
        // example, level 30 against level 25 returns -(30 - 25) = -5, which places the level 30
        // card first.
        if (a._cardInfo.lv == b._cardInfo.lv)
        {
            return (a._cardInfo.ID - b._cardInfo.ID);
        }
        return -1 * (a._cardInfo.lv - b._cardInfo.lv);
    }

    private static int CompareLvAscending(MemberData a, MemberData b)
    {
        // Lower level comes first, and equal levels fall back to ascending character ID.
        if (a._cardInfo.lv == b._cardInfo.lv)
        {
            return a._cardInfo.ID - b._cardInfo.ID;
        }
        return a._cardInfo.lv - b._cardInfo.lv;
    }

    private static int CompareHpDescending(MemberData a, MemberData b)
    {
        // Higher HP comes first, and ties fall back to the descending level order.
        if (a._cardInfo.HP == b._cardInfo.HP)
        {
            return CompareLvDscending(a, b);
        }

        return -1 * (a._cardInfo.HP - b._cardInfo.HP);
    }

    private static int CompareHpAscending(MemberData a, MemberData b)
    {
        if (a._cardInfo.HP == b._cardInfo.HP)
        {
            return CompareLvAscending(a, b);
        }

        return a._cardInfo.HP - b._cardInfo.HP;
    }

    private static int CompareAtkDescending(MemberData a, MemberData b)
    {
        // Higher ATK comes first, and ties fall back to the descending level order.
        if (a._cardInfo.ATK == b._cardInfo.ATK)
        {
            return CompareLvDscending(a, b);
        }

        return -1 * (a._cardInfo.ATK - b._cardInfo.ATK);
    }

    private static int CompareAtkAscending(MemberData a, MemberData b)
    {
        if (a._cardInfo.ATK == b._cardInfo.ATK)
        {
            return CompareLvAscending(a, b);
        }

        return a._cardInfo.ATK - b._cardInfo.ATK;
    }

    private static int CompareRarityDscending(MemberData a, MemberData b)
    {
        // Both rarities start at 0, so a card type not listed below compares as rarity 0.
        int aR = 0;
        int bR = 0;
        int aCID = a._cardInfo.ID;
        int bCID = b._cardInfo.ID;
        if (a._cardInfo.type == CardType.Chara)
        {
            charaParameter _param = DataManager.chara.get(aCID);
            aR = _param.rarity;
        }
        else if (a._cardInfo.type == CardType.CharaReinforce)
        {
            charaReinParam _param = DataManager.chara.getReinforce(aCID);
            aR = _param.rarity;
        }
        else if (a._cardInfo.type == CardType.WeaponEvolve)
        {
            weaponEvolve _param = DataManager.weapon.getEvolve(aCID);
            aR = _param.rarity;
        }
        else if (a._cardInfo.type == CardType.WeaponReinforce)
        {
            weaponReinforce _param = DataManager.weapon.getReinforce(aCID);
            aR = _param.rarity;
        }

        if (b._cardInfo.type == CardType.Chara)
        {
            charaParameter _param = DataManager.chara.get(bCID);
            bR = _param.rarity;
        }
        else if (b._cardInfo.type == CardType.CharaReinforce)
        {
            charaReinParam _param = DataManager.chara.getReinforce(bCID);
            bR = _param.rarity;
        }
        else if (b._cardInfo.type == CardType.WeaponEvolve)
        {
            weaponEvolve _param = DataManager.weapon.getEvolve(bCID);
            bR = _param.rarity;
        }
        else if (b._cardInfo.type == CardType.WeaponReinforce)
        {
            weaponReinforce _param = DataManager.weapon.getReinforce(bCID);
            bR = _param.rarity;
        }

        // Equal rarity falls back to the descending level order; otherwise the higher rarity comes
        // first.
        if (aR == bR)
        {
            return CompareLvDscending(a, b);
        }

        return -1 * (aR - bR);
    }

    private static int CompareRarityAscending(MemberData a, MemberData b)
    {
        int aR = 0;
        int bR = 0;
        int aCID = a._cardInfo.ID;
        int bCID = b._cardInfo.ID;
        if (a._cardInfo.type == CardType.Chara)
        {
            charaParameter _param = DataManager.chara.get(aCID);
            aR = _param.rarity;
        }
        else if (a._cardInfo.type == CardType.CharaReinforce)
        {
            charaReinParam _param = DataManager.chara.getReinforce(aCID);
            aR = _param.rarity;
        }
        else if (a._cardInfo.type == CardType.WeaponEvolve)
        {
            weaponEvolve _param = DataManager.weapon.getEvolve(aCID);
            aR = _param.rarity;
        }
        else if (a._cardInfo.type == CardType.WeaponReinforce)
        {
            weaponReinforce _param = DataManager.weapon.getReinforce(aCID);
            aR = _param.rarity;
        }

        if (b._cardInfo.type == CardType.Chara)
        {
            charaParameter _param = DataManager.chara.get(bCID);
            bR = _param.rarity;
        }
        else if (b._cardInfo.type == CardType.CharaReinforce)
        {
            charaReinParam _param = DataManager.chara.getReinforce(bCID);
            bR = _param.rarity;
        }
        else if (b._cardInfo.type == CardType.WeaponEvolve)
        {
            weaponEvolve _param = DataManager.weapon.getEvolve(bCID);
            bR = _param.rarity;
        }
        else if (b._cardInfo.type == CardType.WeaponReinforce)
        {
            weaponReinforce _param = DataManager.weapon.getReinforce(bCID);
            bR = _param.rarity;
        }

        // Equal rarity falls back to the ascending level order; otherwise the lower rarity comes
        // first.
        if (aR == bR)
        {
            return CompareLvAscending(a, b);
        }

        return aR - bR;
    }

    private static int CompareCostDscending(MemberData a, MemberData b)
    {
        int aC = 0;
        int bC = 0;
        // Only character cards get a cost; every other card compares as cost 0. Ties fall back to
        // the level order.
        if (a._cardInfo.type == CardType.Chara)
        {
            charaParameter _param = DataManager.chara.get(a._cardInfo.ID);
            aC = _param.cost;
        }
        if (b._cardInfo.type == CardType.Chara)
        {
            charaParameter _param = DataManager.chara.get(b._cardInfo.ID);
            bC = _param.cost;
        }

        if (aC == bC)
        {
            return CompareLvDscending(a, b);
        }

        return -1 * (aC - bC);
    }

    private static int CompareCostAscending(MemberData a, MemberData b)
    {
        int aC = 0;
        int bC = 0;
        if (a._cardInfo.type == CardType.Chara)
        {
            charaParameter _param = DataManager.chara.get(a._cardInfo.ID);
            aC = _param.cost;
        }
        if (b._cardInfo.type == CardType.Chara)
        {
            charaParameter _param = DataManager.chara.get(b._cardInfo.ID);
            bC = _param.cost;
        }

        if (aC == bC)
        {
            return CompareLvAscending(a, b);
        }

        return aC - bC;
    }

    private static int CompareIdxDescending(MemberData a, MemberData b)
    {
        // Subtracts the long indices and casts the result to int. The sign gives the order only
        // while the two indices differ by less than the int range.
        return -1 * ((int)(a._cardInfo.idx - b._cardInfo.idx));
    }

    private static int CompareIdxAscending(MemberData a, MemberData b)
    {
        return ((int)(a._cardInfo.idx - b._cardInfo.idx));
    }

    private static int CompareNameDescending(MemberData a, MemberData b)
    {
        // string.CompareTo orders names ascending; a null-safe name is guaranteed by
        // getNameFromMemberData.
        string _na = getNameFromMemberData(a);
        string _nb = getNameFromMemberData(b);
        int n = _na.CompareTo(_nb);
        return n;
    }

    //売却額と名前を比較
    private static int CompareSellValueAscending(MemberData a, MemberData b)
    {
        int _spA = a._cardInfo.sellPrice;
        int _spB = b._cardInfo.sellPrice;
        // Negating the comparison puts higher sellPrice first; equal prices fall back to name
        // order.
        int _n = -1 * _spA.CompareTo(_spB);
        if (_n == 0)
        {
            _n = CompareNameDescending(a, b);
        }
        return _n;
    }
    //売却額と名前を比較
    private static int CompareSellValueDescending(MemberData a, MemberData b)
    {
        int _spA = a._cardInfo.sellPrice;
        int _spB = b._cardInfo.sellPrice;
        // Lower sellPrice comes first; equal prices fall back to name order.
        int _n = _spA.CompareTo(_spB);
        if (_n == 0)
        {
            _n = CompareNameDescending(a, b);
        }
        return _n;
    }


    /// <summary>
    /// チャー名を返す
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    private static string getNameFromMemberData(MemberData a)
    {
        string _name = string.Empty;
        if (a._cardInfo.type == CardType.Chara)
        {
            // The hero's name comes from player data rather than the master table.
            if (a._cardInfo.ID == charaParameter.HERO_CID)
            {
                _name = DataManager.user.player.heroName;
            }
            else
            {
                charaParameter _param = DataManager.chara.get(a._cardInfo.ID);
                _name = _param.name;
            }
        }
        else if (a._cardInfo.type == CardType.CharaReinforce)
        {
            charaReinParam _param = DataManager.chara.getReinforce(a._cardInfo.ID);
            if (_param != null)
            {
                _name = _param.name;
            }
        }
        else if (a._cardInfo.type == CardType.WeaponEvolve)
        {
            weaponEvolve _param = DataManager.weapon.getEvolve(a._cardInfo.ID);
            if (_param != null)
            {
                _name = _param.name;
            }
        }
        else if (a._cardInfo.type == CardType.WeaponReinforce)
        {
            weaponReinforce _param = DataManager.weapon.getReinforce(a._cardInfo.ID);
            if (_param != null)
            {
                _name = _param.name;
            }
        }
        // Unmatched types, missing reinforcement or weapon rows, and null names all become an
        // empty string, so comparers can call CompareTo on the result.
        return _name != null ? _name : string.Empty;
    }
	
    /// <summary>
    /// Deep copies of the stored forms, rewritten by ResetPartyMember and exposed through setForm.
    /// </summary>
    PartyForm[] _forms;

    /// <summary>
    /// One list per party slot, five in all, each holding every owned card with that form's roles.
    /// Compose and sell marks are used only on the list at _mainPartyIdx.
    /// </summary>
    List<MemberData>[] _memberList;

    /// パーティ変更候補
    private CardListItem _changeTarget;
    /// <summary>
    /// Refresh flag for the party-member view, raised by selection changes and formation edits and
    /// cleared by ClearChangedFlgParty.
    /// </summary>
    private bool _isPartyMemberChanged;
    /// <summary>
    /// Refresh flag for the other-member view, raised and cleared the same way through
    /// ClearChangedFlgOther.
    /// </summary>
    private bool _isOtherMemberChanged;
    /// <summary>
    /// Set whenever a formation or the main party index changes; IsFormationChanged reports it.
    /// </summary>
    private bool _needRegistParty;
    /// <summary>
    /// Index of the list that the compose, sell, total-count and GetAllCards methods operate on.
    /// </summary>
    private int _mainPartyIdx;
    /// <summary>
    /// Card indices that were locked when this manager was constructed.
    /// </summary>
    private List<long> _curLockedCard;
	//解除・付与したカードIDリスト
    private List<long> _locked;
    /// <summary>
    /// Both lists are rebuilt by each IsLockMemberChanged call and read through setLocked and
    /// setUnlocked.
    /// </summary>
    private List<long> _unlocked;
}
