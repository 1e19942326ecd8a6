/*
 * Start and Update are empty. GUI switches the sequence to SampleGUIViewer.
 */
using UnityEngine;

public class DebugSceneMenu : MonoBehaviour
{

	void Start () {
	}

	void Update () {
	}

	private void GUI () {
		SequenceManager.ChangeSequence("SampleGUIViewer");
	}
}
