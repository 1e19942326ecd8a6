/*
 * Shows one reward popping out of a treasure box. Initialize resolves the reward's sprite and name
 * through GetIconName, switches the count, coin, point and fever widgets on or off by reward kind,
 * and picks the box clip from the treasure type. StartAnimation only arms a delay; Update counts
 * it down and then shows the item, plays the clip and the sound. SkipAnimation jumps to the last
 * frame, IsAnimationEnd is polled for completion, and a tap while enabled can jump the clip
 * forward once. Initialize must come before StartAnimation or SkipAnimation, since until then
 * _animName is the empty string set in Awake.
 */
using UnityEngine;

public class ItemTreasureBox : MonoBehaviour
{
	public static readonly string _fairyStone = "main_gui_icon_stone_01";

	public static readonly string _achievePt = "main_gui_icon_achievement_01";

	public GameObject _nullItem;

	public UISprite _itemSprite;

	public UISprite _coinType;

	public UILabel _getNum;

	public GameObject _getPt;

	public GameObject _getNumTxt;

	public GameObject _nullFever;

	public GameObject _greatFever;

	public Animation _animation;

	public GameObject _fadeBG;

	private ItemDetail _getItem;

	private bool _setBG;

	private bool _playAnim;

	private bool _stopOnTap;

	private string _animName;

	private float _counter;

	/// <summary>
	/// Indexed by item id minus 10, for the three coin item ids 10 to 12.
	/// </summary>
	private readonly string[] _coinTypeName = new string[]
	{
		"com_gui_Tbox_Text01",
		"com_gui_Tbox_Text02",
		"com_gui_Tbox_Text03"
	};

	/// <summary>
	/// Index 1 is chosen for item id 10 and index 0 for ids 11 and 12.
	/// </summary>
	private readonly string[] _getNumTypeName = new string[]
	{
		"com_gui_Tbox_Text00",
		"com_gui_Tbox_Text00"
	};

	/// <summary>
	/// Indexed directly by item id for TreasureKind.item; GetIconName reads only ids 1 to Length-1,
	/// so slot 0 is never used.
	/// </summary>
	public static readonly string[] _itemIconName = new string[]
	{
		string.Empty,
		"main_gui_icon_stamina_01",
		"main_gui_icon_guts_01",
		"main_gui_icon_revival_01",
		"main_gui_icon_stamina_02",
		"main_gui_icon_guts_02",
		"main_gui_icon_revival_02",
		"main_gui_icon_ticket_01",
		"main_gui_icon_ticket_02",
		"main_gui_icon_ticket_03",
		"main_gui_icon_coin_01",
		"main_gui_icon_coin_02",
		"main_gui_icon_coin_03",
		"main_gui_icon_ring_01",
		"main_gui_icon_Bless_00"
	};

	public static readonly string _fairyStoneName = "精灵石 ";

	public static readonly string _achievePtName = "战功点数";

	/// <summary>
	/// The item root stays hidden until the clip actually starts, in Update or SkipAnimation.
	/// </summary>
	private void Awake()
	{
		this._nullItem.SetActive(false);
		this._getItem = null;
		this._setBG = false;
		this._playAnim = false;
		this._stopOnTap = false;
		this._animName = string.Empty;
		this._counter = 0f;
	}

	private void Start()
	{
	}

	/// <summary>
	/// While armed, the delay drops by the frame time each frame; a 0.5 s delay at 60 fps fires
	/// after about 30 frames. The clip and the open sound then start once, and the flag is cleared.
	/// </summary>
	private void Update()
	{
		if (this._playAnim && this._counter <= 0f)
		{
			this._nullItem.SetActive(true);
			this._fadeBG.SetActive(this._setBG);
			this._animation.Play(this._animName);
			this._playAnim = false;
			SoundManager.GetSePlayer().PlaySE("SE_TAKARA_OPEN");
		}
		else
		{
			this._counter -= Time.deltaTime;
		}
	}

	private void OnEnable()
	{
		// Subscribing here and removing in OnDisable keeps the static event from calling a
		// disabled box. Removal with a new delegate works because delegates compare equal by
		// target and method.
		FingerGestures.OnFingerTap += new FingerGestures.FingerTapEventHandler(this.TreasureBox_OnFingerTap);
	}

