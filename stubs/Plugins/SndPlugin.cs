// Stand-in for the platform's ad SDK bridge (not the SDK): shows nothing.
public static class SndPlugin {
	public static void SNDAD() {}
}
