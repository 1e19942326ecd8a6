/*
 * Sets the account transfer password and shows the transfer ID. Start loads the account if it is
 * not yet cached, then setInfo fills in the ID and the current password's expiry. SetFirstPassword
 * checks the first entry and unlocks the second field, SetSecondPassword compares the two, and
 * Update enables the decide button while they match. Decide sends the password through
 * setTransPassword, and on success ShowIssueOK shows the expiry. Closing that dialog resets the
 * form and reloads the account details.
 */
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// 交接関係
/// </summary>
public class PanelIssueID : MonoBehaviour
{
    public UILabel _txtID;
    public UILabel _passValidTime;
    public UIInput _firstPass;
    public UIInput _secondPass;
    public UIButton _btnDecide;
    public UIButton _btnCopyID;
    public UISlicedSprite _firstPassBG;
    public UISlicedSprite _secondPassBG;

    private string _password1 = "";
    private string _password2 = "";
    private bool _inProgress = false;
    private bool _updateBtn = false;
    /// <summary>
    /// While true, Update returns early. It stays true after a failed account fetch, which leaves
    /// the form inert.
    /// </summary>
    private bool _onLoad;

    /// 1行目のデフォルトメッセージ用文字列
    private string firstPassDefault = "使用6个字符以上、12个字符以内的半角英文和数字";


    // Use this for initialization
    void Start()
    {
        _inProgress = false;
        _txtID.text = "获取中...";
        _btnCopyID.isEnabled = false;
        _passValidTime.text = string.Empty;
        Initialize();

        // Only a missing cached account triggers a server fetch; otherwise the cached details are
        // shown directly.
        _onLoad = DataManager.user.account == null;
        if( _onLoad ){
            SequenceManager.ShowProgressIcon( true );
            DataManager.accessor.getTransAccount((res) => {
                SequenceManager.ShowProgressIcon( false );
                if( res == DP_RESULT.OK ) {
                    setInfo();
                    _onLoad = false;
                }else{
                    _txtID.text = "获取失败";
                    _btnCopyID.isEnabled = false;
                    _firstPass.enabled = false;
                    _secondPass.enabled = false;
                    // The error code is shown as its integer value, and closing the dialog does
                    // nothing further.
                    SystemWindow.SetErrorWindow((ret)=>{
                        return;
                    }, "无法获取交接信息。\n目前，此ID无法交接。\n (Err:" + (int)res + ")", "OK", null );
                }
            });
        }else{
            setInfo();
        }
    }

    private void setInfo()
    {
        _txtID.text = DataManager.user.account.account;
        _btnCopyID.isEnabled = true;
        int timeLimit = DataManager.user.account.pass_validtime;
        // A pass_validtime of 0 or less means no password is set, so neither message appears. A
        // future time shows the expiry, and a past one shows the red expired notice.
        if (timeLimit > 0) {
            if (timeLimit > DataManager.getServerTime()) {
                _passValidTime.text = "当前密码\n" + DataManager.getTimeString(timeLimit, false) + " 为止为有效的。";
                firstPassDefault = "设定完成 (点击可重新设定)";
                _firstPass.label.password = false;
                _firstPass.label.text = firstPassDefault;
            }else{
                _passValidTime.text = NGUIFontColorTag.red + "当前密码已到期。[-]\n请再次设定。";
            }
        }
    }

    /// <summary>
    /// Restores the empty form: the first field is active and the second is disabled and greyed.
    /// Both cached passwords are cleared, and button evaluation in Update stops.
    /// </summary>
    public void Initialize()
    {
        _firstPass.label.password = false;
        _firstPass.label.text = firstPassDefault;
        _secondPass.label.password = false;
        _secondPass.label.text = "";
        _secondPass.enabled = false;
        _btnDecide.isEnabled = false;
        _password1 = "";
        _password2 = "";
        _firstPassBG.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        _secondPassBG.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        _updateBtn = false;
    }

    public bool IsInProgress()
    {
        return _inProgress;
    }

    public void CancelIssue()
    {
        _inProgress = false;
    }

