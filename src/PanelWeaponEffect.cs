/*
 * Shows the weapon part of a compose result: a spinning 3D weapon model, its name, rank icon and
 * skill name, and three bars for attack, critical and guard. Each bar is drawn by setting a
 * Transform's x scale to a value times _gageSize, with separate Transforms for the maximum, the
 * current option value and the gain. Initialize fills everything from the previous weapon and
 * plays the panel animation. ApplyNewWeaponData arms the bar steps in Update and, when the weapon
 * id changed, switches to the new model, texts and message. StopResult jumps every bar, text and
 * animation to its final state, and IsEffectDone reports when animations and bar steps are over.
 */
#define DISP_DEBUG_LOG

using System.Collections.Generic;
using UnityEngine;

public class PanelWeaponEffect : MonoBehaviour 
{
	public UIViewport		_modelView 			= null;
	public GameObject		_nullChara3d 		= null;
	public Transform		_transModel			= null;
	public Transform		_nullWeapon			= null;
	public GameObject		_nullEvoEffect		= null;
	public UISprite			_effectLogo			= null;
	public UILabel			_weaponName			= null;
	public UISprite			_weaponRank			= null;
	/// <summary>
	/// All three bar arrays and the value arrays below use index 0 for attack, 1 for critical and 2
	/// for guard.
	/// </summary>
	public Transform[]		_gageMax 			= null;
	public Transform[]		_gageCurrent 		= null;
	public Transform[]		_gageUp 			= null;
	public UILabel			_spEffect			= null;
	public GameObject		_effectWeaponName	= null;
	/// <summary>
	/// Indices 0 to 2 hold the per-parameter gain markers; index 3 holds the marker for a changed
	/// skill.
	/// </summary>
	public GameObject[]		_nullParaTag		= null;

	private Camera			_cam2d				= null;
	private CharaResultInfo	_composeResult		= null;
	private GameObject		_weaponModelBefore	= null;
	private GameObject		_weaponModelAfter	= null;
	private GameObject		_objEffect			= null;
	private GameObject		_infoMsg			= null;
	/// <summary>
	/// Every marker created by Initialize, kept so StopResult can hide them.
	/// </summary>
	private List<GameObject> _paraEffect		= null;

	private int				_weaponBefore		= 0;
	private int				_weaponAfter		= 0;
	/// <summary>
	/// Option values: cur starts at pre and Update steps it toward up; the three Max arrays do the
	/// same for the bar maximums.
	/// </summary>
	private int[]			_preParaVal			= null;
	private int[]			_curParaVal			= null;
	private int[]			_upParaVal			= null;
	private int[]			_preMaxVal			= null;
	private int[]			_curMaxVal			= null;
	private int[]			_upMaxVal			= null;

	private string 			_animName 			= null;
	private bool			_animatePara 		= false;
	private bool			_animateMax 		= false;
	private bool			_isEffectDone 		= false;
	/// <summary>
	/// Seconds left until Update's next bar step, shared by the option and maximum bars.
	/// </summary>
	private float			_counter  			= 0;

	private bool			_playSE 			= false;
	/// <summary>
	/// Degrees per frame around the model's forward axis, not scaled by frame time.
	/// </summary>
	private float			_rotAngle  			= 0;

	/// <summary>
	/// Bar length per point of value: 5 points give an x scale of 60.
	/// </summary>
	private readonly int 	_gageSize 			= 12;
	private readonly string _logoEvo 			= "Reward_gui_WeaponEvo_01";
	private readonly string _logoRein 			= "Reward_gui_WeaponUp_01";
	/// <summary>
	/// Indexed by weapon.rank, so ranks must be 0 to 4; ranks 0 and 1 use the same icon.
	/// </summary>
	private readonly string[] _weaponRankIconName = {"main_gui_GradeIcon_C_01", "main_gui_GradeIcon_C_01", "main_gui_GradeIcon_B_01", "main_gui_GradeIcon_A_01", "main_gui_GradeIcon_S_01"};

