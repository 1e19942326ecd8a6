using UnityEngine;

/// <summary>
/// Only sets up layout options; it draws nothing.
/// </summary>
public class touchPanelAnalytics : MonoBehaviour {
	
	private GUILayoutOption buttonWidth;
	private GUILayoutOption buttonHeight;
	
	
	// Use this for initialization
	void Start () {
				
		buttonWidth = GUILayout.Width(300);
		buttonHeight = GUILayout.Height(60);

	}
	
	// Update is called once per frame
	void Update () {
	
	}	


}
