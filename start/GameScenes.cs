// The start: stands in for the scene and prefab files Unity would load: each scene and prefab is built here, and the Inspector fields are given objects of their types.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds scenes and prefabs as objects in code and registers the builders with FrameLoop;
/// RegisterAll must run before any builder, since it fills the field and component tables and the
/// game assembly that Wire and Add read.
/// </summary>
public static class GameScenes
{
	/// <summary>
	/// Registered apart from Scenes because BuildBoot also sets AppInit's language before
	/// activation.
	/// </summary>
	public const string Boot = "Boot";

	// Scene name, then its root objects (";" between them), each named after its first component or "Name=components".
	static readonly string[] Scenes = {
		"TitleTop:SeqTitle", "Intro:SeqIntro", "Map:SeqMap;MapTextureManager;MapBase_Root=NGUIRootCustom;Camera=Camera", "Event:SeqEvent",
		"Battle:BattleManager;PlayerManager;EnemyManager;InterfaceManager;GroundManager;CameraManager",
		"Reward:SeqReward", "Lottery:SeqLottery", "Party:SeqParty", "Compose:SeqCompose", "ComposeResult:SeqComposeResult",
		"Friend:SeqFriend;Camera=Camera", "Shop:SeqShop", "Present:SeqPresent", "Option:SeqOption;UI_Root=",
		"BotTest:BotTest", "CharaChecker:CharaChecker;" + Arrows, "WeaponChecker:WeaponChecker;" + Arrows,
	};

	// The viewers' arrow buttons: each sends SelectArrow with itself to the scene's first root.
	const string Arrows = "Button_L=UIButtonMessage{functionName=SelectArrow},BoxCollider;Button_R=UIButtonMessage{functionName=SelectArrow},BoxCollider";

	// The scenes that show the characters' and weapons' models (a character's info shows its model: Map's helper select, Event, Reward, Party, Compose, Friend, Option's book).
	static readonly string[] ModelScenes = { "Map", "Event", "Battle", "Reward", "Party", "Compose", "ComposeResult", "Friend", "Option", "CharaChecker", "WeaponChecker" };

