/*
 * Drives one gem icon on a clear display. Initialize caches the Animation on the same GameObject,
 * hides the effect object, shows the filled sprite only for the Filled state and sets sprite
 * depths by position. SetFillEffect animates only an icon initialized as Target, and isEffectDone
 * lets a caller poll for the end of that animation. Initialize must run first, because the other
 * two methods use the cached Animation and the stored state.
 */
using UnityEngine;


public class ClearJemIcon : MonoBehaviour
{
    public UISprite _fillIcon;          // 埋まっているアイコン
    public UISprite _iconBase;          // アイコンの土台
    public GameObject _nullEffect;      // エフェクトを表示するnull

    private Animation _effectAnim;

    // アイコンの状態
    public enum IconState
    {
        Filled = 0, // 埋まっている（取得した状態）
        Empty,      // 空の状態（未取得の状態）
        Target,     // 取得対象
        Max
    }

    // アイコンの位置
    public enum JemPosType
    {
        Left = 0,
        Center,
        Right,
        Max
    }

    private IconState _state;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// 初期化
    /// Filled以外では埋まっているアイコンを非表示にする
    /// </summary>
    /// <param name="state">State.</param>
    public void Initialize(IconState state, JemPosType posType)
    {
        _effectAnim = gameObject.GetComponent<Animation>();
        _effectAnim.enabled = false;

        _nullEffect.SetActive(false);

        // This only hides the sprite. For Filled it is left in whatever enabled state the prefab
        // gave it.
        if (state != IconState.Filled)
        {
            _fillIcon.enabled = false;
        }

        // Depth設定
        if (posType == JemPosType.Center)
        {
            _iconBase.depth = 7;
            _fillIcon.depth = 8;
        }
        else
        {
            _iconBase.depth = 5;
            _fillIcon.depth = 6;
        }
        
        _state = state;
    }
    
    /// <summary>
    /// エフェクトをまとめてみた
    /// </summary>
    public void SetFillEffect()
    {
        // Filled and Empty icons return here, so a caller may call this on every icon and only the
        // Target one animates.
        if (_state != IconState.Target)
        {
            return;
        }

        _fillIcon.enabled = true;
        _effectAnim.enabled = true;
        _effectAnim.Play();

        _nullEffect.SetActive(true);
    }

    public bool isEffectDone()
    {
        // If SetFillEffect never enabled the animation, the icon reports done at once.
        if (_effectAnim.enabled)
        {
            return !_effectAnim.isPlaying;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// エフェクトで呼ばれるSEの再生
    /// </summary>
    private void PlaySE()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CHARA_QUEST_CLEAR");
    }
}
