/*
 * Two string helpers for Japanese text. One converts printable ASCII and spaces to their
 * full-width forms. The other moves forbidden line-head characters from the start of a wrapped
 * line to the end of the previous line.
 */
using System.Text;

/// <summary>
/// 文字列の拡張メソッド
/// </summary>
public static class StringExtensions
{
	// 行頭に来てはいけない文字（禁則）
	const string NoLineHead = "、。，．・：；？！ー～」』）】〕〉》｝,.:;?!)]}…";

	/// <summary>
	/// 半角英数記号・スペースを全角にする ("Ab 1" -> "Ａｂ　１")
	/// </summary>
	public static string ToZenkaku( this string text )
	{
		StringBuilder sb = new StringBuilder( text.Length );
		foreach( char c in text ) {
			if( c == ' ' ) {
				sb.Append( '\u3000' );
			} else if( c >= '!' && c <= '~' ) {
				// Printable ASCII from '!' (U+0021) to '~' (U+007E) maps by a fixed offset to
				// U+FF01 to U+FF5E. For example, 'A' (0x41) becomes 0x41 - 0x21 + 0xFF01 = 0xFF21.
				sb.Append( (char)(c - '!' + '\uFF01') );
			} else {
				sb.Append( c );
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// 改行済みテキスト(UILabel.processedText)の禁則処理。
	/// 行頭に来た句読点・閉じ括弧を前の行の末尾へ移す ("あ\n。い" -> "あ。\nい")。
	/// 変化があれば呼び出し側で行幅を少し広げて再設定する。
	/// </summary>
	public static string ReProcessText( this string text )
	{
		StringBuilder sb = new StringBuilder( text.Length );
		for( int i = 0; i < text.Length; ++i ) {
			char c = text[i];
			if( c == '\n' ) {
				// Every forbidden character directly after the newline is appended first, so
				// several in a row all move. For example, "あ\n」。い" becomes "あ」。\nい".
				while( i + 1 < text.Length && NoLineHead.IndexOf( text[i + 1] ) >= 0 ) {
					// The pre-increment advances i past each moved character, so the main loop
					// does not append it a second time.
					sb.Append( text[++i] );
				}
			}
			sb.Append( c );
		}
		return sb.ToString();
	}
}
