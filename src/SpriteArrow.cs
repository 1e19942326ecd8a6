/* SpriteArrow.cs
 *   モーションマナ生成時に飛んで行く矢を操作するスクリプト.
 */

using UnityEngine;

/// <summary>
/// 矢エフェクト制御.
/// </summary>
public class SpriteArrow : MonoBehaviour
{
	/// <summary>
	/// 制御に関わる矢エフェクト.
	/// </summary>
	public ParticleSystem _parentObj;
	/// <summary>
	/// 初速度.
	/// </summary>
	public float _initialVelocity;

	/// <summary>
	/// トランスフォーム.
	/// </summary>
	private Transform _myTrans;
	/// <summary>
	/// Y回転率.
	/// </summary>
	private float _yRot;
	/// <summary>
	/// カウンター.
	/// </summary>
	private float _counter;
	/// <summary>
	/// 最大表示時間.
	/// </summary>
	private float _maxDispTime;

	//==============================================================================================
	// Unity callbacks.
	//==============================================================================================
	/// <summary>
	/// 初期処理.
	/// </summary>
	void Start()
	{
		// トランスフォームの取得.
		_myTrans = this.gameObject.transform;
		// カウンターの初期化.
		_counter = 0;
		// Y回転率の取得.
		_yRot = _parentObj.startRotation;
		// Y回転の設定.
		float old = _myTrans.rotation.y;
		// The particle start rotation is applied around the up axis, added to the y of the
		// rotation quaternion.
		_myTrans.Rotate(Vector3.up, old+_yRot);
		// 最大時間を取得.
		_maxDispTime = _parentObj.duration;
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	void Update()
	{
		// 時間が終わったら.
		if( _counter >= _maxDispTime )
		{
			// 非アクティブにしてGC対象にする.
			gameObject.SetActive( false );
			// The object is only deactivated, not destroyed, once the particle duration has
			// elapsed.
			return;
		}

		// 移動方向ベクトルの取得.
		Vector3 dirVector = _myTrans.right;
		// 初速度で移動.
		this.rigidbody.velocity = dirVector * _initialVelocity;
		// カウンターの更新.
		_counter += Time.deltaTime;
	}

	/// <summary>
	/// ぶつかった瞬間の処理.
	/// </summary>
	/// <param name="collisionInfo">衝突相手.</param>
	public void OnTriggerEnter( Collider collisionInfo )
	{
		if( collisionInfo.gameObject.tag == "Player" )
		{
			string name = collisionInfo.gameObject.name;
			// A rotation near zero marks an arrow that ignores objects named Chara; any other
			// rotation ignores those named Enemy. Both sides use the Player tag.
			if( _yRot > -1.0f && _yRot < 1.0f )
			{
				if( name.Contains( "Chara" ) ){
					return;
				}
			}
			else
			{
				if( name.Contains( "Enemy" ) ){
					return;
				}
			}

			// 消滅.
			Destroy( gameObject );
		}
	}
}
