/*
 * Runs the in-battle tutorial script. Start picks a drama data asset and an index from the current
 * tutorial step, spawns the tutorial panel and hands it the text. FixedUpdate waits for the
 * panel's textures and then starts the event. HoldTutorialDrama takes a wait keyword and puts _seq
 * into a wait state. FixedUpdate, or Update for the skill chain, then polls the battle managers
 * until that condition holds, sets _seq back to SeqEvent and resumes the panel. SequenceCommand
 * and SetPointerIcon turn command strings into game, input and pointer changes, while _seq and
 * _counter carry the state between all of these calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BattleTutorial : MonoBehaviour
{
    /// <summary>
    /// Pointer commands named by the strings SetPointerIcon parses. Error (-1) marks a string that
    /// did not parse; no case handles it, so the pointer is left alone.
    /// </summary>
    private enum ePointerCommand
    {
        Error = -1,
        MoveDown = 0,
        MoveEnd,
        EndLine,
        ManaPool,
        SPCost,
        SPButton,
        TargetCID,
        MoveForwardCID,
    }
    
    /// <summary>
    /// Commands named by the strings SequenceCommand parses with Enum.Parse. Enum.Parse matches
    /// member names case-sensitively and also accepts digits, so "3" selects EnemyWait2. Error is
    /// the fallback when parsing fails and falls through the switch untouched.
    /// </summary>
    private enum eSequenceCommand
    {
        Error = -1,
        PauseGame = 0,
        ResumeGame,
        EnemyWait,
        EnemyWait2,
        EnemyMove,
        HidePointer,
        HideMessage,
        HidePanel,
        EnableWaveBonus,
        SkipWaveBonus,
        PauseWaveBonus,
        EnableReqFriend,
        EnableTouch,
        DisableTouch,
        EnableSPButton,
        DisableSPButton,
        EnableMenu,
        DisableMenu,
    }

    /// <summary>
    /// Tutorial states. In SeqEvent the drama is playing and neither update loop acts. Each wait
    /// state waits for one battle condition. End is set when the current step has no drama, and it
    /// leaves every loop idle.
    /// </summary>
    private enum eTutorialSeq
    {
        Loading = 0,
        SeqEvent,
        SeqWaitEnemy,
        SeqWaitMove,
        seqWaitDefeat,
        seqWaitBattle,
        seqWaitEndBonus,
        seqWaitSwitch,
        seqWaitReqFriend,
        seqWaitChain,
        End,
    }
    
    private eTutorialSeq _seq = eTutorialSeq.Loading;
    /// <summary>
    /// Seconds of battle time gathered by the delayed wait states. It is reset to zero in Start and
    /// on every HoldTutorialDrama, so each wait starts its delay fresh.
    /// </summary>
    private float _counter = 0f;
    private int _cid = 0;
    /// <summary>
    /// Remaining plays of the MoveForwardCID pointer tween; it is set there and counted down in
    /// OnFinishPointer.
    /// </summary>
    private int _pointerCnt = 0;     //  繰り返し回数
    /// <summary>
    /// Panel that plays the drama. It stays null when Start found no asset, and Start then sets
    /// _seq to End so the Loading branch that reads it is skipped.
    /// </summary>
    private PanelTutorialDialog _eventPlayer = null;

    /// <summary>
    /// Maps the tutorial step to a drama file and an index within it. Both TutorialQuest steps
    /// share Battle01 with index "1" and "2", both MainQuest_2 steps share Battle02 the same way,
    /// and RouteBattle_2 uses Battle03 with index "1". Any other step leaves the asset null.
    /// </summary>
    void Start()
    {
        TextAsset tutorialAsset = null;
        string indexStr = string.Empty;
        
        switch(TutorialManager.GetCurrentTutorialStep())
        {
        case TutorialManager.TutorialStep.TutorialQuest_1:
            tutorialAsset = Resources.Load("Data/Drama/Tutorial-Battle01") as TextAsset;
            indexStr = "1";
            break;
        case TutorialManager.TutorialStep.TutorialQuest_2:
            tutorialAsset = Resources.Load("Data/Drama/Tutorial-Battle01") as TextAsset;
            indexStr = "2";
            break;
        case TutorialManager.TutorialStep.MainQuest_2_1:
            tutorialAsset = Resources.Load("Data/Drama/Tutorial-Battle02") as TextAsset;
            indexStr = "1";
            break;
        case TutorialManager.TutorialStep.MainQuest_2_2:
            tutorialAsset = Resources.Load("Data/Drama/Tutorial-Battle02") as TextAsset;
            indexStr = "2";
            break;
        case TutorialManager.TutorialStep.RouteBattle_2:
            tutorialAsset = Resources.Load("Data/Drama/Tutorial-Battle03") as TextAsset;
            indexStr = "1";
            break;
        default:
            break;
        }
        
        // Without an asset no panel is created and _seq goes straight to End. That happens for any
        // other step, or when the load returns no TextAsset.
        if (tutorialAsset != null)
        {
            // The panel is parented under the battle GUI's _parentResult. It is given this
            // GameObject as its sequence object before the drama text is loaded. Playback does not
            // start here but in FixedUpdate, once IsTextureReady reports true.
            GameObject tutorialObj = NGUITools.AddChild( InterfaceManager.Get().GetBattleGUI()._parentResult, Resources.Load("2D/Prefab/Tutorial/Panel_Tutorial") as GameObject);
            tutorialObj.transform.localPosition = new Vector3(0f, 0f, -580f);
            _eventPlayer = tutorialObj.GetComponent<PanelTutorialDialog>();
            _eventPlayer.SetSequenceObject(this.gameObject);
            _eventPlayer.LoadDramaData(tutorialAsset.text, indexStr);
            _seq = eTutorialSeq.Loading;
        }
        else
        {
            _seq = eTutorialSeq.End;
        }

        _counter = 0f;
    }

    /// <summary>
    /// Polls the wait states on the fixed timestep. Every exit keeps the same order: _seq becomes
    /// SeqEvent first, then the tutorial menu button is turned off, then the panel resumes. If the
    /// resumed event reports its next wait through HoldTutorialDrama straight away, that new state
    /// is therefore not overwritten.
    /// </summary>
    void FixedUpdate()
    {
        switch( _seq )
        {
        case eTutorialSeq.Loading:
            // Until the textures are ready _seq stays Loading, which is what IsLoading reports.
            if (_eventPlayer.IsTextureReady())
            {
                _seq = eTutorialSeq.SeqEvent;
                _eventPlayer.StartEvent( this.gameObject );
            }
            break;
        case eTutorialSeq.SeqWaitEnemy:
            // Resumes as soon as any enemy counts under these flags; this wait uses no delay
            // timer.
            if (BattleManager.Get().GetMemberCount(eCharaType.ENEMY,true,true,true,true) > 0 )
            {
                _seq = eTutorialSeq.SeqEvent;
                InterfaceManager.Get().SetTutorialMenuButton(false);
                _eventPlayer.ResumeTutorialEvent();
            }
            break;
        case eTutorialSeq.SeqWaitMove:
            {
                bool bMove = false;
                // One player member is enough. It counts if it has a move request whose target z
                // gives GroundManager.GetGroundZ 0, or if it already has an enemy target. A member
                // with neither keeps the wait going.
                List<CharaBehavior> list = BattleManager.Get().GetMemberList(eCharaType.PLAYER,true,false,true,false);
                foreach(CharaBehavior member in list)
                {
                    if (member._isMoveReq && GroundManager.GetGroundZ(member._moveTarget.z) == 0)
                    {
                        bMove = true;
                    }
                    if (member._enemyTarget != null)
                    {
                        bMove = true;
                    }
                }
                if (bMove)
                {
                    _seq = eTutorialSeq.SeqEvent;
                    InterfaceManager.Get().SetTutorialMenuButton(false);
                    _eventPlayer.ResumeTutorialEvent();
                }
            }
            break;
        case eTutorialSeq.seqWaitDefeat:
            // Waits until no enemy remains under these flags and EnemyManager is not generating
            // more, then lets _counter pass one second. The timer grows only while the condition
            // holds but is not cleared when the condition lapses, so the delay adds up over time
            // rather than having to run unbroken. The later delayed waits work the same way.
            if (BattleManager.Get().GetMemberCount(eCharaType.ENEMY,true,true,true,false) <= 0 && EnemyManager.Get().IsGenerate() == false )
            {
                _counter += BattleManager.GetDeltaTime();
                if (_counter > 1f)
                {
                    _seq = eTutorialSeq.SeqEvent;
                    InterfaceManager.Get().SetTutorialMenuButton(false);
                    _eventPlayer.ResumeTutorialEvent();
                }
            }
            break;
        case eTutorialSeq.seqWaitBattle:
            // Two-second delay once the battle sequence is Battle, and the test is strictly
            // greater than. With 0.5 s steps, the fourth step reaches exactly 2 and the fifth step
            // (2.5) resumes.
            if (BattleManager.Get().GetBattleSequence() == BattleManager.eBattleSeq.Battle)
            {
                _counter += BattleManager.GetDeltaTime();
                if (_counter > 2f)
                {
                    _seq = eTutorialSeq.SeqEvent;
                    InterfaceManager.Get().SetTutorialMenuButton(false);
                    _eventPlayer.ResumeTutorialEvent();
                }
            }
            break;
        case eTutorialSeq.seqWaitEndBonus:
            // Needs the Battle sequence and the wave bonus both to be over before 1.5 s are
            // counted.
            if (BattleManager.Get().GetBattleSequence() == BattleManager.eBattleSeq.Battle && EnemyManager.Get().IsWaveBonus() == false)
            {
                _counter += BattleManager.GetDeltaTime();
                if (_counter > 1.5f)
                {
                    _seq = eTutorialSeq.SeqEvent;
                    InterfaceManager.Get().SetTutorialMenuButton(false);
                    _eventPlayer.ResumeTutorialEvent();
                }
            }
            break;
        case eTutorialSeq.seqWaitSwitch:
            // Resumes after one second of battle time during which PlayerManager reports its
            // switch flag.
            if (PlayerManager.Get().GetSwitchFlag())
            {
                _counter += BattleManager.GetDeltaTime();
                if (_counter > 1f)
                {
                    _seq = eTutorialSeq.SeqEvent;
                    InterfaceManager.Get().SetTutorialMenuButton(false);
                    _eventPlayer.ResumeTutorialEvent();
                }
            }
            break;
        // Nothing is polled here. This wait ends only through IsWaitReqFriend or a new
        // HoldTutorialDrama.
        case eTutorialSeq.seqWaitReqFriend:
            break;
        }
    }
    
    /// <summary>
    /// Checks the skill-chain wait every rendered frame instead of on the fixed step. Unlike the
    /// FixedUpdate exits, it resumes without turning the tutorial menu button off.
    /// </summary>
    void Update()
    {
        switch( _seq )
        {
        case eTutorialSeq.seqWaitChain:
            if (PlayerManager.Get().GetSkillChainNum() > 0)
            {
                _seq = eTutorialSeq.SeqEvent;
                _eventPlayer.ResumeTutorialEvent();
            }
            break;
        }
    }

    /// <summary>
    /// Switches into the wait state named by msg and turns the tutorial menu button on for the
    /// wait. _counter is cleared first so the delayed waits start from zero. Only MovePlayer is
    /// matched by substring, so "MovePlayer2" also enters SeqWaitMove; the others need an exact
    /// match. An unrecognised msg leaves _seq unchanged but still clears the counter and enables
    /// the button. A null msg passes the first comparison and then throws at IndexOf.
    /// </summary>
    void HoldTutorialDrama(string msg)
    {
        _counter = 0f;

        if ( msg == "AppearEnemy" )
        {
            _seq = eTutorialSeq.SeqWaitEnemy;
        }
        else if ( msg.IndexOf("MovePlayer") >= 0)
        {
            _seq = eTutorialSeq.SeqWaitMove;
        }
        else if (msg == "DefeatEnemy")
        {
            _seq = eTutorialSeq.seqWaitDefeat;
        }
        else if (msg == "StartBattle")
        {
            _seq = eTutorialSeq.seqWaitBattle;
        }
        else if (msg == "EndWaveBonus")
        {
            _seq = eTutorialSeq.seqWaitEndBonus;
        }
        else if (msg == "SwitchPlayer")
        {
            _seq = eTutorialSeq.seqWaitSwitch;
        }
        else if (msg == "RequestFriend")
        {
            _seq = eTutorialSeq.seqWaitReqFriend;
        }
        else if (msg == "StartChain")
        {
            _seq = eTutorialSeq.seqWaitChain;
        }
        InterfaceManager.Get().SetTutorialMenuButton(true);
    }

    /// <summary>
    /// Parses msg into an eSequenceCommand and applies it at once. An unknown or null string makes
    /// Enum.Parse throw an ArgumentException (ArgumentNullException is one). The catch maps it to
    /// Error, which matches no case, so the call does nothing.
    /// </summary>
    void SequenceCommand(string msg)
    {
        eSequenceCommand eType = eSequenceCommand.Error;
        
        try 
        {
            eType = (eSequenceCommand )Enum.Parse(typeof(eSequenceCommand), msg);
        } 
        catch (ArgumentException) 
        {
            eType = eSequenceCommand.Error;
        }
        
        switch( eType )
        {
        case eSequenceCommand.PauseGame:
            InterfaceManager.Get().GetBattleGUI().PauseGame( true );
            break;
        case eSequenceCommand.ResumeGame:
            InterfaceManager.Get().GetBattleGUI().PauseGame( false );
            break;
        case eSequenceCommand.EnemyWait:
            // EnemyWait, EnemyWait2 and EnemyMove all call ExecEnemyWait and differ only in its
            // flag and its second argument (0 or 2).
            EnemyManager.Get().ExecEnemyWait( true, 0f);
            break;
        case eSequenceCommand.EnemyWait2:
            EnemyManager.Get().ExecEnemyWait( true, 2f);
            break;
        case eSequenceCommand.EnemyMove:
            EnemyManager.Get().ExecEnemyWait( false, 0f);
            break;
        case eSequenceCommand.HidePointer:
            _eventPlayer.HidePointer();
            break;
        // HideMessage and HidePanel have the same effect here.
        case eSequenceCommand.HideMessage:
            _eventPlayer.HidePanel(true);
            break;
        case eSequenceCommand.HidePanel:
            _eventPlayer.HidePanel(true);
            break;
        case eSequenceCommand.EnableWaveBonus:
            // Clears both the skip flag and the pause flag, undoing either SkipWaveBonus or
            // PauseWaveBonus.
            EnemyManager.Get().SetSkipWaveBonus( false );
            EnemyManager.Get().SetPauseWaveBonus( false );
            break;
        case eSequenceCommand.SkipWaveBonus:
            EnemyManager.Get().SetSkipWaveBonus( true );
            break;
        case eSequenceCommand.PauseWaveBonus:
            EnemyManager.Get().SetPauseWaveBonus( true );
            break;
        case eSequenceCommand.EnableReqFriend:
            BattleManager.Get().SetStartReqFriend();
            break;
        case eSequenceCommand.EnableTouch:
            InterfaceManager.Get().SetTutorialTouch( true );
            break;
        case eSequenceCommand.DisableTouch:
            InterfaceManager.Get().SetTutorialTouch( false );
            break;
        case eSequenceCommand.EnableSPButton:
            InterfaceManager.Get().SetTutorialSPButton( true );
            break;
        case eSequenceCommand.DisableSPButton:
            InterfaceManager.Get().SetTutorialSPButton( false );
            break;
        case eSequenceCommand.EnableMenu:
            InterfaceManager.Get().SetTutorialMenuButton( true );
            break;
        case eSequenceCommand.DisableMenu:
            InterfaceManager.Get().SetTutorialMenuButton( false );
            break;
        }
    }

    /// <summary>
    /// Places and animates the panel's pointer for the command in msg. A "CID:" suffix names a
    /// character: the text after the first colon is parsed as an int, the character is looked up,
    /// and the suffix is cut off. So "TargetCID:105" becomes the command TargetCID aimed at
    /// character 105. If the number does not parse, the suffix stays, Enum.Parse fails, and the
    /// result is Error with no pointer change.
    /// </summary>
    void SetPointerIcon(string msg)
    {
        ePointerCommand eType = ePointerCommand.Error;
        CharaBehavior targetMember = null;

        if (msg.IndexOf("CID:") >= 0)
        {
            int cid = 0;
            if (int.TryParse( msg.Substring(msg.IndexOf(":")+1), out cid ) )
            {
                targetMember = BattleManager.Get().FindChara(cid);
                msg = msg.Substring(0,msg.IndexOf(":"));
            }
        }
        
        try 
        {
            eType = (ePointerCommand )Enum.Parse(typeof(ePointerCommand), msg);
        } 
        catch (ArgumentException) 
        {
            eType = ePointerCommand.Error;
        }
        // The tween is fetched before the switch and reconfigured per command. The fixed cases
        // pass hard-coded GUI coordinates to SetPointer, then set the tween's style, duration and
        // target before playing it forward.
        TweenPosition tweenPos = _eventPlayer.GetPointerParameter();
        
        switch (eType)
        {
        // MoveDown and MoveEnd loop a 2 s sweep. The other fixed cases ping-pong the same (17,
        // -17) nudge every 0.5 s at different screen spots.
        case ePointerCommand.MoveDown:
            _eventPlayer.SetPointer(new Vector2(50f,0f));
            tweenPos.style = UITweener.Style.Loop;
            tweenPos.duration = 2f;
            tweenPos.to = new Vector3(0f, - 150f, 0f);
            tweenPos.Play(true);
            break;
        case ePointerCommand.MoveEnd:
            _eventPlayer.SetPointer(new Vector2(350f,120f));
            tweenPos.style = UITweener.Style.Loop;
            tweenPos.duration = 2f;
            tweenPos.to = new Vector3(200f, 0f, 0f);
            tweenPos.Play(true);
            break;
        case ePointerCommand.EndLine:
            _eventPlayer.SetPointer(new Vector2(450f,150f));
            tweenPos.style = UITweener.Style.PingPong;
            tweenPos.duration = 0.5f;
            tweenPos.to = new Vector3(17f, -17f, 0f);
            tweenPos.Play(true);
            break;
        case ePointerCommand.ManaPool:
            _eventPlayer.SetPointer(new Vector2(-120f,-150f));
            tweenPos.style = UITweener.Style.PingPong;
            tweenPos.duration = 0.5f;
            tweenPos.to = new Vector3(17f, -17f, 0f);
            tweenPos.Play(true);
            break;
        case ePointerCommand.SPCost:
            _eventPlayer.SetPointer(new Vector2(0f,-250f));
            tweenPos.style = UITweener.Style.PingPong;
            tweenPos.duration = 0.5f;
            tweenPos.to = new Vector3(17f, -17f, 0f);
            tweenPos.Play(true);
            break;
        case ePointerCommand.SPButton:
            _eventPlayer.SetPointer(new Vector2(160f,-210f));
            tweenPos.style = UITweener.Style.PingPong;
            tweenPos.duration = 0.5f;
            tweenPos.to = new Vector3(17f, -17f, 0f);
            tweenPos.Play(true);
            break;
        case ePointerCommand.TargetCID:
            // Unity's object test fails when FindChara returned nothing, or when there was no CID
            // suffix. The pointer is then left as it was.
            if (targetMember)
            {
                // The pointer goes 2 units above the body transform in world space, converted to
                // GUI coordinates. The tween is Reset before Play so it starts again from its
                // beginning.
                Vector3 pos = targetMember._bodyTransform.position;
                pos.y = pos.y + 2f;
                Vector3 posGui = CameraManager.Get().GetPositionWorldToGui(pos);
                _eventPlayer.SetPointer(new Vector2(posGui.x, posGui.y), false, false, true);
                tweenPos.style = UITweener.Style.PingPong;
                tweenPos.duration = 0.5f;
                tweenPos.to = new Vector3(17f, -17f, 0f);
                tweenPos.Reset();
                tweenPos.Play(true);
            }
            break;
        case ePointerCommand.MoveForwardCID:
            if (targetMember)
            {
                Vector3 pos = targetMember._bodyTransform.position;
                pos.y = pos.y + 2f;
                Vector3 posGui = CameraManager.Get().GetPositionWorldToGui(pos);
                _eventPlayer.SetPointer(new Vector2(posGui.x, posGui.y), false, false, true);
                // Plays once over 2 s, with to derived from the pointer's current local position
                // as (-440 - x, 200 - y). A pointer at (100, -50) gives to = (-540, 250). Each
                // finish calls OnFinishPointer through the receiver and method name set just
                // below.
                tweenPos.style = UITweener.Style.Once;
                tweenPos.duration = 2f;
                Vector3 nowPos = _eventPlayer.GetPointerLocalPosition();
                tweenPos.to = new Vector3(-440f - nowPos.x, 200f - nowPos.y, 0f);
                tweenPos.eventReceiver = this.gameObject;
                tweenPos.callWhenFinished = "OnFinishPointer";
                tweenPos.Reset();
                tweenPos.Play(true);
                // With 3 here, OnFinishPointer replays after the first and second finishes and
                // hides the panel after the third, so the sweep is shown three times.
                _pointerCnt = 3;    //  繰り返し回数
            }
            break;
        }
    }
    
    /// <summary>
    /// True only while the panel's textures are still loading after Start. It is false in End too,
    /// so a step without drama never reports loading.
    /// </summary>
    public bool IsLoading()
    {
        if (_seq == eTutorialSeq.Loading)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A polling call with a side effect. When the tutorial is waiting for the friend request, it
    /// leaves that wait and resumes the event before returning true. Only the first call after the
    /// wait begins returns true.
    /// </summary>
    public bool IsWaitReqFriend()
    {
        if (_seq == eTutorialSeq.seqWaitReqFriend)
        {
            _seq = eTutorialSeq.SeqEvent;
            _eventPlayer.ResumeTutorialEvent();
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Passing true hides the whole panel object and false shows it. _seq is untouched, so waits
    /// keep being polled while the panel is hidden.
    /// </summary>
    public void HideTutorial(bool flag) {
        _eventPlayer.gameObject.SetActive(!flag);
    }

    /// <summary>
    /// Finish callback for the MoveForwardCID tween. It counts down _pointerCnt and replays from
    /// the start while plays remain. On the last play it clears the receiver and method name, so
    /// later uses of the same tween no longer call back here, and then it hides the panel.
    /// </summary>
    public void OnFinishPointer(UITweener tweener)
    {
        _pointerCnt--;
        if (_pointerCnt > 0)
        {
            tweener.Reset();
            tweener.Play(true);
        }
        else
        {
            tweener.eventReceiver = null;
            tweener.callWhenFinished = "";
            _eventPlayer.HidePanel(true);
        }
    }

}
