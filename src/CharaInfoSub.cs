/*
 * Fills a skill-detail popup with the skill's title and either its description or how to unlock
 * it, and sizes the backing panel to fit. InitAbilityDetail sets the labels and caches the skill
 * ID and state to skip redundant refreshes. Toggle opens or closes the popup through the tweener,
 * and TweenEnd hides the tweener's object once a reverse tween ends.
 */
#define DISP_DEBUG_LOG

using System;
using UnityEngine;

public class CharaInfoSub : MonoBehaviour
{
	public UITweener _tweener;

	public Transform _base;

	public UILabel _txtInfoTitle;

	public UILabel _txtInfoTop;

	private int _currentSkillID;

	private bool _isActive;

	private readonly float _windowHeightS = 195f;

	private void Awake()
	{
		this._tweener.Play(false);
		this._currentSkillID = -1;
		this._isActive = false;
	}

	private void Update()
	{
	}

	public void InitAbilityDetail(skillParameter skill, QuestDigest requirement, bool isActive)
	{
		base.gameObject.SetActive(true);
		// Only an active skill shown again while already active is skipped; inactive calls always
		// refresh.
		if (isActive && this._isActive && this._currentSkillID == skill.skillid)
		{
			return;
		}
		string text = skill.name.Replace("\n", string.Empty);
		this._txtInfoTitle.text = text;
		// Title x scale is 40 up to 12 characters, then 480 divided by the length, so 16
		// characters give 30.
		int num = 40;
		if (this._txtInfoTitle.text.Length > 12)
		{
			num = 480 / this._txtInfoTitle.text.Length;
		}
		Vector3 localScale = this._txtInfoTitle.transform.localScale;
		localScale.x = (float)num;
		this._txtInfoTitle.transform.localScale = localScale;
		Vector3 localScale2 = this._base.localScale;
		if (!isActive)
		{
			string text2 = string.Empty;
			if (requirement != null)
			{
				EpisodeDesc episodeDesc = null;
				if (DataManager.episode != null)
				{
					episodeDesc = DataManager.episode.getEpisodeDesc(requirement.quest_id);
				}
				if (episodeDesc != null)
				{
					text2 = episodeDesc.name + "「" + requirement.name + "」\n";
					text2 += "通过完成任务来觉醒！";
				}
			}
			this._txtInfoTop.text = text2;
			localScale2.y = this._windowHeightS;
		}
		else
		{
			this._txtInfoTop.lineWidth = 360;
			this._txtInfoTop.text = skill.text;
			string text3 = this._txtInfoTop.processedText;
			text3 = text3.ReProcessText();
			// If ReProcessText changed the wrapped text, widen the line by 70% of the label's x
			// scale before showing it.
			if (this._txtInfoTop.processedText != text3)
			{
				this._txtInfoTop.lineWidth += (int)(this._txtInfoTop.transform.localScale.x * 0.7f);
				this._txtInfoTop.text = text3;
			}
			char[] separator = new char[]
			{
				'\r',
				'\n'
			};
			string[] array = text3.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			// More than three lines grow the panel: a y scale of 30 and five lines give
			// 30*4+135=255.
			if (array.Length > 3)
			{
				localScale2.y = this._txtInfoTop.transform.localScale.y * (float)(array.Length - 1) + 135f;
			}
			else
			{
				localScale2.y = this._windowHeightS;
			}
		}
		this._base.localScale = localScale2;
		this._currentSkillID = skill.skillid;
		this._isActive = isActive;
	}

	public int GetCurrentSkillID()
	{
		return this._currentSkillID;
	}

	public void Toggle()
	{
		if (!this._tweener.gameObject.activeSelf)
		{
			this._tweener.gameObject.SetActive(true);
		}
		this._tweener.Toggle();
	}

	public bool IsWindowOpen()
	{
		DebugUtils.Log("TweenDirection = " + this._tweener.direction.ToString(), eDebugLogLevel.Verbose);
		return this._tweener.direction == AnimationOrTween.Direction.Forward;
	}

	private void TweenEnd()
	{
		// A forward tween leaves the window shown.
		if (this._tweener.direction == AnimationOrTween.Direction.Forward)
		{
			return;
		}
		this._tweener.gameObject.SetActive(false);
	}
}