	// Prefab path = components of its root; ";child/path=components" for children the code finds by name.
	static readonly string[] Prefabs = {
		"2D/Prefab/Common/LoadingTransition=LoadingTransition", "2D/Prefab/System/SystemWindow=SystemWindow",
		"Sound/BGMPlayer=BgmPlayer", "Sound/SEPlayer=SePlayer",
		"2D/Prefab/Common/Panel_Common=PanelCommonDialog", "2D/Prefab/Common/Panel_Web=PanelWebDialog",
		"2D/Prefab/Common/Panel_TransAccount=PanelTransAccount", "2D/Prefab/Common/Panel_TreasureBox=ItemTreasureBox",
		"2D/Prefab/Common/Panel_DrumRoll=DrumRoll,BoxCollider", "2D/Prefab/Common/DrumRollItem=DrumRollItem",
		"2D/Prefab/Common/Panel_LvUpChara=PanelLvUpChara", "2D/Prefab/Common/Clear_Logo=Animation",
		"2D/Prefab/Common/Panel_WeaponUpEffect=Animation", "2D/Prefab/FadeObject=FadeObject",
		"2D/Prefab/Talrorix/SelectedWorldItem=selectedWorldItem", "2D/Prefab/Talrorix/WorldListItem=WorldListItem,UIButtonMessage{functionName=onChangedWorld}",
		"2D/Prefab/Tutorial/Panel_Tutorial=PanelTutorialDialog",
		"2D/Prefab/Map/Panel_WorldMap=PanelWorldMap", "2D/Prefab/Map/Panel_AreaMap=PanelAreaMap", "2D/Prefab/Map/Panel_Town=PanelTown",
		"2D/Prefab/Map/Panel_HelperSelect=PanelHelperSelect", "2D/Prefab/Map/Panel_GetItem=PanelGetItem", "2D/Prefab/Map/Panel_GetItem_Info=",
		"2D/Prefab/Map/LandmarkIcon=LandmarkIcon;Counter/_questNum=UILabel", "2D/Prefab/Map/MapPath=MapPath", "2D/Prefab/Map/MapPath_effect=Animation;Null_Base/Base=",
		"2D/Prefab/Map/TargetIcon=TargetIcon", "2D/Prefab/Map/QuestListItem=QuestListItem", "2D/Prefab/Map/Panel_QuestDigest=PanelQuestDigest",
		"2D/Prefab/Map/QuestIcon=QuestDigestItem", "2D/Prefab/Map/PartySelItem=PartySelItem;InfoPanel=BoxCollider", "2D/Prefab/Map/HelperInfoItem=HelperInfoItem",
		"2D/Prefab/Map/Panel_PartyCheck=PanelPartyCheck", "2D/Prefab/Map/Null_NextIcon=", "2D/Prefab/Map/Effect_RouteOpen=Animation",
		"2D/Prefab/Map/QuestClearEffect=Animation",
		"2D/Prefab/Battle/Panel_WaveBonus=PanelWaveBonus", "2D/Prefab/Battle/Panel_WaveInfo=PanelWaveInfo", "2D/Prefab/Battle/StatusGage=StatusGage",
		"2D/Prefab/Battle/Panel_PilicaHelp=PanelPilicaHelp", "2D/Prefab/Battle/TreasureIcon=TreasureIcon", "2D/Prefab/Battle/Panel_DefeatBonus=",
		"2D/Prefab/Battle/jem_eff_1=;Effect=TweenAlpha", "2D/Prefab/Battle/jem_b_1=ManaIcon", "2D/Prefab/Battle/TxtDamage=TxtDamage",
		"2D/Prefab/Battle/StatusMessage=StatusMessage", "2D/Prefab/Battle/StatusMessage_Invalid=", "2D/Prefab/Battle/GUI_Effect_01=ParticleSystem",
		"2D/Prefab/Battle/GUI_Effect_02_slot=ParticleSystem", "2D/Prefab/Battle/Panel_PilicaMessage=Animation;Message=UILabel",
		"2D/Prefab/Party/CardListItem=CardListItem",
		"2D/Prefab/Party/UI_Root_CharaInfo=;Null_CharaInfo=CharaInfo;Null_CharaInfo/Ability_0=BoxCollider;Null_CharaInfo/Ability_0/_abilityIcon0=UISprite;" +
			"Null_CharaInfo/Ability_1=BoxCollider;Null_CharaInfo/Ability_1/_abilityIcon1=UISprite;Null_CharaInfo/Ability_2=BoxCollider;" +
			"Null_CharaInfo/Ability_2/_abilityIcon2=UISprite;Null_CharaInfo/Ability_3=BoxCollider;Null_CharaInfo/Ability_3/_weaponAbilityIcon=UISprite",
		"2D/Prefab/Party/Panel_DrumRoll_double=;DrumRoot01=DrumRoll;DrumRoot02=DrumRoll;DrumRoot03=DrumRoll;DrumRoot04=DrumRoll;DrumRoot05=DrumRoll;FadeBG=",
		"2D/Prefab/Party/Panel_PlayDrama=PanelDramaSelect", "2D/Prefab/Party/DrumRollItem_Short=DrumRollItem",
		"2D/Prefab/Scenario/Null_box_effect_01=", "2D/Prefab/Scenario/Null_box_effect_02=", "2D/Prefab/Scenario/CharaListItem=CharaListItem",
		"2D/Prefab/Scenario/Panel_ScenarioDrum=DrumRoll", "2D/Prefab/Scenario/CampainMenuItem=CampMenuItem",
		"2D/Prefab/Scenario/MainMenuItem=MainMenuItem", "2D/Prefab/Scenario/PanelScenarioTop=PanelScenarioTop",
		"2D/Prefab/Scenario/PanelDramaViewer=PanelDrama", "2D/Prefab/Scenario/Scenario_Comp=Animation",
		"2D/Prefab/Scenario/PanelMainStory=PanelMainStory", "2D/Prefab/Scenario/PanelChronicle=PanelChronicle",
		"2D/Prefab/Scenario/PanelCampaign=PanelChronicle", "2D/Prefab/Scenario/PanelCharacter=PanelCharacter",
		"2D/Prefab/Shop/CoinButton=ShopCoinItem", "2D/Prefab/Shop/CoinButton2=ShopCoinItem", "2D/Prefab/Shop/Null_CoinShop=PanelCoinShop",
		"2D/Prefab/Shop/ShopListItem=ShopListItem",
		"2D/Prefab/Compose/Null_Logo_LvUP=Animation;Logo=UISprite", "2D/Prefab/Compose/ResourceListItem=ItemComposeResource",
		"2D/Prefab/Compose/Null_WeaponUp=PanelWeaponEffect", "2D/Prefab/Compose/eff_square_add=",
		"2D/Prefab/Event/Null_Event=EventPlayer", "2D/Prefab/Event/Null_reminiscene=", "2D/Prefab/Event/Panel_EventTitle=Animation,PanelEventTitle",
		"2D/Prefab/Event/Panel_CharaClearEffect=PanelCharaQuestClear", "2D/Prefab/Event/ClearJem=ClearJemIcon", "2D/Prefab/Event/Effect_MagicCrc=",
		"2D/Prefab/Event/Effect_music=;Particle=ParticleSystem", "2D/Prefab/Event/Effect_Rain=;Particle=ParticleSystem",
		"2D/Prefab/Event/Effect_Snow=;Particle=ParticleSystem", "2D/Prefab/Event/Effect_DarkAura=;Particle=ParticleSystem",
		"2D/Prefab/Friend/FriendlListItem=FriendListItem", "2D/Prefab/Present/PresentItem=PresentInfoItem",
		"2D/Prefab/NetEvent/Button_BossIcon=RaidBossIcon", "2D/Prefab/NetEvent/Panel_Travel_Fever=PanelFeverEffect",
		"2D/Prefab/NetEvent/Panel_Travel_Window=AreaCompState;_nullFeverInfo=;_nullFeverInfo/_feverTimeLeft=UILabel", "2D/Prefab/NetEvent/Panel_RaidBoss_start=PanelRaidBossEffect",
		"2D/Prefab/NetEvent/Null_BossInfo=RaidEventState", "2D/Prefab/NetEvent/RaidListItem=RaidListItem",
		"2D/Prefab/NetEvent/Panel_RaidBossWindow=PanelRaidBossWindow",
		"2D/Prefab/Option/ItemListItem=ItemListItem", "2D/Prefab/Option/Panel_ItemList=PanelItemList",
		"2D/Prefab/Option/PanelSoundSetting=PanelSoundSetting", "2D/Prefab/Option/Panel_WebPageList=PanelWebLinks",
		"2D/Prefab/Option/PanelDownload=PanelDownload", "2D/Prefab/Option/PanelIssueID=PanelIssueID",
		"2D/Prefab/Lottery/Null_tut_gacha=;Button=UIButtonMessage", "2D/Prefab/Reward/Panel_Rare=Animation",
		"Effect/Prefab/eff_framemarker=Renderer", "Character/Model/char_skeleton_body=;Body=SkinnedMeshRenderer",
		"Effect/Prefab/TestEffect_slash_01=", "Effect/Prefab/TestEffect_hit_01=",
		"Effect/Prefab/BtEffect_SP_FireWall_fire=", "Effect/Prefab/BtEffect_SP_EarthWall_rock=",
	};

