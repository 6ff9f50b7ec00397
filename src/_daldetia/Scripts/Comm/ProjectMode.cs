/*
 * Switches the server between project modes and a slideshow from UI buttons, then moves the
 * navigation to the matching view. Each button handler fires one asynchronous BestHTTP request
 * built from Config.instance.ServerUrl plus a path set in the Inspector. The callback reads the
 * server's reply through Confirm and reports the outcome through Nav.ModeInfoChanged, passing true
 * with error texts and false with success texts. The slideshow takes two requests: a GET whose
 * reply body is then posted back unchanged to the same URL.
 */
using System;
using UnityEngine;
using BestHTTP;

public class ProjectMode : MonoBehaviour
{
    public GameObject Nav;
    public GameObject WaterfallMenu;
    public GameObject VRTheme;
    public GameObject LvPTheme;

    public String SildeShowUrl;
    public String SlideShowMessage;
    /// <summary>
    /// Indexed by the mode value, so slot 0 belongs to Waterfall, 1 to VR and 2 to Live; exeMessage
    /// follows the same order, and both need three entries set in the Inspector.
    /// </summary>
    public String[] exeUrl = new String[3];
    public String[] exeMessage = new String[3];

    private enum mode
    {
        Waterfall = 0,
        VR = 1,
        Live = 2,
    }

    /// <summary>
    /// Shows the navigation bar each time this panel becomes active.
    /// </summary>
    void OnEnable()
    {
        Nav.SetActive(true);
    }

    public void SlideshowBtnClicked()
    {
        GetSSRequest();
    }

    public void WaterfallBtnClicked()
    {
        ExeRequest(mode.Waterfall);
    }

    public void VRBtnClicked()
    {
        ExeRequest(mode.VR);
    }

    public void LiveBtnClicked()
    {
        ExeRequest(mode.Live);
    }

    /// <summary>
    /// Posts an empty body to the mode's endpoint; for VR the URL is ServerUrl + exeUrl[1] and the
    /// success text is exeMessage[1]. The two parts are joined with no separator added, so one of
    /// them has to carry the slash.
    /// </summary>
    void ExeRequest(mode m)
    {
        HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + exeUrl[(int)m]), HTTPMethods.Post, (req, resp) =>
        {
            switch (req.State)
            {
                case HTTPRequestStates.Finished:
                    // Confirm parses the reply text, and only IsSuccess decides whether the view
                    // changes; on failure this panel stays and the server's Message is shown as an
                    // error.
                    Confirm confirm = new Confirm();
                    confirm.ConvertRes(resp.DataAsText);
                    
                    if (confirm.IsSuccess)
                    {
                        switch (m)
                        {
                            case mode.Waterfall:
                                Nav.GetComponent<Nav>().ViewChanged(gameObject, WaterfallMenu);
                                break;
                            case mode.VR:
                                // Only the VR mode refreshes its target view before the switch;
                                // the other two modes switch directly.
                                VRTheme.GetComponent<VRTheme>().refreshOnOpen();
                                Nav.GetComponent<Nav>().ViewChanged(gameObject, VRTheme);
                                break;
                            case mode.Live:
                                Nav.GetComponent<Nav>().ViewChanged(gameObject, LvPTheme);
                                break;
                        }
                        // The success text is shown after the view switch, taken from the same
                        // slot as the URL.
                        Nav.GetComponent<Nav>().ModeInfoChanged(exeMessage[(int)m], false);
                    }
                    else
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged(confirm.Message, true);
                    }
                    
                    break;
                case HTTPRequestStates.Error:
                    // The log gets the message and stack trace, while the UI text below gets only
                    // the exception message appended to a fixed text.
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
                // An aborted request is only logged and leaves the mode text unchanged.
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
        // Thirty seconds caps the whole request, and the cache is off so every press reaches the
        // server instead of reusing an earlier reply.
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
    }

    /// <summary>
    /// Fetches the slideshow data with a GET, the constructor without a method argument, and hands
    /// the reply body to SetSSRequest; no success text is shown at this step.
    /// </summary>
    void GetSSRequest()
    {
        HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + SildeShowUrl), (req, resp) =>
        {
            switch (req.State)
            {
                case HTTPRequestStates.Finished:
                    // Any finished response body is forwarded as is; the status code is not read
                    // here.
                    SetSSRequest(resp.DataAsText);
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
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
    }

    /// <summary>
    /// Posts the given text as a UTF-8 JSON body to the same SildeShowUrl that GetSSRequest read
    /// from, then shows SlideShowMessage on success or the server's Message as an error.
    /// </summary>
    void SetSSRequest(string data)
    {
        HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + SildeShowUrl), HTTPMethods.Post, (req, resp) =>
        {
            switch (req.State)
            {
                case HTTPRequestStates.Finished:
                    Confirm confirm = new Confirm();
                    confirm.ConvertRes(resp.DataAsText);

                    if (confirm.IsSuccess)
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged(SlideShowMessage, false);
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
        // The body is the UTF-8 encoding of data, so an empty string sends an empty body.
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.RawData = System.Text.Encoding.UTF8.GetBytes(data);
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
    }
}
