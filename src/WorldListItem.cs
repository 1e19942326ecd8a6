/*
 * Write-only properties push a world entry's values into assigned widgets. WorldMenu sets the
 * sprite name and logs it verbosely. WorldName and WorldStatus set label text.
 */
using UnityEngine;

public class WorldListItem : MonoBehaviour {
	#region member var
	public UISprite _worldMenu;
	public UILabel _worldName;
	public UILabel _worldStatus;

	#endregion
	public string WorldMenu {
		set{
			DebugUtils.Log("#### world : "+ value ,eDebugLogLevel.Verbose);
			_worldMenu.spriteName = value;
		}
	}
	public string WorldName{
		set { 
			_worldName.text = value;
		}
	}
	public string WorldStatus{
		set {
			_worldStatus.text = value;
		}
	}
}
