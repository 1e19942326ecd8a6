/*
 * Immediate-mode test panel whose buttons send FoxPlugin conversion and LTV events, using a
 * conversion ID and an ad ID edited in two text fields.
 */
using UnityEngine;

public class touchPanel : MonoBehaviour {

	private GUILayoutOption buttonWidth;
	private GUILayoutOption buttonHeight;
	private int spaceHeight;
	
	private string cvId = "207";
	private string adId = "ad43721890";



	// Use this for initialization
	void Start () {

		buttonWidth = GUILayout.Width(300);
		buttonHeight = GUILayout.Height(60);
		spaceHeight = 10;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI()
	{

		GUILayout.BeginArea(new Rect(10, 10, 410, 450));



		if(GUILayout.Button("sendConversion", buttonWidth, buttonHeight))
		{
			Debug.Log ("start sendConversion");

			FoxPlugin.sendConversion(@"http://www.yahoo.co.jp");

		}


		GUILayout.Space(spaceHeight);

		GUILayout.BeginHorizontal();

		// TextField returns the edited text on each OnGUI pass, so assigning the result back keeps
		// the fields' contents across frames.
		cvId = GUILayout.TextField(cvId, GUILayout.Width(200), GUILayout.Height(30));
		adId = GUILayout.TextField(adId, GUILayout.Width(200), GUILayout.Height(30));

		GUILayout.EndHorizontal();

		GUILayout.Space(spaceHeight);

		if(GUILayout.Button("sendLtv", buttonWidth, buttonHeight))
		{
			Debug.Log ("start sendLtv");

			// int.Parse throws FormatException if the cvId field holds anything but an integer.
			FoxPlugin.sendLtv(int.Parse(cvId), adId);

		}


		GUILayout.Space(spaceHeight);
		
		
		if(GUILayout.Button("sendLtv parm add", buttonWidth, buttonHeight))
		{
			Debug.Log ("start sendLtv parm add");
			
			// The parameter is added before sendLtv, and adId is overwritten with a fixed value,
			// so the text field shows that value from the next frame on.
			FoxPlugin.addParameter("parmsample", @"val4317289");

			// フリーテキスト値 上の項目は送らない為、IDFAは更新しないと思われる
			adId = "436278194632718";
			
			FoxPlugin.sendLtv(int.Parse(cvId), adId);	
			
		}

		GUILayout.Space(spaceHeight);
		
		if(GUILayout.Button("sendLtv parm add", buttonWidth, buttonHeight))
		{
			Debug.Log ("start sendLtv parm add two");

            FoxPlugin.addParameter("parmsample2", @"valtu9rqhtugiqr");
			FoxPlugin.addParameter("parmsample3", @"val437151");

            adId = "5734829";
            FoxPlugin.sendLtv(int.Parse(cvId), adId);
        }

		GUILayout.EndArea();
		
	}
}