	void Awake()
	{
		_composeResult		= null;
		_weaponModelBefore	= null;
		_weaponModelAfter	= null;
		_infoMsg			= null;
		_paraEffect			= new List<GameObject>(4);

		_preParaVal			= new int[3];
		_curParaVal			= new int[3];
		_upParaVal			= new int[3];
		_preMaxVal			= new int[3];
		_curMaxVal			= new int[3];
		_upMaxVal			= new int[3];

		_animatePara		= false;
		_animateMax			= false;
		_isEffectDone		= false;
		_playSE				= false;
		_rotAngle			= 0.008f;
	}

	void Update()
	{
		// The model spins only while its root is active; HideModel and SetWeaponBefore switch that
		// root.
		if(_nullChara3d.activeSelf){
			_transModel.Rotate(Vector3.forward, _rotAngle);
		}

		if(_animatePara || _animateMax){
			// A step runs when the counter reaches zero, moves every unfinished bar by one point
			// and re-arms 0.1 seconds; a flag stays true only if some bar moved, so one extra step
			// after the last move clears it.
			if(_counter <= 0.0f){
				Vector3		localScale;
				if(_animatePara){
					_animatePara		= false;

					int			expChange		= 0;
					for(int i=0; i<3; ++i){
						expChange = _upParaVal[i] - _curParaVal[i];
						// A lowered value is not animated: the current bar is cut to the new
						// length at once.
						if(expChange < 0){
							_curParaVal[i] = _upParaVal[i];
							localScale = _gageCurrent[i].localScale;
							localScale.x = _upParaVal[i] * _gageSize;
							_gageCurrent[i].localScale = localScale;
						}
						else if(expChange > 0){
							++_curParaVal[i];
							localScale = _gageUp[i].localScale;
							localScale.x = _curParaVal[i] * _gageSize;
							_gageUp[i].localScale = localScale;
							
							_animatePara = true;
							_counter = 0.1f;
						}
					}
				}
				if(_animateMax){
					_animateMax = false;

					int			expChange		= 0;
					for(int i=0; i<3; ++i){
						expChange = _upMaxVal[i] - _curMaxVal[i];
						// Maximums use a single bar, so both directions move _gageMax, but only a
						// rise is stepped.
						if(expChange < 0){
							_curMaxVal[i] = _upMaxVal[i];
							localScale = _gageMax[i].localScale;
							localScale.x = _upMaxVal[i] * _gageSize;
							_gageMax[i].localScale = localScale;
						}
						else if(expChange > 0){
							++_curMaxVal[i];
							localScale = _gageMax[i].localScale;
							localScale.x = _curMaxVal[i] * _gageSize;
							_gageMax[i].localScale = localScale;
							
							_animateMax = true;
							_counter = 0.1f;
						}
					}
				}

				// The SE plays on each step that moved a bar.
				if(_animatePara || _animateMax){
					// ゲージが動く時はSE再生
					SoundManager.GetSePlayer().PlaySE("SE_EXP_UP");
				}
			}
			_counter -= Time.deltaTime;
		}

		// 演出アニメーションが終わっている
		if((_isEffectDone == false) && (gameObject.animation.isPlaying == false)){
			_isEffectDone = true;
		}
	}

