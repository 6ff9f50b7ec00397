/*
 * Loads a list of addresses from the server and then lets the user post parts of it back. While
 * the object is enabled, OnEnable polls the list endpoint once a second until a response finishes.
 * ConvertListsData then stores the parsed lists in DLUrls and reveals Btns, and the click handlers
 * post to the public or private endpoints and report the outcome through Nav's ModeInfoChanged.
 * Failures of the list request appear as popups built from PopPre, while failures of the posts go
 * to Nav. OnDisable hides Btns and stops polling, so each enable starts a fresh load.
 */
using UnityEngine;
using JW;
using BestHTTP;
using UnityEngine.UI;
using UnityEngine.Events;
using Newtonsoft.Json;

public class BrowseMenu : MonoBehaviour {

	/// <summary>
	/// Filled by ConvertListsData from UrlData's shared instance; SendPublicRequest reads its
	/// openUrls, so it is null until a list has loaded.
	/// </summary>
	public UrlData.UrlsData DLUrls;
	
	public GameObject Nav;
	public GameObject MonitorMenu;

	public string UrlsListUrl;
	public string PublicUrl;
	public string PrivateUrl;

	public GameObject Btns;

	public GameObject PopPre;
	public Vector3 PopLoc;

	/// <summary>
	/// Holds only the most recent popup; each new error overwrites the reference, and earlier
	/// popups stay in the scene.
	/// </summary>
	GameObject p;

