// The example host's start: settings from the command line, scene "Intro", then one typed line at a time.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static void Main(string[] args)
	{
		string serverUrl = null, deviceId = "debug-device", userId = null, email = null, lang = "en";
		// Options come as flag and value pairs. An unknown flag is skipped together with its
		// value, and a flag at the end with no value is ignored.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--server": serverUrl = args[i + 1]; break;
				case "--device": deviceId = args[i + 1]; break;
				case "--user": userId = args[i + 1]; break;
				case "--email": email = args[i + 1]; break;
				case "--lang": lang = args[i + 1]; break;
			}
		}
		Host.Setup(serverUrl, deviceId, userId, email, lang);
		SceneManager.LoadScene("Intro");
		string line;
		// Reading stops at end of input, at a line that trims to "quit", or when the game asks to
		// quit.
		while (!Application.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			Console.WriteLine("> " + line);
			string output = Host.Execute(line);
			if (output.Length > 0) Console.WriteLine(output);
		}
		// The server is non-null only when Setup started it.
		Host.server?.Stop();
	}
}