	public void Initialize(Camera cam2d, CharaResultInfo result, bool playSE)
	{
		_modelView.sourceCamera	= cam2d;
		_composeResult			= result;
		_playSE					= playSE;

		// now is read from result.prev and after from result.now.
		CharaLvInfo	now			= result.prev;
		CharaLvInfo	after		= result.now;
		_weaponBefore			= now.weaponid;
		_weaponAfter			= after.weaponid;
		
		weaponParameter	paramNow	= DataManager.weapon.get(now.weaponid);
		weaponParameter	paramAfter	= DataManager.weapon.get(after.weaponid);
		
		// 武器演出オブジェクトを生成
		GameObject		paraObj		= null;
		_animName = "Result_LogoResultWeapon00";
		// A changed weapon id means evolution: a skill marker if the skill changed, a hidden info
		// message placed at y -85 and z -1 under the panel's parent, a hidden effect that
		// SetWeaponAfter later shows, and the 01 clip instead of 00.
		if(now.weaponid != after.weaponid){
			// 武器進化の演出
			_effectLogo.spriteName		= _logoEvo;
			if(paramNow.skill != paramAfter.skill){
				paraObj					= NGUITools.AddChild(_nullParaTag[3], Resources.Load("2D/Prefab/Compose/eff_square_add") as GameObject);
				_paraEffect.Add(paraObj);
			}
			
			// 進化したことを表示するメッセージ
			_infoMsg					= NGUITools.AddChild(transform.parent.gameObject, Resources.Load("2D/Prefab/Map/Panel_GetItem_Info") as GameObject);
			Vector3	infoPos = _infoMsg.transform.localPosition;
			infoPos.y = -85.0f;
			infoPos.z = -1.0f;
			_infoMsg.transform.localPosition = infoPos;
			_infoMsg.SetActive(false);
			
			// 進化演出
			_objEffect					= NGUITools.AddChild(_nullEvoEffect, Resources.Load("2D/Prefab/Common/Panel_WeaponUpEffect") as GameObject);
			_objEffect.SetActive(false);
			_animName = "Result_LogoResultWeapon01";
		}
		else{
			// 強化の演出
			_effectLogo.spriteName		= _logoRein;
			// Reinforcement keeps the same model, so there is no info message and IsEffectDone
			// does not wait on one.
			_effectWeaponName.SetActive(false);
			_infoMsg					= null;
		}

		// 強化する値を設定
		_preParaVal[0]	= now.attackOpt;
		_preParaVal[1]	= now.criticalOpt;
		_preParaVal[2]	= now.guardOpt;
		_upParaVal[0]	= after.attackOpt;
		_upParaVal[1]	= after.criticalOpt;
		_upParaVal[2]	= after.guardOpt;

		// 強化される値を設定
		_preMaxVal[0]	= paramNow.attackMax;
		_preMaxVal[1]	= paramNow.criticalMax;
		_preMaxVal[2]	= paramNow.guardMax;
		_upMaxVal[0]	= paramAfter.attackMax;
		_upMaxVal[1]	= paramAfter.criticalMax;
		_upMaxVal[2]	= paramAfter.guardMax;
		
		for(int i=0; i<3; ++i){
			_curParaVal[i] = _preParaVal[i];
			_curMaxVal[i] = _preMaxVal[i];
			
			// A marker appears only under parameters whose option value rises.
			if((_upParaVal[i] - _preParaVal[i]) > 0){
				paraObj	= NGUITools.AddChild(_nullParaTag[i], Resources.Load("2D/Prefab/Compose/eff_square_add") as GameObject);
				_paraEffect.Add(paraObj);
			}
		}
		
		// 武器の各パラメータデータを設定
		SetWeaponData(now, paramNow);
		
		// 進化前の武器オブジェクトを生成
		_nullChara3d.SetActive(false);
		SetWeaponBefore(_weaponBefore);
		
		// アニメーションを再生
		gameObject.animation.Play(_animName);
	}

	public bool IsEffectDone()
	{
		// Done needs the panel animation finished, no bar step pending and, for an evolution, the
		// info message's animation over.
		bool	isDone = _isEffectDone && !_animatePara && !_animateMax;
		if((_infoMsg != null) && _infoMsg.animation.isPlaying){
			isDone = false;
		}
		return isDone;
	}

