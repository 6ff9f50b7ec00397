/*
 * Switches the server into a touch mode from UI buttons. Info and Live post to an endpoint chosen
 * by the mode value and change the view only when Confirm reports success. Browse switches to its
 * menu locally with no request. Replies, errors and timeouts are reported through
 * Nav.ModeInfoChanged, with true marking an error text.
 */
using System;
using UnityEngine;
using BestHTTP;

public class TouchMode : MonoBehaviour
{
    public GameObject Nav;
    public GameObject InfoMenu;
    public GameObject BrowseMenu;
    public GameObject LvTTheme;

    /// <summary>
    /// Two slots indexed by mode, 0 for Info and 1 for Live; exeMessage follows the same order.
    /// </summary>
    public String[] exeUrl = new String[2];
    public String[] exeMessage = new String[2];

    private enum mode
    {
        Info = 0,
        Live = 1,
    }

    void OnEnable()
    {
        Nav.SetActive(true);
    }

    public void InfoClicked()
    {
        ExeRequest(mode.Info);
    }

    public void BrowseClicked()
    {
        // Browse changes view right away without asking the server, so no network failure can
        // block it.
        Nav.GetComponent<Nav>().ViewChanged(gameObject, BrowseMenu);
    }

    public void LiveClicked()
    {
        ExeRequest(mode.Live);
    }

    /// <summary>
    /// Posts an empty body to ServerUrl + exeUrl[(int)m], for example exeUrl[1] for Live, with a
    /// 30-second timeout and caching disabled.
    /// </summary>
    void ExeRequest(mode m)
    {
        HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + exeUrl[(int)m]), HTTPMethods.Post, (req, resp) =>
        {
            switch (req.State)
            {
                case HTTPRequestStates.Finished:
                    Confirm confirm = new Confirm();
                    confirm.ConvertRes(resp.DataAsText);
                    
                    if (confirm.IsSuccess)
                    {
                        switch (m)
                        {
                            case mode.Info:
                                Nav.GetComponent<Nav>().ViewChanged(gameObject, InfoMenu);
                                break;
                            case mode.Live:
                                Nav.GetComponent<Nav>().ViewChanged(gameObject, LvTTheme);
                                break;
                        }
                        // Shown only after the view switch, from the same slot as the URL used.
                        Nav.GetComponent<Nav>().ModeInfoChanged(exeMessage[(int)m], false);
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
                // Aborts are only logged and leave the mode text untouched.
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
}
