/*
 * Applies one of four fixed camera presets in Awake, and Awake always selects preset 3,
 * overwriting the static field.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour {
	public static int cameraMode=0;

	void Awake(){
		cameraMode = 3;
		ChangeCameraMode ();
	}
	void Update () {
	}
	void ChangeCameraMode(){
		Camera cam = GetComponent<Camera> ();
		switch(cameraMode){
		case 0:
			cam.fieldOfView = 10f;
			cam.transform.position =  new Vector3(0,24,-29.5f);
			cam.transform.eulerAngles =new Vector3(40,0,0);
			break;
		case 1:
			cam.fieldOfView = 30f;
			cam.transform.position =  new Vector3(0,11,-7.5f);
			cam.transform.eulerAngles=new Vector3(60,0,0);
			break;
		case 2:
			cam.fieldOfView = 30f;
			cam.transform.position =  new Vector3(4,9.5f,-10f);
			cam.transform.eulerAngles=new Vector3(45,-21,0);
			break;
		case 3:
			cam.fieldOfView = 8f;
			cam.transform.position =  new Vector3(0,34.4f,-29.5f);
			cam.transform.eulerAngles=new Vector3(50,0,0);
			break;

		default:
			break;
		}

		// The offset is added after every case, including unknown modes, so preset 3 ends at (4.5,
		// 34.4, -27.25).
		base.camera.transform.position += new Vector3 (4.5f,0,2.25f);
	}


}
