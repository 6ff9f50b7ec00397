using BestHTTP;
using System;
using UnityEngine;

/// <summary>
/// Loads PanoUrl into this object's material texture. Errors and timeouts retry every 1 s, and
/// isReqDone becomes true only when a response arrives.
/// </summary>
public class PanoLoader : MonoBehaviour {
    public string PanoUrl = "";
    public bool isReqDone;
    public GameObject PopPre;
    public GameObject PopParent;
    public Vector3 PopLoc;
    private GameObject p;

    public void RequestImage() {
        isReqDone = false;
        var req = new HTTPRequest(new Uri(PanoUrl), (request, response) => {
            switch (request.State) {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // LoadImage resizes this 2x2 texture. A non-success response still installs it
                    // unloaded and sets isReqDone.
                    var tmp = new Texture2D(2, 2);
                    if (response.IsSuccess) tmp.LoadImage(response.Data);
                    // The previous texture is destroyed before it is replaced, so repeated loads
                    // do not pile up textures.
                    Destroy(gameObject.GetComponent<MeshRenderer>().material.mainTexture);
                    gameObject.GetComponent<MeshRenderer>().material.mainTexture = tmp;
                    isReqDone = true;
                    break;
                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (request.Exception != null ? (request.Exception.Message + "\n" + request.Exception.StackTrace) : "No Exception"));
                    // Retries are scheduled by method name, so OnDisable can cancel any that are
                    // pending.
                    Invoke("RequestImage", 1f);
                    break;
                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;
                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    Invoke("RequestImage", 1f);
                    break;
                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    Invoke("RequestImage", 1f);
                    break;
            }
        });
        req.Timeout = TimeSpan.FromSeconds(5);
        req.DisableCache = true;
        req.Send();
    }

    public void RefreshOnStart() {
    }

    private void OnEnable() {
        RequestImage();
    }

    private void OnDisable() {
        CancelInvoke("RequestImage");
        // Frees the texture. The next OnEnable requests the image again.
        Destroy(gameObject.GetComponent<MeshRenderer>().material.mainTexture);
    }
}
