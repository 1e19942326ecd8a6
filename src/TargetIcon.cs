/*
 * A destination icon on an area-map route, placed at a ratio along a MapPath. Its state controls
 * visibility, tint and whether its collider can be hit. Only the Active state enables the
 * collider. A tap plays a sound and sends SelectTarget with this icon to the parent, and the
 * parent can read the path, ratio and route step back through the getters.
 */
using UnityEngine;

/// <summary>
/// エリアマップの経路上の目的地(クエスト・戦闘・宝箱)アイコン。
/// 経路の ratio の位置に置かれ、タップで親へ SelectTarget を自分を引数に送る。
/// </summary>
public class TargetIcon : MonoBehaviour
{
	public enum TargetState
	{
		Disabled,	// 非表示
		Waiting,	// まだ進めない
		Active,		// 次に進める(タップ可)
		Done,		// 通過済み
	}

	public UISprite		_iconSprite;

	private GameObject	_parentObj;
	private daRouteInfo	_route;
	private MapPath		_path;
	private float		_ratio;
	private int			_idx;
	private TargetState	_state;

	/// <summary>
	/// Waiting icons are drawn at half brightness. Done icons keep full color at half alpha.
	/// </summary>
	private readonly Color _waitingColor	= new Color(0.5f, 0.5f, 0.5f, 1.0f);
	private readonly Color _doneColor		= new Color(1.0f, 1.0f, 1.0f, 0.5f);

	/// <summary>
	/// route は経路情報(通過済みの飾りだけのときは null)、idx は経路内のステップ番号。
	/// </summary>
	public void Initialize(GameObject parent, daRouteInfo route, MapPath path, float ratio, int idx, TargetState state)
	{
		_parentObj	= parent;
		_route		= route;
		_path		= path;
		_ratio		= ratio;
		_idx		= idx;

		// The icon is placed before SetState, because SetState may deactivate it.
		transform.localPosition = path.GetPositionOnPath(ratio);

		SetState(state);
	}

	public void SetState(TargetState state)
	{
		_state = state;

		gameObject.SetActive(state != TargetState.Disabled);
		// Disabled keeps the previous tint. The object is inactive in that state anyway.
		switch (state) {
		case TargetState.Active:
			_iconSprite.color = Color.white;
			break;
		case TargetState.Waiting:
			_iconSprite.color = _waitingColor;
			break;
		case TargetState.Done:
			_iconSprite.color = _doneColor;
			break;
		}

		// タップできるのは次の目的地だけ
		EnableCollider(state == TargetState.Active);
	}

	public TargetState GetState()
	{
		return _state;
	}

	public void EnableCollider(bool enable)
	{
		collider.enabled = enable;
	}

	public MapPath GetPath()
	{
		return _path;
	}

	public float GetRatio()
	{
		return _ratio;
	}

	public daRouteInfo GetRouteInfo()
	{
		return _route;
	}

	public RouteStepType GetTargetType()
	{
		if (_route == null) {
			// A decoration icon created with no route reports None instead of looking up a step.
			return RouteStepType.None;
		}
		return _route.getStepType(_idx);
	}

	public void DestroyItem()
	{
		// The object is deactivated first so it stops showing and receiving taps before the
		// destroy takes effect.
		gameObject.SetActive(false);
		NGUITools.Destroy(gameObject);
	}

	void OnTap()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// DontRequireReceiver avoids an error if the parent has no SelectTarget handler.
		_parentObj.SendMessage("SelectTarget", this, SendMessageOptions.DontRequireReceiver);
	}
}
