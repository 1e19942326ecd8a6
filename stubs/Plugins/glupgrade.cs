// Stand-in for the platform's app/resource updater SDK (not the SDK): online, and "no update".
using System;

public static class glupgrade {
	// The game's download/MD5 progress callbacks (JSON text); the stand-in never calls them.
	public class Callback {
		public Action<string> _onDownloadStart;
		public Action<string> _onDownloadChange;
		public Action<string> _onDownloadFinish;
		public Action<string> _onDownloadCancel;
		public Action<string> _onMD5CheckStart;
		public Action<string> _onMD5CheckFinish;
		public Action<string> _onError;
	}

	static readonly Callback _callback = new Callback();

	public static void gluInit() {}
	public static Callback getCallback() { return _callback; }
	public static int checkNetworkStatus() { return 1; }	// not 0: connected
	public static int InitUpgrade() { return 0; }		// 0: no update
	public static void startUpdate() {}
	public static void stopUpdate() {}
}
