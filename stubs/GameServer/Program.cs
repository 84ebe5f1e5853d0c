// The game server stand-in's console entry: runs the server until standard input closes or reads "quit".
namespace GameServer
{
	using System;

	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 0;
			var server = Server.Start(port);
			Console.WriteLine("GameServer listening on " + server.Url);
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
			server.Stop();
		}
	}
}
