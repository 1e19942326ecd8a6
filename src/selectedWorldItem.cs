/*
 * Write-only properties copy a world's name and status strings directly into two assigned labels.
 */
using UnityEngine;

public class selectedWorldItem : MonoBehaviour {
	#region member var
	public UILabel _nameLabel;
	public UILabel _statusLabel;

	#endregion
	public string WorldName {
		set {
			_nameLabel.text = value;
		}
	}
	public string WorldStatus{
		set {
			_statusLabel.text = value;
		}
	}
}
