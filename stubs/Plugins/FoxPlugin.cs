// Stand-in for the F.O.X ad-conversion SDK (not the SDK): records and sends nothing.
public static class FoxPlugin {
	public static void addParameter(string key, string value) {}
	public static void sendConversion(string url) {}
	public static void sendLtv(int cvId, string buid) {}
	public static void sendStartSession() {}
	public static void sendEndSession() {}
}
