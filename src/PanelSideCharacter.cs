/*
 * Forwards a side-panel character pick to the drag marker, which makes that character the
 * controlled one; inactive or null characters are ignored.
 */
using UnityEngine;

/// <summary>
/// 戦闘中のサイドキャラパネル。SideCharaItem で選んだキャラを操作キャラにする。
/// </summary>
public class PanelSideCharacter : MonoBehaviour
{
	/// <summary>
	/// キャラ選択(SideCharaItem.OnClickSelect から)。行動できないキャラは選べない。
	/// </summary>
	public void SelectCharacter(CharaBehavior chara)
	{
		if (chara == null || !chara._isActive) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		InterfaceManager.Get()._dragMarker.SelectCharacter(chara);
	}
}
