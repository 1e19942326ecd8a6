/// <summary>
/// 配信するファイルの情報を格納します。
/// </summary>
public class DeliverFileInfo
{
    /// <summary>
    /// ファイルの置かれているフォルダ。
    /// </summary>
    public string dir;

    /// <summary>
    /// ファイルのパス。
    /// </summary>
    public string path;

    /// <summary>
    /// ダウンロードしな直す必要があるフラグ。
    /// </summary>
    private bool _needToDownload;

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    /// <param name="dir_">フォルダパス。</param>
    /// <param name="path_">ファイル名。</param>
    public DeliverFileInfo(string dir_,string path_)
    {
        this.dir = dir_;
        this.path = path_;
        // Starts unmarked. Only Mark sets the flag and nothing here clears it, so a marked file
        // stays marked for the object's lifetime.
        _needToDownload = false;
    }
    /// <summary>
    /// 更新が必要なマークを付けます。
    /// </summary>
    public void Mark()
    {
        _needToDownload = true;
    }

    /// <summary>
    /// 更新が必要ならtrueを返します。
    /// </summary>
    /// <returns></returns>
    public bool isMarked()
    {
        return _needToDownload;
    }

}
