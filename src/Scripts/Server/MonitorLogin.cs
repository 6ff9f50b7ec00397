/*
 * Sends login and logout requests for a monitor entry and reports the result in the UI.
 * LoginRequest posts the entry key from ind together with the user name, password and code typed
 * into three input fields; LogOutRequest posts only the key. A successful reply, parsed by
 * Confirm, updates the Nav mode text, while rejections and transport errors each instantiate a
 * popup from PopPre under PopParent. The menu fills in ModeInfo and ind before this view is shown,
 * so requests use whichever entry was picked last.
 */
using BestHTTP;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MonitorLogin : MonoBehaviour {
    public string ModeInfo;
    public int ind;
    public string LoginUrl;
    public string LogOutUrl;
    public GameObject Nav;
    public GameObject Ac;
    public GameObject Pw;
    public GameObject Ca;
    public GameObject PopPre;
    public GameObject PopParent;
    public Vector3 PopLoc;
    /// <summary>
    /// Holds the latest popup; each failure creates a new one and overwrites this reference without
    /// removing older popups.
    /// </summary>
    private GameObject p;

    public void LoginRequest() {
        // The callback runs once the request ends in any state; a reply that the server rejects
        // arrives as Finished with IsSuccess false, not as Error.
        var request = new HTTPRequest(new Uri(Config.instance.ServerUrl + LoginUrl), HTTPMethods.Post, (req, resp) => {
            switch (req.State) {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    var confirm = new Confirm();
                    confirm.ConvertRes(resp.DataAsText);
                    if (confirm.IsSuccess) {
                        // Shows the chosen entry's name as non-error mode text.
                        Nav.GetComponent<Nav>().ModeInfoChanged(ModeInfo, false);
                    }
                    else {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                        // The message supplied by the server is shown unchanged.
                        p.GetComponent<Text>().text = confirm.Message;
                        p.SetActive(true);
                    }
                    break;
                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                    p.GetComponent<Text>().text = "連線問題";
                    p.SetActive(true);
                    break;
                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    // Aborts only log a warning and show no popup.
                    Debug.LogWarning("Request Aborted!");
                    break;
                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                    p.GetComponent<Text>().text = "連線逾時";
                    p.SetActive(true);
                    break;
                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                    p.GetComponent<Text>().text = "處理逾時";
                    p.SetActive(true);
                    break;
            }
        });
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");

        // key carries the index of the entry chosen in the menu.
        request.AddField("key", ind.ToString());
        request.AddField("username", Ac.GetComponent<InputField>().text);
        request.AddField("password", Pw.GetComponent<InputField>().text);
        request.AddField("code", Ca.GetComponent<InputField>().text);

        // Short limits of 1.5 s to connect and 3 s for the whole request make a slow server
        // produce a timeout popup quickly.
        request.ConnectTimeout = TimeSpan.FromMilliseconds(1500);
        request.Timeout = TimeSpan.FromSeconds(3);
        // Caching is skipped so every attempt reaches the server.
        request.DisableCache = true;
        request.Send();
    }

    public void LogOutRequest() {
        var request = new HTTPRequest(new Uri(Config.instance.ServerUrl + LogOutUrl), HTTPMethods.Post, (req, resp) => {
            switch (req.State) {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    var confirm = new Confirm();
                    confirm.ConvertRes(resp.DataAsText);
                    if (confirm.IsSuccess) {
                        // Reactivates the home and back buttons under Nav by child name, so
                        // renaming either child breaks this lookup.
                        Nav.transform.Find("HomeBtn").gameObject.SetActive(true);
                        Nav.transform.Find("BackBtn").gameObject.SetActive(true);
                        // An empty string clears the mode label.
                        Nav.GetComponent<Nav>().ModeInfoChanged("", false);
                    }
                    else {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                        p.GetComponent<Text>().text = confirm.Message;
                        p.SetActive(true);
                    }
                    break;
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    // Adds the exception message to the popup text when one exists.
                    if (req.Exception != null) {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                        p.GetComponent<Text>().text = "連線問題 : " + req.Exception.Message;
                        p.SetActive(true);
                    }
                    else {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                        p.GetComponent<Text>().text = "連線問題";
                        p.SetActive(true);
                    }
                    break;
                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;
                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                    p.GetComponent<Text>().text = "連線逾時";
                    p.SetActive(true);
                    break;
                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                    p.GetComponent<Text>().text = "處理逾時";
                    p.SetActive(true);
                    break;
            }
        });
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.AddField("key", ind.ToString());
        // Logout allows 30 s and keeps the library's default connect timeout.
        request.Timeout = TimeSpan.FromSeconds(30);
        request.DisableCache = true;
        request.Send();
    }
}