	private void OnDisable()
	{
		FingerGestures.OnFingerTap -= new FingerGestures.FingerTapEventHandler(this.TreasureBox_OnFingerTap);
	}

	/// <summary>
	/// For the card and reinforce and evolve kinds, the rarity index plus one is accepted only from
	/// 1 to 3. For example, index 2 gives 3 and "main_gui_icon_arcana_03". If the lookup fails or
	/// the value falls outside that range, the icon stays empty and the fixed label set first is
	/// kept as the name. Unknown kinds are logged and get "UNKNOWN".
	/// </summary>
	public static void GetIconName(ItemDetail item, out string iconName, out string itemName)
	{
		iconName = string.Empty;
		itemName = string.Empty;
		switch (item.type)
		{
		case TreasureKind.card:
		{
			itemName = "友情币";
			charaParameter charaParameter = global::DataManager.chara.get(item.id);
			if (charaParameter != null)
			{
				int num = charaParameter.GetRarityIndex() + 1;
				if (num > 0 && num < 4)
				{
					iconName = "main_gui_icon_arcana_0" + num;
					itemName = charaParameter.name;
				}
			}
			break;
		}
		case TreasureKind.chara_rf:
		{
			itemName = "角色强化卡片";
			charaReinParam reinforce = global::DataManager.chara.getReinforce(item.id);
			if (reinforce != null)
			{
				int num2 = reinforce.GetRarityIndex() + 1;
				if (num2 > 0 && num2 < 4)
				{
					iconName = "main_gui_icon_arcana_0" + num2;
					itemName = reinforce.name;
				}
			}
			break;
		}
		case TreasureKind.weapon_rf:
		{
			itemName = "角色强化卡片";
			weaponReinforce reinforce2 = global::DataManager.weapon.getReinforce(item.id);
			if (reinforce2 != null)
			{
				int num3 = reinforce2.GetRarityIndex() + 1;
				if (num3 > 0 && num3 < 4)
				{
					iconName = "main_gui_icon_arcana_0" + num3;
					itemName = reinforce2.name;
				}
			}
			break;
		}
		case TreasureKind.weapon_ev:
		{
			itemName = "武器进化卡片";
			weaponEvolve evolve = global::DataManager.weapon.getEvolve(item.id);
			if (evolve != null)
			{
				int num4 = evolve.GetRarityIndex() + 1;
				if (num4 > 0 && num4 < 4)
				{
					iconName = "main_gui_icon_arcana_0" + num4;
					itemName = evolve.name;
				}
			}
			break;
		}
		case TreasureKind.item:
			if (item.id > 0 && item.id < ItemTreasureBox._itemIconName.Length)
			{
				iconName = ItemTreasureBox._itemIconName[item.id];
				itemName = global::DataManager.item.GetName(item.id);
			}
			break;
		case TreasureKind.event_point:
			iconName = ItemTreasureBox._achievePt;
			itemName = ItemTreasureBox._achievePtName;
			break;
		case TreasureKind.stone:
			iconName = ItemTreasureBox._fairyStone;
			itemName = ItemTreasureBox._fairyStoneName;
			break;
		case TreasureKind.gold:
			iconName = "main_gui_icon_coin_01";
			itemName = "金币";
			break;
		default:
			DebugUtils.LogError("好像有未知的道具被释出了 type:" + (int)item.type);
			iconName = "UNKNOWN";
			itemName = "不明的道具";
			break;
		}
	}

	public void Initialize(ItemDetail item)
	{
		this.Initialize(item, false);
	}

