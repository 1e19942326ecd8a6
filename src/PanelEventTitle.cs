/*
 * Shows the quest title card before an event. SetTitle picks a tag and chapter text from the
 * QuestDigest, activates the matching tag object, and plays the title animation with a sound.
 * Update waits for the animation to stop and then 0.5 seconds more before IsTitleDone reports
 * true. Awake leaves the panel in the done state, posed at the first frame of its clip.
 */
using UnityEngine;

public class PanelEventTitle : MonoBehaviour
{
	//============================================================================================
	//		Public Members
	//============================================================================================
	public UILabel	_txtChapter = null;
	public UILabel	_txtDramaTitle = null;

	//============================================================================================
	//		Private Members
	//============================================================================================
	private float		_counter;
	private Animation	_titleAnim;
	private bool		_isDone;

	/// <summary>
	/// Indexed by TagType values, so the elements must follow the enum order: Chara, Champagin,
	/// Main, Quest, Event.
	/// </summary>
	public GameObject[]				_questTypeTag;
	private enum TagType
	{
		Chara,
		Champagin,
		Main,
		Quest,
		Event
	};

	//.........................................................................................................
	void Awake()
	{
		_isDone = true;
		_counter = -1.0f;
		_titleAnim = this.gameObject.animation;
		// Samples time 0 of the default clip, so the panel shows its opening pose until SetTitle
		// plays it.
		gameObject.SampleAnimation( _titleAnim.clip, 0);
	}
	//.........................................................................................................
	void Update()
	{
		if( _isDone) return;

		if( _counter < 0.0f)
		{
			if( ! _titleAnim.isPlaying)
			{
				_counter = 0.0f;
			}
		}
		else
		{
			_counter += Time.deltaTime;
			// The title reports done only after half a second has passed since the animation
			// stopped.
			if( _counter > 0.5f)
			{
				_isDone = true;
			}
		}
	}

	//.........................................................................................................
	//		Public Methods
	//.........................................................................................................
	public void SetTitle( QuestDigest digest)
	{
		QuestType type = digest.type;
		TagType tag = TagType.Quest;
		string chapter = string.Empty;
		EpisodeDesc episodeDesc = null;

		switch ( type )
		{
		case QuestType.Chara:
			tag = TagType.Chara;
			episodeDesc = DataManager.episode.getEpisodeDesc(digest.quest_id);
			chapter = episodeDesc.name;
			break;
		case QuestType.Campaign:
			tag = TagType.Champagin;
			episodeDesc = DataManager.episode.getEpisodeDesc(digest.quest_id);
			// step is zero-based, so step 0 is shown as chapter 1.
			chapter += "第" + (episodeDesc.step + 1) + "话"; 
			break;
		case QuestType.Main:
			tag = TagType.Main;
			episodeDesc = DataManager.episode.getEpisodeDesc(digest.quest_id);
			chapter += episodeDesc.name + " 第" + (episodeDesc.step + 1) + "话";
			break;
		case QuestType.Event:
			// Event quests get chapter text only while the cover is playable; otherwise the
			// chapter label stays empty.
			if ( DataManager.cover.isPlayable )
			{
				chapter = DataManager.gameinfo.cover.name;
			}
			tag = TagType.Event;
			break;
		default:
			tag = TagType.Quest;
			break;
		}

		// Only the element whose index equals the tag value stays active; all the others are
		// deactivated.
		for( int i = 0; i < _questTypeTag.Length; i++ )
		{
			if( i == (int)tag )
			{
				_questTypeTag[i].SetActive( true );
			}
			else
			{
				_questTypeTag[i].SetActive( false );
			}
		}

		_txtChapter.text = chapter;
		_txtDramaTitle.text = digest.name;

		_isDone = false;
		_counter = -1.0f;
		_titleAnim.Play();
		SoundManager.GetSePlayer().PlaySE("SE_QUEST_TITLE");

	}
	//.........................................................................................................
	public bool IsTitleDone()
	{
		return _isDone;
	}
	//.........................................................................................................
	//		private Methods
	//.........................................................................................................
	private void SkipTitle()
	{
		// Stops the clip and samples its last frame. Update then sees that the animation is no
		// longer playing and starts the 0.5-second wait.
		_titleAnim.Stop();
		gameObject.SampleAnimation( _titleAnim.clip, _titleAnim.clip.length);
	}
}
