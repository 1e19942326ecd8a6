/*
 * Plays a short story before the lottery screen, one dialog entry at a time, with a typewriter
 * reveal. StartEvent loads the drama text, picks the entries for a bar ID and calls SetEvent.
 * Update then adds text to the label on a timer. Inline markup tags are added whole, with no
 * delay. A finger tap first completes the current text, and a later tap moves to the next entry.
 * IsEventEnd reports when the last entry has been tapped past.
 */
#define DISP_DEBUG_LOG

using UnityEngine;

/// <summary>
/// ガチャ引く前のイベント
/// </summary>
public class PanelLotteryEvent : MonoBehaviour
{
	public UILabel _dialogTxt;
	public GameObject _nextIcon;

	EventParser.QuestData	_eventData;
	int						_curEventIdx;
	string					_curDialogTxt;
	int						_curOffset;
	float					_counter;
	float					_tapCounter;
	bool					_isEventDone;

	void Awake()
	{
		_eventData = null;
		_isEventDone = true;
	}

	void OnEnable()
	{
		// The handler is attached to a static event, so it is removed in OnDisable. Otherwise taps
		// would still reach this panel after it is disabled.
		FingerGestures.OnFingerTap += LotteryEvent_OnFingerTap;
	}

	void OnDisable()
	{
		FingerGestures.OnFingerTap -= LotteryEvent_OnFingerTap;
	}

	void Update()
	{
		// _isEventDone starts true in Awake, so nothing runs until StartEvent.
		if( _isEventDone ) { return; }

		if( _tapCounter > 0.0f ) {
			_tapCounter -= Time.deltaTime;
		}

		if( _curOffset >= _curDialogTxt.Length ) {

			if( !_nextIcon.activeSelf ) {
				_nextIcon.SetActive( true );
			}

		} else {

			if( _counter <= 0.0f ) {

				// 1文字カウントアップ間隔時間 計算
				string oldtxt = _dialogTxt.text;
				// At offset 0 the label text is discarded, so the first chunk replaces the label
				// instead of being appended to it.
				if( _curOffset == 0 ) {
					oldtxt = string.Empty;
				}

				string strBuf = _curDialogTxt.Substring( _curOffset );
				char[] delimiterChars = { '\r', '\n' }; // 区切り文字
				string[] splitBuf = strBuf.Split( delimiterChars, System.StringSplitOptions.RemoveEmptyEntries );	// 改行で分割
				if( splitBuf.Length == 0 ) {
					_curOffset = _curDialogTxt.Length;
					return;
				}

				string popTxt = string.Empty;
				// A line that starts with "[" is treated as a tag and added in one step. A line
				// starting with "[-" takes 3 characters and an 8-character tag otherwise, like the
				// "[D61900]" form used elsewhere. A line made only of a 3-character tag also gets
				// a newline.
				if( splitBuf[0].Length > 0 && splitBuf[0].Substring( 0, 1 ) == "[" ) {

					if( splitBuf[0].Substring( 1, 1 ) == "-" ) {
						popTxt = splitBuf[0].Substring( 0, 3 );
						if( splitBuf[0].Length == 3 ) {
							popTxt += System.Environment.NewLine;
						}
					} else {
						popTxt = splitBuf[0].Substring( 0, 8 );
					}

					// Tags use a zero delay, so the following text starts on the next frame.
					_counter = 0.0f;

				} else {

					int popNum = EventPlayer._msgAddNum;
					string addStr = string.Empty;
					// Example: with the line "abcde" and an add count of 2, successive steps add
					// "ab", "cd", and then "e" plus a newline, because the last piece fits in the
					// count.
					if( splitBuf[0].Length <= popNum ) {
						popNum = splitBuf[0].Length;
						addStr = System.Environment.NewLine;
					}
					popTxt = splitBuf[0].Substring( 0, popNum ) + addStr;
					_counter = EventPlayer._msgWaitTimeFast;
				}

				string newtxt = oldtxt += popTxt;
				_dialogTxt.text = newtxt;

				// The offset also counts any added newline, so it moves past the line break in the
				// source text.
				_curOffset += popTxt.Length;

			} else {
				_counter -= Time.deltaTime;
			}
		}
	}

	void OnDestroy()
	{
		_eventData = null;
	}

	/// <summary>
	/// イベント開始
	/// </summary>
	public void StartEvent( int barID )
	{
		_isEventDone = false;

		TextAsset txtAsset = Resources.Load( "Data/Drama/LotteryEvent" ) as TextAsset;
		EventParser eventParser = new EventParser( txtAsset.text );
		// The bar ID is used as a string key into the parsed quest data. SetEvent then reads entry
		// 0, so the key must have at least one entry.
		_eventData = eventParser.GetQuestData( barID.ToString() );

		_curEventIdx = 0;
		SetEvent();
	}

	/// <summary>
	/// イベントが終了してるかどうか取得
	/// </summary>
	public bool IsEventEnd()
	{
		return _isEventDone;
	}

	/// <summary>
	/// イベント解析
	/// </summary>
	void SetEvent()
	{
		_dialogTxt.text = string.Empty;

		string dialog = _eventData._eventList[_curEventIdx]._dialog;
		dialog = dialog.Replace( "※※※※※※", DataManager.user.player.heroName );		// イベント文章内の「あなた」をプレーヤー名に置換
		_curDialogTxt = dialog;

		_curOffset = 0;
		_counter = 0.0f;
		// The tap grace timer restarts for each entry and counts down in Update.
		_tapCounter = EventPlayer._tapWaitTime;
		_nextIcon.SetActive( false );
	}

	void LotteryEvent_OnFingerTap(int fingerIndex, Vector2 fingerPos)
	{
		if( _isEventDone ) { return; }

		// A tap while text is still appearing shows all of it at once. The timer is set to -1 so
		// the next tap advances.
		if( _curOffset < _curDialogTxt.Length ) {
			_dialogTxt.text = _curDialogTxt;
			_curOffset = _curDialogTxt.Length;
			_tapCounter = -1.0f;
			_nextIcon.SetActive( true );
		} else {
			// If the text finished on its own and the grace timer is still running, this tap is
			// used up only to clear the timer. This stops one quick tap from both ending the
			// reveal and skipping the entry.
			if( _tapCounter > 0.0f ) {
				_tapCounter = -1.0f;
				return;
			}

			// 次イベントへ

			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

			_curEventIdx++;

			// After the last entry the event is marked done. SeqLottery polls IsEventEnd and
			// switches to the lottery.
			if( _curEventIdx >= _eventData._eventList.Count ) {
				DebugUtils.Log( "Reach the End of the Story!", eDebugLogLevel.Verbose );
				_isEventDone = true;

				_nextIcon.SetActive( false );

			} else {

				SetEvent();
			}

		}
	}
}
