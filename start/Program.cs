// The start: stands in for the engine's part of running the game (its first scene and frame loop).
public static class Program
{
	public static int Main(string[] args)
	{
		System.Console.WriteLine("The game's scripts are not all in the build yet (README.md).");
		return 0;
	}
}
