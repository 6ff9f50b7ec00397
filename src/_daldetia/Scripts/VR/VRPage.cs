/*
 * Shows one VR file and lets the user start it on the server. OnEnable reads ClassIndex and
 * FileIndex, which the caller must set beforehand, loads that file into DLFile, hands it to
 * MediaManagerLight for the preview and enables controls by file type. SendSetRequest posts DLFile
 * as JSON to StartUrl and reports the reply through Nav. VRPanoClicked passes the same indices on
 * to VRPano.
 */
using System;
using UnityEngine;

using BestHTTP;
using Newtonsoft.Json;

public class VRPage : MonoBehaviour
{
    public int ClassIndex;
    public int FileIndex;
    public VRData.File DLFile;

    public GameObject Nav;
    public GameObject VRCP;
    public GameObject MovieControl;
    public String ModeInfo;
    public GameObject Description;
    public String StartUrl;
    public GameObject Preview;
    public GameObject VRPanoBtn;
    public GameObject VRPano;

    public GameObject VRThumb;

    public void SetVRClicked()
    {
        SendSetRequest();
        // SetSent runs right after the request is queued, before any reply arrives, since Send
        // returns without waiting.
        VRCP.GetComponent<ControlPanel>().SetSent();
    }

    public void VRPanoClicked()
    {
        VRPano.GetComponent<VRPano>().ClassIndex = ClassIndex;
        VRPano.GetComponent<VRPano>().FileIndex = FileIndex;
        // Indices and caption are assigned before the view change so VRPano has them ready.
        VRPano.GetComponent<VRPano>().ModeInfo = ModeInfo + " 環景";

        Nav.GetComponent<Nav>().ViewChanged(gameObject, VRPano);
    }

    public void SendSetRequest()
    {
        string data = "";
        // Serializes the whole DLFile, panorama list included, so OnEnable must have run first;
        // with DLFile still null the body is the JSON literal null.
        data = JsonConvert.SerializeObject(DLFile);
        HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + StartUrl), HTTPMethods.Post, (req, resp) =>
        {
            switch (req.State)
            {
                case HTTPRequestStates.Finished:
                    Confirm confirm = new Confirm();
                    confirm.ConvertRes(resp.DataAsText);

                    if (confirm.IsSuccess)
                    {
                        // On success the caption built by the file list becomes the current mode
                        // text.
                        Nav.GetComponent<Nav>().ModeInfoChanged(ModeInfo, false);
                    }
                    else
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged(confirm.Message, true);
                    }
                    break;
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
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時", true);
                    break;
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時", true);
                    break;
            }
        });
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
    }

    void OnEnable()
    {
        // The preview stays hidden while the new file is loaded and is shown again afterwards,
        // except for type 3.
        Preview.SetActive(false);

        DLFile = VRData.instance.DLClasses.classes[ClassIndex].files[FileIndex];
        Description.GetComponent<UnityEngine.UI.Text>().text = DLFile.body;
        MediaManagerLight.Instance.LoadFile(DLFile, Preview);

        VRThumb.SetActive(false);
        VRCP.SetActive(true);
        Preview.SetActive(true);

        VRPanoBtn.SetActive(false);

        // Types 0 and 1 show the movie controls, 2 and 4 hide them, and type 3 hides the preview
        // and control panel and shows the thumbnail instead; any other type leaves MovieControl as
        // it was.
        switch (DLFile.type)
        {
            case 0:
                MovieControl.SetActive(true);
                // The panorama button appears only for type 0 files with at least one panorama.
                if (VRData.instance.DLClasses.classes[ClassIndex].files[FileIndex].panorama_list.Count > 0)
                {
                    VRPanoBtn.SetActive(true);
                }
                break;
            case 1:
                MovieControl.SetActive(true);
                break;
            case 2:
                MovieControl.SetActive(false);
                break;
            case 3:
                Preview.SetActive(false);
                VRCP.SetActive(false);
                VRThumb.SetActive(true);
                break;
            case 4:
                MovieControl.SetActive(false);
                break;
        }
    }

    void OnDisable()
    {

    }
}
