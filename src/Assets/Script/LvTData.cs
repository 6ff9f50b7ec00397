/*
 * Singleton holder for a parsed lives list like LvData, but its Live uses lowercase public fields.
 * Newtonsoft matches JSON keys to either form case-insensitively when reading, while serializing
 * writes these lowercase names.
 */
using BestHTTP;
using Newtonsoft.Json;
using System;
using UnityEngine;

public class LvTData : MonoBehaviour
{
    public class LivesData
    {
        public Live[] lives;
    }
    public class Live
    {
        public string title;
        public string description;
        public string feed;
    }
    public LivesData DLLives;
    public static LvTData instance;
    private void Awake()
    {

        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Only the first instance survives; later copies destroy their GameObject.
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
