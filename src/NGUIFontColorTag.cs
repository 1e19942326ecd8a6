//-------------------------------------------------------------------------
// 文言用の NGUI カラータグ。文字列の前に付け、"[-]" で閉じる。
// e.g. NGUIFontColorTag.red + "text[-]"
public static class NGUIFontColorTag
{
	public static string red	= "[FF0000]";	// 注意・強調
	public static string green	= "[009900]";	// アイテム名など
	public static string blue	= "[0000FF]";	// 地名など
}
