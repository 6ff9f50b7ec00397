/*
 * Loads a list of shows from the server, displays it as a paged table and starts a chosen show on
 * the server. While enabled, it polls InfosUrl once a second, with at most one request in flight,
 * until a response finishes; ConvertListsData then parses it into DLIfs and draws page 1. Pressing
 * a row's start button posts that Info to setUrl and a mode to ctrlUrl, then locks all start
 * buttons for three seconds. Post results go to Nav's ModeInfoChanged, and list failures show
 * popups from PopPre.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JW;
using BestHTTP;
using UnityEngine.UI;
using UnityEngine.Events;
using Newtonsoft.Json;

public class InfoClass : MonoBehaviour {

    /// <summary>
    /// InfoMenu assigns this and ModeTheme, choosing which list is loaded and the prefix used in
    /// the status text.
    /// </summary>
    public string InfosUrl;
    public string ModeTheme;
	public string modeDisplay;
    public string setUrl;
    public string ctrlUrl;

    public GameObject SingleToggle;

    /// <summary>
    /// True once a show has been started; SingleToggleChanged posts only while it is set, and new
    /// list data or re-enabling clears it.
    /// </summary>
    bool isInfoSet = false;

    int lastInd = 0;

    /// <summary>
    /// Indexed by the control mode, 0 or 1, to pick the suffix appended to the status text.
    /// </summary>
    public string[] SplitInfo = new string[2];

	public GameObject Nav;

    public InfoData DLIfs;

	public Vector3 tablePos;
	public float tableYOffset;
	public GameObject TableItemPre;
	public GameObject TableParent;
	public GameObject CurPage;
	public GameObject NextPageBtn;
	public GameObject PrePageBtn;

	public GameObject PopPre;
	public Vector3 PopLoc;

	GameObject p;
	/// <summary>
	/// Keeps at most one list request in flight while InvokeRepeating keeps firing every second;
	/// the callback clears it first, whatever the outcome.
	/// </summary>
	bool isListPending;

	void SendListRequest () {
		if (isListPending) return;
		isListPending = true;
		HTTPRequest request = new HTTPRequest(new System.Uri(Config.instance.ServerUrl+InfosUrl), (req, resp) =>{
			isListPending = false;
			switch (req.State)
			{
				case HTTPRequestStates.Finished:
					// Polling stops on a finished response even if parsing then throws and the
					// catch shows an error popup.
					this.CancelInvoke("SendListRequest");
					try
					{
					ConvertListsData(resp.DataAsText);
					}
					catch(System.Exception e)
					{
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

	public void ConvertListsData(string data)
	{
		// A new list invalidates any started show, so isInfoSet is cleared and the table is
		// redrawn from page 1.
		DLIfs = JsonConvert.DeserializeObject<InfoData> (data);
        isInfoSet = false;
        UpdateTable(1);
	}

	/// <summary>
	/// Rows currently on screen; they are destroyed and rebuilt on every page change.
	/// </summary>
	List<GameObject> li = new List<GameObject> ();
	/// <summary>
	/// Initial pager used by the page buttons until UpdateTable builds one from loaded data.
	/// </summary>
	Pager pg = new Pager (0,1,10,10);

	void UpdateTable(int page)
	{
		// The pager is rebuilt from the item count and the requested page, and the rows drawn run
		// from StartIndex through EndIndex inclusive.
		pg = new Pager (DLIfs.Infos.Length, page, 6, 10);
		CurPage.GetComponent<Text> ().text = pg.CurrentPage.ToString ();
		for (int i = 0; i < li.Count; i++) {
			Destroy (li [i]);
		}
		li.Clear ();
		for (int i = pg.StartIndex; i < pg.EndIndex + 1; i++) {
			int j = i - pg.StartIndex;
			// Rows stack downward from tablePos, tableYOffset apart; for example, the third row on
			// a page (j = 2) sits 2 * tableYOffset below it.
			Vector3 pos = new Vector3 (tablePos.x, tablePos.y - (j * tableYOffset), tablePos.z);
			GameObject g = Instantiate (TableItemPre, pos, Quaternion.identity, TableParent.transform);
			g.transform.Find ("Name").GetComponent<Text> ().text = DLIfs.Infos [i].Title;
			// This copy of i is for the closure: a for loop shares one variable, so capturing i
			// directly would give every button its final value.
			int x = i;
			g.transform.Find ("StartBtn").GetComponent<Button> ().onClick.AddListener (delegate {StartClicked (x); });
			li.Add (g);
		}

		PrePageBtn.SetActive (true);
		NextPageBtn.SetActive (true);
		// Both page buttons are shown first, then hidden when the current page equals the first or
		// the last page.
		if (pg.CurrentPage == pg.StartPage)
			PrePageBtn.SetActive (false);
		if (pg.CurrentPage == pg.EndPage)
			NextPageBtn.SetActive (false);
	}

	public void NextPageClicked()
	{
		if (pg.CurrentPage < pg.EndPage) {
			int page = pg.CurrentPage + 1;
			UpdateTable (page);
		}
	}

	public void PrePageClicked()
	{
		if (pg.CurrentPage > pg.StartPage) {
			int page = pg.CurrentPage - 1;
			UpdateTable (page);
		}
	}
	#region OnClicked
	/// <summary>
	/// ind indexes DLIfs.Infos, not the row's position on the page.
	/// </summary>
	void StartClicked(int ind)
    {
        isInfoSet = true;
        lastInd = ind;
        SendSetRequest(ind);
        // Toggle on sends mode 0 and off sends mode 1. The set and control posts are independent
        // and may complete in either order.
        if (SingleToggle.GetComponent<Toggle>().isOn)
        {
            SendCtrlRequest(0);
        }
        else
        {
            SendCtrlRequest(1);
        }
        StartCoroutine("delayAllBtn");
    }

    /// <summary>
    /// Locks every start button for 3 seconds to block repeated starts. OnDisable unlocks them in
    /// case deactivation stops this coroutine during the wait.
    /// </summary>
    IEnumerator delayAllBtn()
    {
        for (int i = 0; i < li.Count; i++)
        {
            li[i].transform.Find("StartBtn").GetComponent<Button>().interactable = false;
        }
        yield return new WaitForSeconds(3f);
        for (int i = 0; i < li.Count; i++)
        {
            li[i].transform.Find("StartBtn").GetComponent<Button>().interactable = true;
        }
    }
    public void SingleToggleChanged()
    {
        // Re-sends the mode only after a show has been started from the current list.
        if (isInfoSet)
        {
            if (SingleToggle.GetComponent<Toggle>().isOn)
            {
                SendCtrlRequest(0);
            }
            else
            {
                SendCtrlRequest(1);
            }
        }
    }
	#endregion

	#region Requests

    //Set list
    public void SendSetRequest(int ind) {
		string url = Config.instance.ServerUrl + setUrl;
		string bodyJson = "";
		// ind must be a valid index into DLIfs.Infos; the whole Info, including its Datas, is
		// sent.
		bodyJson = JsonConvert.SerializeObject (DLIfs.Infos[ind]);
		HTTPRequest request = new HTTPRequest(new System.Uri(url), HTTPMethods.Post, (req, resp) =>
			{
				switch (req.State)
				{
					case HTTPRequestStates.Finished:
						Confirm check = new Confirm ();
						check.ConvertRes (resp.DataAsText);
						if (check.IsSuccess) {
							// Titles over 11 characters are cut to their first 11, so a
							// 15-character title contributes only 11. The result goes into
							// modeDisplay for the control request's status text, and nothing is
							// shown here on success.
							if (DLIfs.Infos [ind].Title.Length > 11)
								modeDisplay = ModeTheme + DLIfs.Infos [ind].Title.Substring (0, 11);
							else
								modeDisplay = ModeTheme + DLIfs.Infos [ind].Title;
						}
						else
							Nav.GetComponent<Nav>().ModeInfoChanged(check.Message,true);
						break;

					case HTTPRequestStates.Error:
						Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
						if (req.Exception != null)
							Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : "+req.Exception.Message,true);
						else
							Nav.GetComponent<Nav>().ModeInfoChanged("連線問題",true);
						break;

					case HTTPRequestStates.Aborted:
						Debug.LogWarning("Request Aborted!");
						break;

					case HTTPRequestStates.ConnectionTimedOut:
						Debug.LogError("Connection Timed Out!");
						Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時",true);
						break;

					case HTTPRequestStates.TimedOut:
						Debug.LogError("Processing the request Timed Out!");
						Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時",true);
						break;
				}
			});
		request.SetHeader("Content-Type", "application/json; charset=UTF-8");
		request.RawData = System.Text.Encoding.UTF8.GetBytes(bodyJson);
		request.Timeout = System.TimeSpan.FromSeconds(30);
		request.DisableCache = true;
		request.Send();
	}

    //Ctrl single
    public void SendCtrlRequest(int m) {
		string url = Config.instance.ServerUrl + ctrlUrl;
		string bodyJson = "";
        Ctrl data = new Ctrl();
        data.mode = m;
		bodyJson = JsonConvert.SerializeObject (data);
		HTTPRequest request = new HTTPRequest(new System.Uri(url), HTTPMethods.Post, (req, resp) =>
		{
				switch (req.State)
				{
					case HTTPRequestStates.Finished:
						Confirm check = new Confirm ();
						check.ConvertRes (resp.DataAsText);
						if (check.IsSuccess) {
							// Uses whatever modeDisplay holds when this reply arrives, plus the
							// SplitInfo suffix for mode m.
							Nav.GetComponent<Nav>().ModeInfoChanged(modeDisplay+SplitInfo[m],false);
						}
						else
							Nav.GetComponent<Nav>().ModeInfoChanged(check.Message,true);
					break;

					case HTTPRequestStates.Error:
						Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
					if (req.Exception != null)
							Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : "+req.Exception.Message,true);
						else
							Nav.GetComponent<Nav>().ModeInfoChanged("連線問題",true);
					break;

					case HTTPRequestStates.Aborted:
						Debug.LogWarning("Request Aborted!");
					break;

					case HTTPRequestStates.ConnectionTimedOut:
						Debug.LogError("Connection Timed Out!");
						Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時",true);
					break;

					case HTTPRequestStates.TimedOut:
						Debug.LogError("Processing the request Timed Out!");
						Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時",true);
					break;
			}
		});
		request.SetHeader("Content-Type", "application/json; charset=UTF-8");
		request.RawData = System.Text.Encoding.UTF8.GetBytes(bodyJson);
		request.Timeout = System.TimeSpan.FromSeconds(30);
		request.DisableCache = true;
		request.Send();
    }
    #endregion

    void OnEnable()
	{
		// Polling starts immediately and repeats every second until a finished response cancels
		// it.
		this.InvokeRepeating ("SendListRequest", 0F, 1F);
        isInfoSet = false;
    }
	void OnDisable()
	{
		this.CancelInvoke ("SendListRequest");
        // Unlocks any start buttons that delayAllBtn may have left disabled.
        for (int i = 0; i < li.Count; i++)
        {
            li[i].transform.Find("StartBtn").GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Shape of the list JSON: InfoData holds Infos, each Info has a Title and Datas, and each Data
    /// has a Main text and medias.
    /// </summary>
    public class InfoData
    {
        public Info[] Infos { get; set; }

        public InfoData()
        {
        }
    }

    public class Info
    {
        public string Title { get; set; }
        public Data[] Datas { get; set; }

        public Info()
        {
        }
    }

    public class Data
    {
        public string Main { get; set; }
        public Media[] medias { get; set; }

        public Data()
        {
        }
    }

    public class Media
    {
        public string title { get; set; }
        public string thumbnail { get; set; }
        public string url { get; set; }
        public string desc { get; set; }

        public Media()
        {
        }
    }

    /// <summary>
    /// Body of the control post, serialized as {"mode":0} or {"mode":1}.
    /// </summary>
    public class Ctrl
    {
        public int mode;

        public Ctrl()
        {
        }
    }
}
