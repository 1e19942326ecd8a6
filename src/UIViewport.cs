/*
 * Each late frame, maps two world-space markers through the source camera into this camera's
 * normalized viewport rect and scales its orthographic size by the rect height; it does nothing
 * until both markers are set.
 */
using UnityEngine;

/// <summary>
/// Constrains the current camera to be within the specified bounds.
/// </summary>

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;
	
	Camera mCam;
	
	void Start() { mCam = camera; if (sourceCamera == null) sourceCamera = Camera.main; }

	void LateUpdate()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// On a 1000x500 screen, tl at (100,400) and br at (600,150) give x 0.1, y 0.3, width
			// 0.5 and height 0.5.
			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
				(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

			float size = fullSize * rect.height;

			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
