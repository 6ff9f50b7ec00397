/*
 * Keeps one shared, parsed copy of a lives list as a singleton: the first instance to wake becomes
 * LvData.instance, and Convert replaces DLLives from a JSON string.
 */
using BestHTTP;
using Newtonsoft.Json;
using System;
using UnityEngine;

public class LvData : MonoBehaviour
{
    public class LivesData
    {
        public Live[] lives { get; set; }
    }
    public class Live
    {
        public string Title { get; set; }

        public string Description { get; set; }
        public string Feed { get; set; }
    }
    public LivesData DLLives;
    public static LvData instance;
    private void Awake()
    {

        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroys the whole GameObject of any later copy, not just this component.
            Destroy(this.gameObject);
        }
    }
    public void Convert(string data)
    {
        DLLives = JsonConvert.DeserializeObject<LivesData>(data);
        for (int i = 0; i < DLLives.lives.Length; i++)
        {

        }
    }
}
