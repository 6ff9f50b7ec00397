/*
 * Polls the server for a list of classes, shows them in a paged table of buttons, and opens the
 * VRFiles view for the class that is picked. refreshOnOpen runs SendListRequest once a second. The
 * first Finished response stops the polling, passes the text to VRData.instance.Convert and draws
 * page 1. UpdateTable rebuilds the rows from VRData.instance.DLClasses for any page, and the next
 * and previous handlers call it again with the neighbouring page number. A failed or timed-out
 * request only shows a popup from PopPre and leaves the polling running, so the next tick retries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class VRTheme : MonoBehaviour {

	public GameObject Nav;
	public string ClassesUrl;
	public Vector3 tablePos;
	public float tableYOffset;
	public GameObject TableItemPre;
	public GameObject TableParent;
	public GameObject CurPage;
	public GameObject NextPageBtn;
	public GameObject PrePageBtn;
	public GameObject VRFiles;
	public GameObject PopPre;
	public Vector3 PopLoc;

	/// <summary>
	/// Replaced on every UpdateTable call; this placeholder gives the page handlers a CurrentPage,
	/// StartPage and EndPage to read before any data arrives.
	/// </summary>
	JW.Pager pg = new JW.Pager(0, 1, 10, 10);
	/// <summary>
	/// Row objects now on screen; UpdateTable destroys and clears them before it draws a page.
	/// </summary>
	List<GameObject> li = new List<GameObject>();
	/// <summary>
	/// Holds only the most recent popup; each error overwrites it, and earlier popups stay in the
	/// scene.
	/// </summary>
	GameObject p;
	/// <summary>
	/// Run by InvokeRepeating from refreshOnOpen; each tick builds and sends a new GET to ServerUrl
	/// + ClassesUrl, and the callback decides whether polling stops.
	/// </summary>
	void SendListRequest() {
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(Config.instance.ServerUrl + ClassesUrl), (req, resp) => {
		    switch (req.State)
		    {
		        // The request finished without any problem.
		        case BestHTTP.HTTPRequestStates.Finished:
					CancelInvoke("SendListRequest");
					try {
						CancelInvoke("SendListRequest");
						// An exception from Convert or from the table rebuild is shown in a popup
						// with its message rather than leaving the callback; polling is already
						// cancelled here, so a payload that fails to parse is not fetched again.
						ConvertListsData(resp.DataAsText);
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
		// With caching off, each poll goes to the server rather than reusing a stored response.
		request.DisableCache = true;

		request.Send();
	}

	public void ConvertListsData(string data) {
		VRData.instance.Convert(data);
		UpdateTable(1);
	}

	private void UpdateTable(int page) {
		// The pager is rebuilt from the current class count, so the page range follows whatever
		// VRData last converted.
		pg = new JW.Pager(VRData.instance.DLClasses.classes.Length, page, 6, 10);
		CurPage.GetComponent<Text>().text = pg.CurrentPage.ToString();
		// 刪去原本的元件
        for (int i = 0; i < li.Count; i++){
  			Destroy(li[i]);
        }
        li.Clear();
		// StartIndex through EndIndex is an inclusive range, hence the + 1. j restarts at 0 on
		// each page so the rows stack down from tablePos; the third row, for example, sits at
		// tablePos.y - 2 * tableYOffset.
		for(int i = pg.StartIndex; i < pg.EndIndex + 1; i++){
			int j = i - pg.StartIndex;
			Vector3 currLoc = new Vector3(tablePos.x, tablePos.y - j*tableYOffset, tablePos.z);
			GameObject g = Instantiate(TableItemPre, currLoc , Quaternion.identity, TableParent.transform);
			g.transform.Find("Name").GetComponent<Text>().text = VRData.instance.DLClasses.classes[i].classname;
			// The copy gives each listener its own index; a lambda that captured i would see the
			// loop's final value.
			int w = i;
			g.transform.Find("GoBtn").GetComponent<Button>().onClick.AddListener(() => GoBtnClick(w));
			li.Add(g);
		}
		// Both buttons are shown first, then hidden at the ends, so a single-page list hides both.
		PrePageBtn.SetActive(true);
		NextPageBtn.SetActive(true);
		if (pg.CurrentPage == pg.StartPage){
			PrePageBtn.SetActive(false);
		}
		if (pg.CurrentPage == pg.EndPage){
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

	/// <summary>
	/// The class index and breadcrumb text are set on VRFiles before its refreshOnOpen runs, and
	/// only after that is the view switch passed to Nav.
	/// </summary>
	private void GoBtnClick(int ind) {
		VRFiles.GetComponent<VRFiles>().ClassIndex = ind;
		VRFiles.GetComponent<VRFiles>().ClassInfo = "VR導覽 > " + VRData.instance.DLClasses.classes[ind].classname;
		VRFiles.GetComponent<VRFiles>().refreshOnOpen();
		Nav.GetComponent<Nav>().ViewChanged(this.gameObject, VRFiles);
	}

	/// <summary>
	/// Zero delay sends the first request at once, then once per second until a response finishes
	/// or the object is disabled.
	/// </summary>
	public void refreshOnOpen() {
		InvokeRepeating("SendListRequest", 0f, 1f);
	}

	void OnEnable(){

	}
	/// <summary>
	/// Stops the polling so a hidden view sends no more requests.
	/// </summary>
	void OnDisable(){
		CancelInvoke("SendListRequest");
	}
	

}
