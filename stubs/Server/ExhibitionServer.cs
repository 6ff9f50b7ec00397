// Stand-in for the exhibition server (a server that commands other machines is not rebuilt).
// GET answers files from a data folder; POST prints what was posted and answers as the server confirms;
// an MQTT broker carries the remote-control orders. Every request and message is printed and kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;

namespace Exhibition
{
	public class ExhibitionServer : IDisposable
	{
		public class Received
		{
			public string Method, Path, Body;
			public Dictionary<string, string> Form;
		}

		readonly string dataDir;
		readonly HttpListener http = new HttpListener();
		readonly MqttServer broker;
		readonly List<Received> requests = new List<Received>();
		readonly List<KeyValuePair<string, string>> messages = new List<KeyValuePair<string, string>>();

		public ExhibitionServer(string dataDir, string httpPrefix, int mqttPort)
		{
			this.dataDir = dataDir;
			http.Prefixes.Add(httpPrefix);
			var options = new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(mqttPort)
				.WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback).Build();
			broker = new MqttServerFactory().CreateMqttServer(options);
			broker.InterceptingPublishAsync += e =>
			{
				string payload = e.ApplicationMessage.ConvertPayloadToString();
				lock (messages) messages.Add(new KeyValuePair<string, string>(e.ApplicationMessage.Topic, payload));
				Print("[mqtt] " + e.ApplicationMessage.Topic + " " + payload);
				return Task.CompletedTask;
			};
		}

		/// <summary>What was asked of the server, in order.</summary>
		public List<Received> Requests { get { lock (requests) return requests.ToList(); } }

		/// <summary>The MQTT messages published through the broker (topic, payload), in order.</summary>
		public List<KeyValuePair<string, string>> Messages { get { lock (messages) return messages.ToList(); } }

		public void Start()
		{
			http.Start();
			broker.StartAsync().Wait();
			Task.Run(Serve);
		}

		public void StopBroker() { broker.StopAsync().Wait(); }

		public void StartBroker() { broker.StartAsync().Wait(); }

		public void Dispose()
		{
			http.Close();
			broker.StopAsync().Wait();
			broker.Dispose();
		}

		static void Print(string line)
		{
			lock (Console.Out) Console.WriteLine(line);
		}

		async Task Serve()
		{
			while (http.IsListening)
			{
				HttpListenerContext context;
				try { context = await http.GetContextAsync(); }
				catch (Exception) { return; }
				try { Answer(context); }
				catch (Exception e) { Print("[http] " + e.Message); }
			}
		}

		void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			var got = new Received { Method = request.HttpMethod, Path = request.Url.AbsolutePath };
			string query = request.Url.Query.TrimStart('?');
			int status = 200;
			byte[] answer;
			if (got.Method == "POST")
			{
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) got.Body = reader.ReadToEnd();
				string empty = null;
				if ((request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
				{
					got.Form = got.Body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
						.ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
					empty = got.Form.Where(f => f.Value.Length == 0).Select(f => f.Key).FirstOrDefault();
				}
				string text = empty == null ? "{\"IsSuccess\":true,\"Message\":\"\"}" : "{\"IsSuccess\":false,\"Message\":\"" + empty + " 不可空白\"}";
				answer = Encoding.UTF8.GetBytes(text);
				Print("[http] POST " + got.Path + " " + (got.Form == null ? got.Body : string.Join(" ", got.Form.Select(f => f.Key + "=" + f.Value))) + " -> " + text);
			}
			else
			{
				string file = Path.Combine(dataDir, got.Path.Trim('/'));
				if (query.Length > 0) file = Path.Combine(file, query);
				answer = File.Exists(file) ? File.ReadAllBytes(file) : null;
				if (answer == null)
				{
					status = 404;
					answer = Encoding.UTF8.GetBytes("not found");
				}
				Print("[http] GET " + request.Url.PathAndQuery + " -> " + status);
			}
			lock (requests) requests.Add(got);
			context.Response.StatusCode = status;
			context.Response.ContentLength64 = answer.Length;
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		}
	}
}
