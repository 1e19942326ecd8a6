/*
 * Base for the per-type panels that PanelScenario creates. Unity's Start and Update are forwarded
 * to the overridable OnStart and OnUpdate, and every hook PanelScenario calls has a default.
 * Dismiss resets and then hides the panel, and BringIn shows it and then fills its page.
 */
using UnityEngine;

/// <summary>
/// ストーリー画面演出制御
/// </summary>
public abstract class PanelScenarioBase : MonoBehaviour {

	public enum MenuType {
		SelectEpisode,
		SelectQuest,
		Max
	}

	public GameObject	_nullLeftPages	= null;

	protected PanelScenario	_panelScenario	= null;
	protected MenuType		_type;

	// Use this for initialization
	void Awake () {
	}
	
	void Start() {
		OnStart();
	}
	
	void Update () {
		OnUpdate();
	}

	void OnDestroy() {
		StopAllCoroutines();
	}


	public virtual void Initialize( PanelScenario panelScenario ) {
		_panelScenario = panelScenario;
	}

	/// <summary>
	/// Activation comes before SetScenarioPage, so subclasses fill the page on an active object.
	/// </summary>
	public virtual void BringIn() {
		gameObject.SetActive( true );

		SetScenarioPage();
	}

	public virtual void Dismiss() {
		ResetPanel();
		gameObject.SetActive( false );
	}

	public virtual void SetScenarioPage() {}

	/// <summary>
	/// The default dismisses the panel and reports true.
	/// </summary>
	public virtual bool Back() {
		Dismiss();
		return true;
	}

	public virtual void HideLeftPages( bool hide ) {
		_nullLeftPages.SetActive( !hide );
	}

	public virtual void HideScrollBar() {}

	public virtual void SelectMenu( GameObject menuItem ) {}
	public virtual void PlayDrama( int index ) {}

	public virtual void ResetPanel() {}

	public virtual void SetCurrentEffect()	{}
	/// <summary>
	/// The default true makes PanelScenario go to Menu_Next instead of the complete cut-in.
	/// </summary>
	public virtual bool SetNextEffect()		{ DebugUtils.Log( "SetNextEffect(): Base Func called", eDebugLogLevel.Verbose ); return true; }
	/// <summary>
	/// The default true lets any state waiting on a panel effect advance on the next frame.
	/// </summary>
	public virtual bool IsEffectDone()		{ DebugUtils.Log( "IsEffectDone(): Base Func called", eDebugLogLevel.Verbose ); return true; }

	public virtual MenuType GetMenuType() { DebugUtils.Log( "GetMenuType(): Base Func called", eDebugLogLevel.Verbose ); return _type; }

	protected virtual void OnStart() {}

	protected virtual void OnUpdate() {}
}