	public void StopResult()
	{
		// スキル成長が無い場合があるので、UI要素は消しておく
		_effectWeaponName.SetActive(false);
		foreach(GameObject paraObj in _paraEffect){
			paraObj.SetActive(false);
		}

		gameObject.animation.Stop();
		AnimationClip	clip	= gameObject.animation.GetClip(_animName);
		// Sampling each clip at its length leaves the panel and message on their last frames.
		gameObject.SampleAnimation(clip, clip.length);

		// 武器のデータを設定(ステータス)
		// 進化成功の場合、モデルを切り替える
		ApplyNewWeaponData();
		
		if(_infoMsg != null){
			_infoMsg.animation.Stop();
			AnimationClip clipInfo = _infoMsg.animation.clip;
			_infoMsg.SampleAnimation(clipInfo, clipInfo.length);
		}
		
		int			expChange		= 0;
		Vector3		localScale;
		for(int i=0; i<3; ++i){
			// Bars are set straight to their final lengths: a drop cuts the current bar, a rise
			// sets the gain bar, and an unchanged value leaves both.
			expChange = _upParaVal[i] - _curParaVal[i];
			if(expChange < 0){
				localScale		= _gageCurrent[i].localScale;
				localScale.x	= _upParaVal[i] * _gageSize;
				_gageCurrent[i].localScale = localScale;
			}
			else if(expChange > 0){
				localScale		= _gageUp[i].localScale;
				localScale.x	= _upParaVal[i] * _gageSize;
				_gageUp[i].localScale = localScale;
			}
			_curParaVal[i] = _upParaVal[i];
		}

		for(int i=0; i<3; ++i){
			localScale			= _gageMax[i].localScale;
			localScale.x		= _upMaxVal[i] * _gageSize;
			_gageMax[i].localScale = localScale;
		}

		// ApplyNewWeaponData has just armed the step flags; clearing them keeps Update from
		// stepping bars already at their final length.
		_animatePara			= false;
		_animateMax 			= false;
		_isEffectDone			= true;
	}

	public void HideModel(bool hide)
	{
		_nullChara3d.SetActive(!hide);
	}

	private void SetWeaponData(CharaLvInfo info, weaponParameter weapon)
	{
		// 武器のスプライト情報を編集
		_weaponName.text = weapon.name;
		int rankIdx = weapon.rank;
		_weaponRank.spriteName = _weaponRankIconName[rankIdx];

		// 武器のパラメータゲージ
		Vector3	localScale	= _gageMax[0].localScale;
		localScale.x		= weapon.attackMax * _gageSize;
		_gageMax[0].localScale = localScale;
		localScale			= _gageMax[1].localScale;
		localScale.x		= weapon.criticalMax * _gageSize;
		_gageMax[1].localScale = localScale;
		localScale			= _gageMax[2].localScale;
		localScale.x		= weapon.guardMax * _gageSize;
		_gageMax[2].localScale = localScale;
		
		localScale			= _gageCurrent[0].localScale;
		localScale.x		= info.attackOpt * _gageSize;
		_gageCurrent[0].localScale = localScale;
		localScale			= _gageCurrent[1].localScale;
		localScale.x		= info.criticalOpt * _gageSize;
		_gageCurrent[1].localScale = localScale;
		localScale			= _gageCurrent[2].localScale;
		localScale.x		= info.guardOpt * _gageSize;
		_gageCurrent[2].localScale = localScale;

		// 成長させる値
		for(int i=0; i<3; ++i){
			localScale			= _gageUp[i].localScale;
			localScale.x		= 0.0f;
			_gageUp[i].localScale = localScale;
		}

		// スキルパラメータの設定
		skillParameter	spData		= DataManager.skill.get(weapon.skill);
		if(spData != null){
			// Removes each literal backslash-n pair from the skill name before display.
			string			spText		= spData.name.Replace("\\n", string.Empty);
			_spEffect.text			= spText;
			Vector3			spSize		= _spEffect.transform.localScale;
			// Names longer than 8 characters get a narrower x scale of 26 instead of 30 to fit.
			if(spText.Length > 8){
				spSize.x				= 26.0f;
			}else{
				spSize.x				= 30.0f;
			}
			_spEffect.transform.localScale = spSize;
		}
		else{
			// 習得スキル無し
			_spEffect.text = string.Empty;
		}
	}

