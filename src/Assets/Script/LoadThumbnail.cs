using BestHTTP;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadThumbnail : MonoBehaviour
{
    public string ImgUrl = "";

    void Start()
    {
    }
    /// <summary>
    /// Fetches ImgUrl and shows it on this object's RawImage. On an error or either timeout it
    /// schedules itself again one second later, so it keeps retrying until a request finishes, is
    /// aborted, or OnDisable cancels the retry.
    /// </summary>
    private void RequestImage()
    {
        HTTPRequest request = new HTTPRequest(new Uri(ImgUrl), (req, resp) =>
        {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // A finished request with a non-success status is dropped without a retry.
                    if (resp.IsSuccess)
                    {
                        // The 0x0 size is only a start value; LoadImage resizes the texture to the
                        // decoded image.
                        Texture2D texture = new Texture2D(0, 0);
                        texture.LoadImage(resp.Data);
                        // The old texture is destroyed before it is replaced, so repeated loads do
                        // not pile up textures in memory.
                        Destroy(this.GetComponent<RawImage>().texture);
                        this.GetComponent<RawImage>().texture = texture;
                    }
                    break;

                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    // Invoke works by method name, so this string must stay "RequestImage", as in
                    // OnDisable.
                    Invoke("RequestImage", 1f);
                    break;

                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;

                // Ceonnecting to the server is timed out.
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
        request.Timeout = TimeSpan.FromSeconds(30); // Set a 30 seconds timeout
        request.DisableCache = true;
        request.Send();
    }
    public void RefreshOnStart()
    {
    }
    private void OnEnable()
    {
        RequestImage();
    }
    private void OnDisable()
    {
        // This only stops scheduled retries. A request already sent still runs its callback.
        CancelInvoke("RequestImage");
    }
}
