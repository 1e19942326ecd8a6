/*
 * Sets up the scenario top menu and forwards button presses to the sequence object. Initialize
 * enables every button except Chronicle, which is enabled only when isScenarioReady is true and a
 * cover result exists, and picks each frame sprite to match. It starts the first-time guide when
 * the read flag is unset.
 */
using UnityEngine;


public class PanelScenarioTop : MonoBehaviour {


	/// <summary>
	/// Indexes _topMenu and _menuSprite. Its order differs from PanelScenario.ScenarioType, where
	/// Chronicle comes before Campaign.
	/// </summary>
	enum TopMenuType {
		MainStory,
		Campaign,
		Chronicle,
		Max
	}

	/// <summary>
	/// The loop runs over _topMenu.Length and indexes _menuSprite with the same index, so
	/// _menuSprite needs at least as many entries.
	/// </summary>
	public UIButton[] _topMenu;
	public UISprite[] _menuSprite;

	GameObject _seqObj = null;

	public void Initialize( GameObject seqObj, bool isScenarioReady ) {
		_seqObj = seqObj;

		DebugUtils.Log("ScenarioMenu: coverResult = " + DataManager.cover.hasResult, eDebugLogLevel.Verbose );

		for ( int i = 0; i < _topMenu.Length; i++ ) {
			if ( i == (int)TopMenuType.Chronicle ) {
				bool enabled = false;
				if ( isScenarioReady ) {
					// Both conditions must hold. If the scenario is not ready, Chronicle stays
					// disabled whatever the cover result.
					enabled = DataManager.cover.hasResult;	// 陽炎の記憶が終わっているかどうか
				}
				_topMenu[i].isEnabled = enabled;

				if ( enabled ) {
					_menuSprite[i].spriteName = MainMenuItem._menuFrameName[(int)MainMenuItem.MenuState.Active];
				}
				else {
					_menuSprite[i].spriteName = MainMenuItem._menuFrameName[(int)MainMenuItem.MenuState.Disable];
				}
			}
			else {
				_topMenu[i].isEnabled = true;
				_menuSprite[i].spriteName = MainMenuItem._menuFrameName[(int)MainMenuItem.MenuState.Active];
			}
			_menuSprite[ i ].MakePixelPerfect();
		}

		// 初回ならば、初回説明を開始する
		bool check = DataManager.user.player.CheckClientFlag( USER_FLAGS.READ_SCENARIO_GUIDE );
		if ( ! check ) {
			SetFirstScenarioInfo();	// 開始する
		}
	}

	/// <summary>
	/// 初回説明開始
	/// </summary>
	void SetFirstScenarioInfo() {
		// The guide is shown under this object's parent, and its callback does nothing except stop
		// early if this component has been destroyed.
		FirstDesc.ShowFirstDesc( delegate () {
			DebugUtils.Assert( this != null, "在Lambda演算中对象无效" );
			if( this == null ) {
				return;
			}
		}, eFirstDescID.SCENARIO_GUIDE, gameObject.transform.parent.gameObject, false );
	}

	void MainStory() {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// SendMessage calls the SelectScenario method on the sequence object by name, with the
		// matching type as its argument.
		_seqObj.SendMessage( "SelectScenario", PanelScenario.ScenarioType.MainStory );
	}

	void Chronicle() {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_seqObj.SendMessage( "SelectScenario", PanelScenario.ScenarioType.Chronicle );
	}

	void Campaign() {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_seqObj.SendMessage( "SelectScenario", PanelScenario.ScenarioType.Campaign );
	}
}