	private void ApplyNewWeaponData()
	{
		_animateMax		= false;
		// The option bars always animate; the maximum bars only after an evolution, armed at the
		// end of that branch.
		_animatePara	= true;
		
		if(_composeResult.prev.weaponid != _composeResult.now.weaponid){
			// 武器の進化成功
			CharaLvInfo		info		= _composeResult.now;
			weaponParameter	weapon		= DataManager.weapon.get(info.weaponid);
			_weaponName.text			= weapon.name;
			int				rankIdx		= weapon.rank;
			_weaponRank.spriteName		= _weaponRankIconName[rankIdx];
			skillParameter	spData		= DataManager.skill.get(weapon.skill);
			if(spData != null){
				string			spText		= spData.name.Replace("\\n", string.Empty);
				_spEffect.text				= spText;
				Vector3			spSize		= _spEffect.transform.localScale;
				if(spText.Length > 8){
					spSize.x					= 26.0f;
				}else{
					spSize.x					= 30.0f;
				}
				_spEffect.transform.localScale	= spSize;
			}
			else{
				// 習得スキル無し
				_spEffect.text				= string.Empty;
			}
			
			// 進化したことを表示するメッセージ
			_infoMsg.SetActive(true);
			UILabel[]		msgLabel	= _infoMsg.GetComponentsInChildren<UILabel>(true);
			if(msgLabel[0] != null){
				msgLabel[0].text = "武器已进化为「" + weapon.name + "」！";
			}

			// 3Dモデルを切り替える
			_weaponModelBefore.SetActive(false);
			SetWeaponAfter(_weaponAfter);
			
			_animateMax = true;
		}
	}

	private void SetWeaponBefore(int weaponId)
	{
		_weaponModelBefore						= CharacterFactory.CreateWeapon(weaponId);
		Transform		transWeapon				= _weaponModelBefore.transform;
		transWeapon.parent						= _nullWeapon;
		int				layer					= LayerMask.NameToLayer("Player");
		SetLayerRecursively(_weaponModelBefore, layer);

		// 武器 3D アニメーション->OFF（武器には入ってるが、基本使わないので）
		_weaponModelBefore.animation.enabled	= false;

		// 武器モデルのセンター位置が、武器モデルの原点と異なっていた場合の修正
		Mesh			mesh					= null;
		// Uses the weapon's own MeshFilter, else the first one among its children, inactive ones
		// included.
		MeshFilter		meshFilter				= _weaponModelBefore.GetComponent<MeshFilter>();
		if(meshFilter == null){
			MeshFilter[]		meshFilters		= _weaponModelBefore.GetComponentsInChildren<MeshFilter>(true);
			if((meshFilters != null) && (meshFilters.Length > 0)){
				mesh						= meshFilters[0].mesh;
			}
		}
		else{
			mesh								= meshFilter.mesh;
		}

		if(mesh != null){
			Bounds			meshBounds				= mesh.bounds;
			Vector3			weaponModelScale		= Vector3.one;
			// The scale makes the mesh one unit long on z, capped at 1.3 for short meshes; with
			// size.z 2 and center.z 0.5 the scale is 0.5, _nullWeapon moves to z 0.65 and the
			// model to -0.5, putting the mesh centre at z 0.4.
			weaponModelScale	*= (1.0f / meshBounds.size.z);
			Vector3			weaponModelPos			= Vector3.zero;
			weaponModelPos.z	= meshBounds.center.z + (0.4f - meshBounds.center.z * weaponModelScale.z);	// 0.4は前方向位置の調整値
			_nullWeapon.localPosition				= weaponModelPos;
			if(weaponModelScale.x > 1.3f){
				weaponModelScale.x					= 1.3f;
				weaponModelScale.y					= 1.3f;
				weaponModelScale.z					= 1.3f;
			}
			transWeapon.localScale					= weaponModelScale;

			weaponModelPos							= Vector3.zero;
			weaponModelPos.z						= 0.0f - meshBounds.center.z;
			transWeapon.localPosition				= weaponModelPos;
		}
		else{
			DebugUtils.LogError("Weapon MeshFilter == null! weaponId = " + weaponId);
			// A weapon without a mesh is hidden, but the 3D root is still activated below.
			_weaponModelBefore.SetActive(false);
		}

		_nullChara3d.SetActive(true);
	}

