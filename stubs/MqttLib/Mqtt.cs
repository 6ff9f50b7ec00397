// Replacement for MqttLib (not the real library), over the MQTTnet client: the members MqttHelper calls.
// Connect does not wait: it starts one attempt at a time, so that calling it every frame never holds the frame loop up.
using System;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;

namespace MqttLib
{
	public enum QoS { FireAndForget = 0 }

	public delegate void ConnectionDelegate(object sender, EventArgs e);

	public delegate bool PublishArrivedDelegate(object sender, PublishArrivedArgs e);

	public class PublishArrivedArgs : EventArgs
	{
		public PublishArrivedArgs(string topic, string payload) { Topic = topic; Payload = payload; }
		public string Topic { get; }
		public string Payload { get; }
	}

	public interface IMqtt
	{
		event ConnectionDelegate Connected;
		event ConnectionDelegate ConnectionLost;
		event PublishArrivedDelegate PublishArrived;
		bool IsConnected { get; }
		void Connect(bool cleanStart);
		void Disconnect();
		void Subscribe(string topic, QoS qos);
		void Publish(string topic, string payload, QoS qos, bool retained);
	}

	public static class MqttClientFactory
	{
		/// <param name="connString">tcp://host:port</param>
		public static IMqtt CreateClient(string connString, string clientId, string username, string password, object persistence)
		{
			return new Client(new Uri(connString), clientId, username, password);
		}
	}

	class Client : IMqtt
	{
		readonly IMqttClient client = new MQTTnet.MqttClientFactory().CreateMqttClient();
		readonly MqttClientOptionsBuilder options;
		int connecting;

		public event ConnectionDelegate Connected;
		public event ConnectionDelegate ConnectionLost;
		public event PublishArrivedDelegate PublishArrived;

		public Client(Uri address, string clientId, string username, string password)
		{
			options = new MqttClientOptionsBuilder().WithTcpServer(address.Host, address.Port).WithClientId(clientId)
				.WithCredentials(username, password).WithTimeout(TimeSpan.FromSeconds(5));
			client.ConnectedAsync += e =>
			{
				Connected?.Invoke(this, EventArgs.Empty);
				return Task.CompletedTask;
			};
			client.DisconnectedAsync += e =>
			{
				if (e.ClientWasConnected) ConnectionLost?.Invoke(this, EventArgs.Empty);
				return Task.CompletedTask;
			};
			client.ApplicationMessageReceivedAsync += e =>
			{
				PublishArrived?.Invoke(this, new PublishArrivedArgs(e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString()));
				return Task.CompletedTask;
			};
		}

		public bool IsConnected { get { return client.IsConnected; } }

		public void Connect(bool cleanStart)
		{
			if (Interlocked.Exchange(ref connecting, 1) == 1) return;
			var o = options.WithCleanSession(cleanStart).Build();
			Task.Run(async () =>
			{
				try { await client.ConnectAsync(o); }
				catch (Exception) { }
				finally { connecting = 0; }
			});
		}

		public void Disconnect() { client.DisconnectAsync().Wait(TimeSpan.FromSeconds(2)); }

		public void Subscribe(string topic, QoS qos) { client.SubscribeAsync(topic, (MqttQualityOfServiceLevel)qos); }

		public void Publish(string topic, string payload, QoS qos, bool retained)
		{
			client.PublishStringAsync(topic, payload, (MqttQualityOfServiceLevel)qos, retained);
		}
	}
}
