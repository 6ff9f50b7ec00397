/*
 * Keeps one persistent settings object whose values come from a JSON file in streaming assets. The
 * first instance to wake loads the file, publishes itself through the static instance and survives
 * scene loads, and any later copy destroys itself.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.IO;

[System.Serializable]
public class Config : MonoBehaviour
{
	public string ServerUrl = "http://localhost:3000";
	public string MqttUrl = "tcp://203.0.113.10:1883";
    public float playSpeed;

	public static Config instance;

	void Awake() {
	if (instance == null) {
			// The file is loaded before instance is assigned, so if reading or parsing throws,
			// instance stays null.
			updateConfig ();
			instance = this;
			DontDestroyOnLoad (gameObject);
		} else
			Destroy(gameObject);
	}

	public void updateConfig()
	{
        string path = Application.streamingAssetsPath + "/config.txt";
        var strFile = File.ReadAllText(path);
        // A key missing from the file overwrites the default with null or 0; for example, a file
        // without playSpeed leaves playSpeed at 0.
        this.ServerUrl = JsonConvert.DeserializeObject<Config.Data>(strFile).ServerUrl;
        this.playSpeed = JsonConvert.DeserializeObject<Config.Data>(strFile).playSpeed;
        this.MqttUrl = JsonConvert.DeserializeObject<Config.Data>(strFile).MqttUrl;
    }
    public class Data
    {
        public string ServerUrl { get; set; }
        public float playSpeed { get; set; }
        public string MqttUrl { get; set; }

        public Data()
        {
        }
    }
}
