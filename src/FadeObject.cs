/*
 * Fades the color of every material on every child renderer from a start color to a target color.
 * Time is measured with realtimeSinceStartup, so Time.timeScale does not affect it. The object
 * starts inactive with its collider off. FadeStart shows it and enables the collider. At the end
 * it is destroyed, hidden if the target alpha is zero or below, or left showing the target color.
 */
using UnityEngine;

/// <summary>
/// フェードオブジェクト
/// </summary>
public class FadeObject : MonoBehaviour {

	Renderer[]  m_RendererList;
	Transform   m_myTransform;
	Collider    m_Collider;

	/// <summary>
	/// m_Time is the time remaining and m_TimeMax the total; a fade runs only while m_TimeMax is
	/// positive.
	/// </summary>
	float       m_Time;
	float       m_TimeMax;
	/// <summary>
	/// Real time at the last update, used to measure elapsed time.
	/// </summary>
	float       m_PreTime;

	Color       m_StartColor;
	Color       m_TargetColor;
	bool        m_EndDestroy;

//-----------------------------------------------------------------------------
	void Awake()
	{
		//子コンポーネント全てが収集される
		m_RendererList  = gameObject.GetComponentsInChildren<Renderer>();
        m_myTransform   = transform;
        // A Collider must be on this same object, since FadeStart and Update enable and disable
        // it.
        m_Collider      = collider;

        m_Time          = 0.0f;
        m_TimeMax       = 0.0f;

        m_PreTime       = Time.realtimeSinceStartup;
        m_StartColor    = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        m_TargetColor   = new Color(0.0f, 0.0f, 0.0f, 0.5f);
        m_EndDestroy    = false;

        // 生成直後は元の色で
        SetColor(m_StartColor);

        // 生成直後は非表示で
        gameObject.SetActive(false);

        // Collision 削除
        m_Collider.enabled = false;
	}

    /// <summary>
    /// 開始
    /// </summary>
    /// <param name="time">フェード時間</param>
    /// <param name="start">開始の色</param>
    /// <param name="target">終了時の色</param>
    /// <param name="endDestroy">終わったら消す？（falseなら非表示にする）</param>
    public void FadeStart(float time, Color start, Color target, bool endDestroy)
    {
        m_Time = m_TimeMax = time;
        m_PreTime = Time.realtimeSinceStartup;
        m_StartColor = start;
        m_TargetColor = target;
        m_EndDestroy = endDestroy;
        gameObject.SetActive(true);

        // Collision を使う
        m_Collider.enabled = true;
    }

	/// <summary>
	/// 色を設定する
	/// </summary>
	/// <param name="col"></param>
    public void SetColor(Color col)
	{
		//使用しているメッシュを表示
		foreach( Renderer ren in m_RendererList )
		{
			//復元率
			foreach( Material material in ren.materials )
			{
				//表示
				material.color = col;
			}
		}
	}

    /// <summary>
    /// エフェクトをシーンから見た時に指定の GameObject を親とする
    /// </summary>
    /// <param name="parent"></param>
    public void SetParent(GameObject parent, float zpos)
    {
        // Assigning a parent keeps the world transform, so the local scale is saved first and
        // restored after.
        Vector3 local_scale = m_myTransform.localScale;

        m_myTransform.parent = parent.transform;

        // 今は、Overlay シーンが 1.16およそスケールだから、それをキャンセルする
        m_myTransform.localScale = local_scale;
        m_myTransform.localPosition = new Vector3(0.0f, 0.0f, zpos);
    }

    
    /// <summary>
    /// 更新
    /// </summary>
	void Update () 
	{
        if (m_TimeMax > 0.0f) {
            m_Time -= (Time.realtimeSinceStartup - m_PreTime);
            m_PreTime = Time.realtimeSinceStartup;
            // For a 2 s fade with 0.5 s left, rate is 1 - 0.25 = 0.75.
            float rate = Mathf.Clamp(1.0f - m_Time / m_TimeMax, 0.0f, 1.0f);

            // Linear blend of each color channel, alpha included.
            Color col = (1.0f - rate) * m_StartColor + rate * m_TargetColor;

            SetColor(col);

            if (rate >= 1.0f) {
                m_Time = 0.0f;
                m_TimeMax = 0.0f;
                if (m_EndDestroy) {
                    Destroy(gameObject);
                }
                else {
                    // When the target is still visible, the object stays shown with its collider
                    // on.
                    if (m_TargetColor.a <= 0f) {
                        // 見えなくしておく
                        gameObject.SetActive(false);
                        // Collision を使わない
                        m_Collider.enabled = false;
                    }
                }
            }
        }
	}

    /// <summary>
    /// フェード終了か？
    /// </summary>
    /// <returns></returns>
    public bool isDone()
    {
        // Also true before any FadeStart.
        return (m_TimeMax <= 0f);
    }

}
