// Starts the exhibition server stand-in: dotnet run --project stubs/Server -- [dataDir] [httpPrefix] [mqttPort]
using System;
using System.IO;
using System.Threading;

namespace Exhibition
{
	static class Program
	{
		static void Main(string[] args)
		{
			string dataDir = args.Length > 0 ? args[0] : Path.Combine("stubs", "Server", "data");
			string prefix = args.Length > 1 ? args[1] : "http://localhost:3000/";
			int port = args.Length > 2 ? int.Parse(args[2]) : 1883;
			var done = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
			using (var server = new ExhibitionServer(Path.GetFullPath(dataDir), prefix, port))
			{
				server.Start();
				Console.WriteLine("exhibition server stand-in: " + prefix + " (data " + dataDir + "), MQTT broker on port " + port);
				done.Wait();
			}
		}
	}
}
