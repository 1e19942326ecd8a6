/*
 * Plays a two-stage gacha presentation as a small state machine stepped by Update. Start shows the
 * touch object, plays its animation and a sound effect, and once that animation stops, the effect
 * object takes over. The effect clip runs until its time reaches 3.9 seconds, or a tap jumps it
 * there; Update then waits for the clip to stop, halts all sound effects and sets Max, which
 * IsEffectEnd reports to callers.
 */
using UnityEngine;

public class PanelGachaEffect : MonoBehaviour
{
	private enum EffectState
	{
		TouchEffect,
		GachaEffect,
		Fade,
		Max
	}

	public GameObject _nullGachaTouch;

	public GameObject _nullGachaEffect;

	public Animation _animEffect;

	/// <summary>
	/// Moves only forward, TouchEffect to GachaEffect to Fade to Max; Update has no case for Max,
	/// so it idles once finished.
	/// </summary>
	private PanelGachaEffect.EffectState _effectState;

	private Animation _animTouch;

	private AnimationState _animState;

	private void Start()
	{
		this._animTouch = this._nullGachaTouch.animation;
		this._animState = this._animEffect["GachaAuthor01"];
		this._nullGachaTouch.SetActive(true);
		this._nullGachaEffect.SetActive(false);
		this._animTouch.Play();
		SoundManager.GetSePlayer().PlaySE("SE_GACHA_01");
		this._effectState = PanelGachaEffect.EffectState.TouchEffect;
	}

	private void Update()
	{
		switch (this._effectState)
		{
		case PanelGachaEffect.EffectState.TouchEffect:
			if (!this._animTouch.isPlaying)
			{
				this._animTouch.Stop();
				this._nullGachaTouch.SetActive(false);
				this._nullGachaEffect.SetActive(true);
				this._effectState = PanelGachaEffect.EffectState.GachaEffect;
			}
			break;
		case PanelGachaEffect.EffectState.GachaEffect:
			// Clip time in seconds; the tap handler seeks to this same 3.9, so waiting and
			// skipping both lead into Fade.
			if (this._animState.time >= 3.9f)
			{
				this._effectState = PanelGachaEffect.EffectState.Fade;
			}
			break;
		case PanelGachaEffect.EffectState.Fade:
			if (!this._animEffect.isPlaying)
			{
				SoundManager.GetSePlayer().StopAll();
				this._effectState = PanelGachaEffect.EffectState.Max;
			}
			break;
		}
	}

	private void OnEnable()
	{
		FingerGestures.OnFingerTap += new FingerGestures.FingerTapEventHandler(this.GachaEffect_OnFingerTap);
	}

	private void OnDisable()
	{
		this._animEffect.Stop();
		// A new delegate for the same instance method compares equal to the one added in OnEnable,
		// so this removes it.
		FingerGestures.OnFingerTap -= new FingerGestures.FingerTapEventHandler(this.GachaEffect_OnFingerTap);
	}

	public bool IsEffectEnd()
	{
		return this._effectState == PanelGachaEffect.EffectState.Max;
	}

	private void GachaEffect_OnFingerTap(int fingerIndex, Vector2 fingerPos)
	{
		switch (this._effectState)
		{
		case PanelGachaEffect.EffectState.GachaEffect:
			// Taps count only during GachaEffect; seeking ahead leaves Fade to wait just for the
			// clip's remainder.
			this._animState.time = 3.9f;
			this._effectState = PanelGachaEffect.EffectState.Fade;
			break;
		}
	}
}
