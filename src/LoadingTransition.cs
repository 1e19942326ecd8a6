/*
 * Advances a fade value each frame through a fixed cycle of states. ShowTransition starts it, its
 * callback fires once the screen is fully covered, and the state then waits on SequenceManager
 * before uncovering. The display flags are plain fields set by the Show methods for other code to
 * read.
 */
using UnityEngine;
using System;

/// <summary>
/// シーン遷移の演出(SequenceManager が1つ生成し、シーンをまたいで保持する)。
/// ShowTransition: フェードアウト → onDone → SequenceManager.IsFinishTransition(type) が true に
/// なるまで待つ(最初の問い合わせで次のシーンのロードが始まる) → フェードイン → Max(待機)。
/// フェードは時間(Time.deltaTime)で進む量だけを持ち、描画はしない。
/// ローディング・通信中・タッチ表示の有無もここで保持する。
/// </summary>
public class LoadingTransition : MonoBehaviour
{
	public enum TransitionState
	{
		FadeOut,		// 画面を覆っていく
		WaitLoad,		// 覆ったまま遷移完了待ち
		FadeIn,			// 画面を戻していく
		Max,			// 待機(演出なし)
	}

	// フェード1回の時間(秒)
	const float FADE_TIME = 0.25f;

	public float _fadeAlpha = 0.0f;				// 0: 透明 ～ 1: 画面を覆う
	public bool _showLoading = false;			// ローディング表示
	public bool _showConnecting = false;		// 通信中表示
	public bool _blockConnecting = false;		// 通信中表示が入力を止めるもの(ShowProgressIcon)か
	public bool _showTouchPlease = false;		// 「タッチしてください」表示
	public bool _hideDebugLabels = false;		// デバッグ表示を隠す

	private TransitionState _state = TransitionState.Max;
	private TransitionType _type = TransitionType.None;
	private Action _onDone = null;

	/// <summary>
	/// 遷移演出を始める。演出中に呼ばれた場合は今のフェード量から覆い直す。
	/// </summary>
	public void ShowTransition( TransitionType type, Action onDone )
	{
		_type = type;
		_onDone = onDone;
		_state = TransitionState.FadeOut;
	}

	public TransitionState GetTransitionState()
	{
		return _state;
	}

	public void ShowLoading( bool show )
	{
		_showLoading = show;
	}

	public void ShowConnecting( bool show, bool block )
	{
		_showConnecting = show;
		_blockConnecting = block;
	}

	public void ShowTouchPlease( bool show )
	{
		_showTouchPlease = show;
	}

	public void HideDebugLabels( bool hide )
	{
		_hideDebugLabels = hide;
	}

	void Update()
	{
		switch( _state ) {
		case TransitionState.FadeOut:
			// Alpha rises by 1 / FADE_TIME = 4 per second; at 60 fps each frame adds about 0.067,
			// so full cover takes 0.25 s.
			_fadeAlpha = Mathf.Min( 1.0f, _fadeAlpha + Time.deltaTime / FADE_TIME );
			if( _fadeAlpha >= 1.0f ) {
				// 覆い終わったら呼び出し元へ(シーン遷移ならここで次のロードが許可される)
				_state = TransitionState.WaitLoad;
				// The callback is cleared before it runs, so it fires once, and a ShowTransition
				// made inside it keeps its new state and callback.
				Action onDone = _onDone;
				_onDone = null;
				if( onDone != null ) {
					onDone();
				}
			}
			break;

		case TransitionState.WaitLoad:
			// Polled every frame while the screen stays covered.
			if( SequenceManager.IsFinishTransition( _type ) ) {
				_showLoading = false;
				_state = TransitionState.FadeIn;
			}
			break;

		case TransitionState.FadeIn:
			_fadeAlpha = Mathf.Max( 0.0f, _fadeAlpha - Time.deltaTime / FADE_TIME );
			if( _fadeAlpha <= 0.0f ) {
				_state = TransitionState.Max;
			}
			break;
		}
	}
}