	void SendListRequest () {
		// The address is Config's ServerUrl followed by UrlsListUrl, so Config's Awake must
		// already have set Config.instance.
		HTTPRequest request = new HTTPRequest(new System.Uri(Config.instance.ServerUrl+UrlsListUrl), (req, resp) =>{
			switch (req.State)
			{
				case HTTPRequestStates.Finished:
					// Polling stops on any finished response, even one whose body then fails to
					// parse. Errors and timeouts leave the one-second repeat running, so the list
					// is requested again.
					this.CancelInvoke("SendListRequest");
					try
					{
						ConvertListsData(resp.DataAsText);
					}
					catch(System.Exception e)
					{
						// The popup is parented to this object at PopLoc, and the prefab root must
						// carry a Text component for the next line.
						p = Instantiate (PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
						p.GetComponent<Text> ().text = "資料錯誤 : " + e.Message;
						p.SetActive (true);
                    }
				break;

				case HTTPRequestStates.Error:
					p = Instantiate (PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
					if (req.Exception != null)
						p.GetComponent<Text> ().text = "連線問題："+req.Exception;
					else
						p.GetComponent<Text> ().text = "連線問題";
					p.SetActive (true);
					Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    break;

				case HTTPRequestStates.Aborted:
					Debug.LogWarning("Request Aborted!");
					break;

				case HTTPRequestStates.ConnectionTimedOut:
					Debug.LogError("Connection Timed Out!");
					p = Instantiate (PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
					p.GetComponent<Text> ().text = "連線逾時";
					p.SetActive (true);
                    break;

				case HTTPRequestStates.TimedOut:
					Debug.LogError("Processing the request Timed Out!");
					p = Instantiate (PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
					p.GetComponent<Text> ().text = "處理逾時";
					p.SetActive (true);
                    break;
			}
		});
		request.Timeout = System.TimeSpan.FromSeconds(30);
		request.DisableCache = true;
		request.Send();
	}

	void ConvertListsData(string data)
	{
		UrlData.instance.Convert (data);
		DLUrls = UrlData.instance.DLUrls;
		// When the parsed lists come back null, nothing is shown and the buttons stay hidden.
		if (DLUrls != null) {
			// Exactly 4 private addresses are expected; any other count shows a warning popup, but
			// the buttons are still activated below.
			if (DLUrls.privateUrls.Length != 4) {
				p = Instantiate (PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
				p.GetComponent<Text> ().text = "資料錯誤 : 網址數量有異 ";
				p.SetActive (true);
			}
			Btns.SetActive (true);
		}
	}
		
	public void PublicClicked()
	{

		SendPublicRequest ();
	}

	public void MonitorClicked()
	{
		SendPrivateRequest ();
		// The view switches at once, without waiting for the private request; its result reaches
		// Nav later through the callback.
		Nav.GetComponent<Nav> ().ViewChanged (this.gameObject,MonitorMenu);
	}

	public void SendPublicRequest () {
		
		string url = Config.instance.ServerUrl + PublicUrl;
		string bodyJson = "";

		// DLUrls must already be set here; otherwise reading openUrls throws before any request is
		// sent.
		bodyJson = JsonConvert.SerializeObject (DLUrls.openUrls);
		HTTPRequest request = new HTTPRequest(new System.Uri(url), HTTPMethods.Post, (req, resp) =>
			{
				switch (req.State)
				{
				case HTTPRequestStates.Finished:
					Confirm check = new Confirm ();
					check.ConvertRes (resp.DataAsText);
					if (check.IsSuccess) {
						// Every ModeInfoChanged call in this class passes false on success and
						// true on failure.
						Nav.GetComponent<Nav> ().ModeInfoChanged ("資訊局系統導覽 ＞ 公開資訊網站", false);
					}
					else
					{
						Nav.GetComponent<Nav> ().ModeInfoChanged (check.Message, true);
					}
					break;

					case HTTPRequestStates.Error:
						Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
						if (req.Exception != null)
							Nav.GetComponent<Nav> ().ModeInfoChanged ("連線問題 : " + req.Exception.Message, true);
						else
							Nav.GetComponent<Nav> ().ModeInfoChanged ("連線問題", true);
						break;

					case HTTPRequestStates.Aborted:
						Debug.LogWarning("Request Aborted!");
						break;

					case HTTPRequestStates.ConnectionTimedOut:
						Debug.LogError("Connection Timed Out!");
						Nav.GetComponent<Nav> ().ModeInfoChanged ("連線逾時", true);
						break;

					case HTTPRequestStates.TimedOut:
						Debug.LogError("Processing the request Timed Out!");
						Nav.GetComponent<Nav> ().ModeInfoChanged ("處理逾時", true);
						break;
				}
			});
		// The body is the serialized open-address list, encoded as UTF-8 to match this header.
		request.SetHeader("Content-Type", "application/json; charset=UTF-8");
		request.RawData = System.Text.Encoding.UTF8.GetBytes(bodyJson);
		request.Timeout = System.TimeSpan.FromSeconds(30);
		request.DisableCache = true;
		request.Send();
	}

	public void SendPrivateRequest ()
	{
		// Unlike the public request, this POST sets no body or content type.
		HTTPRequest request = new HTTPRequest(new System.Uri(Config.instance.ServerUrl+PrivateUrl), HTTPMethods.Post, (req, resp) =>{
			switch (req.State)
			{
				case HTTPRequestStates.Finished:
					Confirm check = new Confirm ();
					check.ConvertRes (resp.DataAsText);
					if (check.IsSuccess) {
						Nav.GetComponent<Nav> ().ModeInfoChanged ("資訊局系統導覽 ＞ 公開資訊網站", false);
					}
					else
					{
						Nav.GetComponent<Nav> ().ModeInfoChanged (check.Message, true);
					}
					break;

				case HTTPRequestStates.Error:
					Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
					if (req.Exception != null)
						Nav.GetComponent<Nav> ().ModeInfoChanged ("連線問題 : "+req.Exception.Message, true);
					else
						Nav.GetComponent<Nav> ().ModeInfoChanged ("連線問題", true);
					break;

				case HTTPRequestStates.Aborted:
					Debug.LogWarning("Request Aborted!");
					break;

				case HTTPRequestStates.ConnectionTimedOut:
					Debug.LogError("Connection Timed Out!");
					Nav.GetComponent<Nav> ().ModeInfoChanged ("連線逾時", true);
					break;

				case HTTPRequestStates.TimedOut:
					Debug.LogError("Processing the request Timed Out!");
					Nav.GetComponent<Nav> ().ModeInfoChanged ("處理逾時", true);
					break;
			}
		});
		request.Timeout = System.TimeSpan.FromSeconds(30);
		request.DisableCache = true;
		request.Send();
	}

	void OnEnable()
	{
		// The first list request fires immediately and then repeats every second until a finished
		// response cancels it.
		this.InvokeRepeating ("SendListRequest", 0F, 1F);
	}
	void OnDisable()
	{
		// Hiding the buttons here means they reappear only after the next successful load.
		Btns.SetActive (false);
		this.CancelInvoke ("SendListRequest");
	}
}
