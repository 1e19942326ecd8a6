/*
 * Shows one reward card: its rarity back and frame, stats for character cards, a new icon and a
 * rarity effect. InitCard prepares the card, poses it at the start of the in-animation and starts
 * a coroutine that polls until the card texture is loaded, which IsTextureReady then reports.
 * SetCardTexture applies that texture, SetCardReady can pre-advance the in-animation, BringCardIn
 * plays it and IsCardIn reports its end. DismissCard and IsCardOut do the same for leaving, and
 * DestroyCard releases the texture and effect. Update counts _counter down whenever _animState is
 * not Max.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewardedCard : MonoBehaviour
{
    public UITexture _charaCard = null;
    public UITexture _cardBack = null;
    public UITexture[] _cardFrame = null;
    public UILabel _txtAtk = null;
    public UILabel _txtHP = null;
    public GameObject _newIcon = null;

    /// <summary>
    /// Taken from the object's Animation component in Awake; it plays the CardGet01_In and
    /// CardGet01_Out clips.
    /// </summary>
    Animation _effectAnim = null;
    Texture2D _loadedTex = null;
    string _texName = string.Empty;
    /// <summary>
    /// Created in InitCard only for rarity above 2, so every use of it first checks for null.
    /// </summary>
    GameObject _rarityEffect = null;
    /// <summary>
    /// Name of the rarity clip started by SetRarityEffect. SkipEffect clears it after using it
    /// once, so a second tap does not fast-forward again.
    /// </summary>
    string _curRareAnim = string.Empty;

    CardInfo _cardInfo = null;
    int _rarity = 0;
    bool _playIntroDrama = false;
    bool _isTextureReady = false;

    enum AnimState
    {
        In,
        Out,
        Info,
        Max
    }

    AnimState _animState = AnimState.Max;
    /// <summary>
    /// The time into CardGet01_In where BringCardIn starts: 0 by default, 0.33 after SetCardReady.
    /// </summary>
    float _animStartTime = 0.0f;
    float _counter = 0.0f;


    /// <summary>
    /// Indexed by rarity. Indices 0 to 2 are empty because no effect object exists for those
    /// rarities. For example, rarity 5 plays "CardGet_Rare03".
    /// </summary>
    readonly string[] _rarityAnimName = 
			{string.Empty, 
			 string.Empty, 
			 string.Empty, 
			 "CardGet_Rare00",      // No.3
			 "CardGet_Rare01", 
			 "CardGet_Rare03", 
			 "CardGet_Rare02",
			 };

    void Awake()
    {
        _effectAnim = animation;
        _loadedTex = null;
        _texName = string.Empty;
        _rarityEffect = null;

        _animState = AnimState.Max;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (_animState != AnimState.Max)
        {
            // Counts down during In, Out and Info; IsCardIn and IsCardOut compare it with zero.
            _counter -= Time.deltaTime;
        }
    }

    void OnDisable()
    {
        if (_effectAnim != null)
        {
            _effectAnim.Stop();
        }
    }

    public void InitCard(CardInfo cardInfo, GameObject nullRarityEffect, bool isNew, bool playIntro)
    {
        DebugUtils.Log("RewardCard: charaID = " + cardInfo.ID + ", isNew = " + isNew.ToString() + ", playIntro = " + playIntro.ToString());

        AssetBundleManager charaTexManager = AssetBundleManager.Get();

        gameObject.SetActive(true);

        _cardInfo = cardInfo;
        int charaID = cardInfo.ID;

        // Character cards keep the playIntro argument and show initial attack and HP. Other types
        // read their rarity from their own tables, never play an intro drama, and hide both
        // labels.
        if (cardInfo.type == CardType.Chara)
        {
            charaParameter chara = DataManager.chara.get(charaID);

            _playIntroDrama = playIntro;
            _rarity = chara.rarity;

            _txtAtk.text = chara.iniap.ToString();
            _txtHP.text = chara.inihp.ToString();
        }
        else
        {
            if (cardInfo.type == CardType.CharaReinforce)
            {
                charaReinParam reinfo = DataManager.chara.getReinforce(charaID);
                _rarity = reinfo.rarity;
            }
            else if (cardInfo.type == CardType.WeaponEvolve)
            {
                weaponEvolve wep_ev = DataManager.weapon.getEvolve(charaID);
                _rarity = wep_ev.rarity;
            }
            else if (cardInfo.type == CardType.WeaponReinforce)
            {
                weaponReinforce wep_rf = DataManager.weapon.getReinforce(charaID);
                _rarity = wep_rf.rarity;
            }

            // No Drama
            _playIntroDrama = false;

            // Attack & Hp
            _txtAtk.gameObject.SetActive(false);
            _txtHP.gameObject.SetActive(false);
        }

        _animState = AnimState.Max;
        _animStartTime = 0.0f;
        // Together with _animStartTime, this sets how long BringCardIn waits before IsCardIn can
        // report true.
        _counter = 1.0f;

        string category = "Bundle/Card_OrgSize";
        // The ID is zero-padded to five digits; for example, ID 42 gives "cha_2d_card_00042". The
        // same name is polled by LoadCharaCard and released by DestroyCard.
        _texName = string.Format("cha_2d_card_{0:D5}", charaID);
        {
            charaTexManager.LoadRequest(typeof(Texture2D), category, _texName);
        }

        SetRarity(_rarity);

        if (_rarity > 2)
        {
            _rarityEffect = NGUITools.AddChild(nullRarityEffect, Resources.Load("2D/Prefab/Reward/Panel_Rare") as GameObject);
            _rarityEffect.SetActive(false);
        }

        _curRareAnim = string.Empty;

        _newIcon.SetActive(isNew);

        // Both clips are rewound so that a reused card replays them from the start.
        _effectAnim.Rewind("CardGet01_In");
        _effectAnim.Rewind("CardGet01_Out");

        // In-Animationでサンプリング (先頭にとどめる)
        AnimationClip clip = _effectAnim.GetClip("CardGet01_In");
        this.gameObject.SampleAnimation(clip, 0.0f);

        // The portrait stays hidden until SetCardTexture, and _isTextureReady stays false until
        // LoadCharaCard finishes.
        _charaCard.enabled = false;
        _isTextureReady = false;

        StartCoroutine("LoadCharaCard");
    }

    public void DestroyCard()
    {
        // Stops the polling that InitCard started by name, so a texture still loading is no longer
        // waited for.
        StopCoroutine("LoadCharaCard");
        this.gameObject.SetActive(false);

        _loadedTex = null;

        if (_rarityEffect != null)
        {
            _rarityEffect.SetActive(false);
            NGUITools.Destroy(_rarityEffect);

            _rarityEffect = null;
        }

        if (_charaCard != null)
        {
            _charaCard.mainTexture = null;
        }

        if (AssetBundleManager.Get() != null)
        {
            AssetBundleManager.Get().ReleaseObject(_texName);
        }
    }

    public CardInfo GetCardInfo()
    {
        return _cardInfo;
    }

    public int GetCharaID()
    {
        return _cardInfo.ID;
    }

    public CardType GetCardType()
    {
        return _cardInfo.type;
    }

    public bool PlayIntroDrama()
    {
        return _playIntroDrama;
    }

    public bool IsTextureReady()
    {
        return _isTextureReady;
    }

    public void SetCardTexture()
    {
        _charaCard.enabled = true;
        _charaCard.mainTexture = _loadedTex;
    }

    public Texture2D GetCardTexture()
    {
        return _loadedTex;
    }

    public void SetCardReady()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        _animStartTime = 0.33f;
        // Poses the card 0.33 s into the in-clip; BringCardIn continues from that time and waits
        // 0.33 s less.
        gameObject.SampleAnimation(_effectAnim.GetClip("CardGet01_In"), _animStartTime);
    }

    public void BringCardIn()
    {
        DebugUtils.Log("BringCardIn");
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        _effectAnim.Play("CardGet01_In");
        _effectAnim["CardGet01_In"].time = _animStartTime;

        _animState = AnimState.In;

        // For example, after SetCardReady the counter is 1.0 minus 0.33, leaving 0.67 s before
        // IsCardIn can return true; without it the wait is the full 1.0 s.
        _counter -= _animStartTime;
    }

    public void DismissCard(float waitTime)
    {
        DebugUtils.Log("DismissCard");

        _effectAnim.Play("CardGet01_Out");

        if (_rarityEffect != null)
        {
            _rarityEffect.SetActive(false);
        }

        _animState = AnimState.Out;

        // IsCardOut turns true once waitTime seconds have counted down; a waitTime of zero or less
        // makes it true at once.
        _counter = waitTime;
    }

    //跳效果
    public void SkipEffect()
    {
        // Skipping has an effect only while the card is coming in.
        if (_animState != AnimState.In)
        {
            return;
        }

        AnimationState aniState = _effectAnim["CardGet01_In"];

        //カード表示アニメーションが始まったばかりの物はスキップしない
        if (aniState.time < 0.5f)
        {
            aniState.time = 0.5f;
        }
        else if (_rarityEffect != null && _curRareAnim.Length > 0)
        {
            AnimationClip clip = _rarityEffect.animation.GetClip(_curRareAnim);
            float rareTime = clip.length - 0.5f;

            if (_rarityEffect.animation[_curRareAnim].time < rareTime)
            {
                _rarityEffect.animation[_curRareAnim].time = rareTime;
            }

            _curRareAnim = string.Empty;
        }
    }

    public bool IsCardIn()
    {
        if (_animState == AnimState.In && _counter <= 0)
        {
            // A playing rarity effect holds the card back even after the countdown has run out.
            if (_rarityEffect != null && _rarityEffect.animation.isPlaying)
            {
                return false;
            }

            return true;
        }

        return false;
    }

    public bool IsCardOut()
    {
        if (_animState == AnimState.Out && _counter <= 0)
        {
            return true;
        }

        return false;
    }

    public bool IsAnimEnd()
    {
        // Checks every clip on the card's Animation component, not one particular clip.
        return _effectAnim.isPlaying == false;
    }

    public void EnableCard(bool enable)
    {
        gameObject.SetActive(enable);
    }

    public int GetRarity()
    {
        return _rarity;
    }

    void SetRarity(int rarity)
    {
        // The rarity index from CardInfo picks two textures by a two-digit name; for example,
        // index 3 loads card_reverse_v00_03 and card_base_v00_03. Every frame widget gets the same
        // base texture.
        int id = CardInfo.GetRarityIndex(rarity);

        string texName = string.Format("2D/Texture/Card/card_reverse_v00_{0:D2}", id);
        Texture2D tex = Resources.Load(texName) as Texture2D;

        _cardBack.enabled = false;
        _cardBack.mainTexture = tex;
        _cardBack.enabled = true;

        texName = string.Format("2D/Texture/Card/card_base_v00_{0:D2}", id);
        tex = Resources.Load(texName) as Texture2D;

        for (int i = 0; i < _cardFrame.Length; ++i)
        {
            _cardFrame[i].enabled = false;
            _cardFrame[i].mainTexture = tex;
            _cardFrame[i].enabled = true;
        }
    }

    void PlaySE()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CHARA_GET_01");
    }

    void SetRarityEffect()
    {
        if (_rarityEffect == null)
        {
            return;
        }

        // _rarity is used directly as the array index, and the null check above limits this to
        // rarities that have an effect object, 3 and above.
        string clipName = _rarityAnimName[_rarity];

        _rarityEffect.SetActive(true);
        _rarityEffect.animation.Play(clipName);

        _curRareAnim = clipName;

        SoundManager.GetSePlayer().PlaySE ("SE_EVENT_OPEN");
    }

    IEnumerator LoadCharaCard()
    {
        AssetBundleManager abManager = AssetBundleManager.Get();
        _loadedTex = null;

        // Polls once per frame until GetObject returns the texture requested in InitCard.
        while (_loadedTex == null)
        {
            _loadedTex = abManager.GetObject(typeof(Texture2D), _texName, null) as Texture2D;
            yield return null;
        }

        DebugUtils.Log("SetCharaCard");

        _isTextureReady = true;

        yield return null;
    }

    public void SetFirstWeaponEvolveInfo()
    {
        FirstDesc.ShowFirstDesc(() =>
        {
            DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
            // Through Unity's overloaded ==, a destroyed card compares equal to null, so the
            // callback then does nothing.
            if (this == null)
            {
                return;
            }
            _animState = AnimState.In;
            SequenceManager.ShowTouchPlease(true);

        }, eFirstDescID.WEAPON_EVOLVE, this.transform.parent.gameObject, true);

        // Set after ShowFirstDesc. While it lasts, IsCardIn stays false; the close callback
        // restores In and shows the touch prompt.
        _animState = AnimState.Info;
    }

    public void SetFirstWeaponReinforceInfo()
    {
        FirstDesc.ShowFirstDesc(() =>
        {
            DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
            if (this == null)
            {
                return;
            }
            _animState = AnimState.In;
            SequenceManager.ShowTouchPlease(true);

        }, eFirstDescID.WEAPON_REINFORCE, this.transform.parent.gameObject, true);

        // Same flow as the weapon-evolve explanation, using the reinforce description.
        _animState = AnimState.Info;
    }
}
