/*
 * Drives the home-screen resource download as a per-frame state machine whose state is held in
 * _opMode. The button handler Download moves it from Begin to Check, and Update then asks the
 * server for the master file list. updateState queues every missing bundle that is not under an
 * ignored folder. Update tracks progress until no requests remain, then re-lists missing files and
 * retries up to four times. The Stop, OnDisable and error-dialog paths all return the panel to
 * Begin through InitDownload, which restores the idle labels and slider.
 */
#define DISP_DEBUG_LOG

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ホームのリソースダウンロード画面
/// </summary>
public class PanelDownload : MonoBehaviour
{
    /// <summary>
    /// Update reads these states; Download and the callbacks set them. Check and BeginCheck each
    /// last a single frame. The state after BeginCheck is Checking, which has no case in Update, so
    /// Update does nothing until the master-list callback moves it on.
    /// </summary>
    public enum OperationMode
    {
        Begin = 0,
        Check,          // Check Begin
        BeginCheck,     // Check Begin
        Checking,       // Check Now..
        Download,       // Download Start..
        DownloadDone,   // Download Check..
        Stop,           // Download Abort
        Done,           // Download Done
    }

    public UILabel labelProgress;
    public UILabel labelButton;
    public UISlider slider;

    public GameObject button;
    public GameObject _btnDebugChara;
    public GameObject _btnDebugWeapon;

    /// <summary>
    /// Compared against the whole directory part of each path, so "Banner/a.x" is skipped but
    /// "Banner/sub/a.x" (directory "Banner/sub") is not. The same list is passed to
    /// getNonExistFileList.
    /// </summary>
    List<string> _ignorePath;

    // Check Interval
    int _nRetryCount = 0;

    // Download Wait
    int _waitTime = 0;

    // Download State
    OperationMode _opMode = OperationMode.Begin;
    /// <summary>
    /// Number of files queued by the last DownloadRequest batch, used to rebase progress.
    /// </summary>
    int _toDown = 0;
    int _index = 0;

    int cnt = 0;

    // Use this for initialization
    void Start()
    {
        _ignorePath = new List<string>();
        _ignorePath.Add("Banner");
        _ignorePath.Add("RaidBanner");

        _btnDebugChara.SetActive( false );
        _btnDebugWeapon.SetActive( false );
        InitDownload();
    }

    /// <summary>
    /// True while the master list is requested or bundles are downloading; false in Stop,
    /// DownloadDone and Done.
    /// </summary>
    public bool onDownload
    {
        get
        {
            return ((_opMode == OperationMode.Download) ||
                    (_opMode == OperationMode.BeginCheck) ||
                    (_opMode == OperationMode.Checking));
        }
    }

    void OnDisable()
    {
        // The Application.isPlaying guard keeps this reset from running outside play mode.
        // Disabling the panel cancels queued requests and restores the QueryRetry error mode set
        // aside in updateState. InitDownload returns the state to Begin, so re-enabling the panel
        // starts over.
        if( Application.isPlaying ){
            AssetBundleManager.Get().CancelRequestAll();
            NativePlugin.AvoidIdleTimer( false );
            AssetBundleManager.Get().SetDownloadErrorHandle( AssetBundleManager.ErrorHandleMode.QueryRetry );
            InitDownload();
        }
    }
    void OnDestroy()
    {
        NativePlugin.AvoidIdleTimer( false );
    }
    private void InitDownload()
    {
        labelProgress.text = "---";
        _opMode = OperationMode.Begin;
        labelButton.text = "下载开始";
        slider.sliderValue = 0.0f;
    }

    /// <summary>
    /// Resets _nRetryCount, so every fresh check gets the full retry allowance in DownloadDone. It
    /// also keeps the device awake until the download finishes or fails.
    /// </summary>
    public void checkFile()
    {
        labelProgress.text = "检查中...";
        labelButton.text = "检查中...";
        _opMode = OperationMode.BeginCheck;
        NativePlugin.AvoidIdleTimer( true );
        _nRetryCount = 0;
    }

