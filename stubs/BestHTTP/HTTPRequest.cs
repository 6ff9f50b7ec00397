// Replacement for BestHTTP (not the real library), over System.Net.Http: the members the scripts call.
// Callbacks run on the main thread in the frame loop, through a MonoBehaviour whose Update calls back, as in BestHTTP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post }

	public enum HTTPRequestStates { Initial, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	/// <summary>
	/// Only the body and a success flag, where BestHTTP's response also gives the status code,
	/// message and headers.
	/// </summary>
	public class HTTPResponse
	{
		public byte[] Data { get; internal set; }
		public bool IsSuccess { get; internal set; }
		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
	}

	public class HTTPUpdateDelegator : MonoBehaviour
	{
		static HTTPUpdateDelegator instance;
		readonly ConcurrentQueue<Action> callbacks = new ConcurrentQueue<Action>();

		internal static HTTPUpdateDelegator Instance
		{
			get
			{
				if (instance == null) instance = new GameObject("HTTP Update Delegator").AddComponent<HTTPUpdateDelegator>();
				return instance;
			}
		}

		internal void Post(Action callback) { callbacks.Enqueue(callback); }

		void Update()
		{
			while (callbacks.TryDequeue(out var callback)) Engine.Guard(callback);
		}
	}

	public class HTTPRequest
	{
		class ConnectTimeoutException : Exception { }

		readonly Uri uri;
		readonly HTTPMethods method;
		readonly OnRequestFinishedDelegate callback;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		List<KeyValuePair<string, string>> fields;

		public TimeSpan Timeout = TimeSpan.FromSeconds(60);
		public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
		/// <summary>
		/// Kept but never read: nothing is cached here, whereas BestHTTP uses it to bypass its
		/// response cache.
		/// </summary>
		public bool DisableCache;
		public byte[] RawData;
		public HTTPRequestStates State { get; private set; }
		public Exception Exception { get; private set; }

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			method = methodType;
			this.callback = callback;
		}

		public void SetHeader(string name, string value) { headers[name] = value; }

		// Fields go as a url-encoded form, in place of RawData and of a Content-Type set by hand.
		public void AddField(string fieldName, string value)
		{
			(fields ??= new List<KeyValuePair<string, string>>()).Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Processing;
			var delegator = HTTPUpdateDelegator.Instance;
			Task.Run(async () =>
			{
				HTTPResponse response = null;
				try
				{
					response = await Fetch();
					State = HTTPRequestStates.Finished;
				}
				catch (HttpRequestException e) when (e.InnerException is ConnectTimeoutException) { State = HTTPRequestStates.ConnectionTimedOut; }
				catch (OperationCanceledException) { State = HTTPRequestStates.TimedOut; }
				catch (Exception e)
				{
					Exception = e;
					State = HTTPRequestStates.Error;
				}
				delegator.Post(() => callback(this, response));
			});
			return this;
		}

		async Task<HTTPResponse> Fetch()
		{
			// A new handler and client for each request, so no connection is reused, unlike
			// BestHTTP, which keeps connections to a server open for later requests.
			var handler = new SocketsHttpHandler { UseCookies = false, ConnectCallback = Connect };
			using (var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
			using (var cancel = new CancellationTokenSource(Timeout))
			using (var message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri))
			{
				if (fields != null) message.Content = new FormUrlEncodedContent(fields);
				else if (RawData != null || method == HTTPMethods.Post) message.Content = new ByteArrayContent(RawData ?? new byte[0]);
				foreach (var h in headers)
				{
					if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						if (fields == null && message.Content != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
					}
					else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using (var reply = await client.SendAsync(message, cancel.Token))
					return new HTTPResponse { Data = await reply.Content.ReadAsByteArrayAsync(cancel.Token), IsSuccess = reply.IsSuccessStatusCode };
			}
		}

		async ValueTask<System.IO.Stream> Connect(SocketsHttpConnectionContext context, CancellationToken token)
		{
			var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			using (var limit = CancellationTokenSource.CreateLinkedTokenSource(token))
			{
				limit.CancelAfter(ConnectTimeout);
				try
				{
					await socket.ConnectAsync(context.DnsEndPoint, limit.Token);
				}
				catch (OperationCanceledException) when (!token.IsCancellationRequested)
				{
					socket.Dispose();
					throw new ConnectTimeoutException();
				}
				catch
				{
					socket.Dispose();
					throw;
				}
			}
			return new NetworkStream(socket, true);
		}
	}
}
