using UnityEngine;
using Newtonsoft.Json;
using System.IO;

[System.Serializable]
public class Config : MonoBehaviour
{
	public string ServerUrl = "http://localhost:3000";
    public float playSpeed;

	public static Config instance;

	void Awake() {
	if (instance == null) {
			updateConfig ();
			instance = this;
			DontDestroyOnLoad (gameObject);
		} else
			Destroy(gameObject);
	}

	public void updateConfig()
	{
        string dir = Application.streamingAssetsPath + "/config.txt";
        var strFile = File.ReadAllText(dir);
        this.ServerUrl = JsonConvert.DeserializeObject<Config.Data>(strFile).ServerUrl;
        this.playSpeed = JsonConvert.DeserializeObject<Config.Data>(strFile).playSpeed;
    }
    public class Data
    {
        public string ServerUrl { get; set; }
        public float playSpeed { get; set; }

        public Data()
        {
        }
    }
}
