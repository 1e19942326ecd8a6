/*
 * Fades a UISprite's alpha linearly to 1 or 0 over a given duration after an optional delay, with
 * the work driven by Update. FadeIn and FadeOut set the starting alpha and direction; SetVisible
 * and Hide jump straight to the end state. The sprite is looked up lazily by these public methods,
 * so Update does nothing until one of them has been called.
 */
using UnityEngine;

/// <summary>
/// UISprite の Fadeを行います
/// </summary>

[RequireComponent(typeof(UISprite))]
[AddComponentMenu("NGUI/Custom/SpriteFader")]
public class NGUISpriteFader : MonoBehaviour {
	private UISprite  _sprite;
	private float		duration;
	private float		delay;
	private float		counter;
	/// <summary>
	/// Set to +1 for a fade in and -1 for a fade out; it gives the sign of each frame's alpha step.
	/// </summary>
	private int			mul;
	private bool		_isFading;

	void Awake () {
		_sprite = null;
		_isFading = false;
	}

	void Start () {
		
	}
	
	void Update () {
		if (_sprite == null || !_isFading)
		{
			return;
		}

		if (delay > 0)
		{
			// The delay is used up frame by frame; the frame on which it crosses zero does not
			// advance the fade.
			delay -= Time.deltaTime;
		}
		else
		{
			if (counter > 0)
			{
				// Each step is mul*deltaTime/duration. With duration 0.5 and deltaTime 0.02, that
				// is 0.04 per frame, about 25 frames in total.
				float step = mul * (1.0f / (duration / Time.deltaTime));
				_sprite.alpha += step;
				counter -= Time.deltaTime;

				// On the last frame alpha is set to exactly 1 or 0 to drop any accumulated error,
				// and a fade out also disables the sprite.
				if (counter <= 0)
				{
					if (mul > 0)
					{
						_sprite.alpha = 1;
					}
					else
					{
						_sprite.alpha = 0;
						_sprite.enabled = false;
					}

					_isFading = false;
				}
			}
		}
	}

	/// <summary>
    /// 即座にフェード完了した状態へ移行
    /// </summary>
	public void SetVisible()
	{
		if (_sprite == null)
		{
			_sprite = gameObject.GetComponent<UISprite>();
		}

		_sprite.enabled = true;
		_sprite.alpha = 1;
		_isFading = false;
	}

	/// <summary>
    /// 即座に消えた状態へ移行
    /// </summary>
	public void Hide()
	{
		if (_sprite == null)
		{
			_sprite = gameObject.GetComponent<UISprite>();
		}
		
		_sprite.enabled = false;
		_isFading = false;
	}

	/// <summary>
    /// フェードイン
    /// </summary>
	public void FadeIn(float duration, float delay)
	{
		if (_sprite == null)
		{
			_sprite = gameObject.GetComponent<UISprite>();
		}

		_sprite.enabled = true;
		_sprite.alpha = 0;

		this.duration = duration;
		this.delay = delay;
		this.counter = duration;
		this.mul = 1;

		_isFading = true;
	}

	/// <summary>
    /// フェードアウト
    /// </summary>
	public void FadeOut(float duration, float delay)
	{
		if (_sprite == null)
		{
			_sprite = gameObject.GetComponent<UISprite>();
		}
		
		_sprite.enabled = true;
		_sprite.alpha = 1;
		
		this.duration = duration;
		this.delay = delay;
		this.counter = duration;
		this.mul = -1;
		
		_isFading = true;
	}
	
	/// <summary>
    /// フェード中か
    /// </summary>
	public bool IsFading()
	{
		return _isFading;
	}
}
