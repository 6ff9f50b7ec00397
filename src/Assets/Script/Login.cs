/*
 * Sends the account and password typed into two input fields to the server as a POST and switches
 * the screen based on the reply. loginClicked starts LoginRequest, and the callback parses the
 * reply with Confirm. On success it greets the user, hides this object and shows ZoneView.
 * Otherwise it spawns a popup from PopPre under PopParent, carrying the server message or a
 * connection or timeout text. OnEnable hides Nav and User while this screen is shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using Newtonsoft.Json;
using System;

public class Login : MonoBehaviour
{
    public GameObject ZoneView;
    public GameObject Nav;
    public GameObject User;
    public GameObject Ac;
    public GameObject Pw;
    public GameObject UserInfo;
    public string LoUrl;
    public GameObject PopPre;
    public GameObject PopParent;
    public Vector3 PopLoc;

    /// <summary>
    /// Holds only the most recently spawned popup; each failure instantiates a new one, and earlier
    /// popups are left in place by this class.
    /// </summary>
    GameObject p;


    public void loginClicked()
    {
        LoginRequest();
    }
    //Call Back servise
    private void LoginRequest()
    {
        HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + LoUrl), HTTPMethods.Post, (req, resp) =>
        {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // No resp.IsSuccess check is made here, so whatever body arrived is handed to
                    // Confirm for parsing.
                    Confirm cfm = new Confirm();
                    cfm.ConvertRes(resp.DataAsText);
                    if (cfm.IsSuccess)
                    {
                        // The greeting reads the account field at reply time, so typing "guest"
                        // gives "Hi,guest / ".
                        UserInfo.GetComponent<Text>().text = "Hi," + Ac.GetComponent<InputField>().text + " / ";
                        this.gameObject.SetActive(false);
                        ZoneView.SetActive(true);
                    }
                    else
                    {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                        p.GetComponent<Text>().text = cfm.Message;
                        p.SetActive(true);
                    }
                    break;

                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, PopParent.transform);
                    if (req.Exception != null)
                    {
                        // Concatenating the exception object uses its ToString, so the popup shows
                        // the exception type, message and stack trace together.
                        p.GetComponent<Text>().text = "連線問題：" + req.Exception;
                    }
                    else
                    {
                        p.GetComponent<Text>().text = "連線問題";
                    }
                    p.SetActive(true);
                    break;

                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;

                // Ceonnecting to the server is timed out.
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

        //如果有要上傳的資料可以用 AddField
        request.AddField("ac", Ac.GetComponent<InputField>().text);
        request.AddField("pw", Pw.GetComponent<InputField>().text);

        // The connection must open within 1.5 s and the whole request must finish within 3 s;
        // exceeding either lands in ConnectionTimedOut or TimedOut and shows a popup, with no
        // retry.
        request.ConnectTimeout = TimeSpan.FromMilliseconds(1500);
        request.Timeout = TimeSpan.FromSeconds(3); // Set a 3 seconds timeout
        request.DisableCache = true;
        request.Send();
    }
    private void OnEnable()
    {
        Nav.SetActive(false);
        User.SetActive(false);
    }
}
