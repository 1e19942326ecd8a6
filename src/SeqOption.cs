/*
 * Runs the Option scene and switches between the option menu and the scenario browser. Other
 * scenes leave a one-shot request in static fields before switching here. The request is either a
 * clear effect after a final chapter or a scenario to open at a given quest. Start copies and
 * clears that request, so reopening the scene does not repeat it. When a request exists, Start
 * first fetches the player's scenario progress and only then opens the scenario panel. Back
 * handling, from the button or the Android back key, either steps back inside the scenario browser
 * or leaves to the Map scene, after a confirmation when a download or password setup is in
 * progress.
 */
using UnityEngine;

/// <summary>
/// オプション画面("Option" シーン)。PanelOption のメニューと、シナリオ一覧(PanelScenario / PanelBook)を切り替える。
/// 他のシーンからは static で「クリア演出」「指定クエストのシナリオ表示」を頼める。
/// </summary>
public class SeqOption : MonoBehaviour
{
	public Camera			_uiCamera;
	public PanelOption		_panelOption;
	public PanelScenario	_panelScenario;
	public PanelBook		_panelBook;
	public UIButton			_backButton;
	public GameObject		_sideCover;

	// 次にこのシーンが開いたときの依頼
	private static PanelScenario.ScenarioType	_reqClearEffect = PanelScenario.ScenarioType.Max;
	/// <summary>
	/// ScenarioType.Max in either request field means no request. A quest id of -1 means none.
	/// </summary>
	private static PanelScenario.ScenarioType	_reqSelect = PanelScenario.ScenarioType.Max;
	private static int							_reqQuestID = -1;

	private bool	_inScenario;		// シナリオ一覧を表示中
	private bool	_waitClearEffect;	// 遷移が終わったらクリア演出を始める
	private bool	_exit;

	/// <summary>
	/// タイトルに戻ったときに依頼を消す。
	/// </summary>
	public static void ClearStaticValues()
	{
		_reqClearEffect	= PanelScenario.ScenarioType.Max;
		_reqSelect		= PanelScenario.ScenarioType.Max;
		_reqQuestID		= -1;
	}

	/// <summary>
	/// 最終章クリア後に呼ばれる(この後 Option へ遷移する)。メインストーリーかキャンペーンのクリア演出を出す。
	/// </summary>
	public static void SetQuestClearEffect(QuestType type, int id)
	{
		// Any type other than Main is treated as a campaign clear.
		_reqClearEffect	= (type == QuestType.Main) ? PanelScenario.ScenarioType.MainStory : PanelScenario.ScenarioType.Campaign;
		_reqQuestID		= id;
	}

	/// <summary>
	/// 指定クエスト(Event はイベントID)のシナリオを開いた状態で Option へ遷移する。
	/// </summary>
	public static void ShowSelectedQuest(QuestType type, int id)
	{
		switch (type) {
		case QuestType.Event:
			_reqSelect = PanelScenario.ScenarioType.Chronicle;
			// Event requests pass an event id to the chronicle view. Campaign requests pass no id.
			// Every other type opens the main story at the given quest id.
			PanelChronicle._targetEventID = id;
			break;
		case QuestType.Campaign:
			_reqSelect = PanelScenario.ScenarioType.Campaign;
			break;
		default:
			_reqSelect = PanelScenario.ScenarioType.MainStory;
			PanelMainStory._targetQuestID = id;
			break;
		}
		SequenceManager.ChangeSequence("Option");
	}

	void Awake()
	{
		_inScenario			= false;
		_waitClearEffect	= false;
		_exit				= false;
	}