	// The battle effects the code names ("Effect/Prefab/<name>"): particle systems.
	const string Effects =
		"BtEffect_EN_AtkGreen_a BtEffect_EN_AtkPoison_a BtEffect_EN_AtkPurple_a BtEffect_EN_BreathDark_dd " +
		"BtEffect_EN_BreathDark_wd BtEffect_EN_BreathFire_dd BtEffect_EN_BreathFire_wd BtEffect_EN_BreathIce_dd " +
		"BtEffect_EN_BreathIce_wd BtEffect_HT_Normal_Fire BtEffect_HT_Normal_Ice BtEffect_HT_Normal_Nml BtEffect_HT_StatusGuard " +
		"BtEffect_HT_StatusParalysis BtEffect_HT_StatusPoison BtEffect_NM_Arrow_Nml BtEffect_NM_Down BtEffect_NM_Heal " +
		"BtEffect_NM_Magic_Fire BtEffect_NM_Magic_Ice BtEffect_NM_Magic_Nml BtEffect_PostFlash BtEffect_SP_ArrowHardFire_b " +
		"BtEffect_SP_ArrowHardIce_b BtEffect_SP_ArrowHardNml_b BtEffect_SP_ArrowRainFire BtEffect_SP_ArrowRainIce " +
		"BtEffect_SP_ArrowRainNml BtEffect_SP_BarrierShield BtEffect_SP_EarthWall BtEffect_SP_FireWall BtEffect_SP_Heal " +
		"BtEffect_SP_MgLance_Ene_a BtEffect_SP_MgLance_Fire_a BtEffect_SP_MgLance_Ice_a BtEffect_SP_PowerUp";

