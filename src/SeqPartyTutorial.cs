/*
 * Drives the party-screen tutorial step by step, following a drama script that a tutorial dialog
 * plays. StartTutorial creates the dialog, loads the script for the current chapter, blocks
 * touches and freezes both scroll lists. Update then walks the states: it waits for the dialog
 * textures, then waits for the card list to slide in and later out, each time only after the
 * script has paused with a matching hold command. When the dialog ends, it advances the tutorial
 * chapter and tells SeqParty to leave for the Map. The private keyword handlers parse script
 * keywords into enums, and a keyword they do not know does nothing.
 */
#define DISP_DEBUG_LOG
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SeqPartyTutorial : MonoBehaviour
{
	private enum PointCommand
	{
		Error = -1,
		SubFrame,
		ExtraCard,
		Max
	}

	private enum TutorialCommand
	{
		Error = -1,
		HidePanel,
		ShowSubFrame,
		ShowExtraCard,
		Max
	}

	public enum TutorialSeqState
	{
		WaitLoad,
		Tutorial_PartyList,
		Tutorial_CardSelect,
		Comment,
		DramaEnd,
		None,
		Max
	}

	public SeqParty _seqParty;

	public PanelPartyList _panelPartyList;

	public PanelCardList _panelCardList;

	public UIDraggablePanel _partyList;

	private PanelTutorialDialog _panelTutorial;

	private bool _isHolding;

	private string _holdCommand;

	private BoxCollider _activeCollider;

	private float _colliderDepth;

	/// <summary>
	/// Awake sets this to None, and Update ignores DramaEnd, None and Max, so nothing runs until
	/// StartTutorial sets WaitLoad.
	/// </summary>
	private TutorialSeqState _state;

	private void Awake()
	{
		_panelTutorial = null;
		_isHolding = false;
		_holdCommand = string.Empty;
		_activeCollider = null;
		_colliderDepth = 0f;
		_state = TutorialSeqState.None;
	}

	private void Update()
	{
		if (_state >= TutorialSeqState.DramaEnd)
		{
			return;
		}
		switch (_state)
		{
		case TutorialSeqState.WaitLoad:
			if (_panelTutorial.IsTextureReady())
			{
				_panelTutorial.StartEvent(base.gameObject);
				_state = TutorialSeqState.Tutorial_PartyList;
			}
			break;
		case TutorialSeqState.Tutorial_PartyList:
			// Two conditions must both hold: HoldTutorialDrama has recorded CardListIn, and the
			// card list panel has actually finished coming in. Only then is the dialog resumed.
			if (_isHolding && _holdCommand == "CardListIn" && _panelCardList.IsPanelIn())
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_state = TutorialSeqState.Tutorial_CardSelect;
				_panelTutorial.ResumeTutorialEvent();
			}
			break;
		case TutorialSeqState.Tutorial_CardSelect:
			if (_isHolding && _holdCommand == "CardListOut" && !_panelCardList.IsPanelIn())
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_state = TutorialSeqState.Comment;
				_panelTutorial.ResumeTutorialEvent();
			}
			break;
		case TutorialSeqState.Comment:
			if (_panelTutorial.IsEnd())
			{
				// The state changes to DramaEnd before the exit message, so later frames stop
				// doing anything and the chapter is advanced only once.
				_state = TutorialSeqState.DramaEnd;
				TutorialManager.NextChapter();
				_seqParty.gameObject.SendMessage("ExitSeqParty", "Map");
			}
			break;
		}
	}

	public void StartTutorial()
	{
		DebugUtils.Log("StartPartyTutorial()", eDebugLogLevel.Verbose);
		// The dialog prefab is added only once. A second StartTutorial call reuses it and reloads
		// the script.
		if (_panelTutorial == null)
		{
			GameObject panelObj = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Tutorial/Panel_Tutorial") as GameObject);
			_panelTutorial = panelObj.GetComponent<PanelTutorialDialog>();
		}
		string path = "Data/Drama/main0-Dv01";
		TextAsset textAsset = Resources.Load(path) as TextAsset;
		int currentChapterNo = TutorialManager.GetCurrentChapterNo();
		// The current chapter number is passed as a string to select the part of the drama data to
		// play.
		_panelTutorial.LoadDramaData(textAsset.text, currentChapterNo.ToString());
		_panelTutorial.EnableTouchBlock(true);
		_panelPartyList.DisableScrollList(true);
		_panelCardList.DisableScrollList(true);
		_state = TutorialSeqState.WaitLoad;
	}

	private void SequenceCommand(object param)
	{
		string keyword = (string)param;
		TutorialCommand tutorialCommand;
		try
		{
			// Any name that is not a TutorialCommand member makes Enum.Parse throw
			// ArgumentException, and a null keyword throws its subclass ArgumentNullException.
			// Both become Error, which matches no case below.
			tutorialCommand = (TutorialCommand)Enum.Parse(typeof(TutorialCommand), keyword);
		}
		catch (ArgumentException)
		{
			tutorialCommand = TutorialCommand.Error;
		}
		switch (tutorialCommand)
		{
		case TutorialCommand.HidePanel:
			_panelTutorial.HidePanel();
			break;
		case TutorialCommand.ShowSubFrame:
			// Scrolls the party list 500 units to the left.
			_partyList.MoveRelative(new Vector3(-500f, 0f, 0f));
			break;
		case TutorialCommand.ShowExtraCard:
			// Index 4 here is the same card item that DisableInputExcept opens for input under
			// ExtraCard.
			_panelCardList.SetFocus(4);
			break;
		}
	}

	public void OnTapGUI()
	{
		// This does nothing until StartTutorial has created the dialog.
		if (!_panelTutorial)
		{
			return;
		}
		DebugUtils.Log("SeqPartyTutorial.OnTapGUI()", eDebugLogLevel.Verbose);
		_panelTutorial.HidePanel();
		// This puts back the collider depth that DisableInputExcept saved.
		if (_activeCollider)
		{
			Vector3 center = _activeCollider.center;
			center.z = _colliderDepth;
			_activeCollider.center = center;
		}
	}

	private void SetPointerIcon(string keyword)
	{
		DebugUtils.Log("SetPointerIcon: " + keyword, eDebugLogLevel.Verbose);
		Vector2 pointerPos = Vector2.zero;
		PointCommand pointCommand;
		try
		{
			pointCommand = (PointCommand)Enum.Parse(typeof(PointCommand), keyword);
		}
		catch (ArgumentException)
		{
			pointCommand = PointCommand.Error;
		}
		switch (pointCommand)
		{
		case PointCommand.SubFrame:
			pointerPos.x = 70f;
			pointerPos.y = 60f;
			break;
		case PointCommand.ExtraCard:
			pointerPos.x = 40f;
			pointerPos.y = 50f;
			break;
		}
		// An unknown keyword still calls SetPointer, with the position left at Vector2.zero.
		_panelTutorial.SetPointer(pointerPos, false, false, false);
	}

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
		// The previous collider reference and depth are dropped without being restored. OnTapGUI
		// restores only the most recent one.
		_activeCollider = null;
		_colliderDepth = 0f;
		GameObject pointed = null;
		switch (pointCommand)
		{
		case PointCommand.SubFrame:
			pointed = _panelPartyList.GetSubCardItem(0);
			if (pointed)
			{
				_activeCollider = pointed.GetComponent<BoxCollider>();
			}
			break;
		case PointCommand.ExtraCard:
			pointed = _panelCardList.GetCardItem(4);
			if (pointed)
			{
				_activeCollider = pointed.GetComponent<BoxCollider>();
			}
			break;
		}
		if (_activeCollider)
		{
			// The original center z is saved, and the collider is moved to z = -20 until OnTapGUI
			// puts it back.
			Vector3 center = _activeCollider.center;
			_colliderDepth = center.z;
			center.z = -20f;
			_activeCollider.center = center;
		}
	}

	private void HoldTutorialDrama(string cmd)
	{
		DebugUtils.Log("HoldTutorialDrama( " + cmd + " )", eDebugLogLevel.Verbose);
		// Update clears the hold only when the command matches the current state and the panel has
		// reached the expected position. Any other command just stays recorded.
		_isHolding = true;
		_holdCommand = cmd;
		DebugUtils.Log("_state = " + _state, eDebugLogLevel.Verbose);
	}
}
