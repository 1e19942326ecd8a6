/*
 * Runs a panel where the player enters an ID and password to take over an existing account.
 * Initialize must be called first: it stores the sequence object and plays the panel's opening
 * tween. SetID and SetPassword re-check both fields and turn the start button on or off. StartGame
 * sends the credentials through DataManager and answers with a dialog. Cancel, or a successful
 * transfer, sends CloseTransAccountPanel to the sequence object and reverses the tween, after
 * which TweenEventReceiver destroys the panel.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Text.RegularExpressions;

public class PanelTransAccount : MonoBehaviour
{
	public UITweener _tweenPanel;
	public UIInput _inputID;
	public UIInput _inputPassword;
	public UIButton _btnCancel;

	public UIButton _btnGameStart;
	public UILabel _labelStart;

	private GameObject _seqObj;
	private string _id;
	private string _password;
	private bool _isDecided = false;
	private bool _isPlayingTween = false;

	private void Start()
	{
	}

	/// <summary>
	/// Clears both fields and greys out Start, so nothing can be submitted until both values pass
	/// the check in SetID or SetPassword.
	/// </summary>
	public void Initialize(GameObject seqObj)
	{
		_seqObj = seqObj;

		_id = string.Empty;
		_password = string.Empty;
		_btnGameStart.isEnabled = false;
		_labelStart.color = Color.gray;
		_isDecided = false;
		_tweenPanel.Play (true);
		_isPlayingTween = true;
	}

	private void Update()
	{
		// Back acts as Cancel only when the sequence is not blocked, no tween is playing and
		// Cancel is enabled, so presses during animations or a pending request are ignored.
		if (SequenceManager.IsAndroidBack()) {
			if (SequenceManager.GetBlockFlag() == false) {
				if (_isPlayingTween == false) {
					if (_btnCancel.isEnabled) {
						Cancel ();
					}
				}
			}
		}
	}

	private void EnableInputs(bool enable)
	{
		_btnCancel.isEnabled = enable;

		_btnGameStart.isEnabled = enable;

		_inputID.enabled = enable;
		_inputPassword.enabled = enable;

		// Only enabling clears _isDecided, which lets Cancel or StartGame run again after a failed
		// transfer.
		if (enable) {
			_isDecided = false;
		}
	}

	private void SetID(string input)
	{
		_inputID.text = input;
		_id = input;

		DebugUtils.Log("_id = " + _id + ", len = " + _id.Length, eDebugLogLevel.Default);
		DebugUtils.Log("_password len = " + _password.Length, eDebugLogLevel.Default);

		// Start is enabled only if the ID has at least 6 characters, the password has 6 to 12, and
		// both hold nothing but ASCII letters and digits. For example, "abc123" with "pass12"
		// enables it, while "pass-12" fails the regex. The ID has no upper limit.
		if (_id.Length >= 6 && _password.Length >= 6 && _password.Length <= 12) {
			Match resultID = Regex.Match (_id, "^[a-zA-Z0-9]+$");
			Match resultPw = Regex.Match (_password, "^[a-zA-Z0-9]+$");

			DebugUtils.Log("successID = " + resultID.Success.ToString(), eDebugLogLevel.Default);
			DebugUtils.Log("successPass = " + resultPw.Success.ToString(), eDebugLogLevel.Default);

			if (resultID.Success && resultPw.Success) {
				_btnGameStart.isEnabled = true;
				_labelStart.color = Color.white;
			}
			else {
				_btnGameStart.isEnabled = false;
				_labelStart.color = Color.gray;
			}
		}
		else {
			_btnGameStart.isEnabled = false;
			_labelStart.color = Color.gray;
		}
	}

	private void SetPassword(string input)
	{
		_inputPassword.text = input;
		_password = input;

		DebugUtils.Log("_id = " + _id + ", len = " + _id.Length, eDebugLogLevel.Default);
		DebugUtils.Log("_password len = " + _password.Length, eDebugLogLevel.Default);

		// Uses the same rule as SetID with the stored ID, so the field edited last decides the
		// button state.
		if (_id.Length >= 6 && _password.Length >= 6 && _password.Length <= 12) {
			Match resultID = Regex.Match (_id, "^[a-zA-Z0-9]+$");
			Match resultPw = Regex.Match (_password, "^[a-zA-Z0-9]+$");

			DebugUtils.Log("successID = " + resultID.Success.ToString(), eDebugLogLevel.Default);
			DebugUtils.Log("successPass = " + resultPw.Success.ToString(), eDebugLogLevel.Default);

			if (resultID.Success && resultPw.Success) {
				_btnGameStart.isEnabled = true;
				_labelStart.color = Color.white;
			}
			else {
				_btnGameStart.isEnabled = false;
				_labelStart.color = Color.gray;
			}
		}
		else {
			_btnGameStart.isEnabled = false;
			_labelStart.color = Color.gray;
		}
	}

	private void Cancel()
	{
		// _isDecided stops a second close or submit; the reversed tween later lets
		// TweenEventReceiver remove the panel.
		if(_isDecided == true) return;

		SoundManager.GetSePlayer().PlaySE ("SE_CANCEL");

		EnableInputs(false);
		_tweenPanel.Play(false);
		_isPlayingTween = true;
		_isDecided = true;

		_seqObj.SendMessage("CloseTransAccountPanel", false);
	}

	private void StartGame()
	{
		if(_isDecided == true) return;

		SoundManager.GetSePlayer().PlaySE ("SE_FIX");
		EnableInputs(false);

		// The dialog is added under the panel's parent and moved to z -3.0.
		GameObject dlg = NGUITools.AddChild(gameObject.transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		PanelCommonDialog commonPanel = dlg.GetComponent<PanelCommonDialog>();
		Vector3 dialogPos = dlg.transform.localPosition;
		dialogPos.z = -3.0f;
		dlg.transform.localPosition = dialogPos;

		_isDecided = true;

		SequenceManager.ShowProgressIcon(true);

		// The callback runs when the request finishes and always hides the progress icon first.
		DataManager.accessor.transAccount((DP_RESULT res)=>{

			SequenceManager.ShowProgressIcon(false);

			if(res == DP_RESULT.OK){
				commonPanel.SetCommonDialog((bool ret) =>
				                            {
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					// Unity's overloaded null check catches a panel destroyed before the dialog
					// was dismissed.
					if(this == null) return;

					commonPanel.Dismiss(true);
					commonPanel = null;

					SoundManager.GetSePlayer().PlaySE ("SE_TOUCH");

					_tweenPanel.Play(false);
					_isPlayingTween = true;

					_seqObj.SendMessage("CloseTransAccountPanel", true);
				},PanelCommonDialog.TitleType.None, string.Empty, "已继承之前的账户资料。\n将用之前的游戏数据继续进行游戏。", true, false);
				
				commonPanel.SetOKButtonTxt("OK");
			}
			else{

				string message = "继承账户资料时发生错误。\n请再输入一次。\n (Err:" + (int)res + ")";

				// Known failure codes get their own text. Any other code keeps the generic message
				// with the numeric code appended.
				if(res == DP_RESULT.ERR_USER_INVALID_PASSWORD || res == DP_RESULT.ERR_USER_NON_EXIST_ACCOUNT){

					message = "ID或密码错误。\n请再输入一次。\n (Err:" + (int)res + ")";
				}
				else if(res == DP_RESULT.ERR_USER_EXPIRED_PASSWORD)
				{
					message = "此ID、密码已到期，因此无法使用。\n请重新申请用于账户资料继承的ID。";
				}
				else if(res == DP_RESULT.ERR_USER_ALREADY_TAKEOVER)
				{
					message = "此ID的账户资料已被继承，无法使用。\n请重新申请用于账户资料继承的ID。";
				}

				commonPanel.SetCommonDialog((bool ret) =>
				                            {
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if(this == null) return;

					commonPanel.Dismiss(true);
					commonPanel = null;

					SoundManager.GetSePlayer().PlaySE ("SE_TOUCH");


					EnableInputs(true);
					// Inputs come back but Start stays grey until a field change passes validation
					// again.
					_btnGameStart.isEnabled = false;
					_labelStart.color = Color.gray;
				},PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Caution", message, true, false);

				commonPanel.SetOKButtonTxt("OK");
			}
		}, _id, _password);
	}

	private void TweenEventReceiver()
	{
		_isPlayingTween = false;

		// If the tween that just ended played forward (opening), only the flag is cleared.
		// Otherwise the panel is destroyed.
		if(_tweenPanel.direction != AnimationOrTween.Direction.Forward) {
			_seqObj = null;
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}
}
