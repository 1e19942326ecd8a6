/*
 * Plays the compose result: first a card-mix effect built from the material cards' backs, then an
 * experience gauge that fills, wraps once per level gained and shows level-up logos. StartEffect
 * begins the card effect, IsEffectDone reports its end and StopEffect cuts it short. StartResult
 * must come before StopResult, which reads the infos it stores. Update drives the gauge through
 * _state: SetExpGage, then UpdateGage alternating with ResetGage per wrap, until Max, which
 * IsResultDone checks.
 */
#define DISP_DEBUG_LOG

using UnityEngine;

public class PanelComposeEffect : MonoBehaviour
{
	/// <summary>
	/// Max doubles as the idle state, in which Update returns at once; Update has no branch for
	/// CardMix.
	/// </summary>
	private enum EffectState{
		CardMix,
		SetExpGage,
		UpdateGage,
		ResetGage,
		Max,
	}

	// エフェクトオブジェクト
	public GameObject	_nullCardEffect;
	// ベース素材カードテクスチャ
	public UITexture	_baseCardTex;
	// 素材カードテクスチャ
	public UITexture[]	_resourceCardTex;
	// （背景の）パーティクル
	public GameObject	_nullParticle;

	// 成功カードエフェクトオブジェクト
	public GameObject	_nullSuccessEffect;
	// レベルアップエフェクトオブジェクト
	public GameObject	_nullLvUpEffect;
	// 経験値ゲージエフェクトオブジェクト
	public GameObject	_nullExpGage;
	// 経験値ゲージ
	public UIFilledSprite				_expGage;
	// レベルアップと経験値の値を格納するは変更
	private CharaLvInfo				_resultInfo;
	/// <summary>
	/// Read only by StopResult, to tell whether the level actually rose.
	/// </summary>
	private CharaLvInfo				_preInfo;
	// 経験値ゲージを変化させる速度
	private float					_expAddSpeed;
	// 最終の経験値ゲージの割合
	private float					_finalRate;
	// 経験値ゲージを繰り返す回数（Level up）
	private int						_gageLoopCnt;

	// 経験値UI
	public UILabel					_expRate;
	/// <summary>
	/// Gauge movement so far in units of one full gauge, summed across wraps, so it can pass 1.0.
	/// </summary>
	private float					_curRate;
	private float					_totalChangedRate;
	// StopResult()の状態を変えるまで変化
	private EffectState				_state;

	private string					_successAnimName;

	void Awake()
	{
		_nullCardEffect.SetActive(false);
		_nullParticle.SetActive(false);
		_nullSuccessEffect.SetActive(false);
		_nullExpGage.SetActive(false);
		_state			= EffectState.Max;
		_resultInfo		= null;
		_preInfo		= null;
	}
	
	void Update()
	{
		if(_state == EffectState.Max){
			return;
		}

		switch(_state){
		case EffectState.SetExpGage:
			// The gauge waits for its appear animation to end before moving, then starts the
			// looping SE.
			if(!_nullExpGage.animation.isPlaying){
				_state = EffectState.UpdateGage;
				
				SoundManager.GetSePlayer().PlaySE("SE_EXP_UP", 1.0f, true);
			}
			break;
		case EffectState.UpdateGage:
			{
				// 経験値Gメージを変化させる
				float		gageRate	= _expGage.fillAmount + _expAddSpeed * Time.deltaTime;
				// While wraps remain the gauge is clamped at 1.0; the last wrap at maximum level
				// ends the animation with the Lv MAX logo, and any other wrap shows the Lv UP logo
				// and resets the gauge to 0.
				if(_gageLoopCnt > 0){
					if(gageRate >= 1.0f){
						gageRate = 1.0f;
						-- _gageLoopCnt;

						if((_gageLoopCnt == 0) && (_resultInfo.lv == _resultInfo.maxlv)){
							SetLvUpEffect(true);
							_state = EffectState.Max;
							
							SoundManager.GetSePlayer().Stop("SE_EXP_UP");
						}
						else{
							SetLvUpEffect(false);
							_state = EffectState.ResetGage;
						}
					}
				}
				else{
					// On the last pass the gauge stops exactly at the final rate.
					if(gageRate > _finalRate){
						gageRate = _finalRate;
						_state = EffectState.Max;
						
						SoundManager.GetSePlayer().Stop("SE_EXP_UP");
					}
				}

				// 経験値ゲージの更新
				float		lastRate	= _expGage.fillAmount;
				_expGage.fillAmount		= gageRate;
				if(_state == EffectState.Max){
					// At the end the shown total snaps to the computed change, so per-frame float
					// sums cannot leave the percentage off; a total of 1.6 shows "160 %".
					_curRate			= _totalChangedRate;
				}
				else{
					_curRate			+= gageRate - lastRate;
				}
	
				// 割合をパーセント表示に
				int		percent		= Mathf.FloorToInt(_curRate * 100.0f);
				_expRate.text		= percent.ToString() + " %";
			}
			break;
		case EffectState.ResetGage:
			// 経験値ゲージのリセット
			_expGage.fillAmount = 0.0f;
			_state = EffectState.UpdateGage;
			break;
		}
	}

	public void SetCardTexture(Texture2D baseCardTex)
	{
		// ちらつき防止（テクスチャ非アクティブ化してから、状態を元に戻す）
		_baseCardTex.enabled = false;
		_baseCardTex.mainTexture = baseCardTex;
	}

