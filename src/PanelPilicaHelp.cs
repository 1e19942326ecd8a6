/*
 * Shows a helper panel that cycles through the currently active mana elements and hands one mana
 * of the shown element to the mana gage, then plays out. SetHelpPilica fetches the active list,
 * picks a random starting icon and plays the In clip with the Stay clip queued after it. Update
 * then steps _state from In to Move to Stay, rotating the icon every _slotSpeed seconds. A tap
 * during Move, or the gage having room during Stay, calls ReleaseMana, which produces the mana and
 * switches to Out. A separate message popup is created on first use by SetPilicaMsg and hidden by
 * Update once its clip stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelPilicaHelp : MonoBehaviour {

    public UISprite _spriteMana;
    public GameObject _rootObj;

    private Transform _thisTrans;
    private Animation _animation = null;
    private List<ELEMENT_TYPE> _flagList;
    /// <summary>
    /// Position in _flagList of the icon currently shown; it is set randomly by SetHelpPilica and
    /// advanced by Update.
    /// </summary>
    private int _curManaIdx = -1;
    /// <summary>
    /// Max means idle or hidden; IsPilicaHelpEnd treats Max and Out as finished.
    /// </summary>
    private AnimState _state = AnimState.Max;
    private float _manaCounter = 0f;
    private PanelManaGage _manaGage;
    private GameObject _pilicaMsg;
    private UILabel _msgTxt;
    private bool _isPilicaMsgPlaying = false;

    /// <summary>
    /// Indexed by the AnimIndex constants below.
    /// </summary>
    private readonly string[] _animName = { "PilicaHelp_In", "PilicaHelp_stay", "PilicaHelp_Out" };
    /// <summary>
    /// Indexed by (int)ELEMENT_TYPE, so the order must match the enum values, and there are five
    /// entries.
    /// </summary>
    private readonly string[] _manaIconName = { "btl_gui_jem_blue_03", "btl_gui_jem_green_03", "btl_gui_jem_purple_03", "btl_gui_jem_red_03", "btl_gui_jem_yellow_03" };
    private readonly float _slotSpeed = 0.4f;
    /// <summary>
    /// Move slides the panel left at _moveSpeed units per second until local x reaches this value;
    /// starting from 0 that takes 220 / 40 = 5.5 seconds.
    /// </summary>
    private readonly float _moveTargetX = -220f;
    private readonly float _moveSpeed = 40f;

    private const int AnimIndexIn = 0;
    private const int AnimIndexStay = 1;
    private const int AnimIndexOut = 2;
    
	void Awake () {
        _thisTrans = transform;
        _flagList = new List<ELEMENT_TYPE>();
        // Requires _rootObj to be assigned in the inspector and to carry an Animation; the panel
        // stays hidden until SetHelpPilica.
        _animation = _rootObj.animation;
        _rootObj.SetActive(false);
        _state = AnimState.Max;
        _isPilicaMsgPlaying = false;
        _manaGage = InterfaceManager.Get().GetManaGagePanel();
	}
	
	// Update is called once per frame
	void Update () 
    {
        // The message popup runs independently of _state and is deactivated once its clip has
        // finished.
        if (_isPilicaMsgPlaying)
        {
            if (!_pilicaMsg.animation.isPlaying)
            {
                _pilicaMsg.animation.Stop();
                _pilicaMsg.SetActive(false);
                _isPilicaMsgPlaying = false;
            }
        }

        switch (_state)
        {
            case AnimState.In:
                // Stay was queued behind In by CrossFadeQueued, so once it is playing the In clip
                // has finished.
                if (_animation.IsPlaying(_animName[AnimIndexStay]))
                {
                    _state = AnimState.Move;
                }
                break;
            case AnimState.Move:
                Vector3 temp = _thisTrans.localPosition;
                temp.x -= _moveSpeed * Time.deltaTime;
                _thisTrans.localPosition = temp;

                // The position is not clamped, so the last frame may overshoot the target
                // slightly.
                if (temp.x <= _moveTargetX)
                {
                    _state = AnimState.Stay;
                }
                break;
            case AnimState.Stay:
                // Once the panel has stopped, it releases mana automatically as soon as the gage
                // is below its maximum; otherwise it keeps waiting.
                if (_manaGage.GetCurrentManaNum() < _manaGage.GetMaxManaNum())
                {
                    ReleaseMana();
                }
                break;
            case AnimState.Out:
                if (!_animation.isPlaying)
                {
                    _animation.Stop();
                    _rootObj.SetActive(false);
                    _state = AnimState.Max;
                }
                break;
            default:
                break;
        }

        // The list is non-empty in these states, because SetHelpPilica and ReleaseMana leave these
        // states when it is empty. The modulo wraps the index, so with 3 elements it goes 2 → 0.
        if (_state == AnimState.In || _state == AnimState.Move || _state == AnimState.Stay)
        {
            _manaCounter += Time.deltaTime;
            if (_manaCounter >= _slotSpeed)
            {
                _curManaIdx = (_curManaIdx + 1) % _flagList.Count;
                ELEMENT_TYPE type = _flagList[_curManaIdx];
                _spriteMana.spriteName = _manaIconName[(int)type];
                _manaCounter = 0f;
            }
        }
	}

    void OnDestroy()
    {
        if (_pilicaMsg != null)
        {
            _pilicaMsg.animation.Stop();
        }
        if (_rootObj != null)
        {
            _rootObj.animation.Stop();
        }
        _state = AnimState.Max;
        _isPilicaMsgPlaying = false;
    }

    /// <summary>
    /// Entry point that restarts the panel from the left side with a fresh element list; with no
    /// active mana it hides instead.
    /// </summary>
    public void SetHelpPilica()
    {
        _flagList.Clear();
        _flagList = BattleManager.Get().GetActiveManaList(false);
        if (_flagList.Count <= 0)
        {
            HidePilica();
            return;
        }

        _curManaIdx = Random.Range(0, _flagList.Count);
        ELEMENT_TYPE type = _flagList[_curManaIdx];
        _spriteMana.spriteName = _manaIconName[(int)type];
        _spriteMana.enabled = true;

        // Move shifts the panel left, so its position is reset before each showing.
        _thisTrans.localPosition = Vector3.zero;
        _rootObj.SetActive(true);
        // Samples frame 0 of In so the first rendered frame is the start pose.
        _rootObj.SampleAnimation(_animation.GetClip(_animName[AnimIndexIn]), 0f);
        _animation.Play(_animName[AnimIndexIn]);
        _animation.CrossFadeQueued(_animName[AnimIndexStay]);

        _state = AnimState.In;
        _manaCounter = 0f;
    }

    /// <summary>
    /// Returns true once Out has started, without waiting for the Out clip to finish.
    /// </summary>
    public bool IsPilicaHelpEnd()
    {
        if (_state == AnimState.Out || _state == AnimState.Max)
        {
            return true;
        }
        return false;
    }

    public void SetPilicaOut() 
    {
        // Does nothing when the panel is already hidden.
        if (!_rootObj.activeSelf)
        {
            return;
        }

        _spriteMana.enabled = false;
        _animation.CrossFade(_animName[AnimIndexOut]);
        _state = AnimState.Out;

        //メッセージ類強制OFF
        if (_pilicaMsg != null)
        {
            _pilicaMsg.animation.Stop();
            _pilicaMsg.SetActive(false);
            _isPilicaMsgPlaying = false;
        }
    }

    /// <summary>
    /// Hides at once, without the Out animation, and also cancels the message popup.
    /// </summary>
    public void HidePilica()
    {
        _animation.Stop();
        _rootObj.SetActive(false);

        //メッセージ類強制OFF
        if (_pilicaMsg != null)
        {
            _pilicaMsg.animation.Stop();
            _pilicaMsg.SetActive(false);
            _isPilicaMsgPlaying = false;
        }

        _state = AnimState.Max;
    }


    /// <summary>
    /// The popup is instantiated under this panel's parent on first call and reused afterwards; its
    /// first UILabel, inactive ones included, receives the text.
    /// </summary>
    public void SetPilicaMsg(string msg)
    {
        if (_pilicaMsg == null)
        {
            _pilicaMsg = NGUITools.AddChild(transform.parent.gameObject, Resources.Load("2D/Prefab/Battle/Panel_PilicaMessage") as GameObject);
            UILabel[] labels = _pilicaMsg.GetComponentsInChildren<UILabel>(true);
            _msgTxt = labels[0];
        }
        else
        {
            _pilicaMsg.SetActive(true);
        }
        _msgTxt.text = msg;
        // Rewinds to frame 0 so a repeated message replays from the start.
        _pilicaMsg.SampleAnimation(_pilicaMsg.animation.clip, 0);
        _pilicaMsg.animation.Play();
        _isPilicaMsgPlaying = true;
    }

    /// <summary>
    /// Keeps the displayed element if it is still active. Otherwise it picks a random one, e.g.
    /// shown red but the refreshed list has only blue and green, so blue or green is produced. If
    /// the refreshed list is empty, it plays out without producing anything.
    /// </summary>
    private void ReleaseMana()
    {
        ELEMENT_TYPE type = _flagList[_curManaIdx];
        _flagList.Clear();
        _flagList = BattleManager.Get().GetActiveManaList(false);

        if (_flagList.Count == 0)
        {
            SetPilicaOut();
            return;
        }

        if (!_flagList.Contains(type))
        {
            int id = Random.Range(0, _flagList.Count);
            type = _flagList[id];
        }

        // The mana is produced at the icon's world position.
        _manaGage.ProduceManaFromGUI(type, _spriteMana.transform.position);
        _spriteMana.enabled = false;
        _animation.CrossFade(_animName[AnimIndexOut]);
        _state = AnimState.Out;
    }

    void OnTapMana()
    {
        // Taps count only while the panel is sliding; in Stay, Update releases the mana on its
        // own.
        if (_state != AnimState.Move)
        {
            return;
        }
        if (_manaGage.GetCurrentManaNum() == _manaGage.GetMaxManaNum())
        {
            return;
        }
        ReleaseMana();
    }

    private enum AnimState
    {
        In = 0,
        Move,
        Stay,
        Out,
        Max
    }
}
