/*
 * Plays the character-quest-cleared presentation. SetClearEffect lays out up to three gem icons
 * for the character's episode quests and marks the gem of the just-cleared quest. It also creates
 * a hidden clear logo and optional skill-unlock text, then starts the effect once the character
 * texture is available. Update advances a state machine through the intro clip, the gem fill, the
 * logo, and, if a skill was unlocked, a skill clip that holds at 3.5 seconds until SkipEffect
 * resumes it. Callers poll IsEffectDone, and read IsAppendSkillOpen and GetCharaID to decide what
 * comes next.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System;
using System.Collections;


public class PanelCharaQuestClear : MonoBehaviour
{
	//============================================================================================
	//		Public Members
	//============================================================================================
	public Animation	_effectAnim = null;
	public UITexture	_charaTex = null;
	/// <summary>
	/// Anchors for the two-gem layout. _nullClearIcon3 holds the anchors for three gems; a single
	/// gem uses its middle slot [1].
	/// </summary>
	public GameObject[]	_nullClearIcon2 = null;
	public GameObject[] _nullClearIcon3 = null;
	public UILabel		_questTitle = null;
	public UILabel		_abilityInfo = null;

	//============================================================================================
	//		Private Members
	//============================================================================================
	private int					_charaID = 0;
	/// <summary>
	/// One icon per collected quest, at most three. The array is empty when the character has no
	/// quests.
	/// </summary>
	private ClearJemIcon[]		_jemIcons = null;
	/// <summary>
	/// Slot of the quest named in the digest. It stays 0 when no collected quest matches.
	/// </summary>
	private int					_targetIdx = 0;
	private GameObject			_clearEffect = null;
	private Animation			_clearAnim = null;
	
	private enum ClearAnimState
	{
		Play,
		In,
		Effect,
		Out,
		Clear,
		SpSkill,
		SpSkillOut,
		Done,
		Max,
	}
	private ClearAnimState		_state;
	private bool				_appendSkill;
	private bool				_suspendSkillEffect;
	/// <summary>
	/// Shared timer. In Effect it counts down the delay before the logo appears. In SpSkill it
	/// counts up the time since the skill clip started, which SkipEffect compares with 0.5 seconds.
	/// </summary>
	private float				_counter;
	
	
	private void Awake()
	{
		_effectAnim.gameObject.SetActive( false );
		_clearEffect = null;
		_clearAnim = null;
		_jemIcons = null;
		_targetIdx = 0;
		_charaID = 0;
		// No case in Update handles Max, so the panel stays idle until StartEffect sets In.
		_state = ClearAnimState.Max;
		_appendSkill = false;
		_suspendSkillEffect = false;
		_counter = 0.0f;
	}
	
	void Update()
	{
		switch( _state)
		{
			case ClearAnimState.Play:
				break;
			case ClearAnimState.In:
				if( ! _effectAnim.IsPlaying("Clear_Chr01") )
				{
					_state = ClearAnimState.Effect;
					// Delay before the logo appears. It starts counting down only once the target
					// gem's fill has finished.
					_counter = 0.8f;
				}
				break;
			case ClearAnimState.Effect:
				// _targetIdx indexes into _jemIcons whenever it has gems, because SetClearEffect only
				// ever sets it to a position below idx. With no gems there is no fill to wait for.
				if( _jemIcons.Length == 0 || _jemIcons[_targetIdx].isEffectDone() )
				{
					// The counter is checked before it is decremented. At 60 fps the 0.8-second
					// delay therefore runs out about 48 frames after the gem fill finishes, and
					// the logo appears on the next frame.
					if( _counter <= 0.0f )
					{
						_clearEffect.gameObject.SetActive( true );
						// The logo is created in SetClearEffect, so its Animation component is
						// looked up here when it is first shown.
						_clearAnim = _clearEffect.gameObject.GetComponentInChildren<Animation>();
						_clearAnim.Play();
						_state = ClearAnimState.Clear;
					}
					_counter -= Time.deltaTime;
				}
				break;
			case ClearAnimState.Clear:
				if( ! _clearAnim.isPlaying )
				{
					_clearEffect.SetActive( false );
					if( _appendSkill )
					{
						// A skill unlock replaces Done with the skill clip and a level-up jingle,
						// and resets the timer for SkipEffect.
						_effectAnim.Play("Clear_Chr_Skill");
						SoundManager.GetSePlayer().PlaySE("JINGLE_LEVEL_UP");
						_suspendSkillEffect = false;
						_counter = 0.0f;
						_state = ClearAnimState.SpSkill;
					}
					else
					{
						_state = ClearAnimState.Done;
					}	
				}
				break;
			case ClearAnimState.SpSkill:
				if( ! _suspendSkillEffect)
				{
					AnimationState animState = _effectAnim["Clear_Chr_Skill"];
					// At 3.5 seconds the clip is stopped and its pose at 3.5 seconds is sampled,
					// which freezes the character there. A touch prompt is shown, and SkipEffect
					// resumes from this point.
					if( animState.time >= 3.5f)
					{
						_effectAnim.Stop();
						_effectAnim.gameObject.SampleAnimation( _effectAnim.GetClip("Clear_Chr_Skill"), 3.5f);
						_suspendSkillEffect = true;
						SequenceManager.ShowTouchPlease(true);
					}
					else
					{
						// Counts the time spent in SpSkill, so SkipEffect ignores taps during the
						// first 0.5 seconds.
						_counter += Time.deltaTime;
					}
				}
				break;
			case ClearAnimState.SpSkillOut:
				// After SkipEffect resumes the clip, waits for the remainder to finish before
				// reporting Done.
				if( ! _effectAnim.IsPlaying("Clear_Chr_Skill"))
				{
					_effectAnim.Stop();
					_state = ClearAnimState.Done;
				}
				break;
		}
	}
	//.........................................................................................................
	//		Public Methods
	//.........................................................................................................
	public void SetClearEffect( int charaID, Texture2D charaTex, QuestDigest digest)
	{
		_charaID = charaID;

		// Counts the quests collected from the character's episodes, in order and capped at 3. It
		// becomes both the gem count and the bound for questIDs.
		int idx = 0;
		int[] questIDs = new int[3];
		int	questID = digest.quest_id;
		_targetIdx = 0;
		EpisodeInfo[] episodes = DataManager.episode.getCharaEpisode( charaID);
		if( episodes != null)
		{
			foreach( EpisodeInfo one in episodes)
			{
				if( idx >= 3) break;
				
				int[] quests = one.quest;
				if( quests == null) continue;

				for( int i=0; i<quests.Length; ++i)
				{
					if( idx >= 3) break;

					if( quests[i] == digest.quest_id)
					{
						// Example: episodes A with quests 101 and 102, then B with quest 103, and
						// digest quest 103. This yields questIDs {101, 102, 103}, _targetIdx 2,
						// and B's name as the title.
						_targetIdx = idx;
						_questTitle.text = one.name;
					}
					questIDs[ idx] = quests[i];
					idx++;
				}
			}
		}
		
		// If no quest was found, idx is 0 and no icons are created.
		_jemIcons = new ClearJemIcon[ idx];

		GameObject iconObj = null;
		string		iconRes = "2D/Prefab/Event/ClearJem";
		// A single gem uses the middle anchor of the three-slot layout.
		if( idx == 1)
		{
			iconObj = NGUITools.AddChild( _nullClearIcon3[1], Resources.Load(iconRes) as GameObject);
			_jemIcons[0] = iconObj.GetComponent<ClearJemIcon>();
		}
		else if( idx == 2)
		{
			for( int i=0; i<2; ++i)
			{
				iconObj = NGUITools.AddChild( _nullClearIcon2[i], Resources.Load(iconRes) as GameObject);
				_jemIcons[i] = iconObj.GetComponent<ClearJemIcon>();
			}
		}
		else if( idx == 3)
		{
			for( int i=0; i<3; ++i)
			{
				iconObj = NGUITools.AddChild( _nullClearIcon3[i], Resources.Load(iconRes) as GameObject);
				_jemIcons[i] = iconObj.GetComponent<ClearJemIcon>();
			}
		}
		// posIdx is the JemPosType value given to each gem. One gem gets 1, two gems get 0 and 2
		// (the outer positions), and three gems get 0, 1 and 2.
		int posIdx = 1;
		if( idx > 1) posIdx = 0;
		bool cleared = false;
		for( int i=0; i<idx; ++i)
		{
			if( i > 0)
			{
				if( idx == 2)
				{
					posIdx =2;
				}
				else
				{
					posIdx++;
				}
			}

			if( i == _targetIdx)
			{
				_jemIcons[i].Initialize( ClearJemIcon.IconState.Target, (ClearJemIcon.JemPosType)posIdx);
			}
			else
			{
				// Gems other than the target show the saved clear state of their quest: Filled if
				// cleared, otherwise Empty.
				cleared = DataManager.quest.isCleared( questIDs[i]);
				if( cleared)
				{
					_jemIcons[i].Initialize( ClearJemIcon.IconState.Filled, (ClearJemIcon.JemPosType)posIdx);
				}
				else
				{
					_jemIcons[i].Initialize( ClearJemIcon.IconState.Empty, (ClearJemIcon.JemPosType)posIdx);
				}
			}
		}
		
		DebugUtils.Log("CharaQuestClear! charaID = " + charaID + ", questID = " + questID  + ", epiNum = " + idx + ", _targetIdx = " + _targetIdx, eDebugLogLevel.Verbose);

		_appendSkill = false;
		if( digest.append_skill != null)
		{
			// The skill text is set only when the unlocked skill belongs to this character.
			// Otherwise _appendSkill stays false and the skill clip is skipped.
			if( charaID == digest.append_skill.cid)
			{
				_appendSkill = true;
				string abilityText = "加深与伙伴间的羁绊，新的力量觉醒！";
				charaParameter cp = DataManager.chara.get( charaID);
				int skillIdx = digest.append_skill.idx;

				// The generic text is kept when the index is out of range, the skill ID is not
				// positive, or the skill lookup returns null.
				if(skillIdx >= 0 && skillIdx < cp.skillid.Length)
				{
					int skillId = cp.skillid[skillIdx];
					if( skillId > 0)
					{
						skillParameter sp = DataManager.skill.get( skillId);
						if( sp != null)
						{
							// Strips the two-character sequence backslash-n from the skill name,
							// so the name reads on one line inside the brackets.
							string skillName = sp.name.Replace("\\n", string.Empty);
							abilityText = "加深与伙伴间的羁绊「" + skillName + "」觉醒了！";
						}
					}
				}
				_abilityInfo.text = abilityText;
			}
		}

		// The logo is created now but stays inactive until the Effect state shows it. Local z -2
		// places it in front of the character.
		_clearEffect = NGUITools.AddChild( gameObject, Resources.Load("2D/Prefab/Common/Clear_Logo") as GameObject);
		Vector3 v = _clearEffect.transform.localPosition;
		v.z = -2.0f;
		_clearEffect.transform.localPosition = v;
		_clearEffect.SetActive(false);

		_charaTex.enabled = false;
		// Uses the passed texture unless it is null or the dummy placeholder. Otherwise it loads
		// the whole-body texture by padded ID; for example, character 7 gives
		// "cha_2d_whole_00007". StartEffect then runs from the coroutine.
		if( charaTex != null && charaTex.name != "cha_2d_whole_dummy")
		{
			_charaTex.mainTexture = charaTex;
			_charaTex.enabled = true;
			StartEffect();
		}
		else
		{
			string tbName = "Bundle/Trimmed_Whole";
			string texName = string.Format( "cha_2d_whole_{0:D5}", charaID);
			AssetBundleManager.Get().LoadRequest( typeof(Texture2D), tbName, texName);
			StartCoroutine("LoadCharaTexture", texName);
		}
	}
	//.........................................................................................................
	public bool IsAppendSkillOpen()
	{
		return _appendSkill;
	}
	//.........................................................................................................
	public int GetCharaID()
	{
		return _charaID;
	}
	//.........................................................................................................
	public bool IsEffectDone()
	{
		return _state == ClearAnimState.Done;
	}
	//.........................................................................................................
	//		Private Methods
	//.........................................................................................................
	private void StartEffect()
	{
		_effectAnim.gameObject.SetActive( true);
		_effectAnim.Play("Clear_Chr01");
		// The fill runs only when gems exist, matching the empty-array check in the Effect state.
		if( _jemIcons.Length > 0) _jemIcons[_targetIdx].SetFillEffect();
		_state = ClearAnimState.In;
		SequenceManager.FinishTransition();
	}
	//.........................................................................................................
	private void SkipEffect()
	{
		// Taps count only during SpSkill. The first tap after 0.5 seconds jumps straight to the
		// held 3.5-second pose. A tap while the pose is held resumes the clip from 3.5 seconds and
		// moves to SpSkillOut.
		if( _state != ClearAnimState.SpSkill) return;
		if( _suspendSkillEffect)
		{
			SequenceManager.ShowTouchPlease(false);
			_effectAnim.Play("Clear_Chr_Skill");
			_effectAnim["Clear_Chr_Skill"].time = 3.5f;
			_state = ClearAnimState.SpSkillOut;
		}
		else if( _counter > 0.5f)
		{
			_effectAnim.Stop();
			_effectAnim.gameObject.SampleAnimation( _effectAnim.GetClip("Clear_Chr_Skill"), 3.5f);
			_suspendSkillEffect = true;
			SequenceManager.ShowTouchPlease(true);
		}
	}

	//.........................................................................................................
	//		Coroutine
	//.........................................................................................................
	private IEnumerator LoadCharaTexture( string texName)
	{
		Texture2D tex = null;
		// Polls the bundle once per frame and leaves the loop only after a non-null texture is
		// returned.
		while( tex == null)
		{
			tex = AssetBundleManager.Get().GetObject( typeof(Texture2D), texName) as Texture2D;
			yield return null;
		}
		_charaTex.mainTexture = tex;	
		_charaTex.enabled = true;
		yield return null;
		StartEffect();
		yield return null;
	}

}