	public void StartEffect()
	{
		if(_baseCardTex.mainTexture != null){
			_baseCardTex.enabled = true;
		}
		else{
			_baseCardTex.enabled = false;
		}

		// レアリティ別カードリバーステクスチャを作成
		Texture2D[]	rarityRevTex	= new Texture2D[3];
		// One card back per rarity index, loaded at most once and shared by every slot of that
		// rarity; the array size needs GetRarityIndex to return 0 to 2.
		for(int i=0; i<3; ++i){
			rarityRevTex[i]		= null;
		}

		// カードテクスチャを有効に
		int		rarityIdx		= 0;
		for(int i=0; i<_resourceCardTex.Length; ++i){
			_resourceCardTex[i].enabled = false;
			// Slots past the number of materials used stay disabled.
			if(i >= SeqComposeResult._resourceCharaNum){
				continue;
			}
			
			rarityIdx = CardInfo.GetRarityIndex(SeqComposeResult._resourceCharaRarity[i]);
			if(rarityRevTex[rarityIdx] == null){
				string	texPath	= string.Format("2D/Texture/Card/card_reverse_v00_{0:D2}", rarityIdx);
				rarityRevTex[rarityIdx] = Resources.Load(texPath) as Texture2D;
			}
			
			_resourceCardTex[i].mainTexture = rarityRevTex[rarityIdx];
			_resourceCardTex[i].enabled = true;
		}

		// 合成カードエフェクトを有効化
		SoundManager.GetSePlayer().PlaySE("SE_GOUSEI_01");
		_nullCardEffect.SetActive(true);
		_nullParticle.SetActive(true);
		_state = EffectState.CardMix;
	}

	public void StopEffect()
	{
		_nullCardEffect.animation.Stop();
		// Sampling at the clip's length shows its last frame, as if it had played out.
		_nullCardEffect.SampleAnimation(_nullCardEffect.animation.clip, _nullCardEffect.animation.clip.length);
		
		SoundManager.GetSePlayer().Stop("SE_GOUSEI_01");
	}

	public bool IsEffectDone()
	{
		return !_nullCardEffect.animation.isPlaying;
	}

	public void StartResult(CharaLvInfo before, CharaLvInfo after)
	{
		_preInfo	= before;
		_resultInfo	= after;

		// 開始状態に戻す（計算しやすいように先に下準備）
		_expGage.fillAmount = before.expRate;
		_finalRate			= after.expRate;
		_curRate			= 0.0f;

		// バーの移動速度、移動回数を計算
		int		lvChange		= after.lv - before.lv;
		float	expChange		= lvChange + _finalRate;
		_totalChangedRate		= expChange - before.expRate;
		_expAddSpeed			= _totalChangedRate / 2.5f;
		DebugUtils.Log("Exp Growth from = " + before.expRate + ", to = " + expChange, eDebugLogLevel.Verbose);
		DebugUtils.Log("LvBefore = " + before.lv + ", LvAfter = " + after.lv + ", LvMax = " + after.maxlv, eDebugLogLevel.Verbose);

		// Lvアップ時の経験値バーの移動速度は一定
		if(_expAddSpeed > 2.0f){
			_expAddSpeed = 2.0f;
		}
		
		// 経験値タブの回数は整数部が経験値タブの回数
		_gageLoopCnt = (int)(expChange);
		DebugUtils.Log("LoopCount = " + _gageLoopCnt, eDebugLogLevel.Verbose);

		// レベルアップ演出を表示する設定に
		if(_expAddSpeed > 0.0f){
			// The chosen clip name is kept for StopResult, which samples the same clip.
			if ( DataManager.user.player.composeInfo.successMode > 0 )
			{
				_successAnimName = "CardMix_Success02";
			}
			else
			{
				_successAnimName = "CardMix_Success01";
			}
			_nullSuccessEffect.SetActive(true);
			_nullSuccessEffect.animation.Play(_successAnimName);
			_nullExpGage.SetActive(true);
			_nullExpGage.animation.Play();

			_state = EffectState.SetExpGage;
		}
		else{
			_state = EffectState.Max;
		}
	}

	public void StopResult()
	{
		SoundManager.GetSePlayer().StopAll();

		_nullSuccessEffect.animation.Stop();
		AnimationClip		clip	= _nullSuccessEffect.animation.GetClip(_successAnimName);
		_nullSuccessEffect.SampleAnimation(clip, clip.length);

		_nullExpGage.animation.Stop();
		clip					= _nullExpGage.animation.clip;
		_nullExpGage.SampleAnimation(clip, clip.length);
			
		int		percent		= Mathf.FloorToInt(_totalChangedRate * 100.0f);
		_expRate.text		= percent.ToString() + " %";

		// A logo is added only if wraps were still pending when stopped; below maximum level the
		// level must also have risen.
		if(_resultInfo.lv == _resultInfo.maxlv){
			if(_gageLoopCnt > 0){
				SetLvUpEffect(true);
			}
			
			_expGage.fillAmount = 1.0f;
		}
		else{
			if((_gageLoopCnt > 0) && (_resultInfo.lv > _preInfo.lv)){
				SetLvUpEffect(false);
			}
			
			_expGage.fillAmount = _finalRate;
		}
		
		_state = EffectState.Max;
	}

	public bool IsResultDone()
	{
		return _state == EffectState.Max;
	}

	private void SetLvUpEffect(bool isLvMax)
	{
		//  レベルアップロゴを表示
		GameObject		lvUp		= NGUITools.AddChild(_nullLvUpEffect, Resources.Load("2D/Prefab/Compose/Null_Logo_LvUP") as GameObject);
		UISprite[]		lvUpSprite	= lvUp.GetComponentsInChildren<UISprite>();
		string			spriteName;
		if(isLvMax){
			spriteName = "CardMix_gui_LvMAX";
		}else{
			spriteName = "CardMix_gui_LvUP";
		}
		lvUpSprite[0].spriteName	= spriteName;
		lvUpSprite[0].MakePixelPerfect();

		Destroy(lvUp, lvUp.animation.clip.length);
	}
}