	public void Initialize(ItemDetail item, bool setBG)
	{
		this._getItem = item;
		string text;
		string itemName;
		ItemTreasureBox.GetIconName(item, out text, out itemName);
		// An empty icon name hides the sprite rather than assigning a missing sprite name.
		if (text.Length == 0)
		{
			this._itemSprite.enabled = false;
		}
		else
		{
			this._itemSprite.enabled = true;
			this._itemSprite.spriteName = text;
			this._itemSprite.MakePixelPerfect();
		}
		// Ids 10 to 12 are the coin entries of _itemIconName. For example, id 11 gives num 1 and
		// "com_gui_Tbox_Text02".
		if (item.type == TreasureKind.item && (item.id == 10 || item.id == 11 || item.id == 12))
		{
			this._coinType.gameObject.SetActive(true);
			int num = item.id - 10;
			this._coinType.spriteName = this._coinTypeName[num];
			this._coinType.MakePixelPerfect();
			UISprite component = this._getNumTxt.GetComponent<UISprite>();
			if (item.id == 10)
			{
				component.spriteName = this._getNumTypeName[1];
			}
			else
			{
				component.spriteName = this._getNumTypeName[0];
			}
			this._getNumTxt.SetActive(true);
			this._getNum.gameObject.SetActive(true);
			this._getNum.text = item.val.ToString();
			this._getPt.SetActive(false);
			this._nullFever.SetActive(false);
		}
		else if (item.type == TreasureKind.event_point)
		{
			this._getPt.SetActive(true);
			this._getNum.gameObject.SetActive(true);
			this._getNum.text = item.val.ToString();
			// Any fever above 0 shows the fever root, and above 3 the great one as well. Fever 4
			// shows both, while fever 2 shows the root and hides the great one.
			if (item.fever > 0)
			{
				this._nullFever.SetActive(true);
				if (item.fever > 3)
				{
					this._greatFever.SetActive(true);
				}
				else
				{
					this._greatFever.SetActive(false);
				}
			}
			else
			{
				this._nullFever.SetActive(false);
			}
			this._coinType.gameObject.SetActive(false);
			this._getNumTxt.SetActive(false);
		}
		else
		{
			this._coinType.gameObject.SetActive(false);
			this._getNumTxt.SetActive(false);
			this._getNum.gameObject.SetActive(false);
			this._nullFever.SetActive(false);
			this._getPt.SetActive(false);
		}
		this._fadeBG.SetActive(setBG);
		this._setBG = setBG;
		// A zero or Max treasure value is changed to Normal on the caller's ItemDetail itself, not
		// on a copy held here.
		if ((int)item.treasure == 0 || item.treasure == TreasureType.Max)
		{
			item.treasure = TreasureType.Normal;
		}
		// The clip name uses the treasure value minus one, padded to two digits; a treasure value
		// of 3 gives "TreasurBox02".
		int num2 = (int)item.treasure - 1;
		this._animName = string.Format("TreasurBox{0:D2}", num2);
		// Disarming and stopping the clip lets the same box be initialized again mid-animation
		// without a stale start.
		this._playAnim = false;
		this._animation.Stop();
	}

	public ItemDetail GetTreasureItem()
	{
		return this._getItem;
	}

	public void StartAnimation(float delay)
	{
		this.StartAnimation(delay, true);
	}

	public void StartAnimation(float delay, bool stopOnTap)
	{
		// Nothing plays here; Update starts the clip once the counter reaches 0 or less, so a
		// delay of 0 starts on the next Update.
		this._playAnim = true;
		this._counter = delay;
		this._stopOnTap = stopOnTap;
	}

	public void SkipAnimation()
	{
		// If the start is still waiting, the clip starts at once without the open sound, and then
		// its time is set to the full length. Sample applies the final pose in this same frame.
		if (this._playAnim)
		{
			this._nullItem.SetActive(true);
			this._fadeBG.SetActive(this._setBG);
			this._animation.Play(this._animName);
			this._playAnim = false;
		}
		AnimationState animationState = this._animation[this._animName];
		animationState.time = animationState.length;
		this._animation.Sample();
	}

	public bool IsAnimationEnd()
	{
		// Also true before StartAnimation is ever called, when no clip is playing.
		return !this._playAnim && !this._animation.isPlaying;
	}

	private void TreasureBox_OnFingerTap(int fingerIndex, Vector2 fingerPos)
	{
		if (!this._stopOnTap || !this._animation.isPlaying)
		{
			return;
		}
		DebugUtils.Log("OnTapTreasure(): animTime = " + this._animation[this._animName].time, eDebugLogLevel.Verbose);
		// Only a tap while the clip time is between 0.317 and 2.183 s jumps it to 2.183. Clearing
		// _stopOnTap makes that jump happen once, but taps outside the window leave it armed.
		if (this._animation[this._animName].time > 0.317f && this._animation[this._animName].time < 2.183f)
		{
			this._animation[this._animName].time = 2.183f;
			this._stopOnTap = false;
		}
	}
}