	// Inspector settings beyond "an object of the field's type": "Class.field=components" for the child's
	// components (a tween's ">Name" sends Name to the field's owner when it ends, an input's when it is submitted), "*N" or "*name|name" for an array's elements ("*Name" a single field's object's name),
	// "=@spec" for a prefab the code copies (an asset, built like the prefabs above).
	static readonly string[] Fields = {
		"AppInit._localization=@Localization", "BattleManager._CharaPrefab=@;Status=;Scope=", "BotTest._botClient=@BotClient",
		"PanelBattleGUI._panelResultWin=@PanelResultWin", "PanelBattleGUI._panelResultLose=@PanelResultLose",
		"DragMarker._objTargetSquare=@Animation{grid_fadeout},Renderer", "DragMarker._objTargetCircle=@Animation{grid_fadeout},Renderer", "DragMarker._objTargetCursor=@Animation{target_in|target_loop},Renderer", "PanelDorbetorLogo._tweenLogo=TweenAlpha,UITexture",
		"SeqTitle._worldGrid=UITable", "SeqMap._nullPlayerInfo=BoxCollider", "SeqMap._btnExit=UIButton,BoxCollider*Button_Exit", "SeqParty._nullPartySelDrum=BoxCollider",
		"SeqCompose._nullSelNumInfo=Animation", "SeqCompose._btnExecCompose=UIButton,Animation", "SeqLottery._townBgTex=UITexture,TweenColor",
		"SystemWindow._tweenPanel=TweenAlpha>TweenEventReceiver", "SystemWindow._btnOK=UIButton,BoxCollider", "SystemWindow._btnCancel=UIButton,BoxCollider",
		"PanelTutorialDialog._nullInfoTitle=Animation", "PanelTutorialDialog._charaSprite=UITexture,TweenColor>CharaEventReceiver*Chara_L|Chara_C|Chara_R",
		"PanelTutorialDialog._itemTex=UITexture,TweenColor>ItemEventReceiver",
		"EventPlayer._nullCharacter=Animation,TweenPosition>TweenPosReceiver*Null_Chara_L|Null_Chara_C|Null_Chara_R",
		"EventPlayer._charaSprite=UITexture,TweenColor>CharaEventReceiver*CharacterLeft|CharacterCenter|CharacterRight",
		"EventPlayer._itemTex=UITexture,TweenColor>ItemEventReceiver", "EventPlayer._effectTweener=TweenColor>EffectEventReceiver",
		"PanelTransAccount._tweenPanel=TweenAlpha>TweenEventReceiver", "PanelPlayerInfo._tweenPanel=TweenAlpha>TweenEventReceiver",
		"PanelAgreement._tweenPanel=TweenAlpha>TweenEventReceiver", "PanelCoinShop._panelTweener=TweenAlpha>TweenEventReceiver",
		"PanelDramaSelect._panelTweener=TweenAlpha>TweenEventReceiver", "PanelHelperSelect._tweener=TweenAlpha>TweenEventReceiver",
		"PanelPartyCheck._tweener=TweenAlpha>TweenEventReceiver", "CharaInfoSub._tweener=TweenAlpha>TweenEnd", "WeaponInfo._tweener=TweenAlpha>TweenEnd",
		"DrumRoll.tween=TweenPosition>TweenReceiver",
		"CharaIcon._charaIcon=UISprite,UISpriteAnimation", "CharaInfo._nullCharaCard=BoxCollider", "CharaInfo._goQuestBtn=UIButton,BoxCollider",
		"CharaInfo._infoTable=UITable,BoxCollider", "CharaInfo._menuButtons=UIButton", "CharaInfo._abilityIcon*3", "CharaInfo._hologram=UITexture,TweenColor>HoloTweenEnd",
		"EnemyManager._warningObj=Animation", "GroundManager._bgBack=Renderer", "InterfaceManager._panelTips=Animation",
		"ItemTreasureBox._getNumTxt=UISprite", "LandmarkIcon._sprite=UISprite,UIDragObject,BoxCollider", "ManaIcon._objIcon=UISprite",
		"NGUIGridClipping._targetPanel=UIPanel,UIDraggablePanel", "PanelAreaMap._mapTex=UITexture,UIDragObject",
		"PanelAreaMap._mapDragRoot=SpringPosition", "PanelAreaMap._nullEffectEvent=Animation", "PanelCardList._listPanel=UIPanel,UIDraggablePanel",
		"PanelCardList._tweenChara=TweenAlpha,BoxCollider>TweenReceiverCardList", "PanelCardList._btnSort=BoxCollider", "PanelCardList._nullSortSelect=BoxCollider",
		"PanelCharacter._nullSortDrum=BoxCollider", "PanelComposeEffect._nullCardEffect=Animation", "PanelComposeEffect._nullSuccessEffect=Animation",
		"PanelComposeEffect._nullExpGage=Animation", "PanelDramaSelect._menuButton=UIButton,BoxCollider*Drama_0|Drama_1|Drama_2|Drama_3|Drama_4", "PanelGachaEffect._nullGachaTouch=Animation", "PanelGachaEffect._animEffect=Animation{GachaAuthor01}",
		"PanelPageEffect._flipEffect=Animation", "PanelPartyList._tweenParty=TweenAlpha,BoxCollider>TweenReceiverPartyList", "PanelPartyList._emptyBox=UIButtonMessage",
		"PanelPilicaHelp._rootObj=Animation", "PanelQuestDigest._listGrid=UIGrid,BoxCollider", "PanelSplashLogo._splashLogos=TweenAlpha",
		"PanelTown._bgTex=UITexture,TweenColor", "PanelTown._listPanel=UIPanel,UIDraggablePanel", "PanelTown._raidBannerTex=UITexture,Animation",
		"StatusGage._nullGageHP=UISlicedSprite", "PanelWaveBonus._drumObject=UISprite",
		"PanelIssueID._firstPass=UILabel,UIInput>SetFirstPassword", "PanelIssueID._secondPass=UILabel,UIInput>SetSecondPassword", "CharaChecker._charaTex*5",
		"SeqIntro._inputName=UIInput>OnSubmitName", "PanelOption._inputUserName=UIInput>OnSubmitUser", "PanelOption._inputHeroName=UIInput>OnSubmitHero",
		"PanelFriendSearch._inputID=UIInput>OnSubmit", "PanelTransAccount._inputID=UIInput>SetID", "PanelTransAccount._inputPassword=UIInput>SetPassword",
		"CharaChecker._inputID=UIInput>SelectInput", "WeaponChecker._inputID=UIInput>SelectInput",
		"PanelFriendManage._friendList=PanelFriendList", "PanelFriendNotice._friendList=PanelFriendList", "PanelFriendSearch._friendList=PanelFriendList",
		"PanelFriendList._listGrid=NGUIGridClipping",
		// Buttons whose handlers read their number after the name's last "_" (menus from 0; push settings _1 on, _2 off).
		"PanelMainMenu._menuButtons*MainMenu_0|MainMenu_1|MainMenu_2|MainMenu_3|MainMenu_4|MainMenu_5",
		"PanelOption._objMenus*Menu_0|Menu_1|Menu_2|Menu_3|Menu_4|Menu_5|Menu_6|Menu_7|Menu_8|Menu_9|Menu_10|Menu_11",
		"PanelSoundSetting._btnPushInfo*PushInfo_1|PushInfo_2", "PanelSoundSetting._btnPushAp*PushAp_1|PushAp_2",
		"PanelSoundSetting._btnPushRaid*PushRaid_1|PushRaid_2", "EventPlayer._buttonLabel*Button_0|Button_1",
	};

