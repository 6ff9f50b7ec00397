/*
 * Keeps one MQTT connection open while the component lives. Start creates a client with a random
 * client id, hooks its events and connects; Update reconnects whenever the link is down; OnDisable
 * and OnApplicationQuit disconnect. On connect the client subscribes to every topic under
 * braranor. Publish sends fire-and-forget messages only while connected.
 */
using MqttLib;
using System;
using UnityEngine;

public class MqttHelper : MonoBehaviour {
    private IMqtt _client;
    /// <summary>
    /// Set by the first message handled and cleared on the next Update, so at most one message per
    /// frame is logged and others arriving in the meantime are skipped.
    /// </summary>
    private bool isInvoke;

    private void Start() {
        _client = MqttClientFactory.CreateClient(Config.instance.MqttUrl, Guid.NewGuid().ToString(), "YOUR_MQTT_USERNAME", "YOUR_MQTT_PASSWORD", null);
        _client.Connected += _client_Connected;
        _client.ConnectionLost += _client_ConnectionLost;
        _client.PublishArrived += _client_PublishArrived;

        if (Application.isEditor) {
            Debug.Log("Client connecting\n");
        }

        _client.Connect(true);
    }

    private void OnDisable() {
        Stop();
    }

    private void OnApplicationQuit() {
        Stop();
    }

    private void Update() {
        // Checked every frame, so a lost link is retried every frame.
        if (!_client.IsConnected) {
            _client.Connect(true);
        }

        if (isInvoke) {
            isInvoke = false;
        }
    }

    private bool _client_PublishArrived(object sender, PublishArrivedArgs e) {
        if (!isInvoke) {
            if (Application.isEditor) {
                if (e.Topic == @"braranor/270/vr/control") { print("Topic: 270/vr/control, Payload : "); }
                if (e.Topic == @"braranor/wall/lv/control") { print("Topic: wall/lv/control, Payload : "); }
                if (e.Topic == @"braranor/270/lv/control") { print("Topic: 270/lv/control, Payload : "); }
                if (e.Topic == @"braranor/270/flyput/control") { print("Topic: 270/flyput/control, Payload : "); }
                print(e.Payload.ToString());
            }

            isInvoke = true;
        }
        return true;
    }

    private void _client_ConnectionLost(object sender, EventArgs e) {
        Debug.Log("Client connection lost\n");
    }

    private void _client_Connected(object sender, EventArgs e) {
        if (Application.isEditor) {
            Debug.Log("Client connected\n");
        }

        // The trailing # matches all subtopics, and FireAndForget is QoS 0.
        _client.Subscribe("braranor/#", QoS.FireAndForget);
    }

    private void Stop() {
        if (_client.IsConnected) {
            Debug.Log("Client disconnecting\n");

            _client.Disconnect();

            Debug.Log("Client disconnected\n");
        }
    }


    public void Publish(string topic, string msg) {
        if (_client.IsConnected) {
            // Messages are not retained, and while disconnected they are dropped without notice.
            _client.Publish(topic, msg, QoS.FireAndForget, false);
        }
    }



}
