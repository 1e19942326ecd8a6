/*
 * Animates one mana gem in the battle's mana gauge. Initialize sets the gem's sprite from its
 * element and creates a glow effect under a separate parent; the icon moves that glow by hand so
 * it follows the gem. MoveTo starts a flight to a gauge slot, and Update then runs a mode machine.
 * A gem made with animate set flies once along a curved, spinning and growing path and then
 * bounces in scale; its later moves run in a straight line. Erase shrinks the gem away and
 * destroys it along with its glow.
 */
using UnityEngine;

/// <summary>
/// マナアイコン
/// </summary>
public class ManaIcon : MonoBehaviour
{
    /// <summary>
    /// Object carrying the gem's UISprite, read in Initialize.
    /// </summary>
    public GameObject _objIcon;

    private Transform  _myTrans;
    /// <summary>
    /// The glow lives under the parent passed to Initialize, not under this icon, so its position
    /// and scale are copied from the icon every time they change.
    /// </summary>
    private Transform _activeEffect;
    private UITweener _activeTweener;

    /// <summary>
    /// スプライトリスト
    /// </summary>
    private UISprite   _sprite;

    /// <summary>
    /// 移動モード
    /// </summary>
    private enum eMode
    {
        Standby,
        MoveLinear,
        MoveAnimation,
        Scale,
        Disappear,
    };

    /// <summary>
    /// 現在のモード
    /// </summary>
    private eMode _iconMode;

    /// <summary>
    /// 自身の属性
    /// </summary>
    private ELEMENT_TYPE _myType;

    /// <summary>
    /// _startPos is where the current flight began; UpdateMoveAnimation blends from it toward
    /// _targetPos.
    /// </summary>
    private Vector3 _startPos;
    /// <summary>
    /// 現在の座標
    /// </summary>
    private Vector3 _currentPos;
    /// <summary>
    /// 移動先の座標
    /// </summary>
    private Vector3 _targetPos;
    /// <summary>
    /// 移動速度
    /// </summary>
    private Vector2 _moveSpeed;

    /// <summary>
    /// 移動開始するまでの時間
    /// </summary>
    private float _moveWaitTime;

    private float _moveTime;
    private float _moveTimeMax;
    /// <summary>
    /// Sideways offset for the curved flight, perpendicular to the travel direction and 10% of its
    /// length.
    /// </summary>
    private Vector3 _moveRandom;

    /// <summary>
    /// 飛距離で移動方法が変わったらTrue
    /// </summary>
    private bool _animFlag;
    /// <summary>
    /// Set for animated flights so the item sound plays on their first moving frame.
    /// </summary>
    private bool _reqSound;

    private bool _showActiveEffect;

    /// <summary>
    /// Gauge slot passed to the last MoveTo, or -1 before any move.
    /// </summary>
    private int _gageIndex;

    /// <summary>
    /// マナテクスチャの名前配列
    /// </summary>
    private readonly string[] _manaTexName =
    {
        "btl_gui_jem_blue_03",
        "btl_gui_jem_green_03",
        "btl_gui_jem_purple_03",
        "btl_gui_jem_red_03",
        "btl_gui_jem_yellow_03",
    };

