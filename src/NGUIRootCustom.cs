/*
 * Each frame, recomputes the UIRoot manualHeight from the screen's aspect ratio so that the screen
 * width in UI units falls between minimumWidth and maximumWidth, and switches off the root's
 * automatic sizing.
 */
using UnityEngine;

public class NGUIRootCustom : MonoBehaviour
{
	private UIRoot _uiRoot;

	public  int	minimumWidth = 960;
	public  int	maximumWidth = 1136;
	public  int	manualWidth = 960;

	void Awake()
	{
		_uiRoot = GetComponent<UIRoot>();
	}

	void Update()
	{
		CalcUIScale();
	}

	public void CalcUIScale()
	{
		if (_uiRoot)
		{
			int	ver = Screen.height;
			int	hor = Screen.width;
			
			// For a 1920x1080 screen, the width clamps to 1136 and the height becomes
			// 1080/1920*1136 = 639, or the root's minimumHeight if that is larger.
			int	multiple = Mathf.Clamp(hor, minimumWidth, maximumWidth);
			_uiRoot.manualHeight = Mathf.Max((int)(((float)ver/(float)hor)*multiple), _uiRoot.minimumHeight);
			// manualWidth is only written here, as output for other code to read; it is not fed
			// back into the calculation.
			manualWidth = (int)(((float)Screen.width/(float)Screen.height)*_uiRoot.manualHeight);
			
			_uiRoot.automatic = false;
		}
	}
}
