/*
 * Drives one row in a quest list. InitQuestItem fills the labels, base sprite, step or treasure
 * slots and reward box from a QuestDigest, and leaves icon textures to load later. Update then
 * calls SetQuestIcon until every texture is present, keeps the collider active only inside a
 * vertical band, refreshes the time-limit text and runs a small clear-effect state machine. The
 * effect needs three calls in order: InitQuestItem sets per-slot flags, SetStepEffect spawns
 * hidden effect objects, and PlayStepEffect starts the countdown. When the effect ends on a
 * cleared quest, the parent receives SetClearEffect.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestListItem : MonoBehaviour {
	/// <summary>
	/// Waiting counts down to showing the effects and Playing counts down to finishing. Max means
	/// idle, which IsEffectPlaying reports as not playing.
	/// </summary>
	enum ClearEffectState {
		Waiting = 0,
		Playing,
		Max,
	}
	public UISprite			_baseSprite;
	public UITexture		_IconTex;
	public UILabel			_episodeNum;
	public UILabel			_titleTxt;
	public UILabel			_difficulty;
	public GameObject		_difficult_icon;
	public UILabel			_apVal;
	public UISprite[]		_clearIcon;
	public UITexture[]		_clearIconTex;
	public GameObject		_nullClearEffect;
	public UISprite			_itemIcon;
	public UISprite			_bonusLogo;
	public UISprite			_newIcon;
	public UIAtlas			_mapAtlas;
	public UIAtlas			_itemAtlas;
	public GameObject		_nullTimeInfo;
	public UILabel[]		_txtTimeLeft;
	
	/// <summary>
	/// World-space Y limits used by UpdateCollider; outside this band the row's collider is
	/// switched off, so it cannot be tapped.
	/// </summary>
	readonly float			_borderTop = 1.2f;
	readonly float			_borderBtm = -1.4f;
	readonly string			_stepFill = "main_gui_Progress_Fill_01";
	readonly string			_stepEmpty = "main_gui_Progress_Empty_01";
	readonly string			_unknownBox = "main_gui_ItemQ_01";
	/// <summary>
	/// Scale for item-atlas icons placed in a slot; it replaces the pixel-perfect size.
	/// </summary>
	readonly Vector3		_compIconSize = new Vector3(32.0f, 32.0f, 1.0f);

	readonly Color			_txtEffColRed = new Color(1.0f, 0.0f, 0.0f, 0.678f);
	readonly Color			_txtEffColGreen = new Color(0.0f, 1.0f, 0.0f, 0.678f);
	readonly Color			_txtEffColBlue = new Color(0.0f, 0.0f, 1.0f, 0.678f);
	
	/// <summary>
	/// Alpha for step slots not yet reached.
	/// </summary>
	readonly float			_disabledAlpha = 0.784f;

	Transform				_myTrans;
	MapTextureManager		_mapTexManager;
	GameObject				_parentObj;
	QuestDigest				_questDigest;
	string					_questIconName;
	/// <summary>
	/// Per-slot icon names still waiting to be shown, where an empty string means nothing is
	/// pending. This array, _compIconAtlas and _effectFlg are all indexed like _clearIcon.
	/// </summary>
	string[]				_compIconName;
	AtlasType[]				_compIconAtlas;
	/// <summary>
	/// Card entries load as textures through the map texture manager, and other values use sprite
	/// names. Max marks a slot with no pending icon.
	/// </summary>
	enum AtlasType {
		Map	= 0,
		Item,
		Card,
		Max,
	}
	/// <summary>
	/// Effect objects spawned by SetStepEffect, one per set flag and in flag order; Update consumes
	/// them in that same order.
	/// </summary>
	List<GameObject>		_objClearEffect;
	bool[]					_effectFlg;

	bool					_cleared;
	bool					_isPlayable;
	
	ClearEffectState		_effectState;
	float					_counter;
	/// <summary>
	/// True while some icon texture is still missing; Update keeps calling SetQuestIcon until it
	/// turns false.
	/// </summary>
	bool					_setIcons;
	NGUIColorInheritance	_inheritColor;

	void Awake() {
		_myTrans = transform;
		_effectState = ClearEffectState.Max;
		_counter = 0.0f;
		_objClearEffect = new List<GameObject>();
		// The per-slot arrays are sized from the assigned _clearIcon array, so _clearIconTex must
		// be at least as long. An NGUIColorInheritance must be on the same object.
		_effectFlg = new bool[_clearIcon.Length];
		_questIconName = string.Empty;
		_compIconName = new string[_clearIcon.Length];
		_compIconAtlas = new AtlasType[_clearIcon.Length];
		_inheritColor = gameObject.GetComponent<NGUIColorInheritance>();
		_inheritColor.enabled = false;
		_setIcons = false;
	}

	void Update () {
		UpdateCollider();
		
		if(_setIcons) {
			SetQuestIcon();
		}

		switch(_effectState) {
		case ClearEffectState.Waiting:
			_counter -= Time.deltaTime;
			if(_counter <= 0.0f) {
				// count walks _objClearEffect in step with the set flags, which works because
				// SetStepEffect created one object per flag in the same order.
				int count = 0;
				Texture2D tex = null;
				for(int i = 0; i < _effectFlg.Length; ++i) {
					if(_effectFlg[i]) {
						_objClearEffect[count].SetActive(true);
						// Each shown effect resets the Playing delay to 0.3 s, or to 0.5 s for a
						// cleared quest. With several flags the value is reset each time, not
						// added up.
						_counter = 0.3f;
						if(_cleared) {
							_counter += 0.2f;
						}
						float lifeT = _objClearEffect[count].animation.clip.length;
						Destroy(_objClearEffect[count], lifeT);
						count++;
						// A slot with a pending reward icon belongs to a free quest. A card shows
						// its texture, falling back to the placeholder and a later load if the
						// texture is missing. An item shows its sprite at a fixed size, drawn in
						// front at z = -1.
						if(_compIconName[i].Length > 0) {
							if(_compIconAtlas[i] == AtlasType.Card) {
								_clearIcon[i].gameObject.SetActive(false);
								_clearIconTex[i].gameObject.SetActive(true);
								_clearIconTex[i].enabled = false;
								tex = _mapTexManager.GetIconTexture(_compIconName[i]);
								if(tex != null) {
									_clearIconTex[i].mainTexture = tex;
									_compIconName[i] = string.Empty;
								}
								else {
									_clearIconTex[i].mainTexture = _mapTexManager.GetDummyIconTex();
									// The name stays pending, so SetQuestIcon retries on later
									// frames.
									_setIcons = true;
								}
								_clearIconTex[i].enabled = true;
							}
							else {
								_clearIcon[i].enabled = false;
								_clearIcon[i].atlas = _itemAtlas;
								_clearIcon[i].spriteName = _compIconName[i];
								_clearIcon[i].enabled = true;

								Transform compTrans = _clearIcon[i].transform;
								compTrans.localScale = _compIconSize;
								Vector3 ldPos = compTrans.localPosition;
								ldPos.z = -1.0f;
								compTrans.localPosition = ldPos;
							}
						}
						else {
							// A slot without a reward icon is a story step, so it becomes a filled
							// step.
							_clearIcon[i].spriteName = _stepFill;
							_clearIcon[i].MakePixelPerfect();
							_clearIcon[i].alpha = 1.0f;
						}
						// Clearing the flag lets SetQuestIcon handle this slot. It skips flagged
						// slots so that no icon appears before its effect.
						_effectFlg[i] = false;
					}
				}
				_objClearEffect.Clear();
				_effectState = ClearEffectState.Playing;
			}
			break;
		case ClearEffectState.Playing:
			_counter -= Time.deltaTime;
			if(_counter <= 0.0f) {
				// Only a cleared quest notifies the parent; in both cases the state returns to
				// idle.
				if(_cleared) {
					_parentObj.SendMessage("SetClearEffect");
				}
				_effectState = ClearEffectState.Max;
			}
			break;
		}

		// The timer shows only for time-limited quests that were open at init. Remaining time is
		// the end time minus the server time. Once the end has passed, the row turns grey and
		// unplayable, and every timer label shows fixed text instead of a countdown.
		if (_nullTimeInfo.activeSelf) {
			string txt;
			int remain = _questDigest.flag.time.end - DataManager.getServerTime();
			if (remain < 0) {
				_isPlayable = false;
				_newIcon.enabled = false;
				_baseSprite.color = Color.gray;
				txt = "受理结束";
			} else {
				txt = DataManager.getDiffTime(_questDigest.flag.time.end, true);
			}
			for (int i=0; i<_txtTimeLeft.Length; ++i) {
				_txtTimeLeft[i].text = txt;
			}
		}
	}

	public void InitQuestItem(MapTextureManager texManager, GameObject parent, QuestDigest data) {
		_mapTexManager = texManager;
		_parentObj = parent;
		_questDigest = data;
		// Every per-row flag and colour is reset first, so this method can be called again on the
		// same item.
		_cleared = false;
		_effectState = ClearEffectState.Max;
		_inheritColor.enabled = false;
		_baseSprite.color = Color.white;
		_isPlayable = true;
		_newIcon.enabled = data.isNewQuest;
		_titleTxt.text = data.name;
		_apVal.text = data.stamina.ToString();
		_difficulty.text = data.difficulty.ToString();
		_difficult_icon.SetActive(true);
		DebugUtils.Log("SetQuestInfo: id = " + data.quest_id + ", stepMax = " + data.chapter_cnt + ", stepNow = " + data.stepCurrent + ", type = " + data.type + ", isComplete = " + data.isComplete, eDebugLogLevel.Verbose);

		for(int i = 0; i < _compIconName.Length; ++i) {
			_effectFlg[i] = false;
			_compIconName[i] = string.Empty;
			_compIconAtlas[i] = AtlasType.Max;
		}

		// Stays true for non-free quests. For free quests it becomes false when the quest was
		// already complete before this visit, and SetTreasureBoxType then draws the open box.
		bool isClear = true;		//ミニゲームアイテム・すごい箱用
		if(data.eneset_treasure != null) {	//Freeタイプ
			isClear = InitFreeQuest(data);
		}
		else {
			int chapterMax = data.chapter_cnt;
			int chapterNow = data.stepCurrent;
			int stepOld = chapterNow;
			// The last cleared quest is drawn one step short of full so that its final step can
			// animate. For example, 5 chapters give stepOld 4 and chapterNow 5, and slot 4 is
			// flagged.
			if(data.quest_id == DataManager.quest.lastClearedQuestID) {
				chapterNow = chapterMax;
				stepOld = (chapterMax - 1);
				_cleared = true;
			}
			else if(PanelTown._setQuestEffect &&
					DataManager.quest.lastPlayedQuest != null &&
					DataManager.quest.lastPlayedQuest.quest_id == data.quest_id) {
					// Filled slots follow the old progress of the last played quest, so newly
					// reached steps can animate. For example, old 2 and now 3 fill slots 0 and 1
					// and flag slot 2.
					stepOld = DataManager.quest.lastPlayedQuest.stepCurrent;
					DebugUtils.Log("LastPlayedQuest: id = " + data.quest_id + ", stepOld = " + stepOld, eDebugLogLevel.Verbose);
			}

			for(int i = 0; i < _clearIcon.Length; ++i) {
				_clearIconTex[i].gameObject.SetActive(false);
				// Slots past the chapter count are hidden. Slots below stepOld are filled at full
				// alpha, and the rest are empty and faded.
				if(i >= chapterMax) {
					_clearIcon[i].gameObject.SetActive(false);
				}
				else {
					_clearIcon[i].gameObject.SetActive(true);
					_clearIcon[i].enabled = false;
					_clearIcon[i].atlas = _mapAtlas;
					if(i < stepOld) {
						_clearIcon[i].spriteName = _stepFill;
						_clearIcon[i].alpha = 1.0f;
					}
					else {
						_clearIcon[i].spriteName = _stepEmpty;
						_clearIcon[i].alpha = _disabledAlpha;
					}
					_clearIcon[i].enabled = true;
					_clearIcon[i].MakePixelPerfect();
				}
			}
			
			// Only the slot for the current step gets the effect flag, even when progress rose by
			// more than one step.
			if(stepOld < chapterNow) {
				DebugUtils.Log("=======================SetClearEffect!", eDebugLogLevel.Verbose);
				_effectFlg[chapterNow - 1] = true;
			}
		}

		// The quest icon starts as the placeholder; _setIcons makes Update load the texture named
		// by _questIconName, which is set below.
		_nullTimeInfo.SetActive(false);
		_IconTex.enabled = false;
		_IconTex.mainTexture = _mapTexManager.GetDummyIconTex();
		_IconTex.enabled = true;
		_setIcons = true;
		_questIconName = string.Empty;
		
		//主线
		bool isDrawBase = true;
		// Each type picks a base sprite, an AP outline colour and an icon. Main and Campaign
		// quests also show an episode-step label.
		if (data.type == QuestType.Main) {
			_baseSprite.spriteName = "main_gui_QuestPanel_02";
			_apVal.effectColor = _txtEffColRed;
			_questIconName = _mapTexManager.GetIconTexName(MapTextureManager._iconIdMain);
			EpisodeDesc desc = DataManager.episode.getEpisodeDesc(data.quest_id);
			// Index and step are zero-based here, so index 0 and step 2 display as "1-3".
			int index = desc.index + 1;
			int step = desc.step + 1;
			_episodeNum.gameObject.SetActive(true);
			_episodeNum.text = index + "-" + step;
		}
		//奇偶
		else if(data.type == QuestType.Chara) {
			EpisodeDesc desc = DataManager.episode.getEpisodeDesc(data.quest_id);
			int iconID = desc.id;
			_baseSprite.spriteName = "main_gui_QuestPanel_01";
			_apVal.effectColor = _txtEffColBlue;
			if(iconID > 0) {
				_questIconName = _mapTexManager.GetIconTexName(iconID);
			}
			else {
				_questIconName = _mapTexManager.GetIconTexName(MapTextureManager._iconIdFree);
			}
			_episodeNum.gameObject.SetActive(false);
			// A Chara quest whose card the player does not own is greyed, unplayable and nameless,
			// and its title scale is left as it was.
			if(!DataManager.user.player.IsOwnedCard(iconID)) {
				_isPlayable = false;
				_baseSprite.color = Color.gray;
				_titleTxt.text = "？？？ （等待邂逅）";
				_difficult_icon.SetActive(false);
				_difficulty.text = string.Empty;
				isDrawBase = false;
			}
		}
		//连锁
		else if(data.type == QuestType.Campaign) {
			_baseSprite.spriteName = "main_gui_QuestPanel_01";
			_apVal.effectColor = _txtEffColBlue;
			_questIconName = _mapTexManager.GetIconTexName(MapTextureManager._iconIdChain);
			int ep = 0;
			int step = 0;
			DataManager.episode.getCampaginIndex(data.quest_id, out ep, out step);
			_episodeNum.gameObject.SetActive(true);
			_episodeNum.text = ep + "-" + step;
		}
		//日替
		else if(data.type == QuestType.Event && data.eneset_treasure == null) {
			_baseSprite.spriteName = "main_gui_QuestPanel_02";
			_apVal.effectColor = _txtEffColRed;
			_questIconName = _mapTexManager.GetIconTexName(MapTextureManager._iconIdEvent);
			_episodeNum.gameObject.SetActive(false);
		}
		//活动日替
		else {
			_baseSprite.spriteName = "main_gui_QuestPanel_03";
			_apVal.effectColor = _txtEffColGreen;
			// Other quests first try an icon named from data.icon, then one named from the quest
			// ID padded to six digits, then a default; for example, ID 1234 gives QI_001234.
			if(data.type == QuestType.Other) {
				string iconN  = "QI_" + data.icon;
				string iconN2 = string.Format("QI_{0:D6}", data.quest_id);
				if(data.icon != null && DataManager.file.isServerFileExists("Town", iconN)) {
					_questIconName = iconN;
				}
				else if(DataManager.file.isServerFileExists("Town", iconN2)) {
					_questIconName = iconN2;
				}
				else {
					_questIconName = _mapTexManager.GetIconTexName(MapTextureManager._iconIdSpQuest);
				}
			}
			else {
				_questIconName = _mapTexManager.GetIconTexName(MapTextureManager._iconIdFree);
			}
			_episodeNum.gameObject.SetActive(false);
			//限时任务
			bool isTimeLimited = data.isTimeLimited;
			if (isTimeLimited) {
				DebugUtils.Assert(data.flag!=null && data.flag.time!=null, "限时任务信息不正确");
				// 开始时间验证
				if (!(data.flag.time.start > DataManager.getServerTime())) {
					int remain = data.flag.time.end - DataManager.getServerTime();
					if (remain >= 0) {
						_isPlayable = true;
						_nullTimeInfo.SetActive(true);
					} else {
						_isPlayable = false;	//超时之后无法继续游戏,并且按钮改灰色
						// 最后显示的quest，如果超时的话，不灰
						if (DataManager.quest.lastPlayedQuest == null || DataManager.quest.lastPlayedQuest.quest_id!=data.quest_id
							|| DataManager.quest.lastPlayedQuest.isComplete || !data.isComplete) {
							// The grey base is skipped only for the last played quest when it was
							// incomplete then and is complete now.
							_baseSprite.color = Color.gray;	
						}
					}
				} else {
					_isPlayable = false;
				}
			}
		}
		
		//标题文字的大小根据其长度进行调整
		if (isDrawBase) {
			// Titles of up to 10 characters get x scale 38, and longer ones shrink to fit 380
			// units; for example, 19 characters give 20. Only the x scale changes, so long titles
			// get narrower but not shorter.
			int fontSize = 38;
			if( _titleTxt.text.Length > 10 ) {
				fontSize = 380/_titleTxt.text.Length;
			}
			Vector3 ls = _titleTxt.transform.localScale;
			ls.x = (int)fontSize;
			_titleTxt.transform.localScale = ls;
		}

		//奖励箱的设定
		if(data.reward_data == null || data.reward_data.box == TreasureType.None || data.reward_data.box == TreasureType.Max) {
			//奇偶任务的基础奖励都是a表中技能书
			if(data.type == QuestType.Chara) {
				_itemIcon.enabled = true;
				_itemIcon.spriteName = "main_gui_icon_skill_01";
				// The icon takes the base colour, so a greyed row greys it too.
				_itemIcon.color = _baseSprite.color;
				_bonusLogo.enabled = false;
			}
			else {
				_itemIcon.enabled = false;
				_bonusLogo.enabled = false;
			}
		}
		else {
			SetTreasureBoxType(data.reward_data.type, data.reward_data.box, isClear);
		}

		// Colour inheritance is switched back on only after all colours have been set.
		_inheritColor.enabled = true;
	}
	
	public void DestroyItem() {
		gameObject.SetActive(false);
		NGUITools.Destroy(gameObject);
	}

	/// <summary>
	/// Applies every pending icon. Card textures may still be missing and stay pending, while
	/// sprite names always apply at once. Flagged slots are left for the effect to reveal.
	/// _setIcons stays true while anything is missing, so Update calls this again on the next
	/// frame.
	/// </summary>
	public void SetQuestIcon() {
		bool isCompleted = true;
		Texture2D tex = null;
		for(int i = 0; i < _clearIcon.Length; ++i) {
			if(_compIconName[i].Length > 0 && !_effectFlg[i]) {
				DebugUtils.Log("CompIconTex: idx = " + i + ", name = " + _compIconName[i], eDebugLogLevel.Verbose);
				if(_compIconAtlas[i] == AtlasType.Card) {
					tex = _mapTexManager.GetIconTexture(_compIconName[i]);
					if(tex == null) {
						isCompleted = false;
					}
					else {
						_clearIconTex[i].gameObject.SetActive(true);
						_clearIconTex[i].enabled = false;
						_clearIconTex[i].mainTexture = tex;
						_clearIconTex[i].enabled = true;
						_compIconName[i] = string.Empty;
					}
				}
				else {
					_clearIcon[i].spriteName = _compIconName[i];
					_clearIcon[i].enabled = true;
					_clearIcon[i].gameObject.SetActive(true);
					_compIconName[i] = string.Empty;
				}
			}
		}
		if (_questIconName.Length > 0) {
			tex = _mapTexManager.GetIconTexture(_questIconName);
			if(tex != null) {
				_IconTex.enabled = false;
				_IconTex.mainTexture = tex;
				_IconTex.enabled = true;
				_questIconName = string.Empty;
			}
			else {
				isCompleted = false;
			}
		}
		_setIcons = (! isCompleted);
	}
	
	/// <summary>
	/// Spawns one hidden effect per flagged slot at that slot's position under _nullClearEffect,
	/// and returns whether any were spawned. It must run after InitQuestItem and before
	/// PlayStepEffect.
	/// </summary>
	public bool SetStepEffect() {
		_effectState = ClearEffectState.Max;
		_objClearEffect.Clear();
		GameObject obj = null;
		for(int i = 0; i < _effectFlg.Length; ++i) {
			if(_effectFlg[i]) {
				DebugUtils.Log("QuestListItem.SetStepEffect(): idx = " + i, eDebugLogLevel.Verbose);
				obj = NGUITools.AddChild(_nullClearEffect, Resources.Load("2D/Prefab/Map/QuestClearEffect") as GameObject);
				Vector3 ldPos = _clearIcon[i].transform.localPosition;
				obj.transform.localPosition = ldPos;
				_objClearEffect.Add(obj);
				obj.SetActive(false);
			}
		}
		return (_objClearEffect.Count > 0);
	}
	
	/// <summary>
	/// Starts the Waiting countdown, delay seconds long, only if SetStepEffect created effects.
	/// </summary>
	public bool PlayStepEffect(float delay) {
		if(_objClearEffect.Count == 0) {
			return false;
		}
		_counter = delay;
		_effectState = ClearEffectState.Waiting;
		return true;
	}

	public bool IsCleared() {
		return _cleared;
	}
	
	public void BringIn() {
		gameObject.SetActive(true);
	}
	
	public void Dismiss() {
		gameObject.SetActive(false);
	}
	
	public int GetQuestID() {
		return _questDigest.quest_id;
	}
	
	public QuestType GetQuestType() {
		return _questDigest.type;
	}
	
	public bool IsEffectPlaying() {
		return (_effectState != ClearEffectState.Max);
	}

	#region treasure
	/// <summary>
	/// Fills the slots from a free quest's treasures. It returns false only when the quest was
	/// complete and was not just completed on this visit. With an empty treasure list, every slot
	/// sprite is blanked and true is returned.
	/// </summary>
	bool InitFreeQuest(QuestDigest data) {
		ItemDetail[] treasures = data.eneset_treasure;
		if(treasures == null || treasures.Length == 0) {
			for(int i = 0; i < _clearIcon.Length; ++i) {
				_clearIcon[i].enabled = false;
				_clearIcon[i].spriteName = string.Empty;
			}
			return true;
		}

		bool isCompleted = true;
		if(PanelTown._setQuestEffect &&
					DataManager.quest.lastPlayedQuest != null &&
					DataManager.quest.lastPlayedQuest.quest_id == data.quest_id) {
					QuestDigest oldData = DataManager.quest.lastPlayedQuest;
					DebugUtils.Log("LastPlayedQuest: id = " + data.quest_id, eDebugLogLevel.Verbose);
					if(! oldData.isComplete && data.isComplete) {
						_cleared = true;
						DebugUtils.Log("-- Item Complete!!", eDebugLogLevel.Verbose);
					}
					ItemDetail[] oldTreasures = oldData.eneset_treasure;
					if(oldTreasures != null) {
						for(int i = 0; i < oldTreasures.Length; ++i) {
							// A treasure that was closed last time and is open now was just
							// obtained, so its slot is flagged for the effect. The old and new
							// lists are matched by position.
							if(oldTreasures[i].isClosed && ! treasures[i].isClosed) {
								DebugUtils.Log("---- ItemGet: idx = " + i, eDebugLogLevel.Verbose);
								_effectFlg[i] = true;
							}
						}
					}
		}

		if(! _cleared && data.isComplete) {
			isCompleted = false;
		}
		
		for(int i = 0; i < _clearIcon.Length; ++i) {
			_compIconName[i] = string.Empty;
			if(i >= treasures.Length) {
				_clearIcon[i].gameObject.SetActive(false);
				_clearIconTex[i].gameObject.SetActive(false);
			}
			else if(treasures[i].isClosed || _effectFlg[i]) {
				_clearIconTex[i].gameObject.SetActive(false);
				_clearIcon[i].gameObject.SetActive(true);
				_clearIcon[i].alpha = 1.0f;
				_clearIcon[i].enabled = false;
				_clearIcon[i].atlas = _mapAtlas;
				_clearIcon[i].spriteName = _unknownBox;
				_clearIcon[i].enabled = true;
				_clearIcon[i].MakePixelPerfect();
				Vector3 ldPos = _clearIcon[i].transform.localPosition;
				ldPos.z = 0.0f;
				_clearIcon[i].transform.localPosition = ldPos;
				if(_effectFlg[i]) {
					if(treasures[i].isCardType) {
						_compIconAtlas[i] = AtlasType.Card;
						_compIconName[i] = _mapTexManager.GetIconTexName(treasures[i].id);
					}
					else {
						_compIconAtlas[i] = AtlasType.Item;
						string iconAtlasName = string.Empty;
						string iconTexName = string.Empty;
						ItemTreasureBox.GetIconName(treasures[i], out iconTexName, out iconAtlasName);
						_compIconName[i] = iconTexName;
					}
				}
			}
			else if(treasures[i].isCardType) {
				// An open card treasure shows the placeholder now, and SetQuestIcon loads the real
				// texture later.
				_clearIcon[i].gameObject.SetActive(false);
				_clearIconTex[i].gameObject.SetActive(true);
				_clearIconTex[i].enabled = false;
				_clearIconTex[i].mainTexture = _mapTexManager.GetDummyIconTex();
				_clearIconTex[i].enabled = true;
				_compIconAtlas[i] = AtlasType.Card;
				_compIconName[i] = _mapTexManager.GetIconTexName(treasures[i].id);
			}
			else {
				// An open item treasure shows its item-atlas sprite at a fixed size, drawn in
				// front at z = -1. Its pending name stays empty, so SetQuestIcon ignores the slot.
				_clearIconTex[i].gameObject.SetActive(false);
				_clearIcon[i].gameObject.SetActive(true);
				_clearIcon[i].alpha = 1.0f;
				_clearIcon[i].enabled = false;
				_compIconAtlas[i] = AtlasType.Item;
				_clearIcon[i].atlas = _itemAtlas;
				string iconAtlasName = string.Empty;
				string iconTexName = string.Empty;
				ItemTreasureBox.GetIconName(treasures[i], out iconTexName, out iconAtlasName);
				_clearIcon[i].spriteName = iconTexName;
				_clearIcon[i].enabled = true;
				Transform compTrans = _clearIcon[i].transform;
				compTrans.localScale = _compIconSize;
				Vector3 ldPos = compTrans.localPosition;
				ldPos.z = -1.0f;
				compTrans.localPosition = ldPos;
			}
		}
		
		return isCompleted;
	}
	
	void SetTreasureBoxType(TreasureBoxType boxType, TreasureType rarityType, bool isClosed) {
		// None, Max and Normal card boxes hide both the icon and the logo. Closed stone and
		// event-point boxes use their own icons whatever the rarity. Otherwise rarity picks a
		// closed or open sprite, and closed Silver and Gold card boxes use card icons.
		if(rarityType == TreasureType.None || rarityType == TreasureType.Max ||
		  (rarityType == TreasureType.Normal && boxType == TreasureBoxType.card)) {
			_itemIcon.enabled = false;
			_bonusLogo.enabled = false;
			return;
		}

		_itemIcon.enabled = true;
		_bonusLogo.enabled = true;
		if(boxType == TreasureBoxType.stone && isClosed) {
			_itemIcon.spriteName = "main_gui_icon_stone_M_01";
		}
		else if(boxType == TreasureBoxType.event_point && isClosed) {
			_itemIcon.spriteName = "btl_gui_tresure_info_05";
		}
		else {
			switch(rarityType) {
			case TreasureType.Normal:
				if(isClosed) {
					_itemIcon.spriteName = "btl_gui_tresure_info_01";
				}
				else {
					_itemIcon.spriteName = "btl_gui_tresuer_info_01_open";
				}
				break;
			case TreasureType.Silver:
				if(isClosed) {
					if(boxType == TreasureBoxType.card) {
						_itemIcon.spriteName = "main_gui_icon_arcana_M_02";
					}
					else {
						_itemIcon.spriteName = "btl_gui_tresure_info_02";
					}
				}
				else {
					_itemIcon.spriteName = "btl_gui_tresuer_info_02_open";
				}
				break;
			case TreasureType.Gold:
				if(isClosed) {
					if(boxType == TreasureBoxType.card) {
						_itemIcon.spriteName = "main_gui_icon_arcana_M_03";
					}
					else {
						_itemIcon.spriteName = "btl_gui_tresure_info_03";
					}
				}
				else {
					_itemIcon.spriteName = "btl_gui_tresuer_info_03_open";
				}
				break;
			}
		}
		_itemIcon.MakePixelPerfect();
		// The logo is white when closed and playable, grey once opened, and follows the base
		// colour when closed but unplayable.
		if(isClosed && _isPlayable) {
			_bonusLogo.color = Color.white;
		}
		else if(! isClosed) {
			_bonusLogo.color = Color.gray;
		}
		else {
			_bonusLogo.color = _baseSprite.color;
		}
	}
	#endregion

	void UpdateCollider() {
		float posY = _myTrans.position.y;
		// The enabled checks avoid writing the collider flag when it already has the wanted value.
		if((posY > _borderTop) || (posY < _borderBtm)) {
			if(collider.enabled) {
				collider.enabled = false;
			}
		}
		else {
			if(! collider.enabled) {
				collider.enabled = true;
			}
		}
	}

	void Execute() {
		// The touch sound plays even when the tap is then ignored for a cleared or unplayable row.
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		if(_cleared || ! _isPlayable) {
			return;
		}
		_parentObj.SendMessage("SelectQuest", _questDigest);
	}
}
