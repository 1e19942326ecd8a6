/*
 * Runs the map-scene tutorial drama and pauses it until the map reaches the state the script is
 * waiting for. StartTutorial creates the tutorial panel if needed and loads the part C or part D
 * drama for the current chapter. Update then waits for the panel's textures, starts the event and
 * polls each frame. Keyword methods point at UI elements, shift one collider's depth, run commands
 * or set a hold. The part-specific checks clear a hold once SeqMap reports the awaited state.
 * CheckStepEnd advances the chapter and either reloads the drama or hands control back to
 * TutorialManager.
 */
#define DISP_DEBUG_LOG
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SeqMapTutorial : MonoBehaviour
{
	/// <summary>
	/// Pointer targets, parsed by name from keyword strings; Error is the fallback for a name that
	/// does not parse, and Max is never matched by a case.
	/// </summary>
	private enum PointCommand
	{
		Error = -1,
		TargetIcon,
		LandmarkIcon,
		MainQuest,
		QuestStep,
		QuestBonus,
		BarButton,
		ExitButton,
		PartyMenu,
		ComposeMenu,
		PresentIcon,
		Max
	}

	/// <summary>
	/// Script commands parsed by name in SequenceCommand; Error (-1) stands for any keyword that
	/// does not parse.
	/// </summary>
	private enum TutorialCommand
	{
		Error = -1,
		BringQuestList,
		BringMainMenu,
		HidePanel,
		DisableTouchBlock,
		ShowCommonDialog,
		Max
	}

	/// <summary>
	/// Declaration order matters: Update treats every value below DramaEnd as active, so WaitLoad,
	/// partC and partD run and DramaEnd, None and Max idle.
	/// </summary>
	public enum TutorialSeqState
	{
		WaitLoad,
		partC,
		partD,
		DramaEnd,
		None,
		Max
	}

	public Transform _uiRoot;

	public SeqMap _seqMap;

	private PanelTutorialDialog _panelTutorial;

	private string _partName;

	private TextAsset _curDramaTxt;

	/// <summary>
	/// While true, the part checks look for the event named by _holdCommand before calling
	/// ResumeTutorialEvent; "UserInput" holds are left to OnTapGUI and CheckStepEnd instead.
	/// </summary>
	private bool _isHolding;

	private string _holdCommand;

	/// <summary>
	/// The one collider whose center z is moved to -20 while pointed at; _colliderDepth keeps its
	/// original z so DismissPointer and OnTapGUI can put it back.
	/// </summary>
	private BoxCollider _activeCollider;

	private float _colliderDepth;

	/// <summary>
	/// Static, so the value set by StartTutorial or by the BringQuestList command outlives this
	/// component.
	/// </summary>
	public static bool _showQuestList = true;

	private TutorialSeqState _state;

	/// <summary>
	/// Puts every field back to its idle value; _state None keeps Update from touching the
	/// not-yet-created panel until StartTutorial runs.
	/// </summary>
	private void Awake()
	{
		_panelTutorial = null;
		_partName = string.Empty;
		_curDramaTxt = null;
		_isHolding = false;
		_holdCommand = string.Empty;
		_activeCollider = null;
		_colliderDepth = 0f;
		_state = TutorialSeqState.None;
	}

	private void Update()
	{
		if (_state < TutorialSeqState.DramaEnd)
		{
			switch (_state)
			{
			case TutorialSeqState.WaitLoad:
				// Waits for the panel's textures before starting the event, so the drama never
				// begins half-drawn; the part name picks which trigger check runs from then on.
				if (_panelTutorial.IsTextureReady())
				{
					_panelTutorial.StartEvent(base.gameObject);
					if (_partName == "C")
					{
						_state = TutorialSeqState.partC;
					}
					else
					{
						_state = TutorialSeqState.partD;
					}
				}
				break;
			case TutorialSeqState.partC:
				CheckStepTrigger_partC();
				break;
			case TutorialSeqState.partD:
				CheckStepTrigger_partD();
				break;
			}
			// Skipped while loading because IsEnd would report on a drama that has not started
			// yet.
			if (_state != TutorialSeqState.WaitLoad)
			{
				CheckStepEnd();
			}
			// Debug keys: D logs the hold and tutorial progress, A logs the area map state.
			if (Input.GetKeyDown(KeyCode.D))
			{
				int currentChapterNo = TutorialManager.GetCurrentChapterNo();
				DebugUtils.Log("_holdCommand = " + _holdCommand + ", DramaChapterNo = " + currentChapterNo + "TutStep = " + TutorialManager.GetCurrentTutorialStep(), eDebugLogLevel.Verbose);
			}
			if (Input.GetKeyDown(KeyCode.A))
			{
				PanelAreaMap.AreaMapState areaMapState = _seqMap.GetAreaMapState();
				DebugUtils.Log("AreaMapState = " + areaMapState.ToString(), eDebugLogLevel.Verbose);
			}
		}
	}

	public void StartTutorial()
	{
		DebugUtils.Log("StartMapTutorial()", eDebugLogLevel.Verbose);
		// The panel is reused across calls and only rebuilt after EndMapTutorial has destroyed it
		// and set the field to null.
		if (_panelTutorial == null)
		{
			GameObject panelObj = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Tutorial/Panel_Tutorial") as GameObject);
			_panelTutorial = panelObj.GetComponent<PanelTutorialDialog>();
		}
		_partName = TutorialManager.GetCurrentPartName();
		int currentChapterNo = TutorialManager.GetCurrentChapterNo();
		string path = "Data/Drama/";
		// Any part other than "C" falls back to the D drama file; the chapter number is passed as
		// a string to pick the section of that file.
		path = ((!(_partName == "C")) ? (path + "main0-Dv01") : (path + "main0-Cv01"));
		_curDramaTxt = Resources.Load(path) as TextAsset;
		_panelTutorial.LoadDramaData(_curDramaTxt.text, currentChapterNo.ToString());
		_panelTutorial.EnableTouchBlock(true);
		TutorialManager.TutorialStep currentTutorialStep = TutorialManager.GetCurrentTutorialStep();
		// The quest list starts hidden for steps up to TownEvent_IntroToMainQuest and for steps
		// strictly between MainQuest_1_2 and TownEvnet_PartyInfo; every other step shows it.
		if (currentTutorialStep <= TutorialManager.TutorialStep.TownEvent_IntroToMainQuest || (currentTutorialStep > TutorialManager.TutorialStep.MainQuest_1_2 && currentTutorialStep < TutorialManager.TutorialStep.TownEvnet_PartyInfo))
		{
			_showQuestList = false;
		}
		else
		{
			_showQuestList = true;
		}
		DebugUtils.Log("CurrentStep = " + currentTutorialStep.ToString() + ", Part = " + _partName + ", chapter = " + currentChapterNo + ", showMainQuest = " + _showQuestList.ToString(), eDebugLogLevel.Verbose);
		// Set last so Update only starts polling once the drama data is loaded and the touch block
		// is on.
		_state = TutorialSeqState.WaitLoad;
	}

	public TutorialSeqState GetTutorialState()
	{
		return _state;
	}

	/// <summary>
	/// Always hides the pointer; the collider depth is restored only on request, so a caller can
	/// hide the pointer while keeping the pointed button raised.
	/// </summary>
	public void DismissPointer(bool restoreCollider)
	{
		_panelTutorial.HidePointer();
		if (restoreCollider && _activeCollider)
		{
			Vector3 center = _activeCollider.center;
			center.z = _colliderDepth;
			_activeCollider.center = center;
		}
	}

	/// <summary>
	/// Re-applies the -20 depth to the collider chosen by DisableInputExcept and can redraw the
	/// pointer where it was, dropping its z.
	/// </summary>
	public void EnableCurrentCollider(bool setPointer)
	{
		if (!_activeCollider)
		{
			return;
		}
		Vector3 center = _activeCollider.center;
		center.z = -20f;
		_activeCollider.center = center;
		if (setPointer)
		{
			Vector3 pointerLocalPosition = _panelTutorial.GetPointerLocalPosition();
			_panelTutorial.SetPointer(new Vector2(pointerLocalPosition.x, pointerLocalPosition.y));
		}
	}

	public void EndMapTutorial()
	{
		// Stops Update before the panel is destroyed; clearing the field makes the next
		// StartTutorial build a fresh panel.
		_state = TutorialSeqState.None;
		if (_panelTutorial)
		{
			_panelTutorial.gameObject.SetActive(false);
			NGUITools.Destroy(_panelTutorial.gameObject);
			_panelTutorial = null;
		}
	}

	/// <summary>
	/// Taps with no panel are ignored; otherwise the panel is hidden and the pointed collider goes
	/// back to its saved depth.
	/// </summary>
	public void OnTapGUI()
	{
		if (!_panelTutorial)
		{
			return;
		}
		DebugUtils.Log("SeqMapTutorial.OnTapGUI()", eDebugLogLevel.Verbose);
		_panelTutorial.HidePanel();
		if (_activeCollider)
		{
			Vector3 center = _activeCollider.center;
			center.z = _colliderDepth;
			_activeCollider.center = center;
		}
		// The drama resumes only for an active part (not loading, ended or idle) held on
		// "UserInput"; the hold stays set until CheckStepEnd or a new hold replaces it.
		if (_state != TutorialSeqState.None && _state != TutorialSeqState.DramaEnd && _state != TutorialSeqState.WaitLoad && _isHolding && _holdCommand == "UserInput")
		{
			_panelTutorial.ResumeTutorialEvent();
			CheckStepEnd();
		}
	}

	/// <summary>
	/// Polls the hold for part C by chapter: chapter 1 waits for the area map after "LoadScene" or
	/// for step RouteBattle_1, chapter 2 for area or town panels, 3 and 5 for a quest step, 4 and 6
	/// for the town panel. Chapters outside 1 to 6 never release a hold here.
	/// </summary>
	private void CheckStepTrigger_partC()
	{
		if (!_isHolding || (_isHolding && _holdCommand == "UserInput"))
		{
			return;
		}
		int currentChapterNo = TutorialManager.GetCurrentChapterNo();
		// For example, chapter 1 holding "LoadScene" resumes only when the map type is Area and
		// GetAreaMapState returns Update; each match clears the hold before resuming so the resume
		// runs once.
		if (currentChapterNo == 1)
		{
			if (SeqMap._currentMapType == SeqMap.MapType.Area && _holdCommand == "LoadScene")
			{
				PanelAreaMap.AreaMapState areaMapState = _seqMap.GetAreaMapState();
				if (areaMapState == PanelAreaMap.AreaMapState.Update)
				{
					_isHolding = false;
					_holdCommand = string.Empty;
					_panelTutorial.ResumeTutorialEvent();
				}
			}
			if (_holdCommand == "TutorialStep")
			{
				TutorialManager.TutorialStep currentTutorialStep = TutorialManager.GetCurrentTutorialStep();
				if (currentTutorialStep == TutorialManager.TutorialStep.RouteBattle_1)
				{
					_isHolding = false;
					_holdCommand = string.Empty;
					_panelTutorial.ResumeTutorialEvent();
				}
			}
		}
		else if (currentChapterNo == 2)
		{
			if (SeqMap._currentMapType == SeqMap.MapType.Area && _holdCommand == "OpenRouteEffect")
			{
				PanelAreaMap.AreaMapState areaMapState = _seqMap.GetAreaMapState();
				if (areaMapState == PanelAreaMap.AreaMapState.Update)
				{
					_isHolding = false;
					_holdCommand = string.Empty;
					_panelTutorial.ResumeTutorialEvent();
				}
			}
			else if (SeqMap._currentMapType == SeqMap.MapType.Town && _holdCommand == "OpenTownPanel")
			{
				PanelTown.LandmarkState townState = _seqMap.GetTownState();
				if (townState == PanelTown.LandmarkState.Update)
				{
					_isHolding = false;
					_holdCommand = string.Empty;
					_panelTutorial.ResumeTutorialEvent();
				}
			}
		}
		else if (currentChapterNo == 3 || currentChapterNo == 5)
		{
			if (_holdCommand == "TutorialStep")
			{
				TutorialManager.TutorialStep currentTutorialStep = TutorialManager.GetCurrentTutorialStep();
				// The two chapters share this branch but wait on different steps: chapter 3 on
				// MainQuest_1_1 and chapter 5 on MainQuest_1_2.
				if ((currentChapterNo == 3 && currentTutorialStep == TutorialManager.TutorialStep.MainQuest_1_1) || (currentChapterNo == 5 && currentTutorialStep == TutorialManager.TutorialStep.MainQuest_1_2))
				{
					_isHolding = false;
					_holdCommand = string.Empty;
					_panelTutorial.ResumeTutorialEvent();
				}
			}
		}
		else if ((currentChapterNo == 4 || currentChapterNo == 6) && _holdCommand == "OpenTownPanel")
		{
			PanelTown.LandmarkState townState = _seqMap.GetTownState();
			if (townState == PanelTown.LandmarkState.Update)
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
			}
		}
	}

	/// <summary>
	/// Part D keys its waits on the hold command alone, checking the chapter only for
	/// "TutorialStep"; unknown commands keep the drama held.
	/// </summary>
	private void CheckStepTrigger_partD()
	{
		if (!_isHolding)
		{
			return;
		}
		if (_isHolding && _holdCommand == "UserInput")
		{
			return;
		}
		if (_holdCommand == "OpenTownPanel")
		{
			PanelTown.LandmarkState townState = _seqMap.GetTownState();
			if (townState == PanelTown.LandmarkState.Update)
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
			}
		}
		else if (_holdCommand == "DismissTownPanel")
		{
			PanelTown.LandmarkState townState = _seqMap.GetTownState();
			// A dismissed town panel shows up as LandmarkState.Max, not as a separate closed
			// value.
			if (townState == PanelTown.LandmarkState.Max)
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
			}
		}
		else if (_holdCommand == "OpenHelperPanel")
		{
			SeqMap.MapSeqState mapSeqState = _seqMap.GetMapSeqState();
			if (mapSeqState == SeqMap.MapSeqState.SelectHelper)
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
			}
		}
		else if (_holdCommand == "LoadScene")
		{
			PanelAreaMap.AreaMapState areaMapState = _seqMap.GetAreaMapState();
			if (areaMapState == PanelAreaMap.AreaMapState.Update)
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
			}
		}
		else if (_holdCommand == "LoadWorld")
		{
			// The Unity object test passes once the present icon exists in the scene.
			if (_seqMap.GetPresentIcon())
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
			}
		}
		else if (_holdCommand == "TutorialStep")
		{
			TutorialManager.TutorialStep currentTutorialStep = TutorialManager.GetCurrentTutorialStep();
			int currentChapterNo = TutorialManager.GetCurrentChapterNo();
			// Releases once the step has passed DirectToPresent, or at MainQuest_2_2 in chapter 4,
			// or at RouteBattle_2 in chapter 6.
			if (currentTutorialStep > TutorialManager.TutorialStep.DirectToPresent || (currentChapterNo == 4 && currentTutorialStep == TutorialManager.TutorialStep.MainQuest_2_2) || (currentChapterNo == 6 && currentTutorialStep == TutorialManager.TutorialStep.RouteBattle_2))
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
			}
		}
	}

	/// <summary>
	/// Runs only once the panel reports its drama ended: it marks DramaEnd, advances the chapter,
	/// then reads the step that results.
	/// </summary>
	private void CheckStepEnd()
	{
		if (_panelTutorial.IsEnd())
		{
			_state = TutorialSeqState.DramaEnd;
			TutorialManager.NextChapter();
			DebugUtils.Log("TutorialSeqState.DramaEnd: hold = " + _isHolding + ", holdCmd = " + _holdCommand, eDebugLogLevel.Verbose);
			TutorialManager.TutorialStep currentTutorialStep = TutorialManager.GetCurrentTutorialStep();
			bool nextTutorialSceneSkip = true;
			// These three town event steps play the next chapter of the same drama text in place,
			// going back to WaitLoad instead of leaving the scene.
			if (currentTutorialStep == TutorialManager.TutorialStep.TownEvent_IntroToMainQuest || currentTutorialStep == TutorialManager.TutorialStep.TownEvent_ChapterInfo || currentTutorialStep == TutorialManager.TutorialStep.TownEvent_HelperActive)
			{
				nextTutorialSceneSkip = false;
				int currentChapterNo = TutorialManager.GetCurrentChapterNo();
				_panelTutorial.LoadDramaData(_curDramaTxt.text, currentChapterNo.ToString());
				_state = TutorialSeqState.WaitLoad;
			}
			else if (_isHolding && _holdCommand == "UserInput")
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				nextTutorialSceneSkip = false;
			}
			// The skip flag is true only when neither branch above matched.
			if (TutorialManager.IsTutorialSequence())
			{
				TutorialManager.NextTutorialSequence(nextTutorialSceneSkip);
			}
		}
	}

	private void SequenceCommand(object param)
	{
		// Enum.Parse matches names case-sensitively and also accepts numbers, so "2" gives
		// HidePanel; a null keyword throws ArgumentNullException, which is an ArgumentException
		// and so becomes Error, which no case handles.
		string keyword = (string)param;
		DebugUtils.Log("===============================SequenceCommand:" + keyword, eDebugLogLevel.Verbose);
		TutorialCommand tutorialCommand;
		try
		{
			tutorialCommand = (TutorialCommand)Enum.Parse(typeof(TutorialCommand), keyword);
		}
		catch (ArgumentException)
		{
			tutorialCommand = TutorialCommand.Error;
		}
		switch (tutorialCommand)
		{
		case TutorialCommand.BringQuestList:
			// The static flag is set before the list slides in, so code reading _showQuestList
			// sees it shown.
			_showQuestList = true;
			_seqMap.BringQuestListIn();
			break;
		case TutorialCommand.BringMainMenu:
			_seqMap.BringMainMenuIn();
			break;
		case TutorialCommand.HidePanel:
			_panelTutorial.HidePanel();
			break;
		case TutorialCommand.DisableTouchBlock:
			_panelTutorial.EnableTouchBlock(false);
			break;
		case TutorialCommand.ShowCommonDialog:
			CreateCommonDialog();
			break;
		}
	}

	/// <summary>
	/// Picks a pointer position in UI-root units from the keyword; an unknown keyword or a missing
	/// icon leaves the pointer at (0, 0).
	/// </summary>
	private void SetPointerIcon(string keyword)
	{
		DebugUtils.Log("SetPointerIcon: " + keyword, eDebugLogLevel.Verbose);
		Vector2 pointerPos = Vector2.zero;
		// World positions are multiplied by the inverse root scale to get UI units; with a root
		// scale of 0.0025 a world x of 0.5 becomes 200, and the target pointer then sits at x 160.
		float invRootScale = 1f / _uiRoot.localScale.y;
		PointCommand pointCommand;
		try
		{
			pointCommand = (PointCommand)Enum.Parse(typeof(PointCommand), keyword);
		}
		catch (ArgumentException)
		{
			pointCommand = PointCommand.Error;
		}
		bool buttonIcon = false;
		bool isBack = false;
		switch (pointCommand)
		{
		case PointCommand.TargetIcon:
		{
			GameObject currentTargetIcon = _seqMap.GetCurrentTargetIcon();
			if (!currentTargetIcon)
			{
				break;
			}
			Vector3 pos = currentTargetIcon.transform.position;
			pos *= invRootScale;
			pointerPos.x = pos.x - 40f;
			pointerPos.y = pos.y + 120f;
			break;
		}
		case PointCommand.LandmarkIcon:
		{
			QuestDigest nextMainQuest = DataManager.quest.nextMainQuest;
			// Falls back to place 1 when there is no next main quest; DisableInputExcept uses the
			// same fallback so pointer and collider pick the same landmark.
			int placeId = 1;
			if (nextMainQuest != null)
			{
				placeId = nextMainQuest.place_id;
			}
			GameObject landmarkIcon = _seqMap.GetLandmarkIcon(placeId);
			if (!landmarkIcon)
			{
				break;
			}
			Vector3 pos = landmarkIcon.transform.position;
			pos *= invRootScale;
			pointerPos.x = pos.x - 30f;
			pointerPos.y = pos.y + 30f;
			break;
		}
		case PointCommand.MainQuest:
			// Fixed screen positions in UI units for elements whose layout does not move.
			pointerPos.x = -51f;
			pointerPos.y = 113f;
			break;
		case PointCommand.QuestStep:
			pointerPos.x = 210f;
			pointerPos.y = 112f;
			break;
		case PointCommand.QuestBonus:
			pointerPos.x = 382f;
			pointerPos.y = 99f;
			break;
		case PointCommand.BarButton:
			pointerPos.x = -310f;
			pointerPos.y = -13f;
			// buttonIcon and isBack only change how the panel draws the pointer; other targets
			// pass false for both.
			buttonIcon = true;
			break;
		case PointCommand.ExitButton:
			pointerPos.x = 380f;
			pointerPos.y = 267f;
			isBack = true;
			break;
		case PointCommand.PartyMenu:
		{
			// Menu button positions are used without the root-scale step applied to the icons
			// above, offset 30 units upward.
			Vector3 menuBtnPos = _seqMap.GetMenuBtnPos(PanelMainMenu.MainMenuType.Party);
			pointerPos.x = menuBtnPos.x;
			pointerPos.y = menuBtnPos.y + 30f;
			break;
		}
		case PointCommand.ComposeMenu:
		{
			Vector3 menuBtnPos = _seqMap.GetMenuBtnPos(PanelMainMenu.MainMenuType.Compose);
			pointerPos.x = menuBtnPos.x;
			pointerPos.y = menuBtnPos.y + 30f;
			break;
		}
		case PointCommand.PresentIcon:
			pointerPos.x = -190f;
			pointerPos.y = -200f;
			break;
		}
		_panelTutorial.SetPointer(pointerPos, buttonIcon, isBack, false);
	}

	/// <summary>
	/// Chooses the collider for the keyword's target, saves its z in _colliderDepth and moves it to
	/// -20. Both fields are reset first, so a keyword with no match leaves no collider to restore.
	/// </summary>
	private void DisableInputExcept(string keyword)
	{
		PointCommand pointCommand;
		try
		{
			pointCommand = (PointCommand)Enum.Parse(typeof(PointCommand), keyword);
		}
		catch (ArgumentException)
		{
			pointCommand = PointCommand.Error;
		}
		_activeCollider = null;
		_colliderDepth = 0f;
		GameObject pointed = null;
		switch (pointCommand)
		{
		case PointCommand.TargetIcon:
		{
			pointed = _seqMap.GetCurrentTargetIcon();
			if (!pointed)
			{
				break;
			}
			// Includes inactive children and uses the first BoxCollider found under the icon.
			BoxCollider[] componentsInChildren = pointed.transform.GetComponentsInChildren<BoxCollider>(true);
			if (componentsInChildren != null)
			{
				_activeCollider = componentsInChildren[0];
			}
			break;
		}
		case PointCommand.LandmarkIcon:
		{
			QuestDigest nextMainQuest = DataManager.quest.nextMainQuest;
			int placeId = 1;
			if (nextMainQuest != null)
			{
				placeId = nextMainQuest.place_id;
			}
			pointed = _seqMap.GetLandmarkIcon(placeId);
			if (!pointed)
			{
				break;
			}
			BoxCollider[] componentsInChildren = pointed.transform.GetComponentsInChildren<BoxCollider>(true);
			if (componentsInChildren != null)
			{
				_activeCollider = componentsInChildren[0];
			}
			break;
		}
		case PointCommand.MainQuest:
			pointed = _seqMap.GetMainQuestItem();
			if (pointed)
			{
				_activeCollider = pointed.GetComponent<BoxCollider>();
			}
			break;
		case PointCommand.BarButton:
			pointed = _seqMap.GetBarButton();
			if (pointed)
			{
				_activeCollider = pointed.GetComponent<BoxCollider>();
				// Turns the button on, since it may have been disabled.
				pointed.GetComponent<UIButton>().isEnabled = true;
			}
			break;
		case PointCommand.ExitButton:
			pointed = _seqMap.GetExitButton();
			_activeCollider = pointed.GetComponent<BoxCollider>();
			pointed.GetComponent<UIButton>().isEnabled = true;
			break;
		case PointCommand.PartyMenu:
			pointed = _seqMap.GetMenuBtnObj(PanelMainMenu.MainMenuType.Party);
			_activeCollider = pointed.GetComponent<BoxCollider>();
			pointed.GetComponent<UIButton>().isEnabled = true;
			break;
		case PointCommand.ComposeMenu:
			pointed = _seqMap.GetMenuBtnObj(PanelMainMenu.MainMenuType.Compose);
			_activeCollider = pointed.GetComponent<BoxCollider>();
			pointed.GetComponent<UIButton>().isEnabled = true;
			break;
		case PointCommand.PresentIcon:
			pointed = _seqMap.GetPresentIcon();
			_activeCollider = pointed.GetComponent<BoxCollider>();
			break;
		}
		if (_activeCollider)
		{
			Vector3 center = _activeCollider.center;
			_colliderDepth = center.z;
			center.z = -20f;
			_activeCollider.center = center;
		}
	}

	/// <summary>
	/// Starts a hold named by cmd, replacing any earlier hold; the part checks, OnTapGUI or
	/// CheckStepEnd clear it.
	/// </summary>
	private void HoldTutorialDrama(string cmd)
	{
		DebugUtils.Log("HoldTutorialDrama( " + cmd + " )", eDebugLogLevel.Verbose);
		_isHolding = true;
		_holdCommand = cmd;
	}

	/// <summary>
	/// Builds a common dialog with a fixed message and an OK button; the drama continues only from
	/// its callback.
	/// </summary>
	private void CreateCommonDialog()
	{
		GameObject obj = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		PanelCommonDialog dialog = obj.GetComponent<PanelCommonDialog>();
		string text = string.Empty;
		text += "礼物箱中\n";
		text += "收到了精灵石的礼物。\n";
		text += "礼物可在主题画面获取。";
		dialog.SetCommonDialog(delegate(bool ret)
		{
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			// Destroyed Unity objects compare equal to null, so a callback fired after this
			// component is gone does nothing.
			if (!(this == null))
			{
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				dialog.Dismiss(true);
				dialog = null;
				// Sets the end-message flag before resuming, so the resumed drama runs with it
				// already set.
				TutorialManager._showTutorialEndMsg = true;
				_panelTutorial.ResumeTutorialEvent();
			}
		}, PanelCommonDialog.TitleType.None, string.Empty, text, true, false);
		dialog.SetOKButtonTxt("OK");
	}
}
