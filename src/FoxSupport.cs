/*
 * Wraps FoxPlugin calls that report app sessions and milestone events. OnPause ends the session
 * when the app pauses and starts one when it resumes. Each milestone method logs, optionally
 * attaches one named parameter, then sends an LTV event tagged with its FoxCVID number and the
 * session uid. Every public method is marked Conditional, so builds that do not define _USE_FOX_
 * remove the calls to them, including the evaluation of their arguments.
 */
using UnityEngine;
using System.Diagnostics;

public class FoxSupport {

    /// <summary>
    /// Each milestone method below casts exactly one of these values to int for sendLtv.
    /// </summary>
    enum FoxCVID : int
    {
        CreateAccount = 637,
        TutorialStart = 774,
        TutorialClear = 775,
        PurchaseStone = 776,
        ProceedStory  = 777,
    };

    [Conditional("_USE_FOX_")]
    static public void OnPause(bool pause)
    {
        DebugUtils.Log("FOX-OnPause: " + pause, eDebugLogLevel.Default);
        if( pause ){
            FoxPlugin.sendEndSession();
        }else{
            FoxPlugin.sendStartSession();
        }
    }

    [Conditional("_USE_FOX_")]
    static public void CreateAccount()
    {
        DebugUtils.Log("FOX-SendLTV: App.CreateAccount", eDebugLogLevel.Default);
        FoxPlugin.sendLtv((int)FoxCVID.CreateAccount, DataManager.session.uid.ToString() );
    }

    [Conditional("_USE_FOX_")]
    static public void TutorialStart()
    {
        DebugUtils.Log("FOX-SendLTV: App.TutorialStart", eDebugLogLevel.Default);
        FoxPlugin.sendLtv((int)FoxCVID.TutorialStart, DataManager.session.uid.ToString() );
    }

    [Conditional("_USE_FOX_")]
    static public void TutorialClear()
    {
        DebugUtils.Log("FOX-SendLTV: App.TutorialClear", eDebugLogLevel.Default);
        FoxPlugin.sendLtv((int)FoxCVID.TutorialClear, DataManager.session.uid.ToString() );
    }

    [Conditional("_USE_FOX_")]
    static public void ProceedStory(int section)
    {
        DebugUtils.Log("FOX-SendLTV: MainStory Clear" + section, eDebugLogLevel.Default);
        FoxPlugin.addParameter( "Story", section.ToString() );
        FoxPlugin.sendLtv((int)FoxCVID.ProceedStory, DataManager.session.uid.ToString() );
    }

    [Conditional("_USE_FOX_")]
    static public void PurchaseStone(int type)
    {
        DebugUtils.Log("FOX-SendLTV: Stone:" + type, eDebugLogLevel.Default);
        FoxPlugin.addParameter( "Stone", type.ToString() );
        FoxPlugin.sendLtv((int)FoxCVID.PurchaseStone, DataManager.session.uid.ToString() );
    }

}