    void DownloadRequest( List<string> files )
    {
        foreach( string filePath in files ){
            // Splits at the last slash and the last dot. For example, "Chara/c001.unity3d" gives
            // shortPath "Chara" and fileName "c001".
            int slashPos = filePath.LastIndexOf('/');
            int dotPos   = filePath.LastIndexOf('.');
            string shortPath = filePath.Substring( 0, slashPos );
            string fileName = filePath.Substring( slashPos + 1, dotPos - (slashPos+1) );
            // Paths whose directory is in _ignorePath are skipped; all others are queued at high
            // priority under "Bundle/".
            if( _ignorePath.Contains( shortPath ) ){
            }else{
                AssetBundleManager.Get().DownloadRequest( daFile.getTypeByPath( shortPath ), "Bundle/" + shortPath, fileName, AssetBundleManager.ePriority.High, false );
            }
        }
    }

    /// <summary>
    /// Callback for getMasterFileList. Because Unity's overloaded == reports a destroyed component
    /// as null, the guard stops UI access if the panel is gone when the reply arrives.
    /// </summary>
    private void updateState( DP_RESULT res )
    {
        DebugUtils.Assert(this != null, "已移至其他序列");
        if (this == null) {
            return;
        }

        // A not-modified reply counts as success, so the local list is compared against files
        // already on disk.
        if( res == DP_RESULT.OK || res == DP_RESULT.ERR_API_NOT_MODIFIED ){
            List<string> filePath = DataManager.file.getNonExistFileList( null, _ignorePath );
            if( filePath.Count == 0 ){
                _opMode = OperationMode.Done;
                labelButton.text = "最新状态";
                labelProgress.text = "100%";
                slider.sliderValue = 1.0f;
                SetCommonDialog( "无必须下载的档案。" );
            }else{
                // The error mode switches to ForceIgnore before queuing, so the retry loop in
                // DownloadDone decides what to re-request.
                AssetBundleManager.Get().SetDownloadErrorHandle( AssetBundleManager.ErrorHandleMode.ForceIgnore );
                DownloadRequest( filePath );
                _toDown = filePath.Count;
                _opMode = OperationMode.Download;
                labelButton.text = "中断";
            }
        }else{
            ShowErrorWindow( "通讯发生错误，\n资料下载失败。" );
        }
    }
    /// <summary>
    /// The state is set to Begin at once, so Update idles while the dialog is open. Choosing retry
    /// calls InitDownload and then jumps straight to BeginCheck without checkFile, so _nRetryCount
    /// is not reset.
    /// </summary>
    void ShowErrorWindow( string ErrorMsg )
    {
        SequenceManager.SetErrorWindow(
            (dialog) => {
                DebugUtils.Assert(this != null, "已移至其他序列");
                if (this == null) {
                    return;
                }

                InitDownload();
                if( dialog ){
                    _opMode = OperationMode.BeginCheck;
                }
            }, ErrorMsg + "\n\n确定重玩吗？\n(取消不影响游戏进度)", "重试", "取消" );
        _opMode = OperationMode.Begin;
    }
    /// <summary>
    /// Instantiates the shared dialog prefab as a sibling of this panel and sets its z to -5.
    /// Closing the dialog only plays a sound and dismisses it.
    /// </summary>
    void SetCommonDialog( string msg )
    {
        GameObject window = NGUITools.AddChild( transform.parent.gameObject,
            Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
        window.name = "Panel_Common";

        Vector3 pos = window.transform.localPosition;
        pos.z = -5.0f;
        window.transform.localPosition = pos;

        PanelCommonDialog panel = window.GetComponent<PanelCommonDialog>();

        panel.SetCommonDialog(
            delegate(bool ret) {
                DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                if (this == null) {
                    return;
                }

                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                panel.Dismiss( true );
                panel = null;
            }, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false );
         panel.SetOKButtonTxt( "OK" );
   }

    void Update()
    {
        switch( _opMode ){
        case OperationMode.Check:
            checkFile();
            break;

        // 本体データのチェック
        case OperationMode.BeginCheck:
            // The state advances before the request, so the master list is fetched once rather
            // than every frame.
            _opMode = OperationMode.Checking;
            if( ! NativePlugin.IsConnectNetwork() ){
                ShowErrorWindow( "通讯发生错误，\n资料下载失败。" );
            }else{
                DataManager.accessor.getMasterFileList(
                    delegate( DP_RESULT res ) {
                        updateState( res );
                    }, ErrorRetry.Normal );
            }
            break;

        case OperationMode.Download:
            if( AssetBundleManager.Get().GetLoadRequestNum() == 0) {
                _opMode = OperationMode.DownloadDone;
                // Waits until server time passes this value before the missing list is trusted and
                // any retry happens. The +1 allows at least one extra tick after the queue drains.
                _waitTime = DataManager.getServerTime() + 1;
            }else{
                int total = DataManager.file.serverBundleFiles;
                // Simplifies to total minus pending requests. For example, with total 200, _toDown
                // 50 and 20 pending, done is 180, which shows 90%.
                int done = total - _toDown + (_toDown - AssetBundleManager.Get().GetLoadRequestNum());
                float progress = (float)done / (float)total;
                if( progress < 0.0f ){
                    progress = 0.0f;
                }else if( progress > 1.0f ){
                    progress = 1.0f;
                }
                labelProgress.text = ((int)(progress * 100.0f)) + "%";
                slider.sliderValue = progress;
                // If the network drops mid-download, everything is cancelled and DownloadDone is
                // entered with no extra wait.
                if( ! NativePlugin.IsConnectNetwork() ){
                    AssetBundleManager.Get().CancelRequestAll();
                    _opMode = OperationMode.DownloadDone;
                    _waitTime = DataManager.getServerTime();
                }

            }
            break;

        case OperationMode.DownloadDone:
            {
                // Runs every frame in this state, so completion is detected as soon as the files
                // exist.
                List<string> filePath = DataManager.file.getNonExistFileList( null, _ignorePath );
                if( filePath.Count == 0 ){
                    _opMode = OperationMode.Done;
                    labelButton.text = "最新状态";
                    labelProgress.text = "100%";
                    slider.sliderValue = 1.0f;
                    SetCommonDialog( "下载已完成。" );
                    // ロック解除
                    NativePlugin.AvoidIdleTimer( false );
                }else{
                    if( DataManager.getServerTime() > _waitTime ){
                        DebugUtils.LogWarning( "Missing File: " + filePath.Count );
                        // The pre-increment allows retries at counts 1 to 4; the fifth pass, or a
                        // lost network, gives up and shows the error dialog.
                        if( ++_nRetryCount < 5 &&
                            NativePlugin.IsConnectNetwork() ){
                            DownloadRequest( filePath );
                            _toDown = filePath.Count;
                            _opMode = OperationMode.Download;
                        }else{
                            foreach( string path in filePath ){
                                DebugUtils.LogWarning( "Download Failed: " + path );
                            }
                            ShowErrorWindow( "下载中，通讯发生错误，\n所有资料均无法接收。" );
                            // ロック解除
                            NativePlugin.AvoidIdleTimer( false );
                        }
                    }
                }
            }
            break;

        // Waits for cancelled requests to drain before returning to Begin.
        case OperationMode.Stop:
            NativePlugin.AvoidIdleTimer( false );
            if( AssetBundleManager.Get().GetLoadRequestNum() == 0) {
                InitDownload();
            }
            break;
        }
    }

    /// <summary>
    /// Button handler. In Begin it starts a check; during Download it cancels all requests and
    /// enters Stop. In every other state the press is ignored.
    /// </summary>
    public void Download()
    {
        switch( _opMode ){
        case OperationMode.Begin:
            SoundManager.GetSePlayer().PlaySE("SE_FIX");
            _opMode = OperationMode.Check;
            break;

        case OperationMode.Download:
            if( AssetBundleManager.Get().GetLoadRequestNum() == 0) {
                SoundManager.GetSePlayer().PlaySE("SE_CANNOT_TOUCH");
            }else{
                SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
            }
            AssetBundleManager.Get().CancelRequestAll();
            labelButton.text = "中断中";
            _opMode = OperationMode.Stop;
            break;
        }
    }
}
