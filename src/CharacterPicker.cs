/*
 * On each left click, casts a ray from the main camera up to 50 units. Hitting an object with a
 * CharaBehavior in its children makes that object the pick: the old marker stops blinking and the
 * new one starts. A miss clears the pick, and a hit without a CharaBehavior changes nothing.
 */
using UnityEngine;


public class CharacterPicker : MonoBehaviour
{
	/// 選択されてるキャラクター
	public GameObject	_pickedObj;

	void Update () {
		if (Input.GetMouseButtonDown(0)) {
			// Read before the raycast so the old marker can be switched off afterwards.
			CharaBehavior lastPickedBehaivor = _pickedObj ? _pickedObj.GetComponentInChildren<CharaBehavior>() : null;

			Ray ray = new Ray();
			RaycastHit hitInfo = new RaycastHit ();

			ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			if (Physics.Raycast (ray, out hitInfo, 50.0f)) {
				GameObject obj = hitInfo.collider.gameObject;
				if (obj) {
					CharaBehavior behavior = obj.GetComponentInChildren<CharaBehavior>();
					if (behavior) {
						if (_pickedObj && lastPickedBehaivor) {
							lastPickedBehaivor.SendMessage("SetMarkerBlink", false);
						}
						behavior.SendMessage("SetMarkerBlink", true);
						_pickedObj = obj;
					}
				}
			} else {
				if (_pickedObj && lastPickedBehaivor) {
					lastPickedBehaivor.SendMessage("SetMarkerBlink", false);
				}
				_pickedObj = null;
			}
		}
	}
}
