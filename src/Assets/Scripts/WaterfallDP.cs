/*
 * Drives a location browser for one category chosen by DPIndex. refreshOnOpen polls for a
 * three-level option tree, and ConvertListsData fills three cascading dropdowns (dp) and their
 * labels (lb) from it. GetLocClicked sends the three selected indices to the server, and the
 * response fills a paged table whose rows start a guide over POST or open the panorama page. The
 * guide and close-guide results, plus the location request's breadcrumb, go to
 * Nav.ModeInfoChanged, while list and location failures appear as popups. Start must have found
 * the dropdowns before any list data arrives, since DLLists, dp, pg and li are shared by every
 * step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System.Text;

public class WaterfallDP : MonoBehaviour {

	public GameObject Nav;
	public int DPIndex;
	public string DPUrl;
	public string LocUrl;
	public string WfUrl;
	public string GuideUrl;
	public string CloseGuideUrl;
	public string PanoUrl;
	/// <summary>
	/// Breadcrumb prefix for each category, indexed by DPIndex, so DPIndex is expected to stay in
	/// the range 0 to 2.
	/// </summary>
	public string[] DPInfo = new string[3];
	public Vector3 tablePos;
	public float tableYOffset;
	public GameObject PanoPage;
	public GameObject GetBtn;
	public GameObject Table;
	public GameObject TableItemPre;
	public GameObject TableParent;
	public GameObject CurPage;
	public GameObject NextPageBtn;
	public GameObject PrePageBtn;
	public GameObject CloseGuideBtn;
	/// <summary>
	/// Option tree from the last list response; the dropdown handlers and GetLocClicked index into
	/// it with the current dropdown values.
	/// </summary>
	public ListsData DLLists;
	public GameObject PopPre;
	public Vector3 PopLoc;
	
	

	/// <summary>
	/// Filled in Start; their indices follow the three tree levels.
	/// </summary>
	Dropdown[] dp = new Dropdown[3];
	Text[] lb = new Text[3];
	JW.Pager pg = new JW.Pager(0, 1, 10, 10);
	List<GameObject> li = new List<GameObject>();
	GameObject p;
	/// <summary>
	/// Title of the last location whose guide button was pressed; CloseGuideRequest puts it back
	/// into the breadcrumb.
	/// </summary>
	string guideTitle;
	/// <summary>
	/// True while a list request is in flight, so the one-second repeat cannot stack requests.
	/// </summary>
	bool isListPending;

	// Use this for initialization
	void Start () {
		for(int i = 0; i < 3; i++){
			// GameObject.Find only finds active objects, so DP0 to DP2 and DPLabel0 to DPLabel2
			// must be active when Start runs.
			dp[i] = GameObject.Find("DP" + i).GetComponent<Dropdown>();
			lb[i] = GameObject.Find("DPLabel" + i).GetComponent<Text>();
		}
	}
	
	void SendListRequest() {
		if (isListPending) return;
		isListPending = true;
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(Config.instance.ServerUrl + DPUrl + "?id=" + DPIndex.ToString()), (req, resp) => {
			// Cleared before the state switch so that every outcome, including errors, lets the
			// next tick send again.
			isListPending = false;
		    switch (req.State)
		    {
		        // The request finished without any problem.
		        case BestHTTP.HTTPRequestStates.Finished:
					// Polling stops only on success; error and timeout states leave it running, so
					// the request is retried a second later.
					CancelInvoke("SendListRequest");
					ConvertListsData(resp.DataAsText);
		            break;

		        // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
		        case BestHTTP.HTTPRequestStates.Error:
					p = Instantiate(PopPre, PopLoc , Quaternion.identity, this.gameObject.transform);
					if (req.Exception != null){
						p.GetComponent<Text>().text = "連線問題：" + req.Exception;
					}
					else {
						p.GetComponent<Text>().text = "連線問題";
					}
					p.SetActive(true);
		            Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
					break;

		        // The request aborted, initiated by the user.
		        case BestHTTP.HTTPRequestStates.Aborted:
		            Debug.LogWarning("Request Aborted!");
					break;

		        // Ceonnecting to the server is timed out.
		        case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
		            Debug.LogError("Connection Timed Out!");
					p = Instantiate(PopPre, PopLoc , Quaternion.identity, this.gameObject.transform);
					p.GetComponent<Text>().text = "連線逾時";
					p.SetActive(true);
					break;

		        // The request didn't finished in the given time.
		        case BestHTTP.HTTPRequestStates.TimedOut:
		            Debug.LogError("Processing the request Timed Out!");
					p = Instantiate(PopPre, PopLoc , Quaternion.identity, this.gameObject.transform);
					p.GetComponent<Text>().text = "處理逾時";
					p.SetActive(true);
					break;
		    }


		});

		// Optional: setting a time out for less headache
		request.Timeout = TimeSpan.FromSeconds(30);
		request.DisableCache = true;

		request.Send();
	}

	private void ConvertListsData(string data) {
		// Replaces the whole tree. Labels are set before options, and both expect at least three
		// dropdownName entries.
		DLLists = JsonConvert.DeserializeObject<ListsData>(data);
		LayoutLabels();
		FillInOptions();
	}

	private void LayoutLabels() {
		for(int i = 0; i < 3; i++){
			lb[i].text = DLLists.dropdownName[i].name;
		}
	}

	/// <summary>
	/// The first dropdown lists every top-level entry. The second and third show the children of
	/// entry 0 and of its first child, which matches the index-0 selection they start on.
	/// </summary>
	private void FillInOptions() {
		for(int i = 0; i < 3; i++){
			dp[i].ClearOptions();
			List<string> li = new List<string>();
			switch(i){
				case 0:
					for(int j = 0; j < DLLists.lists.Length; j++){
						li.Add(DLLists.lists[j].list0);
					}
					break;
				case 1:
					for(int j = 0; j < DLLists.lists[0].childeren0.Length; j++){
						li.Add(DLLists.lists[0].childeren0[j].list1);
					}
					break;
				case 2:
					for(int j = 0; j < DLLists.lists[0].childeren0[0].childeren1.Length; j++){
						li.Add(DLLists.lists[0].childeren0[0].childeren1[j].list2);
					}
					break;
			}
			dp[i].AddOptions(li);
		}
	}

	/// <summary>
	/// Rebuilds only the levels below the changed one; dpNum 2 falls through the switch because the
	/// last level has no children.
	/// </summary>
	public void DropdownValueChanged(int dpNum){
		switch(dpNum){
			case 0:
				// The lower selections are reset to 0 so they cannot point past the end of the
				// new, possibly shorter, option lists.
				dp[1].value = 0;
				dp[2].value = 0;
				List<string> li = new List<string>();
				dp[1].ClearOptions();
				for(int j = 0; j < DLLists.lists[dp[0].value].childeren0.Length; j++){
					li.Add(DLLists.lists[dp[0].value].childeren0[j].list1);
				}
				dp[1].AddOptions(li);
				li.Clear();
				dp[2].ClearOptions();
				// The third level is read from childeren0[0] because the second dropdown was just
				// reset to 0. Picking top-level entry 2, for example, fills dp[1] from
				// lists[2].childeren0 and dp[2] from lists[2].childeren0[0].childeren1.
				for(int j = 0; j < DLLists.lists[dp[0].value].childeren0[0].childeren1.Length; j++){
					li.Add(DLLists.lists[dp[0].value].childeren0[0].childeren1[j].list2);
				}
				dp[2].AddOptions(li);
				break;
			case 1:
				dp[2].value = 0;
				List<string> li1 = new List<string>();
				dp[2].ClearOptions();
				for(int j = 0; j < DLLists.lists[dp[0].value].childeren0[dp[1].value].childeren1.Length; j++){
					li1.Add(DLLists.lists[dp[0].value].childeren0[dp[1].value].childeren1[j].list2);
				}
				dp[2].AddOptions(li1);
				break;
		}
	}

	public void GetLocClicked(){
		// The query carries the category and the three selected indices; with DPIndex 1 and
		// selections 0, 2 and 1 it ends in ?id0=1&id1=0&id2=2&id3=1.
		string url = Config.instance.ServerUrl + LocUrl + "?id0=" + DPIndex + "&id1=" + dp[0].value + "&id2=" + dp[1].value + "&id3=" + dp[2].value;
		// The breadcrumb joins the category prefix with the names found at the selected index on
		// each level.
		string info = DPInfo[DPIndex] + " > " + DLLists.lists[dp[0].value].list0 + "，" + DLLists.lists[dp[0].value].childeren0[dp[1].value].list1 + "，" 
		+ DLLists.lists[dp[0].value].childeren0[dp[1].value].childeren1[dp[2].value].list2;
		SendLocRequest(url,info);
		Table.SetActive(true);
		// Locks the fetch button for three seconds to stop repeated clicks from sending a burst of
		// location requests.
		IEnumerator coroutine = delayBtn(GetBtn);
        StartCoroutine(coroutine);
	}

	public void SendSetRequest(string url, string info){
		// POST with no body; the response text goes to Confirm, and the second argument to
		// ModeInfoChanged is false on success and true on every failure path.
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(url), BestHTTP.HTTPMethods.Post, (req, resp) => {
			BestHTTP.HTTPRequestStates r = req.State;
		    switch (r)
		    {
		        case BestHTTP.HTTPRequestStates.Finished:
					Confirm c = new Confirm();
					c.ConvertRes(resp.DataAsText);
					if(c.IsSuccess){
						Nav.GetComponent<Nav>().ModeInfoChanged(info, false);
					}
					else {
						Nav.GetComponent<Nav>().ModeInfoChanged(c.Message, true);
					}
					break;
		        case BestHTTP.HTTPRequestStates.Error:
		            Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
					if (req.Exception != null){
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
					}
					else {
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題", true);
					}
					break;
		        case BestHTTP.HTTPRequestStates.Aborted:
		            Debug.LogWarning("Request Aborted!");
					break;

		        case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
		            Debug.LogError("Connection Timed Out!");
					Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時", true);
					break;

		        case BestHTTP.HTTPRequestStates.TimedOut:
		            Debug.LogError("Processing the request Timed Out!");
					Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時", true);
					break;
		    }
		});
				// Optional: setting a time out for less headache
		request.Timeout = TimeSpan.FromSeconds(30);
		request.DisableCache = true;

		request.Send();
	}

	public void SendLocRequest(string url, string info) {
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(url), (req, resp) => {
		    switch (req.State)
		    {
		        // The request finished without any problem.
		        case BestHTTP.HTTPRequestStates.Finished:
					// Also stops any list polling still running, so a late list response cannot
					// rebuild the dropdowns under the new table.
					CancelInvoke("SendListRequest");
					try {
						// The breadcrumb is updated before parsing, so it changes even when
						// ConvertAndPlaceLoc then throws and a popup shows the exception message.
						Nav.GetComponent<Nav>().ModeInfoChanged(info, false);
						ConvertAndPlaceLoc(resp.DataAsText);
					} catch (Exception e) {
						p = Instantiate(PopPre, PopLoc , Quaternion.identity, this.gameObject.transform);
						p.GetComponent<Text>().text = "資料錯誤 : " + e.Message;
						p.SetActive(true);
					}
		            break;

		        // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
		        case BestHTTP.HTTPRequestStates.Error:
					p = Instantiate(PopPre, PopLoc , Quaternion.identity, this.gameObject.transform);
					if (req.Exception != null){
						p.GetComponent<Text>().text = "連線問題：" + req.Exception;
					}
					else {
						p.GetComponent<Text>().text = "連線問題";
					}
					p.SetActive(true);
		            Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
					break;

		        // The request aborted, initiated by the user.
		        case BestHTTP.HTTPRequestStates.Aborted:
		            Debug.LogWarning("Request Aborted!");
					break;

		        // Ceonnecting to the server is timed out.
		        case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
		            Debug.LogError("Connection Timed Out!");
					p = Instantiate(PopPre, PopLoc , Quaternion.identity, this.gameObject.transform);
					p.GetComponent<Text>().text = "連線逾時";
					p.SetActive(true);
					break;

		        // The request didn't finished in the given time.
		        case BestHTTP.HTTPRequestStates.TimedOut:
		            Debug.LogError("Processing the request Timed Out!");
					p = Instantiate(PopPre, PopLoc , Quaternion.identity, this.gameObject.transform);
					p.GetComponent<Text>().text = "處理逾時";
					p.SetActive(true);
					break;
		    }


		});

		// Optional: setting a time out for less headache
		request.Timeout = TimeSpan.FromSeconds(30);
		request.DisableCache = true;

		request.Send();
	}

	private void ConvertAndPlaceLoc(string data) {
		WFData.instance.Convert(data);
		UpdateTable(1);
	}

	private void UpdateTable(int page) {
		// Built from the location count on every call; CurrentPage, StartPage and EndPage then
		// drive both page buttons.
		pg = new JW.Pager(WFData.instance.DLLocs.locations.Length, page, 5, 10);
		CurPage.GetComponent<Text>().text = pg.CurrentPage.ToString();
		// 刪去原本的元件
        for (int i = 0; i < li.Count; i++){
  			Destroy(li[i]);
        }
        li.Clear();
		// With no locations the row loop is skipped and both page buttons are hidden, leaving an
		// empty table.
		if(WFData.instance.DLLocs.locations.Length != 0){
			for(int i = pg.StartIndex; i < pg.EndIndex + 1; i++){
				int j = i - pg.StartIndex;
				Vector3 currLoc = new Vector3(tablePos.x, tablePos.y - j*tableYOffset, tablePos.z);
				GameObject g = Instantiate(TableItemPre, currLoc , Quaternion.identity, TableParent.transform);
				g.transform.Find("Name").GetComponent<Text>().text = WFData.instance.DLLocs.locations[i].title;
				// Copies the loop index so that each row's listeners keep their own location.
				int w = i;
				g.transform.Find("GuideBtn").GetComponent<Button>().onClick.AddListener(() => GuideBtnClick(w));
				// A row whose location has an empty panorama_list gets a hidden panorama button
				// and no listener.
				if(WFData.instance.DLLocs.locations[w].panorama_list.Length != 0)
					g.transform.Find("PanoBtn").GetComponent<Button>().onClick.AddListener(() => PanoBtnClick(w));
				else
					g.transform.Find("PanoBtn").gameObject.SetActive(false);
				li.Add(g);
			}
			PrePageBtn.SetActive(true);
			NextPageBtn.SetActive(true);
			if (pg.CurrentPage == pg.StartPage){
				PrePageBtn.SetActive(false);
			}
			if (pg.CurrentPage == pg.EndPage){
				NextPageBtn.SetActive(false);
			}
		}
		else {
			PrePageBtn.SetActive(false);
			NextPageBtn.SetActive(false);
		}
	}

	public void NextPageClicked() {
		if (pg.CurrentPage < pg.EndPage) {
			int newPageNum = pg.CurrentPage + 1;
			UpdateTable(newPageNum);
		}
	}

	public void PrePageClicked() {
		if (pg.CurrentPage > pg.StartPage) {
			int newPageNum = pg.CurrentPage - 1;
			UpdateTable(newPageNum);
		}
	}

	private void GuideBtnClick(int ind) {
		SendGuideRequest(ind);
		// Set right after the request is sent, whatever the outcome, so a later close uses the
		// most recently pressed title.
		guideTitle = WFData.instance.DLLocs.locations[ind].title;
	}

	public void CloseGuideClick() {
		CloseGuideRequest();
	}

	private void PanoBtnClick(int ind) {
		PanoPage.GetComponent<WaterfallPano>().LocInd = ind;
		// Titles longer than 14 characters are cut to their first 14 before the suffix is added; a
		// 20-character title keeps only its first 14.
		if(WFData.instance.DLLocs.locations[ind].title.Length > 14)
			PanoPage.GetComponent<WaterfallPano>().ModeInfo = DPInfo[DPIndex] + " > " + WFData.instance.DLLocs.locations[ind].title.Substring(0,14) + " 環景";
		else
			PanoPage.GetComponent<WaterfallPano>().ModeInfo = DPInfo[DPIndex] + " > " + WFData.instance.DLLocs.locations[ind].title + " 環景";
		Nav.GetComponent<Nav>().ViewChanged(this.gameObject, PanoPage);
	}

	public void SendGuideRequest(int ind) {
		string url = Config.instance.ServerUrl + GuideUrl;
		string bodyStr = "";
		// The selected location object itself, serialized by Newtonsoft, is the POST body.
		bodyStr = JsonConvert.SerializeObject(WFData.instance.DLLocs.locations[ind]);
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(url), BestHTTP.HTTPMethods.Post, (req, resp) => {
			BestHTTP.HTTPRequestStates r = req.State;
		    switch (r)
		    {
		        case BestHTTP.HTTPRequestStates.Finished:
					Confirm c = new Confirm();
					c.ConvertRes(resp.DataAsText);
					if(c.IsSuccess){
						string str;
						// This breadcrumb is cut at 15 characters, one more than the panorama
						// label.
						if(WFData.instance.DLLocs.locations[ind].title.Length > 15)
							str = DPInfo[DPIndex] + " > " + WFData.instance.DLLocs.locations[ind].title.Substring(0,15) + " 導覽";
						else
							str = DPInfo[DPIndex] + " > " + WFData.instance.DLLocs.locations[ind].title + " 導覽";
						Nav.GetComponent<Nav>().ModeInfoChanged(str, false);
					}
					else {
						Nav.GetComponent<Nav>().ModeInfoChanged(c.Message, true);
					}
					break;
		        case BestHTTP.HTTPRequestStates.Error:
		            Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
					if (req.Exception != null){
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
					}
					else {
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題", true);
					}
					break;
		        case BestHTTP.HTTPRequestStates.Aborted:
		            Debug.LogWarning("Request Aborted!");
					break;

		        case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
		            Debug.LogError("Connection Timed Out!");
					Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時", true);
					break;

		        case BestHTTP.HTTPRequestStates.TimedOut:
		            Debug.LogError("Processing the request Timed Out!");
					Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時", true);
					break;
		    }
		});
		// The body is sent as UTF-8 JSON, and the header names the charset to match the encoding
		// used on the next line.
		request.SetHeader("Content-Type", "application/json; charset=UTF-8");
		request.RawData = Encoding.UTF8.GetBytes(bodyStr);
		// Optional: setting a time out for less headache
		request.Timeout = TimeSpan.FromSeconds(30);
		request.DisableCache = true;

		request.Send();
	}

	public void CloseGuideRequest() {
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(Config.instance.ServerUrl + CloseGuideUrl), BestHTTP.HTTPMethods.Post, (req, resp) => {
			BestHTTP.HTTPRequestStates r = req.State;
		    switch (r)
		    {
		        case BestHTTP.HTTPRequestStates.Finished:
					Confirm c = new Confirm();
					c.ConvertRes(resp.DataAsText);
					if(c.IsSuccess){
						string str;
						// Rebuilds the breadcrumb from guideTitle with no suffix; guideTitle is
						// null if no guide button was pressed since the view loaded.
						str = DPInfo[DPIndex] + " > " + guideTitle;
						Nav.GetComponent<Nav>().ModeInfoChanged(str, false);
					}
					else {
						Nav.GetComponent<Nav>().ModeInfoChanged(c.Message, true);
					}
					break;
		        case BestHTTP.HTTPRequestStates.Error:
		            Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
					if (req.Exception != null){
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
					}
					else {
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題", true);
					}
					break;
		        case BestHTTP.HTTPRequestStates.Aborted:
		            Debug.LogWarning("Request Aborted!");
					break;

		        case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
		            Debug.LogError("Connection Timed Out!");
					Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時", true);
					break;

		        case BestHTTP.HTTPRequestStates.TimedOut:
		            Debug.LogError("Processing the request Timed Out!");
					Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時", true);
					break;
		    }
		});
		// Optional: setting a time out for less headache
		request.Timeout = TimeSpan.FromSeconds(30);
		request.DisableCache = true;

		request.Send();
	}

	/// <summary>
	/// The button's interactable flag is cleared for three seconds, then set again.
	/// </summary>
	private IEnumerator delayBtn(GameObject btn){
		btn.GetComponent<Button>().interactable = false;
		yield return new WaitForSeconds(3);
		btn.GetComponent<Button>().interactable = true;
	}

	void OnDisable(){
		CancelInvoke("SendListRequest");
		// Unity stops coroutines when their object is disabled, so delayBtn may never re-enable
		// the button; this resets it for the next opening.
		GetBtn.GetComponent<Button>().interactable = true;
	}

	void OnEnable(){
		
	}

	public void refreshOnOpen() {
		// Polling starts at once and repeats every second, and the table stays hidden until
		// GetLocClicked shows it.
		InvokeRepeating("SendListRequest", 0f, 1f);
		Table.SetActive(false);
	}

	/// <summary>
	/// Field names follow the JSON keys of the list response, and Newtonsoft fills these public
	/// fields by name.
	/// </summary>
	public class ListsData {
		public DropdownName[] dropdownName;
		public List[] lists;
	}

	public class DropdownName {
		public string name;
	}

	/// <summary>
	/// One top-level option; childeren0 holds its second-level options, and each of those holds its
	/// third-level options in childeren1.
	/// </summary>
	public class List {
		public string list0;
		public childeren0[] childeren0;
	}

	public class childeren0 {
		public string list1;
		public childeren1[] childeren1;
	}

	public class childeren1 {
		public string list2;
	}

	/// <summary>
	/// A property-based shape for location data: a name, thumbnails, description texts and a list
	/// of panorama pairs.
	/// </summary>
	public class LocsData {
		public Location[] Locations {get;set;}
	}

	public class Location {
		public string Name {get;set;}
		public string MainThumb {get;set;}
		public string More {get;set;}
		public string Description {get;set;}
		public Panos[] Panos {get;set;}
	}

	public class Panos {
		public string Thumb {get;set;}
		public string Pano {get;set;}
	}
}
