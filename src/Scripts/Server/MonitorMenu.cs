/*
 * Asks the server whether a browse entry may be opened and, if it may, moves the UI to the login
 * view. BrowseClick forwards the button's index to PrivateRequest, which posts it as key. On
 * success the entry name and index are handed to MonitorLogin before Nav swaps views. Every
 * failure is shown as fading error text through Nav.
 */
using BestHTTP;
using System;
using UnityEngine;

public class MonitorMenu : MonoBehaviour {
    /// <summary>
    /// Indexed by the value sent as key, so ind must lie within the array or the success branch
    /// throws.
    /// </summary>
    public string[] BrowseName = new string[4];
    public string MonitorUrl;
    public GameObject Nav;
    public GameObject MonitorLogin;

    public void BrowseClick(int ind) {
        PrivateRequest(ind);
    }

    public void PrivateRequest(int ind) {
        var request = new HTTPRequest(new Uri(Config.instance.ServerUrl + MonitorUrl), HTTPMethods.Post, (req, resp) => {
            switch (req.State) {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    var confirm = new Confirm();
                    confirm.ConvertRes(resp.DataAsText);
                    if (confirm.IsSuccess) {
                        // Set before the view switch so the login screen already holds the chosen
                        // entry.
                        MonitorLogin.GetComponent<MonitorLogin>().ModeInfo = BrowseName[ind];
                        MonitorLogin.GetComponent<MonitorLogin>().ind = ind;
                        // Records this menu in Nav's history so Back returns here.
                        Nav.GetComponent<Nav>().ViewChanged(gameObject, MonitorLogin);
                    }
                    else {
                        Nav.GetComponent<Nav>().ModeInfoChanged(confirm.Message, true);
                    }
                    break;
                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    if (req.Exception != null) {
                        Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
                    }
                    else {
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
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");

        request.AddField("key", ind.ToString());

        // Only the overall timeout is set; connecting uses the library default.
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
    }
}
