/*
 * On Start, finds the cameras on layer 9. It sets the first one's orthographic size to 320 and
 * destroys the Camera component of each further one, so a single camera remains on that layer.
 */
using System;
using UnityEngine;

/// <summary>
/// UI Camera に付ける。画面サイズが変わった時に、カメラ調整するもの
/// </summary>
public class GUICameraScript : MonoBehaviour {
    public GUICameraScript() {
    }
    // 初期化
    private void Start() {
        var num = 0;
        foreach (Camera camera in Camera.allCameras) {
            if (camera.gameObject.layer != 9) {
                continue;
            }
            ++num;
            if (num == 1) {
                // Orthographic size is half the view height, so the view is 640 units tall.
                const float cameraSize = 320.0f;
                camera.orthographicSize = cameraSize;
                DebugUtils.Log("GUI camera size set to " + cameraSize.ToString(), eDebugLogLevel.Verbose);
            } else {
                DebugUtils.Log("Extra GUI camera is found. Killing myself...", eDebugLogLevel.Verbose);
                // Only the Camera component is destroyed, not its GameObject.
                UnityEngine.Object.Destroy(camera);
            }
        }
    }
    // 更新
    private void Update() {
    }

}
