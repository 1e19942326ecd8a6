/*
 * Shows a weapon's attack, critical and guard gauges and its skill name inside a tween-animated
 * window. Initialize resolves the weapon parameters, redirecting evolve cards through their evolve
 * entry, then opens the window and fills the gauges and the skill label. Each gauge is a
 * three-transform array: element 0 is scaled to the maximum, element 1 is collapsed to zero, and
 * element 2 is scaled to the current value. Toggle, IsWindowOpen and TweenEnd share the tweener's
 * direction as the open/closed state.
 */
using UnityEngine;

public class WeaponInfo : MonoBehaviour
{
	public UITweener _tweener;						// アニメーション管理コンポーネント
	
	public Transform[]	_gageAtk;					// 表示する武器ゲージ情報（攻撃力）
	public Transform[]	_gageCritical;				// 表示する武器ゲージ情報（クリティカル）
	public Transform[]	_gageGuard;					// 表示する武器ゲージ情報（ガード）
	public UILabel		_spEffectName;				// スキル名
	
	/// <summary>
	/// One stat point equals this many units of x scale, e.g. attackMax 5 gives 60.
	/// </summary>
	private readonly int _gageSize = 12;			// ゲージ最大値
	
	/////////////////////////////////////////////////////////////////////
	/// パブリックメソッド
	/////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(CardInfo info)
	{
		weaponParameter wepParam=null;
		// 進化武器ならば進化元、通常武器ならそのまま
		if(info.type == CardType.WeaponEvolve)
		{
			// Evolve cards look up their evolve entry by card ID and read the weapon at evol_dst.
			// If the entry is missing, wepParam stays null and the method returns.
			weaponEvolve	evParam = DataManager.weapon.getEvolve(info.ID);
			if(evParam!=null)	wepParam = DataManager.weapon.get(evParam.evol_dst);
		}
		else
		{
			wepParam = DataManager.weapon.get(info.weaponid);
		}

		if(wepParam == null)
		{
			DebugUtils.Log("weaponParameter == null!! weaponID = " + info.weaponid);
			return;
		}
		
		// 武器情報表示する
		this.gameObject.SetActive(true);
		// NGUI's Play(false) runs the tween in reverse, which leaves direction set to Reverse.
		_tweener.Play(false);
		
		// ステータスセット
		if(info.type == CardType.WeaponEvolve)
		{
			// 進化武器はステータスは0を渡す。
			SetAtk(wepParam.attackMax, 0);
			SetCritical(wepParam.criticalMax, 0);
			SetGuard(wepParam.guardMax, 0);
		}
		else
		{
			SetAtk(wepParam.attackMax, info.weaponAttack);
			SetCritical(wepParam.criticalMax, info.weaponCritical);
			SetGuard(wepParam.guardMax, info.weaponGuard);
		}
		
		// スキル名
		int skillID = wepParam.skill;
		skillParameter skParam = DataManager.skill.get(skillID);
		DebugUtils.Log("##### skill ID : " + skillID);
		if(skParam != null)
		{
			// Removes literal backslash-n sequences from the name. If nothing remains, the
			// fallback name is used instead.
			string skillname = skParam.name.Replace("\\n", string.Empty);
			if(skillname.Length == 0)
			{
				skillname = "无";
			}
			
			SetSpEffect(skillname);
		}
	}
	
	/// <summary>
	/// 表示ゲージセット処理（攻撃力）
	/// </summary>
	/// <param name="valMax">攻撃力の最大値</param>
	/// <param name="curVal">攻撃力の現在値</param>
	private void SetAtk(int valMax, int curVal)
	{
		// Each gauge array needs at least three elements. For example, valMax 8 and curVal 5 give
		// x scales of 96 and 60.
		Vector3 gageLocalScale = _gageAtk[0].localScale;
		gageLocalScale.x = _gageSize * valMax;
		_gageAtk[0].localScale = gageLocalScale;
		
		_gageAtk[1].localScale = Vector3.zero;
		
		gageLocalScale = _gageAtk[2].localScale;
		gageLocalScale.x = _gageSize * curVal;
		_gageAtk[2].localScale = gageLocalScale;
	}
	
	/// <summary>
	/// 表示ゲージセット処理（クリティカル）
	/// </summary>
	/// <param name="valMax">クリティカルの最大値</param>
	/// <param name="curVal">クリティカルの現在値</param>
	private void SetCritical(int valMax, int curVal)
	{
		Vector3 gageLocalScale = _gageCritical[0].localScale;
		gageLocalScale.x = _gageSize * valMax;
		_gageCritical[0].localScale = gageLocalScale;
		
		_gageCritical[1].localScale = Vector3.zero;
		
		gageLocalScale = _gageCritical[2].localScale;
		gageLocalScale.x = _gageSize * curVal;
		_gageCritical[2].localScale = gageLocalScale;
	}
	
	/// <summary>
	/// 表示ゲージセット処理（ガード）
	/// </summary>
	/// <param name="valMax">ガードの最大値</param>
	/// <param name="curVal">ガードの現在値</param>
	private void SetGuard(int valMax, int curVal)
	{
		Vector3 gageLocalScale = _gageGuard[0].localScale;
		gageLocalScale.x = _gageSize * valMax;
		_gageGuard[0].localScale = gageLocalScale;
		
		_gageGuard[1].localScale = Vector3.zero;
		
		gageLocalScale = _gageGuard[2].localScale;
		gageLocalScale.x = _gageSize * curVal;
		_gageGuard[2].localScale = gageLocalScale;
	}
	
	/// <summary>
	/// スペシャルエフェクトセット
	/// </summary>
	private void SetSpEffect(string name)
	{
		_spEffectName.text = name;
		Vector3 size = _spEffectName.transform.localScale;
		// Names longer than eight characters get the narrower x scale of 26, so a nine-character
		// name uses 26 and an eight-character name uses 30.
		if(name.Length > 8)
		{
			size.x = 26;
		}
		else
		{
			size.x = 30;
		}
		
		_spEffectName.transform.localScale = size;
	}
	
	/// <summary>
	/// ウィンドウ表示/非表示の切り替え
	/// </summary>
	public void Toggle()
	{
		DebugUtils.Log("WeaponInfo.Toggle()");
		
		// 自身をアクティブにして、アニメーションを再生
		if(!_tweener.gameObject.activeSelf)
		{
			// The object is activated first, since TweenEnd deactivates it after closing.
			_tweener.gameObject.SetActive(true);
		}
		
		_tweener.Toggle();
	}
	
	/// <summary>
	/// ウィンドウが表示しているかのチェック処理
	/// </summary>
	public bool IsWindowOpen()
	{
		DebugUtils.Log("TweenDirection = " + _tweener.direction.ToString());
		// Forward means open or opening, and Reverse means closed or closing.
		return _tweener.direction == AnimationOrTween.Direction.Forward;
	}
	
	
	/////////////////////////////////////////////////////////////////////
	/// プライベートメソッド
	/////////////////////////////////////////////////////////////////////
	/// <summary>
	/// トゥイーン処理終了検出時
	/// </summary>
	private void TweenEnd()
	{
		// Has no caller in this class. After a reverse tween ends, the object is deactivated, and
		// Toggle reactivates it later.
		if(_tweener.direction == AnimationOrTween.Direction.Forward)
		{
			// ウィンドウが表示
		}
		else
		{
			// ウィンドウが引き出され、非表示
			_tweener.gameObject.SetActive(false);
		}
	}
}