	// Components a class takes from its own object (GetComponent, animation, collider ...), added with it.
	static readonly string[] Own = {
		"InterfaceManager=CharaTexManager,BoxCollider", "PanelMainMenu=SpringPosition", "AreaCompState=Animation", "ClearJemIcon=Animation",
		"PanelFeverEffect=Animation", "PanelGetItem=Animation", "PanelRaidBossEffect=Animation", "PanelTown=Animation{Town_Panel_In_00}",
		"PanelWeaponEffect=Animation", "RaidBossIcon=UIButton,Animation", "CameraManager=Camera", "CameraSettings=Camera",
		"GUICameraScript=Camera", "CampMenuItem=BoxCollider", "CardListItem=BoxCollider", "PanelChronicle=BoxCollider",
		"TargetIcon=BoxCollider", "QuestListItem=NGUIColorInheritance,BoxCollider", "CharaListItem=UIButtonOffset",
		"MainMenuItem=UIButtonOffset", "DrumRollItem=UIButtonMessage", "ShopCoinItem=UIButtonMessage", "NGUIRootCustom=UIRoot",
		"NGUISpriteFader=UISprite", "PanelWaveInfo=Animation", "SampleGUIViewer=UITexture", "UVAnimation=Renderer",
		"PanelCharacter=CardResourceManager", "PanelGetCardList=CardResourceManager", "SeqPresent=CardResourceManager",
		"PanelFriendManage=TweenAlpha>TweenEventReceiver", "PanelFriendNotice=TweenAlpha>TweenEventReceiver",
		"PanelFriendSearch=TweenAlpha>TweenEventReceiver", "WebViewer=WebViewObject",
		"FadeObject=BoxCollider", "RewardedCard=Animation{CardGet01_In|CardGet01_Out}", "StatusMessage=Animation", "UIViewport=Camera",
	};

	/// <summary>
	/// Make builds objects at depth 0, and each Made wires their components one level deeper;
	/// components on objects made at depth 4 are no longer wired, so their fields stay null.
	/// </summary>
	const int MaxDepth = 4;
	/// <summary>
	/// Length of an array field with no '*' setting, e.g. a UISprite[] field _icons gets 16
	/// elements named _icons0 to _icons15.
	/// </summary>
	const int ArrayLength = 16;
	/// <summary>
	/// fields maps "Class.field" to its setting from the first '=' or '*' on; own maps a class name
	/// to the components it adds.
	/// </summary>
	static readonly Dictionary<string, string> fields = new Dictionary<string, string>(), own = new Dictionary<string, string>();
	/// <summary>
	/// Set by RegisterAll; only components and declaring types from this assembly are wired.
	/// </summary>
	static Assembly game;
	/// <summary>
	/// Objects a prefab spec named explicitly; Child reuses only these for a field of the same
	/// name.
	/// </summary>
	static readonly HashSet<GameObject> placed = new HashSet<GameObject>();

	// Registers every scene builder and prefab builder with the engine stand-in.
	public static void RegisterAll()
	{
		game = typeof(AppInit).Assembly;
		foreach (string f in Fields) {
			// The key ends at the first '=' or '*', e.g.
			// "SeqMap._btnExit=UIButton,BoxCollider*Button_Exit" gives key "SeqMap._btnExit" and
			// setting "=UIButton,BoxCollider*Button_Exit"; a repeated key keeps the last entry.
			int i = f.IndexOfAny(new[] { '=', '*' });
			fields[f.Substring(0, i)] = f.Substring(i);
		}
		// Own entries have no '*', so the first '=' separates the class from its components.
		foreach (string o in Own) own[o.Substring(0, o.IndexOf('='))] = o.Substring(o.IndexOf('=') + 1);
		FrameLoop.RegisterScene(Boot, () => BuildBoot());
		foreach (string s in Scenes) {
			string[] p = s.Split(':');
			string[] roots = p[1].Split(';');
			// Only Battle gets a setup step, Ground, which runs after wiring and before
			// activation.
			Action<List<GameObject>> setup = p[0] == "Battle" ? Ground : null;
			// Model scenes register the character and weapon prefabs each time the scene is built,
			// from DataManager's master data as it stands then.
			FrameLoop.RegisterScene(p[0], Array.IndexOf(ModelScenes, p[0]) >= 0 ? () => { RegisterModels(); BuildScene(roots, setup); } : () => BuildScene(roots, setup));
		}
		foreach (string p in Prefabs) {
			int i = p.IndexOf('=');
			string path = p.Substring(0, i), spec = p.Substring(i + 1);
			// path and spec are declared inside the loop, so each lambda captures its own pair.
			FrameLoop.RegisterPrefab(path, () => BuildPrefab(path, spec));
		}
		foreach (string e in Effects.Split(' ')) {
			string path = "Effect/Prefab/" + e;
			// Every listed effect is built with the same particle system and renderer; its root is
			// named after the effect.
			FrameLoop.RegisterPrefab(path, () => BuildPrefab(path, "ParticleSystem,Renderer"));
		}
	}

	// The 3D models the asset bundles hold, by the names of the master data: each character (an Animation,
	// the bones the weapons hang on, a skinned mesh) and each weapon.
	public static void RegisterModels()
	{
		// A null list skips that kind of model.
		if (DataManager.chara.charainfo != null)
			foreach (charaParameter cp in DataManager.chara.charainfo) {
				string name = cp.model_name;
				// Characters go through Sized so their skinned mesh has bounds.
				FrameLoop.RegisterPrefab(name, () => Sized(BuildPrefab(name, Model)));
			}
		if (DataManager.weapon.weaponlist != null)
			foreach (weaponParameter wp in DataManager.weapon.weaponlist) {
				string name = wp.model;
				// A weapon gets an Animation on its root and a Renderer on a child named Mesh.
				FrameLoop.RegisterPrefab(name, () => BuildPrefab(name, "Animation;Mesh=Renderer"));
			}
	}

