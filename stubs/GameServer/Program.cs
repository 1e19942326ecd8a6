// Stand-in for the game's server and the platform's servers (not the real game): run on its own with the
// port as argument (0 or none picks a free one); the start and the tests use Server.Start in-process.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 0;
			using Server server = Server.Start(port);
			Console.WriteLine("GameServer listening on " + server.BaseUrl);
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
			stop.WaitOne();
			return 0;
		}
	}
}