    private void Awake()
    {
        _moveWaitTime=0.0f;
        _iconMode=eMode.Standby;
        _showActiveEffect=false;
        _gageIndex=-1;
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        // Both move modes hold still until the MoveTo wait time has run out. Standby does nothing
        // here.
        switch (_iconMode)
        {
            case eMode.MoveLinear:      // 直線移動
                if (_moveWaitTime > 0.0f)
                {
                    _moveWaitTime -= Time.deltaTime;
                }
                else
                {
                    UpdateMoveLinear();
                }
                break;

            case eMode.MoveAnimation:   // アニメーション移動
                if (_moveWaitTime > 0.0f)
                {
                    _moveWaitTime -= Time.deltaTime;
                }
                else
                {
                    UpdateMoveAnimation();
                }
                break;

            case eMode.Scale:           // 拡大縮小
                UpdateScale();
                break;

            case eMode.Disappear:       // 消滅
                UpdateDisappear();
                break;
        }

        // Brings the glow back, at the current position, once it should show but has been hidden,
        // for example by MoveTo.
        if (_showActiveEffect && !_activeEffect.gameObject.activeInHierarchy)
        {
            _activeEffect.gameObject.SetActive(true);
            _activeEffect.localPosition = _currentPos;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize(ELEMENT_TYPE type, Vector3 position, bool animate, GameObject nullActiveEffect)
    {
        // 自身のTransform取得
        _myTrans = gameObject.transform;
        _myTrans.position = position;
        // The position is set in world space but tracked from here on in local space; all later
        // position fields are local.
        Vector3 pos = _myTrans.localPosition;

        // アイコンのスプライト取得
        _sprite = _objIcon.GetComponent<UISprite>();

        // Creates the glow from its prefab under nullActiveEffect and keeps it hidden until
        // SetActiveEffect(true).
        GameObject nullEffect = NGUITools.AddChild(
            nullActiveEffect,
            Resources.Load("2D/Prefab/Battle/jem_eff_1") as GameObject
            );
        _activeEffect = nullEffect.transform;
        _activeTweener = nullEffect.GetComponentInChildren<UITweener>();
        nullEffect.SetActive(false);

        _currentPos = pos;
        _startPos = pos;
        _targetPos = pos;
        _moveSpeed = Vector3.zero;

        _animFlag = animate;
        _moveWaitTime = 0.0f;

        _activeEffect.localPosition = pos;

        // スプライト名
        _myType = type;
        // The element's int value indexes the five sprite names, so it must be 0 to 4.
        _sprite.spriteName = _manaTexName[(int)type];

        _iconMode = eMode.Standby;
        _gageIndex=-1;

    }

    /// <summary>
    /// アイコンの破棄
    /// </summary>
    public void DestroyIcon()
    {
        // The glow is destroyed separately because it is not a child of this icon.
        Destroy(_activeEffect.gameObject, 0.0f);
        _activeEffect = null;
        Destroy(gameObject, 0.0f);
    }

    /// <summary>
    /// アイコンの属性を取得
    /// </summary>
    public ELEMENT_TYPE GetElementType()
    {
        return _myType;
    }

    /// <summary>
    /// 移動
    /// </summary>
    public void MoveTo(Vector3 pos, int index, float waitTime)
    {
        _gageIndex=index;

        Vector3 v = _currentPos - pos;
        float distance = v.magnitude;
        // Moves shorter than 1 unit are skipped, but the slot index above is still recorded.
        if( distance < 1.0f )
        {
            return;
        }

        _startPos = _currentPos;
        _targetPos = pos;

        // Crossing the direction with (0,0,-1) turns it 90° in the x-y plane. For example, a
        // direction of (100,0,0) gives (0,100,0), scaled to (0,10,0).
        _moveRandom = Vector3.Cross( _targetPos - _startPos, new Vector3(0.0f,0.0f,-1.0f) )* 0.1f;

        _moveTime = _moveTimeMax = 1.0f;
        _iconMode = _animFlag ? eMode.MoveAnimation : eMode.MoveLinear;
        _moveWaitTime = waitTime;
        // The screen size cancels out, so the speed is twice the distance per second and a
        // straight move takes about 0.5 s; for example, dx 200 gives 400 units per second.
        _moveSpeed.x = Screen.width * ((_targetPos.x - _currentPos.x) / (Screen.width / 2.0f));
        _moveSpeed.y = Screen.height * ((_targetPos.y - _currentPos.y) / (Screen.height / 2.0f));

        _activeEffect.gameObject.SetActive(false);

        _reqSound = (_iconMode==eMode.MoveAnimation);
    }

    /// <summary>
    /// 位置を設定
    /// </summary>
    public void SetPosition( Vector3 pos )
    {
        _myTrans.localPosition = pos;
        _currentPos = pos;
        _activeEffect.localPosition = pos;
    }

    /// <summary>
    /// 位置を取得
    /// </summary>
    public Vector3 GetPosition()
    {
        return _myTrans.localPosition;
    }

    /// <summary>
    /// 消滅
    /// </summary>
    public void Erase()
    {
        _iconMode = eMode.Disappear;
        SetActiveEffect(false);
    }

    public int GetGageIndex()
    {
        return _gageIndex;
    }

    /// <summary>
    /// effect有効状態に設定
    /// </summary>
    public void SetActiveEffect( bool active )
    {
        if( !active )
        {
            _activeEffect.gameObject.SetActive(false);
        }
        else
        {
            _activeEffect.gameObject.SetActive(true);
            _activeTweener.Play(true);
            _activeTweener.Reset();
        }
        _showActiveEffect=active;
    }

    /// <summary>
    /// effect有効状態を取得
    /// </summary>
    public bool IsActive()
    {
        return _showActiveEffect;
    }

    /// <summary>
    /// スタンバイ状態か確認
    /// </summary>
    public bool IsStandby()
    {
        return _iconMode == eMode.Standby;
    }

    /// <summary>
    /// 移動アニメ中か確認
    /// </summary>
    public bool IsMoveAnim()
    {
        return _iconMode == eMode.MoveAnimation;
    }

    /// <summary>
    /// 直線移動の更新処理
    /// </summary>
    private void UpdateMoveLinear()
    {
        float x = _moveSpeed.x * Time.deltaTime;
        float y = _moveSpeed.y * Time.deltaTime;

        _currentPos.x += x;
        _currentPos.y += y;

        // 終点を過ぎたか
        Vector3 p = _targetPos - _currentPos;
        float currentDistance = p.magnitude;
        Vector2 p2 = new Vector2(x, y);
        float frameSpeed = p2.magnitude;
        // Snaps to the target and ends the move once the remaining distance is less than this
        // frame's step, so the gem never overshoots.
        if (currentDistance < frameSpeed)
        {
            _currentPos = _targetPos;
            _iconMode = eMode.Standby;
        }
        _myTrans.localPosition = _currentPos;
        _activeEffect.localPosition = _currentPos;
        _myTrans.localScale=Vector3.one;
        _activeEffect.localScale=Vector3.one;
    }

    /// <summary>
    /// 遠距離移動
    /// </summary>
    private void UpdateMoveAnimation()
    {
        // サインカーブの横ブレ
        _moveTime -= Time.deltaTime;
        // Squaring the elapsed fraction eases the flight in: it starts slowly and speeds up toward
        // the end.
        float t = 1.0f - (_moveTime/_moveTimeMax);
        t*=t;

        float halfCurveMag = Mathf.Sin(Mathf.PI*t);

        float cosMag = Mathf.Cos((Mathf.PI/2.0f)*t);
        Vector3 localScale = Vector3.one*(1.0f+ halfCurveMag*2.0f );
        // The cosine weight moves the gem from start (t=0) to target (t=1). The sine term bows the
        // path sideways and grows the scale up to 3x, both peaking at t=0.5, about 0.71 s into the
        // 1 s flight.
        _currentPos = (cosMag*_startPos)+((1.0f-cosMag)*_targetPos) + (halfCurveMag*_moveRandom);
        // Spins 500 degrees per second around z; the rotation is reset on arrival.
        _myTrans.Rotate( 0.0f, 0.0f, 500 * Time.deltaTime );

        // On arrival _animFlag is cleared, so later MoveTo calls move in a straight line. A 0.2 s
        // scale bounce and a camera shake follow.
        if (t >= 1.0f)
        {
            _animFlag=false;
            _currentPos = _targetPos;
            localScale=Vector3.one;
            _myTrans.rotation = Quaternion.identity ;
            _moveTime = _moveTimeMax = 0.2f;
            _iconMode = eMode.Scale;
            CameraManager.Get().SetShake( 0.2f, 0.5f );
        }
        _myTrans.localPosition = _currentPos;
        _activeEffect.localPosition = _currentPos;
        _myTrans.localScale=localScale;
        _activeEffect.localScale=localScale;

        if( _reqSound )
        {
            _reqSound=false;
            SoundManager.GetSePlayer().PlaySE("SE_BATTLE_ITEM");
        }
    }

    /// <summary>
    /// 目的地に着いた後の拡大縮小
    /// </summary>
    private void UpdateScale()
    {
        _moveTime -= Time.deltaTime;

        // The sine rises from near 0 to 1 at half time and falls back, so the scale peaks at 1.2
        // and returns to 1 when _moveTime reaches zero.
        float t = Mathf.Sin((_moveTime/_moveTimeMax)*Mathf.PI);
        Vector3 localScale = Vector3.one*(1.0f+ t*0.2f );

        if( t <= 0.0f )
        {
            localScale=Vector3.one;
            _iconMode = eMode.Standby;
        }
        _myTrans.localScale=localScale;
        _activeEffect.localScale=localScale;
    }

    /// <summary>
    /// 消滅中の更新処理
    /// </summary>
    private void UpdateDisappear()
    {
        Vector3 localScale = _myTrans.localScale;
        // The scale shrinks by a fixed 0.1 per frame, not per second, so from scale 1 the gem
        // vanishes in about 10 frames and is then destroyed.
        localScale.x = Mathf.Max(0.0f, localScale.x - 0.1f);
        localScale.y = Mathf.Max(0.0f, localScale.y - 0.1f);
        _myTrans.localScale = localScale;

        // 縮みきったら破棄
        if (localScale.x <= 0.0f || localScale.y <= 0.0f)
        {
            DestroyIcon();
        }
    }
}