	// A body as tall as a person (the bundle's mesh), which the battle's hit sphere is sized from.
	static GameObject Sized(GameObject model)
	{
		// The mesh is new and only its bounds are set, 1 × 1.6 × 1 centred at the origin;
		// GetComponentInChildren reaches the Body child that Model creates.
		model.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh = new Mesh { bounds = new Bounds { size = new Vector3(1f, 1.6f, 1f) } };
		return model;
	}

	/// <summary>
	/// The root gets an Animation, the two weapon anchors are made as empty children at the end of
	/// the root/spine/arm chains, and Body gets the skinned mesh that Sized fills in.
	/// </summary>
	const string Model = "Animation;human:root/human:spine/human:r_arm/human:r_weapon_pos=;human:root/human:spine/human:l_arm/human:l_weapon_pos=;Body=SkinnedMeshRenderer";

	// The first scene: AppInit, and the logo panel that ends on a timer.
	public static GameObject BuildBoot()
	{
		// The language is set in the setup step, before the roots are activated; only the AppInit
		// root is returned.
		return BuildScene(new[] { "AppInit", "PanelDorbetorLogo" },
			roots => roots[0].GetComponent<AppInit>().defalutLanguage = SystemLanguage.Chinese)[0];
	}

	// The battlefield's ground that a fighter is dragged onto: GroundManager's 6 by 3 cells of 1.5 (x 0 to 9, z 0 to 4.5),
	// tilted toward the camera (which looks along +z) as the battle camera looking down shows it: a screen point's X is
	// its column's x, and its Y from -4.5 (the front row, z 0) up to 0 (the back row, z 4.5) its row, below the fighters' bodies (y 2 up).
	static void Ground(List<GameObject> roots)
	{
		// roots[3] is InterfaceManager by its place in the Battle entry, so reordering that entry
		// breaks this lookup; the cast expects the wired _ground to be a BoxCollider.
		var ground = (BoxCollider)roots[3].GetComponent<InterfaceManager>()._dragMarker._ground;
		ground.tag = "Ground";
		// x 4.5 is halfway across 0 to 9; y -2.25, z 2.25 is the midpoint of the slope from (y
		// -4.5, z 0) to (y 0, z 4.5).
		ground.transform.position = new Vector3(4.5f, -2.25f, 2.25f);
		// Turning -45° about x tips the box's local +z to (0, 0.707, 0.707), so its far edge rises
		// toward the back.
		ground.transform.rotation = Quaternion.AngleAxis(-45f, new Vector3(1f, 0f, 0f));
		// No thickness, 9 across, and 4.5·√2 ≈ 6.36 along the slope, so that its ends land 4.5
		// apart in both y and z.
		ground.size = new Vector3(9f, 0f, 4.5f * (float)Math.Sqrt(2.0));
	}

	// Root objects, inactive until all are wired so that Awake finds the Inspector fields set.
	static List<GameObject> BuildScene(string[] components, Action<List<GameObject>> setup = null)
	{
		var roots = new List<GameObject>();
		foreach (string c in components) {
			int e = c.IndexOf('=');
			// With no '=', e is -1, so the name is the first component and Substring(e + 1) passes
			// the whole entry as components, e.g. "SeqMap"; "UI_Root=" gives a root with no
			// components.
			var go = new GameObject(e >= 0 ? c.Substring(0, e) : c.Split(',')[0]);
			go.SetActive(false);
			Add(go, c.Substring(e + 1));
			roots.Add(go);
		}
		foreach (GameObject go in roots)
			foreach (Component c in go.GetComponents<Component>()) Wire(c, roots, 0);
		foreach (GameObject go in roots) {	// a root's button sends to the scene's first root
			UIButtonMessage m = go.GetComponent<UIButtonMessage>();
			// Only root objects' buttons with no target are pointed at the first root, e.g. the
			// viewer arrows on CharaChecker.
			if (m != null && m.target == null) m.target = roots[0];
		}
		if (setup != null) setup(roots);
		foreach (GameObject go in roots) go.SetActive(true);
		return roots;
	}

	static GameObject BuildPrefab(string path, string spec)
	{
		string[] parts = spec.Split(';');
		// The root is named after the path's last segment, e.g. "Sound/BGMPlayer" gives BGMPlayer.
		var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		Add(go, parts[0]);
		for (int i = 1; i < parts.Length; i++) {
			int e = parts[i].IndexOf('=');
			Transform t = go.transform;
			// Each segment reuses an existing child of that name or makes one, so
			// "Null_CharaInfo/Ability_0/_abilityIcon0" builds on objects made by earlier parts.
			foreach (string name in parts[i].Substring(0, e).Split('/')) t = t.Find(name) ?? Child(t, name).transform;
			// Only each path's last object is recorded, for Child to hand out as a field's object.
			placed.Add(t.gameObject);
			Add(t.gameObject, parts[i].Substring(e + 1));
		}
		var scope = new List<GameObject> { go };
		// Wired after all children exist, inactive ones included, with the prefab root as the only
		// search scope.
		foreach (Component c in go.GetComponentsInChildren<Component>(true)) Wire(c, scope, 0);
		return go;
	}

