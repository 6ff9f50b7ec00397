/*
 * Shows one selected live entry and posts it to the server. When enabled, it copies LvTitle and
 * LvDes, which the list screen sets before switching here, into its text objects and calls SetSent
 * on the LVPCP control panel. LiveClicked serializes the entry at LvInd from LvData.instance to
 * JSON and sends it to ServerUrl + StartUrl. The reply or failure is reported through
 * Nav.ModeInfoChanged.
 */
using BestHTTP;
using Newtonsoft.Json;
using System.Text;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LvPPage : MonoBehaviour
{
    public GameObject Nav;
    public string LvTitle;
    public string LvDes;
    public string ModeInfo;
    /// <summary>
    /// Index into LvData.instance.DLLives.lives; an index outside the array throws in
    /// SendSetRequest before any request is built.
    /// </summary>
    public int LvInd;

    public string StartUrl;
    public GameObject Title;
    public GameObject Description;
    public GameObject LVPCP;
    private void OnEnable()
    {
        Title.GetComponent<Text>().text = LvTitle;
        Description.GetComponent<Text>().text = LvDes;
        LVPCP.GetComponent<ControlPanel>().SetSent();
    }
    private void OnDisable()
    {
    }
    public void LiveClicked()
    {
        SendSetRequest();
    }
    public void SendSetRequest()
    {
        var uri = Config.instance.ServerUrl + StartUrl;
        string jsonstr = "";
        

        // Live uses properties named Title, Description and Feed, so the default serializer writes
        // those PascalCase keys, e.g. {"Title":..,"Description":..,"Feed":..}.
        jsonstr = JsonConvert.SerializeObject(LvData.instance.DLLives.lives[LvInd]);

        HTTPRequest request = new HTTPRequest(new Uri(uri), HTTPMethods.Post, (req, resp) =>
        {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    Confirm cfm = new Confirm();
                    cfm.ConvertRes(resp.DataAsText);
                    if (cfm.IsSuccess)
                    {
                        // On success Nav receives the breadcrumb text held in ModeInfo with false;
                        // every failure path below passes true with a message instead.
                        Nav.GetComponent<Nav>().ModeInfoChanged(ModeInfo, false);
                    }
                    else
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged(cfm.Message, true);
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
                    // An aborted request only logs; Nav is not told.
                    Debug.LogWarning("Request Aborted!");
                    break;

                // Ceonnecting to the server is timed out.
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
        // The body is the raw UTF-8 JSON bytes rather than form fields, so the header declares
        // JSON; no retry follows any failure.
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.RawData = Encoding.UTF8.GetBytes(jsonstr);
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
    }

}
