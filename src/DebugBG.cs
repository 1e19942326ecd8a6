/*
 * On Awake, activates the debug background only when _showDebugBG is set.
 */
using UnityEngine;


public class DebugBG : MonoBehaviour {

	// デバッグ用BGを表示するかどうか
	public GameObject	_debugBG;
	public bool		   _showDebugBG;
	
	void Awake() {
		if( _showDebugBG )_debugBG.SetActive(true);
		else              _debugBG.SetActive(false);
	}
}