	// Gives each null Inspector field of a game component an object of its declared type.
	public static void Wire(Component c)
	{
		Transform root = c.transform;
		while (root.parent != null) root = root.parent;
		Wire(c, new List<GameObject> { root.gameObject }, 0);
	}

	static void Wire(Component c, List<GameObject> scope, int depth)
	{
		// Components of classes outside the game assembly are left alone; base classes are walked
		// only while they stay inside it.
		if (c.GetType().Assembly != game) return;
		for (Type t = c.GetType(); t != null && t.Assembly == game; t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				// Skips readonly fields, non-public fields without SerializeField, and fields
				// already holding a value; value-type fields box to non-null and so are always
				// skipped.
				if (f.IsInitOnly || !(f.IsPublic || HasSerializeField(f)) || f.GetValue(c) != null) continue;
				// The key uses the declaring class, so a setting for a base class's field applies
				// to every derived component.
				string key = t.Name + "." + f.Name, setting;
				fields.TryGetValue(key, out setting);
				// "=@" makes the field an asset loaded through Resources; every other field gets
				// what Make builds.
				object v = setting != null && setting.StartsWith("=@") ? Prefab(key, setting.Substring(2)) : Make(f.FieldType, f.Name, setting, c, scope, depth);
				// Make gives null for types it cannot build, and the field then stays null.
				if (v != null) f.SetValue(c, v);
			}
		}
	}

	// A prefab an Inspector field holds: registered as "Inspector/Class.field" and loaded as Unity loads it, an asset.
	static UnityEngine.Object Prefab(string key, string spec)
	{
		// The builder gets key, not path, so the prefab's root is named "Class.field".
		string path = "Inspector/" + key;
		FrameLoop.RegisterPrefab(path, () => BuildPrefab(key, spec));
		return Resources.Load(path);
	}

	static bool HasSerializeField(FieldInfo f)
	{
		// Matched by the attribute's class name, so any attribute named SerializeField counts.
		foreach (object a in f.GetCustomAttributes(true)) if (a.GetType().Name == "SerializeField") return true;
		return false;
	}

	static object Make(Type t, string name, string setting, Component owner, List<GameObject> scope, int depth)
	{
		string comps = null, call = null;
		string[] names = null;
		if (setting != null) {
			// Parsed from the right: '*' names first, then the '>' callback, then '=' components;
			// "=UITexture,TweenColor>CharaEventReceiver*Chara_L|Chara_C|Chara_R" yields three
			// names, call CharaEventReceiver and comps "UITexture,TweenColor".
			int star = setting.IndexOf('*');
			if (star >= 0) { names = setting.Substring(star + 1).Split('|'); setting = setting.Substring(0, star); }
			int gt = setting.IndexOf('>');
			if (gt >= 0) { call = setting.Substring(gt + 1); setting = setting.Substring(0, gt); }
			// A setting like "*5" leaves comps null, so elements get only what their type needs.
			if (setting.StartsWith("=")) comps = setting.Substring(1);
		}
		// Strings get empty text whatever the setting.
		if (t == typeof(string)) return "";
		if (names != null && !t.IsArray) name = names[0];	// "*Name": a single field's object named so
		if (t.IsArray) {
			Type et = t.GetElementType();
			int count = ArrayLength;
			// A single numeric name is a count, e.g. "*3" gives three elements named field0 to
			// field2; otherwise the names set both count and element names.
			if (names != null && names.Length == 1 && int.TryParse(names[0], out count)) names = null;
			else if (names != null) count = names.Length;
			Array a = Array.CreateInstance(et, count);
			for (int i = 0; i < count; i++) {
				// Value-type elements keep their defaults; others get the same components and
				// callback but a null scope, so component elements are never looked up in the
				// scene.
				object e = et.IsValueType ? null : Make(et, names != null ? names[i] : name + i, comps == null ? null : "=" + comps + (call == null ? "" : ">" + call), owner, null, depth);
				if (e != null) a.SetValue(e, i);
			}
			return a;
		}
		// Lists start empty whatever the setting.
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
		// A GameObject field gets a child of the owner named after the field or its '*' name, with
		// any listed components.
		if (t == typeof(GameObject)) return Made(Child(owner.transform, name), comps, call, owner, scope, depth).gameObject;
		if (typeof(Component).IsAssignableFrom(t)) {
			if (t.Assembly == game && scope != null && comps == null)	// a game class with components given is the owner's own child
				foreach (GameObject root in scope)
					foreach (Component c in root.GetComponentsInChildren<Component>(true))
						if (t.IsInstanceOfType(c)) return c;
			// Otherwise, or when no object in scope matches (inactive ones included), a child
			// named after the field is made.
			GameObject go = Made(Child(owner.transform, name), comps, call, owner, scope, depth);
			if (t == typeof(Transform)) return go.transform;
			// If the listed components do not include the field's type, that type (or a concrete
			// one for an abstract type) is added and wired too.
			return Find(go, t) ?? Find(Made(go, Concrete(t).FullName, call, owner, scope, depth), t);
		}
		// Other engine objects are made through a parameterless constructor, non-public ones
		// included, and named after the field; scriptable objects and abstract types stay null.
		if (typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract) {
			var o = (UnityEngine.Object)Activator.CreateInstance(t, true);
			o.name = name;
			return o;
		}
		// Plain classes, interfaces and the like stay null.
		return null;
	}

	static GameObject Made(GameObject go, string comps, string call, Component owner, List<GameObject> scope, int depth)
	{
		if (comps != null) Add(go, comps);
		foreach (Component c in go.GetComponents<Component>()) {
			// Every tween and input on the object is pointed at the field's owner, e.g.
			// EventPlayer's character tweens call TweenPosReceiver on EventPlayer's object.
			if (call != null && c is UITweener) {
				((UITweener)c).eventReceiver = owner.gameObject;
				((UITweener)c).callWhenFinished = call;
			}
			if (call != null && c is UIInput) {
				((UIInput)c).eventReceiver = owner.gameObject;
				((UIInput)c).functionName = call;
			}
			// Every component on the object, not only the ones added here, is wired one level
			// deeper.
			if (depth < MaxDepth) Wire(c, scope, depth + 1);
		}
		return go;
	}

	static Component Find(GameObject go, Type t)
	{
		// Looks only at that object, not its children; a subtype matches too.
		foreach (Component c in go.GetComponents<Component>()) if (t.IsInstanceOfType(c)) return c;
		return null;
	}

	// A field of an abstract type gets the first concrete type derived from it (by name); Collider a BoxCollider.
	static Type Concrete(Type t)
	{
		if (t == typeof(Collider)) return typeof(BoxCollider);
		if (!t.IsAbstract) return t;
		// Only t's own assembly is searched; the concrete subtype with the ordinally smallest name
		// wins (A before B), and null comes back if there is none.
		Type best = null;
		foreach (Type x in t.Assembly.GetTypes())
			if (!x.IsAbstract && t.IsAssignableFrom(x) && (best == null || string.CompareOrdinal(x.Name, best.Name) < 0)) best = x;
		return best;
	}

	static GameObject Child(Transform parent, string name)
	{
		Transform d = parent.Find(name);	// a field's object that a prefab's spec placed right there ("_field=;_field/_inner=...")
		if (d != null && placed.Contains(d.gameObject)) return d.gameObject;
		foreach (Transform c in parent) {	// a field's object that a prefab's spec placed one level down ("Badge/_field")
			Transform f = c.Find(name);
			if (f != null && placed.Contains(f.gameObject)) return f.gameObject;
		}
		// An existing child that no spec placed is not reused, so it gets a separate object of the
		// same name.
		var go = new GameObject(name);
		go.transform.parent = parent;
		return go;
	}

	// "A,B{field=value},C>Name": components by class name, with plain field values (an Animation's "{a|b}" are its clips' names); a tween's ">Name" is sent to its own object when it ends.
	static void Add(GameObject go, string comps)
	{
		foreach (string spec in comps.Split(',')) {
			// Empty entries, e.g. from "UI_Root=" or ",,", add nothing.
			if (spec.Length == 0) continue;
			int b = spec.IndexOf('{'), gt = spec.IndexOf('>');
			// The class name ends at '{' or '>', so "TweenAlpha>TweenEventReceiver" adds a
			// TweenAlpha.
			string name = b >= 0 ? spec.Substring(0, b) : gt >= 0 ? spec.Substring(0, gt) : spec;
			Type t = Concrete(TypeOf(name));
			// A type already present, or a subtype of it, is not added again, which also stops an
			// Own chain that returns to a class on the object.
			if (Find(go, t) != null) continue;
			Component c = go.AddComponent(t.FullName);
			// Each Animation starts with a blank default clip; "{a|b}" adds named clips beside it.
			if (c is Animation) ((Animation)c).clip = new AnimationClip();
			if (gt >= 0) {
				((UITweener)c).eventReceiver = go;
				((UITweener)c).callWhenFinished = spec.Substring(gt + 1);
			}
			// Brace text is split on '|'; for components other than Animation, each part is
			// field=value set as a string on a public field, e.g.
			// UIButtonMessage{functionName=SelectArrow}.
			if (b >= 0)
				foreach (string kv in spec.Substring(b + 1, spec.Length - b - 2).Split('|')) {
					if (c is Animation) { ((Animation)c).AddClip(new AnimationClip(), kv); continue; }
					string[] p = kv.Split('=');
					c.GetType().GetField(p[0]).SetValue(c, p[1]);
				}
			string more;
			// Looked up by the concrete class's name, so the class's Own entry adds its companions
			// right after it.
			if (own.TryGetValue(t.Name, out more)) Add(go, more);
		}
	}

	static Type TypeOf(string name)
	{
		// Tried in order (the game's assembly, then those of UIWidget, GameObject and
		// FingerGestures), each by plain name and with the "UnityEngine." prefix, so a game class
		// wins over a library class of the same name.
		foreach (Assembly a in new[] { game, typeof(UIWidget).Assembly, typeof(GameObject).Assembly, typeof(FingerGestures).Assembly }) {
			Type t = a.GetType(name);
			if (t != null) return t;
			t = a.GetType("UnityEngine." + name);
			if (t != null) return t;
		}
		// An unknown name throws, which stops the build of that scene or prefab.
		throw new ArgumentException("no class " + name);
	}
}
