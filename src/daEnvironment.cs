/// <summary>
/// Holds service URLs, market details and menu flags as plain public fields, with no behaviour of
/// its own.
/// </summary>
public class daEnvironment
{
	public string official_web_url;
	public string faq_url;
	public string cs_url;
	public string bbs_link_url;
	public string event_sdk_url;
	public string world_list_url;
	public string review_world_list_url;
	public string service_state;
	public string market_name;
	public string market_url;
	public int mode_browser;
	public int flag_bbs_button;		// 現在お知らせ用メニューを一時的に流用
	public int type_bbs_link_url;	// フラグ bit毎に使われ方異なる @see RelyNews.cs
}
