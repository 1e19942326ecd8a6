/*
 * Stores an Android deep-link URI in PlayerPrefs and turns it into a reward check with a dialog.
 * CheckScheme saves the URI of a matching VIEW intent under "AtomScheme". CheckReward later reads
 * that key, shows a waiting dialog, and sends the path after a fixed header to
 * DataManager.accessor.checkATOMReward. It then passes the result text to showDialog. The key
 * stays stored until the user closes the result dialog, so CheckScheme keeps returning true until
 * then.
 */
using UnityEngine;

public class ATOMUtil : MonoBehaviour {

    public static bool CheckScheme()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        // Intentを取る
        AndroidJavaObject intent = activity.Call<AndroidJavaObject>("getIntent");
        // Once a URI is stored, the intent's action is cleared, so the same launch intent is not
        // stored again on a later call.
        if(intent != null)
        {
            // Intentからactionを取って、VIEWじゃないければ処理を中断する
            string action = intent.Call<string>("getAction");
            if(action == "android.intent.action.VIEW")
            {
                // IntentからUriを取ってくる
                AndroidJavaObject data = intent.Call<AndroidJavaObject>("getData");
                if(data != null)
                {
                    // Uriを文字列に変換する
                    string text = data.Call<string>("toString");

                    // 読み取り終わったであろうIntentは破棄しておく
                    if(text.Contains("atom://"))
                    {
                        // URLを取っておく
                        PlayerPrefs.SetString("AtomScheme", text);

                        // intentを削除する
                        intent.Call<AndroidJavaObject>("setAction", string.Empty);
                    }
                }
            }
        }

        // Returns true whenever the key exists, including a URI stored by an earlier call that no
        // result dialog has removed yet.
        return PlayerPrefs.HasKey("AtomScheme");
    }

    // common dialog
    static System.Action<bool> _dialogCallback;

    /// <summary>
    /// 報酬下限API 処理
    /// </summary>
    /// <param name="dlg"></param>
    /// <param name="callback"></param>
    public static void CheckReward(PanelCommonDialog dlg, System.Action<bool> callback)
    {
        // ダイアログ作成
        dlg.SetCommonDialog((ret) =>
        {
        },
            PanelCommonDialog.TitleType.TextOnly,
            "奖励情报的确认",
            "有新的奖励情报。\n正在确认数据，请稍候", false, false);

        var rewardError = "奖励情报未能正确取得。\n请再试一次";

        //
        // 取得したスキームを確認する
        // 
        var scheme = PlayerPrefs.GetString("AtomScheme");

        DebugUtils.Log("** ATOM Scheme: " + scheme, eDebugLogLevel.Default);

        var header = "com.dorbetor.chronicle.atom://";
        // The header is searched for anywhere in the string but removed by length, so a URI that
        // starts with the header followed by "abc" gives the path "abc".
        if (!scheme.Contains(header))
        {
            // Without the header, the error dialog replaces the waiting one and the reward API is
            // never called.
            SequenceManager.ShowProgressIcon(false);
            showDialog(dlg, callback, rewardError);
            return;
        }

        // パスを取得
        var path = scheme.Substring(header.Length);

        // 報酬情報チェック
        DataManager.accessor.checkATOMReward((res, msg) =>
        {
            SequenceManager.ShowProgressIcon(false);

            // A failed result and a null message both fall back to the fixed error text.
            if (res != DP_RESULT.OK || msg == null)
            {
                msg = rewardError;
            }

            showDialog(dlg, callback, msg);
        }, path);
    }

    static void showDialog(PanelCommonDialog dlg, System.Action<bool> callback, string msg)
    {
        // ダイアログ作成
        dlg.SetCommonDialog((ret) =>
        {
            // The key is removed only when the user closes this dialog, so an interrupted check
            // runs again on the next CheckScheme and CheckReward pair.
            PlayerPrefs.DeleteKey("AtomScheme");
            dlg.Dismiss();
            dlg = null;
            callback(ret);
        },
            PanelCommonDialog.TitleType.TextOnly,
            "奖励情报的确认",
            msg, true, false);

        // OKボタンの表示を元に戻す
        dlg.SetOKButtonTxt("OK");
    }

}
