// Stand-in for the platform's event-page SDK bridge (not the SDK): opens no page; events do nothing.
namespace com.snda.sysdev {
	public delegate void CloseDelegate();

	public static class ActSDKUnity {
		public static void InitUpgrade(string callbackObjectName, CloseDelegate onClose) {}
		public static void openAct(string url, string gameId, int areaId, string sessionId, string ext) {}
	}
}
