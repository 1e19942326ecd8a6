/*
 * Plays a fever banner in three animation phases. Initialize picks the normal or great version,
 * sets the message, enables the background collider and starts "Fever_start". Update switches to
 * the looping "Fever_roop" when the start animation ends. After the FinishEffect animation event
 * starts "Fever_end", Update waits for that to end, sends the callback name to the sequence object
 * and destroys the panel.
 */
using UnityEngine;

public class PanelFeverEffect : MonoBehaviour {
  public GameObject   _nullNormalFever;
  public GameObject   _nullGreatFever;
  public Collider     _fadeBG;
  public UILabel      _infoMsg;

  private GameObject  _sequenceObj  = null;
  private string      _funcName     = string.Empty;

  private enum AnimState
  {
    In = 0,
    Loop,
    Out,

    Max
  }
  private AnimState   _animState    = AnimState.Max;


  // Use this for initialization
  void Awake ()
  {
    _fadeBG.enabled = false;
  }


  public void Initialize(FeverType type, string msg, GameObject seqObj, string funcName)
  {
    _sequenceObj = seqObj;
    _funcName = funcName;

    if( type == FeverType.GreatFever )
    {
      _nullNormalFever.SetActive( false );
      _nullGreatFever.SetActive( true );
    }
    else
    {
      _nullGreatFever.SetActive( false );
      _nullNormalFever.SetActive( true );
    }

    // Built-in default text, used when msg is null or empty.
    string strMsg = "进军机会发动！\n恭喜！！";
    if( msg != null && msg.Length > 0)
    {
      strMsg  = msg;
    }

    _infoMsg.text = strMsg;

    _fadeBG.enabled = true;

    this.animation.Play("Fever_start");
    _animState = AnimState.In;
  }
  
  // Update is called once per frame
  void Update ()
  {
    switch( _animState )
    {
    case AnimState.In:
      if( ! this.animation.isPlaying )
      {
        this.animation.Play("Fever_roop");
        _animState = AnimState.Loop;
        // The touch prompt is shown only during the loop phase; FinishEffect hides it again.
        SequenceManager.ShowTouchPlease( true );
      }
      break;

    case AnimState.Out:
      if( ! this.animation.isPlaying )
      {
        // 終了のメッセージを送る
        if( _sequenceObj != null && _funcName.Length > 0 )
        {
          _sequenceObj.SendMessage( _funcName, SendMessageOptions.DontRequireReceiver );
        }
        // The sequence object is cleared and the state set to Max, so the callback is sent only
        // once.
        _sequenceObj = null;
        _animState = AnimState.Max;

        this.gameObject.SetActive(false);
        NGUITools.Destroy( this.gameObject );
      }
      break;
    }
  }

  //	Anim Event
  private void FinishEffect() {
    // Calls outside the loop phase are ignored, so an early or repeated event cannot restart the
    // end animation.
    if( _animState != AnimState.Loop )
    {
      return;
    }

    SequenceManager.ShowTouchPlease( false );
    this.animation.Play("Fever_end");
    _animState = AnimState.Out;
  }

}
