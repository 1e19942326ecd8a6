/*
 * Holds the values of one user session and three one-shot notice strings. For each notice, its has
 * property is true only while the string is non-null and non-empty, and the matching set...Shown
 * method sets it to null so the property turns false after the notice is shown.
 */
using System;
using System.Xml.Serialization;

public class daSession
{
	// ユーザセッションから流動的に設定されているパラメータ
	public string sid;		// サーバに渡すセッションID
	public int uid;			// userconfigに保存するユーザID

	// シーン開始時に指定されるパラメータ
	public int svrtime;		// サーバから渡された現在時刻
    public string news;//お知らせ
    public string login_bonus;
    public string day_to_bonus;
    public string help_bonus;
    public int offset_sec;	// userconfigに保存する端末時刻のデフォルトからのオフセット

	public string updateSID(byte[] nature)
	{

		return sid;
	}

    public bool hasNews
    {
         get
        {
            // Null and the empty string both count as no notice, so an empty field from the server
            // shows nothing.
            return (news != null && news != String.Empty);
        }
    }
    public void setNewsShown()
    {
        news = null;
    }

    public bool hasLoginBonus
    {
        get
        {
            return (login_bonus != null && login_bonus != String.Empty);
        }
    }
    public void setLoginBonusShown()
    {
        login_bonus = null;
    }

    public bool hasHelpBonus
    {
        get
        {
            return (help_bonus != null && help_bonus != String.Empty);
        }
    }
    public void setHelpBonusShown()
    {
        help_bonus = null;
    }
}
