/*
 * Shows one obtained item: its icon and name, an optional message panel created beside it, a
 * one-shot animation, and then a wait for a tap. Callers call InitEffect to fill the panel and
 * hide it, then SetEffect to show it and start playback, then poll IsEffectEnd and finally call
 * DestroyEffect. _state moves StandBy → Playing → (FirstMsg →) TapWait → Done. Update moves it out
 * of Playing when the animation stops, and Tap can cut the animation short. Awake sets _state to
 * Max, so Update and Tap do nothing until the panel has been initialised and started.
 */
using UnityEngine;

public class PanelGetItem : MonoBehaviour
{

	public UISprite _itemTex;
	public UILabel[] _txtItemName;
	public BoxCollider _collider;
	
	private GameObject _itemInfo;
	private string _msg;
	private float _counter;
	
	private EffectState _state;
	/// <summary>
	/// True only for the item that needs a one-time description; it is cleared once that
	/// description is shown, so it is shown at most once per effect.
	/// </summary>
	private bool _showFirstMsg;
	
	private enum EffectState
	{
		StandBy,
		Playing,
		FirstMsg,
		TapWait,
		Done,
		
		Max
	}
	
	private void Awake()
	{
		_itemInfo = null;
		_msg = string.Empty;
		_counter = 0.0f;
		
		_showFirstMsg = false;
		_itemTex.enabled = false;
		_txtItemName[0].text = string.Empty;
		_txtItemName[1].text = string.Empty;
		
		_state = EffectState.Max;
	}
	
	private void Update()
	{
		switch( _state )
		{
		case EffectState.Playing:
			_counter += Time.deltaTime;
			// _counter counts seconds spent in Playing and is read by Tap.
			if( !this.gameObject.animation.isPlaying ){
				// この時点でエフェクトは終わっている.
				// ユーザ入力待ち.
				if( _showFirstMsg )
				{
					_state = EffectState.FirstMsg;
					_showFirstMsg = false;
					SetFistMsg();
				}
				else
				{
					_state = EffectState.TapWait;
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Inits the effect.
	/// </summary>
	public void InitEffect( ItemDetail item, string msg )
	{
		string spriteName = string.Empty;
		string itemName = string.Empty;
		// If no sprite name comes back, the icon stays disabled and only the name labels are
		// shown.
		ItemTreasureBox.GetIconName( item, out spriteName, out itemName );
		for( int i = 0; i < _txtItemName.Length; i++ )
		{
			_txtItemName[i].text = itemName;
		}
		_itemTex.enabled = false;
		if( spriteName.Length > 0 )
		{
			_itemTex.spriteName = spriteName;
			_itemTex.enabled = true;
			_itemTex.MakePixelPerfect();
		}
		
		_msg = string.Empty;
		if( (msg != null) && (msg.Length > 0) )
		{
			Transform parent_ = this.transform.parent;
			// The message panel is added to this panel's parent, not to this object, so it is not
			// hidden by the SetActive(false) below and needs its own cleanup in DestroyEffect.
			_itemInfo = NGUITools.AddChild( parent_.gameObject, Resources.Load("2D/Prefab/Map/Panel_GetItem_Info") as GameObject );
			Vector3 localPos = _itemInfo.transform.localPosition;
			localPos.y = -85f;
			localPos.z = -1f;
			_itemInfo.transform.localPosition = localPos;
			_msg = msg;
			
			_itemInfo.SetActive( false );
		}
		
		this.gameObject.SetActive( false );
		// The description is wanted only when the item is a TreasureKind.item with id 3 and the
		// player's READ_REVIVAL_ITEM client flag is not yet set.
		_showFirstMsg = ( ( item.type == TreasureKind.item ) && ( item.id == 3 ) && !(DataManager.user.player.CheckClientFlag( USER_FLAGS.READ_REVIVAL_ITEM )) );
		
		_state = EffectState.StandBy;
		_counter = 0f;
	}
	
	/// <summary>
	/// Sets the effect.
	/// </summary>
	public void SetEffect()
	{
		this.gameObject.SetActive( true );
		if( _itemInfo != null )
		{
			_itemInfo.SetActive( true );
			UILabel text = _itemInfo.GetComponentInChildren<UILabel>();
			if( text != null )
			{
				text.text = _msg;
			}
		}
		
		// The counter restarts here, so a tap within 0.2 s of the effect starting cannot skip the
		// animation.
		_counter = 0f;
		_state = EffectState.Playing;
		_collider.enabled = true;
		if( SequenceManager.IsTutorial() )
		{
			// チュートリアルならタップ可能範囲を広める.
			Vector3 tmp = _collider.center;
			tmp.z = -20f;
			_collider.center = tmp;
		}
		
		SoundManager.GetSePlayer().PlaySE("SE_ITEM_GET");
	}
	
	/// <summary>
	/// Determines whether this instance is effect end.
	/// </summary>
	/// <returns><c>true</c> if this instance is effect end; otherwise, <c>false</c>.</returns>
	public bool IsEffectEnd()
	{
		return _state == EffectState.Done;
	}
	
	/// <summary>
	/// Destroies the effect.
	/// </summary>
	public void DestroyEffect()
	{
		this.gameObject.SetActive( false );
		if( _itemInfo != null )
		{
			NGUITools.Destroy(_itemInfo);
			_itemInfo = null;
		}
		
		NGUITools.Destroy(this.gameObject);
	}
	
	private void Tap()
	{
		DebugUtils.Log( "PanelGetItem.Tap(): _state = " + _state.ToString() + ", _counter = " + _counter.ToString(), eDebugLogLevel.Verbose );
		switch( _state )
		{
		case EffectState.Playing:
			// Taps in the first 0.2 s of playback are ignored. After that, both animations are
			// stopped and sampled at their clip length, so the objects show their final frame, as
			// if playback had finished.
			if( _counter > 0.2f )
			{
				// 強制で再生終了.
				this.gameObject.animation.Stop();
				AnimationClip clip = this.gameObject.animation.clip;
				this.gameObject.SampleAnimation( clip, clip.length );
				
				if( _itemInfo != null )
				{
					_itemInfo.animation.Stop();
					clip = _itemInfo.animation.clip;
					_itemInfo.SampleAnimation( clip, clip.length );
				}
				
				// Sets the counter past the 0.2 s threshold once the animation has been forced to
				// its end.
				_counter = 1f;
				if( _showFirstMsg )
				{
					_state = EffectState.FirstMsg;
					_showFirstMsg = false;
					SetFistMsg();
				}
				else
				{
					_state = EffectState.TapWait;
				}
			}
			break;
		case EffectState.TapWait:
			// ユーザに入力できるのはここだけ.
			_state = EffectState.Done;
			break;
		}
	}
	
	private void SetFistMsg()
	{
		// The callback runs when the description closes and moves to TapWait, so the player needs
		// one more tap after it to reach Done. The check against null skips the state change if
		// this component has already been destroyed.
		FirstDesc.ShowFirstDesc(
		delegate()
		{
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) return;
			_state = EffectState.TapWait;
		}, eFirstDescID.REVIVAL_ITEM, this.transform.parent.gameObject, false );
	}
}
