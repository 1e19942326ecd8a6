/*
 * Keeps its GameObject across scene loads and logs a verbose close notice.
 */
using UnityEngine;

public class SndDelegate : MonoBehaviour {
	void Awake() {
		DontDestroyOnLoad( this.gameObject );
	}
	
	public static void onEventClose() {
		DebugUtils.Log ("##### onEventClose Called", eDebugLogLevel.Verbose);
	}

}
