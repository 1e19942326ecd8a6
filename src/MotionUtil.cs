using UnityEngine;

//-------------------------------------------------------------------------
// モーション補助（実行時にAddComponentされる）
// ResetScale: brings the object's local scale back to one over the given time.
public class MotionUtil : MonoBehaviour
{
	public enum eUtilMode
	{
		None,
		ResetScale,		// スケールを元に戻す
	}

	private eUtilMode	_mode = eUtilMode.None;
	private float		_time;			// 所要時間
	private float		_counter;		// 経過時間
	private Vector3		_startScale;	// 開始時のスケール

	public void Initialize( eUtilMode mode, float time )
	{
		_mode = mode;
		_time = time;
		_counter = 0f;
		_startScale = transform.localScale;
	}

	void Update()
	{
		if( _mode == eUtilMode.ResetScale ) {
			_counter += Time.deltaTime;
			if( _counter >= _time ) {
				transform.localScale = Vector3.one;
				_mode = eUtilMode.None;
			} else {
				transform.localScale = Vector3.Lerp( _startScale, Vector3.one, _counter / _time );
			}
		}
	}
}
