/*
 * Holds, as one shared instance, URL lists parsed from JSON: Convert replaces DLUrls with arrays
 * of open and private entries, each carrying one url.
 */
using System;
using UnityEngine;

using Newtonsoft.Json;

public class UrlData : MonoBehaviour
{
    public static UrlData instance;

    public UrlsData DLUrls = null;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Convert(string data)
    {
        DLUrls = JsonConvert.DeserializeObject<UrlsData>(data);
    }

    public class UrlsData
    {
        public Openurl[] openUrls;
        public Privateurl[] privateUrls;
    }

    public class Openurl
    {
        public string url;
    }

    public class Privateurl
    {
        public string url;
    }
}
