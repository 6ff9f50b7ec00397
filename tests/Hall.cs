// Test helper: the hall as a person meets it. The start's scene, on the server stand-in started in this process
// on free ports with the data the test writes; input goes through the start's commands, frames are pumped until
// a result shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Exhibition;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Hall : IDisposable
{
	/// <summary>
	/// Console output goes here once per process. It is synchronized because server and MQTT
	/// threads print too.
	/// </summary>
	static readonly StringWriter log = new StringWriter();
	readonly string data = Path.Combine(Path.GetTempPath(), "hall-" + Guid.NewGuid().ToString("N"));
	public readonly ExhibitionServer Server;
	public readonly string Url;
	public readonly int MqttPort = FreePort();

	static Hall()
	{
		Console.SetOut(TextWriter.Synchronized(log));
	}

	public Hall(Action<Hall> writeData = null, float playSpeed = 1)
	{
		// Url must be set before writeData, because Image builds its links from it.
		Url = "http://localhost:" + FreePort();
		writeData?.Invoke(this);
		Directory.CreateDirectory(data);
		Server = new ExhibitionServer(data, Url + "/", MqttPort);
		Server.Start();
		Directory.CreateDirectory(Application.streamingAssetsPath);
		// Written before Scene.Load so the scene reads this hall's addresses and play speed.
		File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "config.txt"),
			JsonConvert.SerializeObject(new { ServerUrl = Url, playSpeed, MqttUrl = "tcp://localhost:" + MqttPort }));
		// Cleared just before loading, so Log checks see only this hall's run.
		lock (log) log.GetStringBuilder().Clear();
		Scene.Load();
		Frames(2);
	}

	public static int FreePort()
	{
		// Port 0 lets the system pick one; the listener is stopped again so the server can bind
		// it.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>The sample video that ships with the server stand-in.</summary>
	public static string Video
	{
		get
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
			return Path.Combine(dir.FullName, "stubs", "Server", "data", "media", "sample.mp4");
		}
	}

	public static string Log { get { lock (log) return log.ToString(); } }

	public void Write(string path, object json) { Write(path, JsonConvert.SerializeObject(json)); }

	public void Write(string path, string text)
	{
		string file = Path.Combine(data, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, text);
	}

	public string Image(string name)
	{
		string file = Path.Combine(data, "img", name);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4, 5, 6, 7 });
		return Url + "/img/" + name;
	}

	public void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Engine.Frame();
			Thread.Sleep(5);
		}
	}

	/// <summary>Passes on each line as the start does, a frame after each.</summary>
	public void Do(params string[] lines)
	{
		foreach (var line in lines)
		{
			Commands.Handle(line);
			// A line the start cannot carry out is expected to log "> path:". For "click
			// Canvas/Login/LoginBtn" the check is on "> Canvas/Login/LoginBtn:".
			Assert.DoesNotContain("> " + line.Split(' ').ElementAtOrDefault(1) + ":", Log);
			Frames(1);
		}
	}

	public void Until(Func<bool> done, double seconds = 10)
	{
		var limit = DateTime.Now.AddSeconds(seconds);
		// Each pass runs a frame so the condition can change. The limit is wall-clock time, and a
		// timeout prints the whole log.
		while (!done())
		{
			Assert.True(DateTime.Now < limit, "timed out; log:\n" + Log);
			Frames(1);
		}
	}

	public void Wait(float seconds)
	{
		float since = Time.time;
		// Counted in engine time, so frames keep running during the wait.
		Until(() => Time.time > since + seconds);
	}

	/// <summary>Points the hall at a server that answers nothing, passes on the line, and checks that the list it opens
	/// is asked for once in 2.5 s, not again while the first request waits.</summary>
	public void AsksOnceOfASlowServer(string line)
	{
		using (var slow = new Mute(false))
		{
			// Switched after the scene has loaded, so only requests made from now on go to the
			// silent server.
			Config.instance.ServerUrl = slow.Url;
			Do(line);
			Until(() => slow.Requests == 1);
			Wait(2.5f);
			Assert.Equal(1, slow.Requests);
		}
	}

	public static GameObject Go(string path) { return Commands.Find(path); }

	public static int Rows(string path) { return Go(path).transform.childCount; }

	public static bool Shown(string path) { return Go(path) != null && Go(path).activeInHierarchy; }

	public static string Text(string path) { return Go(path).GetComponent<Text>().text; }

	public static Text Mode { get { return Go("Canvas/Nav/Mode").GetComponent<Text>(); } }

	/// <summary>Waits for the mode line to read text.</summary>
	public void ModeIs(string text) { Until(() => Mode.text == text); }

	/// <summary>Waits for the n-th request of that method and path to reach the server.</summary>
	public ExhibitionServer.Received Got(string method, string path, int n = 1)
	{
		ExhibitionServer.Received found = null;
		// n = 1 gives the first matching request, n = 2 the second. Requests is re-read as a fresh
		// copy each frame.
		Until(() => (found = Server.Requests.Where(r => r.Method == method && r.Path == path).Skip(n - 1).FirstOrDefault()) != null);
		return found;
	}

	public void LogIn()
	{
		Do("type Canvas/Login/Ac staff", "type Canvas/Login/Pw secret", "click Canvas/Login/LoginBtn");
		Until(() => Shown("Canvas/Zone"));
	}

	public void Dispose()
	{
		// The engine's state is static, so the next Hall starts from an empty scene only after
		// this.
		Engine.Reset();
		Server.Dispose();
		Directory.Delete(data, true);
	}
}

/// <summary>A server that counts the requests it gets: it holds each open and answers none (a slow server), or answers
/// each with a line that is not HTTP (an erroring one).</summary>
public sealed class Mute : IDisposable
{
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	readonly List<Socket> held = new List<Socket>();
	int requests;

	public Mute(bool error)
	{
		listener.Start();
		Accept(error);
	}

	public string Url { get { return "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port; } }

	/// <summary>
	/// Incremented on the accept thread and read on the test thread.
	/// </summary>
	public int Requests { get { return Volatile.Read(ref requests); } }

	async void Accept(bool error)
	{
		try
		{
			while (true)
			{
				var socket = await listener.AcceptSocketAsync();
				// One read counts one request per connection; later requests on the same
				// connection are not counted.
				await socket.ReceiveAsync(new byte[8192], SocketFlags.None);
				Interlocked.Increment(ref requests);
				// Held sockets stay open unanswered until Dispose, so the client keeps waiting.
				if (!error) lock (held) held.Add(socket);
				else
				{
					// This is not a valid status line, so the client gets a protocol error.
					socket.Send(System.Text.Encoding.ASCII.GetBytes("?\r\n\r\n"));
					socket.Close();
				}
			}
		}
		catch (Exception) { }
	}

	public void Dispose()
	{
		listener.Stop();
		lock (held) held.ForEach(s => s.Close());
	}
}
