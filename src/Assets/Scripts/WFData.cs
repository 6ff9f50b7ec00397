/*
 * Holds the location list parsed from JSON and sends the request that closes the open panorama on
 * the server. Awake keeps the first instance as the static instance, Convert fills DLLocs for
 * WaterfallPano to read, and ClosePano posts to ServerUrl plus closePanoUrl, retrying every second
 * until the server confirms or the request is aborted.
 */
using UnityEngine;
using Newtonsoft.Json;
using BestHTTP;
using System;
using static VRData;

public class WFData : MonoBehaviour
{
	public static WFData instance;

	[System.Serializable]
	public class Location
	{
		public string title { get; set; }
		public string cover_url { get; set; }
		public string content_url { get; set; }
		public string description { get; set; }
		public string external_url { get; set; }
		public File[] panorama_list { get; set; }
	}
	[System.Serializable]
	public class LocsData
	{
		public Location[] locations { get; set; }
	}

	/// <summary>
	/// Null until Convert runs; WaterfallPano indexes its locations with LocInd.
	/// </summary>
	public LocsData DLLocs;

	public GameObject Nav;

	public string closePanoUrl;

	public void ClosePano()
	{
		ClosePanoRequest();
	}

	/// <summary>
	/// Sends a POST with no body. A refused reply, an error and both timeouts schedule this method
	/// again after one second through Invoke, which finds it by name, so renaming it breaks the
	/// retry; an abort ends the loop.
	/// </summary>
	void ClosePanoRequest()
	{
		HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + closePanoUrl), HTTPMethods.Post, (req, resp) =>
		{
			switch (req.State)
			{
				// The request finished without any problem.
				case HTTPRequestStates.Finished:
					Confirm confirm = new Confirm();
					confirm.ConvertRes(resp.DataAsText);
					if (confirm.IsSuccess)
					{
						// Success clears the status text.
						Nav.GetComponent<Nav>().ModeInfoChanged("", false);
					}
					else
					{
						Nav.GetComponent<Nav>().ModeInfoChanged(confirm.Message, true);
						Invoke("ClosePanoRequest", 1f);
					}
					break;

				// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
				case HTTPRequestStates.Error:
					Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
					if (req.Exception != null)
					{
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
					}
					else
					{
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題", true);
					}
					Invoke("ClosePanoRequest", 1f);
					break;

				// The request aborted, initiated by the user.
				case HTTPRequestStates.Aborted:
					Debug.LogWarning("Request Aborted!");
					break;

				// Connecting to the server is timed out.
				case HTTPRequestStates.ConnectionTimedOut:
					Debug.LogError("Connection Timed Out!");
					Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時", true);
					Invoke("ClosePanoRequest", 1f);
					break;

				// The request didn't finished in the given time.
				case HTTPRequestStates.TimedOut:
					Debug.LogError("Processing the request Timed Out!");
					Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時", true);
					Invoke("ClosePanoRequest", 1f);
					break;
			}
		});
		request.Timeout = TimeSpan.FromSeconds(30);
		request.DisableCache = true;
		request.Send();
	}

	/// <summary>
	/// The first instance wins; any later copy destroys its whole GameObject.
	/// </summary>
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else Destroy(gameObject);
	}
	public void Convert(string data)
	{
		// Replaces the whole list; earlier data is not merged.
		DLLocs = JsonConvert.DeserializeObject<LocsData>(data);
	}
}
