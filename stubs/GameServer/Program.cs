// Stand-in for the game's server and the platform's servers (not the real game): see README.md.
namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			return 0;
		}
	}
}
