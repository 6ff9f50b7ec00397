/*
 * Builds a paged table of live entries fetched from ServerUrl + LvsUrl and opens the LvPPage
 * detail view for a chosen row. Enabling the object starts a once-per-second poll of
 * SendListRequest, which stops at the first finished response; failures leave it running and spawn
 * a popup each time. A response is parsed into the LvData singleton, DLLives is pointed at the
 * result, and UpdateTable builds page 1. The page buttons rebuild other pages from the same data.
 */
using BestHTTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LvPTheme : MonoBehaviour
{
    public GameObject Nav;
    public string LvsUrl;
    public LvData.LivesData DLLives;
    public Vector3 tablePos;
    public float tableYOffset;
    public GameObject TableItemPre;
    public GameObject TableParent;
    public GameObject CurPage;
    public GameObject NextPageBtn;
    public GameObject PrePageBtn;
    /// <summary>
    /// Placeholder pager used until data arrives; every UpdateTable call replaces it, and the
    /// page-click guards read its CurrentPage, StartPage and EndPage.
    /// </summary>
    JW.Pager pg = new JW.Pager(0, 1, 10, 10);
    public GameObject LvPPage;

    List<GameObject> li = new List<GameObject> { };

    public GameObject PopPre;
    public Vector3 PopLoc;

    GameObject p;
    /// <summary>
    /// Set while a request is in flight so the one-second poll does not stack requests; each
    /// request may take up to its 30 s timeout.
    /// </summary>
    bool isListPending;





    private void Start()
    {
        // Starts from whatever list LvData already holds, which may be null until ConvertListsData
        // runs.
        DLLives = LvData.instance.DLLives;
    }
    //Call Back servise



    private void SendListRequest()
    {
        if (isListPending) return;
        isListPending = true;
        HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + LvsUrl), (req, resp) =>
        {
            isListPending = false;
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // Within the callback only a finished request stops the poll; errors, timeouts
                    // and aborts leave it repeating, so the next tick retries within a second.
                    CancelInvoke("SendListRequest");
                    try
                    {
                        // Parse failures, including JSON without a lives array, surface here as a
                        // data-error popup instead of escaping the callback.
                        ConvertListsData(resp.DataAsText);
                    }
                    catch (Exception e)
                    {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                        p.GetComponent<Text>().text = "資料錯誤 : " + e.Message;
                        p.SetActive(true);
                    }
                    break;

                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                    if (req.Exception != null)
                    {
                        p.GetComponent<Text>().text = "連線問題：" + req.Exception;
                    }
                    else
                    {
                        p.GetComponent<Text>().text = "連線問題";
                    }
                    p.SetActive(true);
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    break;

                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;

                // Ceonnecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                    p.GetComponent<Text>().text = "連線逾時";
                    p.SetActive(true);
                    break;

                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                    p.GetComponent<Text>().text = "處理逾時";
                    p.SetActive(true);
                    break;
            }
        });
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
        
    }
    public void ConvertListsData(string data)
    {
        LvData.instance.Convert(data);
        DLLives = LvData.instance.DLLives;


        if (LvData.instance.DLLives != null)
        {
            UpdateTable(1);
        }



    }
    private void UpdateTable(int page)
    {

        pg = new JW.Pager(DLLives.lives.Length, page, 7, 10);
        CurPage.GetComponent<Text>().text = pg.CurrentPage.ToString();
        for (int i = 0; i < li.Count; i++)
        {
            Destroy(li[i]);
        }
        li.Clear();
        for (int i = pg.StartIndex; i < pg.EndIndex + 1; i++)
        {
            int tp = i - pg.StartIndex;
            // Rows step down by tableYOffset: with tablePos.y 100 and an offset of 40, the third
            // row (tp 2) sits at y 20.
            Vector3 loc = new Vector3(tablePos.x, tablePos.y - tp * tableYOffset, tablePos.z);
            GameObject Item = Instantiate(TableItemPre, loc, Quaternion.identity, TableParent.transform);
            Item.transform.Find("Name").GetComponent<Text>().text = DLLives.lives[i].Title;


            // The copy matters: a for-loop variable is one variable shared by all lambdas, so
            // capturing i would make every button open index EndIndex + 1.
            var ind = i;
            Item.transform.Find("GoBtn").GetComponent<Button>().onClick.AddListener(() => GoBtnClick(ind));


            li.Add(Item);
        }

        PrePageBtn.SetActive(true);
        NextPageBtn.SetActive(true);
        // Both buttons are shown first and then hidden at the ends; when the start and end pages
        // coincide, both stay hidden.
        if (pg.CurrentPage == pg.StartPage)
        {
            PrePageBtn.SetActive(false);
        }
        if (pg.CurrentPage == pg.EndPage)
        {
            NextPageBtn.SetActive(false);
        }

    }

    public void NextPageClicked()
    {
        if (pg.CurrentPage < pg.EndPage)
        {
            int cp = pg.CurrentPage + 1;
            UpdateTable(cp);
        }
    }
    public void PrePageClicked()
    {
        if (pg.CurrentPage > pg.StartPage)
        {
            int cp = pg.CurrentPage - 1;
            UpdateTable(cp);
        }
    }

    private void GoBtnClick(int ind)
    {
        // Fields are filled before the view change so that LvPPage.OnEnable, which copies LvTitle
        // and LvDes into its texts, reads this entry; LvInd indexes the same LvData list that
        // LvPPage serializes.
        LvPPage.GetComponent<LvPPage>().LvTitle = DLLives.lives[ind].Title;
        LvPPage.GetComponent<LvPPage>().LvDes = DLLives.lives[ind].Description;
        LvPPage.GetComponent<LvPPage>().LvInd = ind;
        LvPPage.GetComponent<LvPPage>().ModeInfo = "活動直播 > " + DLLives.lives[ind].Title;

        Nav.GetComponent<Nav>().ViewChanged(this.gameObject, LvPPage);
    }
    private void OnEnable()
    {
        // Polling starts immediately on every enable, so returning to this screen fetches the list
        // and rebuilds the table again.
        InvokeRepeating("SendListRequest", 0f, 1);
    }
    private void OnDisable()
    {
        CancelInvoke("SendListRequest");
    }


}
