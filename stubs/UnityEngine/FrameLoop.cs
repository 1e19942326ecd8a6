// Stand-in for the Unity engine (not Unity API): the frame loop that the engine runs.
namespace UnityEngine
{
	public static class FrameLoop
	{
	}
}
