/*
 * Drives the main battle camera. Awake records its starting position and forward direction,
 * registers it as the shared instance and rescales the field of view by screen shape. Every Update
 * rebuilds the position as that default plus a vertical shake offset and an eased zoom offset, so
 * the effects never drift the camera. SetShake, SetZoom and ResetZoom only set the timers and
 * vectors Update reads. The class also maps points between the main and GUI cameras through screen
 * space.
 */
using UnityEngine;
using chUtils;


public class CameraManager : MonoBehaviour {

    Camera m_Camera;
    Transform m_Transform;

    Vector3 m_DefaultPosition;
    Vector3 m_DefaultForward;

    NGUIRootCustom m_RootCustom;

    public Camera m_GuiCamera;

    public bool m_ShakeFlag = false;
    public float m_ShakeCountMax = 1.0f;
    /// <summary>
    /// Counts down from m_ShakeCountMax; the shake amplitude fades linearly as it falls.
    /// </summary>
    public float m_ShakeCount;
    public float m_ShakePower = 0.2f;
    /// <summary>
    /// Degrees of sine phase per second of countdown: 5000 gives about 13.9 swings per second, and
    /// the second, faster term is scaled by m_ShakeCycle2Scale.
    /// </summary>
    public float m_ShakeCycle1 = 5000;
    public float m_ShakeCycle2 = 13000;
    public float m_ShakeCycle2Scale = 0.1f;
    public float m_ShakeScale = 1.0f;

    public float m_ZoomTime = 0;
    /// <summary>
    /// Eased each frame toward 1 while m_ZoomTime is positive and toward 0 afterwards; it scales
    /// m_ZoomVector.
    /// </summary>
    public float m_ZoomRate = 1.0f;
    public Vector3 m_ZoomVector;


    /// <summary>
    /// デバッグ用
    /// </summary>
    public bool m_DebugShakeFlag = false;
    public float m_DebugShakeTime = 1.0f;
    public float m_DebugShakeScale = 1.0f;

    private static CameraManager _mgr = null;

    void Awake()
    {
        // The first instance to wake becomes the shared one; later instances do not replace it.
        if (_mgr == null)
        {
            _mgr = this;
        }

        m_Camera = this.GetComponent<Camera>();
        m_Transform = this.transform;
        m_DefaultPosition = m_Transform.position;
        m_DefaultForward = m_Transform.forward;

        // カメラ幅を補正
        float camWidth = (float)Screen.height / (float)Screen.width * 1.5f * m_Camera.fieldOfView;
        m_Camera.fieldOfView = camWidth;

        // GetGUIWidth returns 0 when the GUI camera's parent has no NGUIRootCustom.
        m_RootCustom = m_GuiCamera.transform.parent.GetComponent<NGUIRootCustom>();
    }

    /// <summary>
    /// インスタンス
    /// </summary>
    /// <returns></returns>
    public static CameraManager Get()
    {
        return _mgr;
    }
    

	// Update is called once per frame
	void Update () 
    {
        Vector3 diff = new Vector3();

        // カメラの揺れ計算
        if (m_ShakeFlag)
        {
            m_ShakeCount -= Time.deltaTime;
            if (m_ShakeCount > 0)
            {
                // Runs from 1 down to 0, fading the amplitude to nothing as the countdown ends.
                float rate = m_ShakeCount / m_ShakeCountMax;

                diff.y += m_ShakePower * rate * Mathf.Sin(m_ShakeCycle1 * Mathf.Deg2Rad * m_ShakeCount) * m_ShakeScale;
                diff.y += m_ShakePower * rate * m_ShakeCycle2Scale * Mathf.Sin(m_ShakeCycle2 * Mathf.Deg2Rad * m_ShakeCount) * m_ShakeScale;
            }
            else
            {
                m_ShakeFlag = false;
            }
        }

        // ズーム計算
        if (m_ZoomTime > 0)
        {
            m_ZoomTime -= Time.deltaTime;
            // Moves 10% of the remaining way to 1 each frame: from 0 it goes 0.1, 0.19, 0.271, so
            // the easing speed depends on frame rate.
            m_ZoomRate += (1.0f - m_ZoomRate) * 0.1f;
            diff += (m_ZoomVector * m_ZoomRate);
        }
        else
        {
            // After the zoom time runs out, the rate eases back to 0 the same way, returning the
            // camera smoothly.
            m_ZoomRate += (0.0f - m_ZoomRate) * 0.1f;
            diff += (m_ZoomVector * m_ZoomRate);
        }

        m_Transform.position = m_DefaultPosition + diff;

        // Inspector toggle: fires one shake with the debug values, then clears itself.
        if (m_DebugShakeFlag)
        {
            SetShake(m_DebugShakeTime, m_DebugShakeScale);
            m_DebugShakeFlag = false;
        }
	}

    /// <summary>
    /// カメラを揺らす
    /// </summary>
    /// <param name="time"></param>
    /// <param name="scale"></param>
    public void SetShake( float time, float scale )
    {
        m_ShakeFlag = true;
        m_ShakeCountMax = m_ShakeCount = time;
        m_ShakeScale = scale;
    }

    /// <summary>
    /// ズーム設定
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="time"></param>
    public void SetZoom( Vector3 pos, float time )
    {
        m_ZoomTime = time;
        // Restarting at 0 makes each new zoom ease in from the default position.
        m_ZoomRate = 0;

        // At full rate the camera sits 30 units back from pos along its original forward
        // direction.
        m_ZoomVector = (pos - m_DefaultForward * 30) - m_DefaultPosition;
    }

    /// <summary>
    /// ズームを解除
    /// </summary>
    public void ResetZoom()
    {
        // Only ends the timer; Update then eases the zoom rate back to 0 rather than snapping.
        m_ZoomTime = 0;
    }

    /// <summary>
    /// カメラ
    /// </summary>
    /// <returns></returns>
    public Camera GetCamera()
    {
        return m_Camera;
    }

    /// <summary>
    /// GUIカメラ
    /// </summary>
    /// <returns></returns>
    public Camera GetGuiCamera()
    {
        return m_GuiCamera;
    }

    /// <summary>
    /// GUI座標をワールド座標に変換
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public Vector3 GetPositionGuiToWorld(Vector3 pos)
    {
        // The screen point's z is the distance from the GUI camera, and the main camera reuses it
        // as depth. The result's depth therefore follows the GUI camera's geometry.
        Vector3 cameraPos = m_GuiCamera.WorldToScreenPoint(pos);
        Vector3 worldPos = m_Camera.ScreenToWorldPoint(cameraPos);

        return worldPos;
    }

    /// <summary>
    /// スクリーン座標をワールド座標に変換
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public Vector3 GetPositionScreenToWorld(Vector3 pos)
    {
        Vector3 worldPos = m_Camera.ScreenToWorldPoint( pos );

        return worldPos;
    }

    /// <summary>
    /// ワールド座標をGUI座標に変換
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public Vector3 GetPositionWorldToGui(Vector3 pos)
    {
        Vector3 cameraPos = m_Camera.WorldToScreenPoint(pos);
        Vector3 guiPos = m_GuiCamera.ScreenToWorldPoint(cameraPos);

        return guiPos;
    }

    /// <summary>
    /// GUIの画面サイズ横幅を取得
    /// </summary>
    /// <returns></returns>
    public float GetGUIWidth()
    {
        float width = 0;
        if(m_RootCustom)
        {
            width = m_RootCustom.manualWidth;
        }

        return width;
    }
}
