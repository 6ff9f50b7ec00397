/*
 * Shows the panoramas of one downloaded file as a paged row of clickable thumbnails and tells a
 * server which one is selected. On enable it reads the panorama list at ClassIndex and FileIndex
 * in VRData.instance.DLClasses, previews and posts the first entry, and builds page 1 of the row.
 * UpdateRow rebuilds the thumbnails from the pager pg, which the next and previous handlers read
 * and replace. A click loads the chosen panorama into Preview through MediaManagerLight, then
 * posts it as JSON to ServerUrl plus PanosUrl and reports the outcome through Nav.
 */
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using static VRData;
using System;
using System.Text;
using UnityEngine.UI;
using Newtonsoft.Json;
using JW;

public class VRPano : MonoBehaviour
{
    public GameObject Nav;
    public int ClassIndex;
    public int FileIndex;
    public List<Panorama> PanosData;
    public string ModeInfo = "";
    public string PanosUrl = "";
    public GameObject thumbPre;
    public GameObject Preview;
    public Vector3 thumbPos;
    public float thumbXOffset;
    public GameObject thumbParent;
    public GameObject NextThumbBtn;
    public GameObject PreThumbBtn;
    /// <summary>
    /// Thumbnail objects now on screen; UpdateRow and OnDisable destroy them and their textures
    /// before clearing the list.
    /// </summary>
    private List<GameObject> li = new List<GameObject>();

    /// <summary>
    /// Placeholder pager until the first UpdateRow call replaces it.
    /// </summary>
    Pager pg = new Pager(0, 1, 10, 10);

    public GameObject PanoCP;

    /// <summary>
    /// Rebuilds the row for the given page, each thumbnail thumbXOffset further along x than the
    /// one before: with thumbPos.x 0 and an offset of 1.5, the third one (ind 2) lands at x 3.
    /// </summary>
    private void UpdateRow(int page)
    {
        pg = new Pager(PanosData.Count, page, 5, 10);
        for (int i = 0; i < li.Count; i++)
        {
            // The texture is destroyed on its own because destroying the GameObject would leave a
            // runtime texture in memory.
            Destroy(li[i].GetComponent<RawImage>().texture);
            Destroy(li[i]);
        }
        li.Clear();
        // EndIndex is inclusive, hence the + 1.
        for (int i = pg.StartIndex; i < pg.EndIndex + 1; i++)
        {
            int ind = i - pg.StartIndex;
            Vector3 ThumbPos = new Vector3(thumbPos.x + (ind * thumbXOffset), thumbPos.y, thumbPos.z);
            GameObject link = Instantiate(thumbPre, ThumbPos, Quaternion.identity, thumbParent.transform);
            // Copies i so each click handler keeps its own index; a for-loop variable is shared by
            // every lambda and would be read at its final value.
            int j = i;
            link.GetComponent<LoadThumbnail>().ImgUrl = PanosData[j].thumb;
            link.GetComponent<Button>().onClick.AddListener(() => PanoClicked(j));
            link.SetActive(true);
            li.Add(link);
        }
        // Shows both arrows, then hides any arrow with no page beyond it, so a single page hides
        // both.
        PreThumbBtn.SetActive(true);
        NextThumbBtn.SetActive(true);
        if (pg.CurrentPage == pg.StartPage)
        {
            PreThumbBtn.SetActive(false);

        }
        if (pg.CurrentPage == pg.EndPage)
        {
            NextThumbBtn.SetActive(false);
        }
    }

    public void NextPageClicked()
    {
        if (pg.CurrentPage < pg.EndPage)
        {
            int num = pg.CurrentPage + 1;
            UpdateRow(num);
        }
    }

    public void PrePageClicked()
    {
        if (pg.CurrentPage > pg.StartPage)
        {
            int num = pg.CurrentPage - 1;
            UpdateRow(num);
        }
    }

    /// <summary>
    /// Updates the local preview first, then tells the server, both with the same list index.
    /// </summary>
    void PanoClicked(int ind)
    {
        UpdatePano(ind);
        PanoRequest(ind);
    }

    /// <summary>
    /// Builds a File for the selected panorama, taking title and body from the parent file and path
    /// and thumb from the panorama entry, with type fixed at 4.
    /// </summary>
    File ConvertToFile(int ind)
    {
        return new File() { title = VRData.instance.DLClasses.classes[ClassIndex].files[FileIndex].title, path = PanosData[ind].path, type = 4, thumb = PanosData[ind].thumb, execute_path = null, body = VRData.instance.DLClasses.classes[ClassIndex].files[FileIndex].body, panorama_list = null };
    }

    void UpdatePano(int ind)
    {
        Preview.SetActive(false);
        MediaManagerLight.Instance.LoadFile(ConvertToFile(ind), Preview);
        PanoCP.GetComponent<ControlPanel>().SetSent();
    }

    void PanoRequest(int ind)
    {
        Uri uri = new Uri(Config.instance.ServerUrl + PanosUrl);

        var data = "";
        data = JsonConvert.SerializeObject(ConvertToFile(ind));
        HTTPRequest request = new HTTPRequest(uri, HTTPMethods.Post, (req, resp) =>
        {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    Confirm confirm = new Confirm();
                    confirm.ConvertRes(resp.DataAsText);
                    if (confirm.IsSuccess)
                    {
                        // The status shows a 1-based position, so index 0 appears as ModeInfo
                        // followed by 1.
                        Nav.GetComponent<Nav>().ModeInfoChanged(ModeInfo + (ind + 1).ToString(), false);
                    }
                    else
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged(confirm.Message, true);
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
                    break;

                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;

                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時", true);
                    break;

                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時", true);
                    break;
            }
        });
        // The body is the File as UTF-8 JSON; the request gives up after 30 seconds and bypasses
        // the cache.
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.RawData = Encoding.UTF8.GetBytes(data);
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
    }

    private void OnEnable()
    {
        Preview.SetActive(false);
        // Read again on every enable, so ClassIndex or FileIndex changed while disabled take
        // effect; an empty list leaves the row and preview as they are, though PanoCP is still
        // shown.
        PanosData = VRData.instance.DLClasses.classes[ClassIndex].files[FileIndex].panorama_list;
        if (PanosData.Count > 0)
        {
            PanoClicked(0);
            UpdateRow(1);
        }
        PanoCP.SetActive(true);
    }
    /// <summary>
    /// Clears the row so the next enable rebuilds it; the pager is left as it is.
    /// </summary>
    private void OnDisable()
    {
        for (int i = 0; i < li.Count; i++)
        {
            Destroy(li[i].GetComponent<RawImage>().texture);
            Destroy(li[i]);
        }
        li.Clear();
    }
    // Use this for initialization
    void Start()
    {
        PanosData = VRData.instance.DLClasses.classes[ClassIndex].files[FileIndex].panorama_list;
    }
}
