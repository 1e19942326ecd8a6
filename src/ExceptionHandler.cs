/*
 * On start, fills two labels with AppInit's log and stack text, puts the stack label under the
 * message label, then pauses any battle and breaks into the editor.
 */
using UnityEngine;

public class ExceptionHandler : MonoBehaviour
{
	void Start()
	{
		GameObject objLab = GameObject.Find("Panel/ExceptionLabel");
		UILabel uiLab = null;
		if(objLab) {
			uiLab = objLab.GetComponent<UILabel>();
		}

		GameObject objStk = GameObject.Find("Panel/ExceptionStack");
		UILabel uiStk = null;
		if(objStk) {
			uiStk = objStk.GetComponent<UILabel>();
		}

		if(uiLab && uiStk) {
			uiLab.text = AppInit.logMsg;
			Vector3 pos = objLab.transform.position;
			// The offset grows with the message label's relative height, so taller text pushes the
			// stack lower.
			pos.y -= uiLab.relativeSize.y * 50f / 640;
			objStk.transform.position = pos;
			uiStk.text = AppInit.stackMsg;
		}

		// デバッグ用 各類ボタン押せないようにして ブレークする
		if(BattleManager.Get()) {
			BattleManager.Get().PauseGame(true);
			Debug.Break();
		}
	}
}