	void Start()
	{
		SoundManager.GetBgmPlayer().Play("BGM_MENU");
		SetSideCover(false);

		PanelScenario.ScenarioType clearType	= _reqClearEffect;
		PanelScenario.ScenarioType selectType	= _reqSelect;
		int questID								= _reqQuestID;
		// The request is copied to locals before clearing, so the progress callback below still
		// sees it.
		ClearStaticValues();

		// With no request the plain option menu opens, and the back button stays visible.
		if (clearType == PanelScenario.ScenarioType.Max && selectType == PanelScenario.ScenarioType.Max) {
			_panelOption.Initialize(gameObject);
			return;
		}

		// クリア演出・指定表示はシナリオの進行状況を取ってから
		_panelOption.gameObject.SetActive(false);
		// The back button stays hidden until progress arrives. On the clear-effect path it stays
		// hidden here, and the scenario panel receives this object to control it.
		HideBackButton(true);
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.getUserPlayedProgress((DP_RESULT res) => {
			SequenceManager.ShowProgressIcon(false);

			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			// The callback can arrive after the scene was unloaded. Unity's overloaded null check
			// on this catches a destroyed component.
			if (this == null) {
				return;
			}

			_panelOption.SetScenarioReady();
			if (clearType != PanelScenario.ScenarioType.Max) {
				if (clearType == PanelScenario.ScenarioType.MainStory) {
					// Only the main story uses the quest id. A campaign clear ignores it.
					PanelMainStory._targetQuestID = questID;
				}
				_panelScenario.SetQuestClearEffect(clearType, this, _panelBook);
				_inScenario			= true;
				// The clear effect is started later by Update, once the scene transition has
				// finished.
				_waitClearEffect	= true;
			} else {
				HideBackButton(false);
				SelectScenario(selectType);
			}
		});
	}

	void Update()
	{
		// TransitionState.Max is the state this code waits for before starting the effect, so the
		// effect does not play under the loading transition.
		if (_waitClearEffect && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max) {
			_waitClearEffect = false;
			_panelScenario.StartClearEffect();
		}

		// Androidの戻るキーは戻るボタンと同じ
		if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag()
			&& _backButton.gameObject.activeSelf && _backButton.isEnabled
			&& GameObject.Find("Panel_Common") == null) {
			OnClickBack();
		}
	}

	//----------------------------------------------------------
	// PanelScenario から

	public void EnableBackButton(bool enable)
	{
		_backButton.isEnabled = enable;
	}

	public void HideBackButton(bool hide)
	{
		_backButton.gameObject.SetActive(!hide);
	}

	public void SetSideCover(bool on)
	{
		_sideCover.SetActive(on);
	}

	//----------------------------------------------------------
	// SendMessage / ボタン

	// PanelOption(キャラ一覧)と PanelScenarioTop から
	void SelectScenario(PanelScenario.ScenarioType type)
	{
		_panelOption.gameObject.SetActive(false);
		_panelScenario.InitScenario(_uiCamera, this, _panelBook, type);
		_inScenario = true;
		EnableBackButton(true);
	}

	void OnClickBack()
	{
		// _exit stops a second back press from requesting the scene change again.
		if (_exit || SequenceManager.GetBlockFlag()) {
			return;
		}

		if (_inScenario) {
			// Back is ignored while a scenario effect is playing.
			if (_panelScenario.IsEffectPlaying()) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");

			// クエスト一覧からはエピソード一覧へ戻る(ページめくり)
			if (_panelScenario.GetMenuType() == PanelScenarioBase.MenuType.SelectQuest) {
				// From the quest list, Back only returns to the episode list and the scenario view
				// stays open.
				_panelScenario.Back();
				return;
			}

			// メニューへ戻る
			_panelScenario.Back();
			_panelScenario.gameObject.SetActive(false);
			_inScenario = false;
			SetSideCover(false);
			_panelOption.Initialize(gameObject);
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		// ダウンロード中・パスワード設定中は確認してから抜ける
		if (_panelOption.IsOnDownload()) {
			// After a download confirmation the scene exits when the callback gets false. After a
			// password confirmation it exits when the callback gets true.
			_panelOption.CheckDownloadCancel((bool ret) => {
				if (this == null) {
					return;
				}
				if (!ret) {
					ExitSequence();
				}
			});
		} else if (_panelOption.IsSettingPassword()) {
			_panelOption.CheckIssueIDCancel((bool ret) => {
				if (this == null) {
					return;
				}
				if (ret) {
					ExitSequence();
				}
			});
		} else {
			ExitSequence();
		}
	}

	void ExitSequence()
	{
		_exit = true;
		SequenceManager.ChangeSequence("Map");
	}
}