	private void SetWeaponAfter(int weaponId)
	{
		// Same fitting as SetWeaponBefore, for the evolved model.
		_weaponModelAfter						= CharacterFactory.CreateWeapon(weaponId);
		Transform		transWeapon				= _weaponModelAfter.transform;
		transWeapon.parent						= _nullWeapon;
		int				layer					= LayerMask.NameToLayer("Player");
		SetLayerRecursively(_weaponModelAfter, layer);
		
		// 武器 3D アニメーション->OFF（武器には入ってるが、基本使わないので）
		_weaponModelAfter.animation.enabled	= false;
		
		// 武器モデルのセンター位置が、武器モデルの原点と異なっていた場合の修正
		Mesh			mesh					= null;
		MeshFilter		meshFilter				= _weaponModelAfter.GetComponent<MeshFilter>();
		if(meshFilter == null){
			MeshFilter[]		meshFilters		= _weaponModelAfter.GetComponentsInChildren<MeshFilter>(true);
			if((meshFilters != null) && (meshFilters.Length > 0)){
				mesh						= meshFilters[0].mesh;
			}
		}
		else{
			mesh								= meshFilter.mesh;
		}

		if(mesh != null){
			Bounds			meshBounds				= mesh.bounds;
			Vector3			weaponModelScale		= Vector3.one;
			weaponModelScale		*= (1.0f / meshBounds.size.z);
			Vector3			weaponModelPos			= Vector3.zero;
			weaponModelPos.z		= meshBounds.center.z + (0.4f - meshBounds.center.z * weaponModelScale.z);	// 0.4は前方向位置の調整値
			_nullWeapon.localPosition				= weaponModelPos;
			if(weaponModelScale.x > 1.3f){
				weaponModelScale.x					= 1.3f;
				weaponModelScale.y					= 1.3f;
				weaponModelScale.z					= 1.3f;
			}
			transWeapon.localScale					= weaponModelScale;
			
			weaponModelPos							= Vector3.zero;
			weaponModelPos.z						= 0.0f - meshBounds.center.z;
			transWeapon.localPosition				= weaponModelPos;
		}
		else{
			DebugUtils.LogError("Weapon MeshFilter == null! weaponId = " + weaponId);
			_weaponModelAfter.SetActive(false);
		}

		// _objEffect exists only after the evolution branch of Initialize.
		_objEffect.SetActive(true);
	}

	private void SetLayerRecursively(GameObject obj, int layer)
	{
		// Sets the layer on obj and every descendant at any depth.
		obj.layer				= layer;
		Transform		myTrans	= obj.transform;
		Transform		child	= null;
		int				childCount	= myTrans.childCount;
		for(int i=0; i<childCount; ++i){
			child = myTrans.GetChild(i);
			child.gameObject.layer	= layer;

			if(child.childCount > 0){
				SetLayerRecursively(child.gameObject, layer);
			}
		}
	}

	private void PlaySE()
	{
		// The jingle plays only when Initialize was given playSE true.
		if(_playSE){
			SoundManager.GetSePlayer().PlaySE("JINGLE_LEVEL_UP");
		}
	}
}
