// The start: stands in for the machine the game runs on: the server stand-in in-process and the settings of README.md.
using System;
using System.IO;
using System.Security.Cryptography;

public static class GameHost
{
	// Starts the server stand-in on a free port of 127.0.0.1 and points the settings at it.
	public static GameServer.Server Start()
	{
		Default("GAME_AES_KEY", RandomText(32));
		Default("GAME_AES_IV", RandomText(16));
		Default("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
		GameServer.Server server = GameServer.Server.Start(0);
		Environment.SetEnvironmentVariable("UNITY_WWW_REDIRECT", "127.0.0.1:" + server.Port);
		return server;
	}

	static void Default(string name, string value)
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
	}

	static string RandomText(int length)
	{
		const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		char[] c = new char[length];
		for (int i = 0; i < length; i++) c[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
		return new string(c);
	}
}
