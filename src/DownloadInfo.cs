/*
 * Pairs a download index and file info with its client; progress shows as a padded percentage.
 */
using UnityEngine;

public class DownloadInfo {
	public	int	index;
	public	DeliverFileInfo	info;
	public	WebClient	www;
	public string getProgressText {
		get {
			if(www == null) {
				return string.Empty;
			}
			return string.Format("{0, 3}%", (int)(www.progress * 100f));
		}
	}
};