    // Update is called once per frame
    void Update()
    {
        if( _onLoad ){
            return;
        }

        // The selected field gets the white background and the other is greyed. The first field is
        // checked last, so it wins if both report selected.
        if (_secondPass.selected){
            _firstPassBG.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            _secondPassBG.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        if (_firstPass.selected){
            _firstPassBG.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            _secondPassBG.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        }

        if (!_updateBtn){
            return;
        }

        // Only length and equality are rechecked here; the alphanumeric rule is enforced in
        // SetFirstPassword before the second field is enabled.
        if (_password1.Length >= 6 && _password1.Length <= 12 && _password1 == _password2) {
            _btnDecide.isEnabled = true;
        } else{
            _btnDecide.isEnabled = false;
        }
    }

    /// <summary>
    ///  1つ目のパスワードを決定する際に呼ばれる
    /// </summary>
    private void SetFirstPassword()
    {
        _inProgress = true;
        _password1 = _firstPass.text;
        // Anchored pattern that accepts only ASCII letters and digits. An empty string fails
        // because of the + quantifier.
        Match Result = Regex.Match(_password1, "^[a-zA-Z0-9]+$");
        DebugUtils.Log("Password_1 len = " + _password1.Length + ", success = " + Result.Success.ToString(), eDebugLogLevel.Verbose);
        if (Result.Success && _password1.Length >= 6 && _password1.Length <= 12) {
            _firstPassBG.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            _secondPassBG.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            _secondPass.enabled = true;
            // The confirmation prompt is shown only when the second entry does not already match,
            // so an earlier matching confirmation stays visible.
            if (_password1 != _password2){
                _secondPass.label.password = false;
                _secondPass.label.text = "请再次输入确认密码";
            }
        }else{
            _secondPass.enabled = false;
            _btnDecide.isEnabled = false;
            _updateBtn = false;

            SetCommonDialog( "", "密码请设定为\n"+NGUIFontColorTag.red + "6个字以上、12个字以内[-]的\n半角英数字符。");
        }
    }

    /// <summary>
    /// 2つ目のパスワードを決定する際に呼ばれる
    /// </summary>
    private void SetSecondPassword()
    {
        _inProgress = true;
        _password2 = _secondPass.text;
        // A mismatch keeps _updateBtn false so Update will not enable the decide button; a match
        // turns it on.
        if (_password2 != _password1){
            SetCommonDialog( "", "密码不一致。\n请再次输入。");
            _updateBtn = false;
        }else{
            _firstPassBG.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            _secondPassBG.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            _updateBtn = true;
        }

    }

    private void Decide()
    {
        // Both fields are re-read instead of using the cached values, and a mismatch resets the
        // whole form.
        _password1 = _firstPass.text;
        _password2 = _secondPass.text;
        if (_password2 != _password1){
            SetCommonDialog( "", "密码不一致。\n请再次输入。");
            Initialize();
        }else{
            SoundManager.GetSePlayer().PlaySE("SE_FIX");
            // Inputs stay disabled until the request returns. A failure re-initializes the form
            // with the first field enabled; success re-enables it only after the dialog closes.
            _firstPass.enabled = false;
            _secondPass.enabled = false;
            _btnDecide.isEnabled = false;
            _updateBtn = false;

            SequenceManager.ShowProgressIcon( true );
            DataManager.accessor.setTransPassword((res)=>{
                SequenceManager.ShowProgressIcon( false );
                DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                if (this == null) {
                    return;
                }

                // Success shows the expiry dialog and leaves the inputs disabled until it closes;
                // failure resets the form and re-enables only the first field.
                if( res == DP_RESULT.OK ) {
                    ShowIssueOK();
                }else{
                    SetCommonDialog( "", "出现错误，密码无法设定。\n请再次输入。" );
                    Initialize();
                    _firstPass.enabled = true;
                }
            }, _password1 );
        }
    }

    /// <summary>
    /// Reads the account directly. _btnCopyID is enabled only in setInfo, after an account exists.
    /// </summary>
    private void CopyID()
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        NativePlugin.SetClipBoard( "锁链编年史交接ID：" + DataManager.user.account.account );
    }

    /// <summary>
    /// 交接完了時の表示
    /// </summary>
    private void ShowIssueOK()
    {
        _inProgress = false;
        // Uses NGUI colour tags: [000000] draws the date in black inside the red block, and [-]
        // restores the previous colour.
        string validtime = "[000000]" + DataManager.getTimeString( DataManager.user.account.pass_validtime, false ) + "[-]";
        string Msg = "进行交接用密码的设定。\n在其他装置上交接账号进行游戏时，\n先在移转的装置上，下载应用软件\n从主题画面的「交接」选单中\n输入此ID及密码。\n\n" +
            NGUIFontColorTag.red + "※这个密码 " + validtime + " 为止为有效的。\n交接成功后，此密码将变为无效。[-]";

        GameObject window = NGUITools.AddChild( gameObject.transform.parent.gameObject,
            Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
        window.name = "Panel_Common";
        PanelCommonDialog panel = window.GetComponent<PanelCommonDialog>();
        Vector3 pos = window.transform.localPosition;
        pos.z = -5;
        window.transform.localPosition = pos;

        panel.SetCommonDialog(
            delegate(bool ret) {
                DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                if (this == null) {
                    return;
                }

                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                panel.Dismiss( true );
                panel = null;

                // Initialize runs before setInfo so that setInfo can replace the first field's
                // text with the refreshed expiry and "already set" hint.
                Initialize();
                setInfo();
                _firstPass.enabled = true;
            }, PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Caution", Msg, true, false );

        panel.SetOKButtonTxt( "OK" );
    }
    /// <summary>
    /// An empty title selects the untitled dialog layout; any other text is used as a string
    /// caption.
    /// </summary>
    void SetCommonDialog( string title, string msg )
    {
        GameObject window = NGUITools.AddChild( gameObject.transform.parent.gameObject,
            Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
        window.name = "Panel_Common";
        PanelCommonDialog panel = window.GetComponent<PanelCommonDialog>();
        Vector3 pos = window.transform.localPosition;
        pos.z = -5;
        window.transform.localPosition = pos;

        panel.SetCommonDialog(
            delegate(bool ret) {
                DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                if (this == null) {
                    return;
                }

                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                panel.Dismiss( true );
                panel = null;
            }, (title == string.Empty)?PanelCommonDialog.TitleType.None:PanelCommonDialog.TitleType.String, title, msg, true, false );

        panel.SetOKButtonTxt( "OK" );
    }
}
