// The start: loads the scene and runs the frame loop until Application.Quit or the end of input,
// passing on the commands read from standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		Console.OutputEncoding = System.Text.Encoding.UTF8;
		var lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.Add("quit");
		}) { IsBackground = true }.Start();
		Scene.Load();
		Engine.Run(() =>
		{
			if (Time.time >= Commands.WaitUntil && lines.TryTake(out var line)) Commands.Handle(line);
		}, 15);
	}
}
