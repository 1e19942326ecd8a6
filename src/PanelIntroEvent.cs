/*
 * Moves a tutorial animation through fixed checkpoint times. Update advances the current index as
 * playback passes the next checkpoint, and each tap skips playback ahead to the next checkpoint.
 * Start must cache the animation state before Update or a tap reads it.
 */
using UnityEngine;


public class PanelIntroEvent : MonoBehaviour {
	#region member vars
	private AnimationState _animState;
	private int _curTimeIdx;
	/// <summary>
	/// Checkpoints in seconds, in ascending order. The index stops at the last entry, so nothing
	/// skips past 49.5s.
	/// </summary>
	private readonly float[] _timeline = new float[] { 2f, 5.5f, 10f, 15f, 21.5f, 28f, 35.5f, 43f, 49.5f };
	#endregion

	#region main flow

	private void Start() {
		_animState = animation["Tutorial_A1_01"];
		_curTimeIdx = 0;
	}

	private void OnEnable() {
		FingerGestures.OnFingerTap += IntroEvent_OnFingerTap;
	}
	private void OnDisable() {
		FingerGestures.OnFingerTap -= IntroEvent_OnFingerTap;
	}
	
	private void Update() {
		if (_curTimeIdx >= _timeline.Length-1) {
			return;
		}

		float time = _timeline[_curTimeIdx+1];
		if (_animState.time >= time) {
			++_curTimeIdx;
		}
	}

	private void IntroEvent_OnFingerTap(int fingerIndex, Vector2 fingerPos) {
		// 다음 라인 인덱스 범위가 이상할때
		if (_curTimeIdx >= _timeline.Length-1) {
			return;
		}

		// 대사 시간이 덜 지났다면 스킵
		if (_animState.time >= _timeline[_curTimeIdx] + 1f) {
			++_curTimeIdx;
			_animState.time = _timeline[_curTimeIdx];
		}
	}

	#endregion
}
