/// <summary>
/// 初回説明の1項目(FirstDesc._itemList)。
/// </summary>
public struct sFirstDescItem
{
	public USER_FLAGS	flag;		// 既読フラグ
	public string		title;		// タイトル
	public string		message;	// 本文
}
