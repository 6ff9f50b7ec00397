/*
 * Plays one media item at a time for the viewer. LoadFile sends a picture to a PanoLoader on the
 * sphere object and any other played type to an AVPro MediaPlayer. Point-cloud and 3D videos are
 * treated as 720 evenly spaced frames, split into two halves at frame 361. side selects the half,
 * CheckVideoState keeps playback looping inside it, and NextFrame, PreFrame and ChangeSide move
 * within or between halves. Other video types loop continuously, and they and pictures are steered
 * by rotating the camera. LoadVideo must set msPerFrame and videoLength before stepping or side
 * changes produce meaningful seeks.
 */
using Newtonsoft.Json;
using RenderHeads.Media.AVProVideo;
using System.Collections;
using System.IO;
using UnityEngine;

public class MediaManagerLight : MonoBehaviour {
    private static MediaManagerLight instance;

    public MediaPlayer player;
    public GameObject video;
    public GameObject panoBall;
    /// <summary>
    /// The value 361 of Y also serves as the first frame of the second half; X covers frames 0 to
    /// 361 of the 720.
    /// </summary>
    public enum Side { X = 0, Y = 361 }
    public Side side;

    public float videoLength;
    /// <summary>
    /// Duration divided by FrameCount: a 7200 ms clip gives 10 ms, so the halves meet at 3610 ms.
    /// It stays 0 until LoadVideo reads a positive duration.
    /// </summary>
    public float msPerFrame;

    public const int FrameCount = 720;

    public enum FileType { PointCloud, Video_3D, Video_360, Video_VR, Picture };
    public FileType fileType;

    private Vector3 camRot = Vector3.zero;
    private float deltaValue;

    /// <summary>
    /// Finds the scene's component on first access; if none exists it prints a message and returns
    /// null, so callers get null until one is present.
    /// </summary>
    public static MediaManagerLight Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<MediaManagerLight>();
                if (instance == null) {
                    print("請設定VideoManager程式碼");
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Type 4 loads a picture and shows Preview only after the PanoLoader reports its request done;
    /// type 3 is ignored; any other type loads a video and shows Preview at once. LoadPicture must
    /// start first, because its StopAllCoroutines runs before its first yield and CheckIfLoaded,
    /// started afterwards, therefore survives it.
    /// </summary>
    public void LoadFile(VRData.File Fo, GameObject Preview) {
        if (Fo.type == 4) {
            StartCoroutine(LoadPicture(Fo));
            StartCoroutine(CheckIfLoaded(Preview));
        } else if (Fo.type != 3) {
            StartCoroutine(LoadVideo(Fo));
            Preview.SetActive(true);
        }
    }

    /// <summary>
    /// Polls every 0.1 s, so Preview stays hidden for as long as the image request has not
    /// completed.
    /// </summary>
    IEnumerator CheckIfLoaded(GameObject Preview) {
        while (!panoBall.GetComponent<PanoLoader>().isReqDone) {
            yield return new WaitForSeconds(0.1f);
        }
        Preview.SetActive(true);
        yield return 0;
    }

    /// <summary>
    /// Runs every frame until stopped. On side X, passing frame 361 rewinds to 0; on side Y,
    /// reaching the end seeks back to frame 361. At 10 ms per frame, X wraps after 3610 ms and Y
    /// returns to 3610 ms.
    /// </summary>
    IEnumerator CheckVideoState() {
        while (true) {
            var currentTime = player.Control.GetCurrentTimeMs();
            switch (side) {
            case Side.X:
                if (currentTime > (int)Side.Y * msPerFrame) {
                    player.Rewind(false);
                }
                break;
            case Side.Y:
                if (currentTime >= videoLength) {
                    SetFrame((int)Side.Y);
                }
                break;
            }
            yield return 0;
        }
    }


    public IEnumerator LoadVideo(VRData.File fo) {
        CameraReset();

        fileType = (FileType)fo.type;
        player.Stop();
        video.SetActive(true);
        panoBall.SetActive(false);

        //視訊檔
        var ext = Path.GetExtension(fo.path);
        ext = ext.ToUpper();
        // ToUpper makes the extension check case-insensitive; any other extension only prints a
        // message and opens no new file.
        if (ext == ".MOV" || ext == ".AVI" || ext == ".MP4") {
            player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, fo.path, false);
        }
        else {
            print("格式不正確");
        }

        // Frame-stepped types start paused at the configured speed with looping off, since
        // CheckVideoState loops each half itself; other types play continuously at normal speed.
        if (fileType == FileType.PointCloud || fileType == FileType.Video_3D) {
            Config.instance.updateConfig();
            player.Control.SetPlaybackRate(Config.instance.playSpeed);
            player.Control.SetLooping(false);
            player.Pause();
        }
        else {
            player.Control.SetPlaybackRate(1f);
            player.Control.SetLooping(true);
            player.Play();
        }

        // The duration is unknown until the file is open, so this waits at least one second and
        // then until it turns positive.
        yield return new WaitForSeconds(1);
        while (player.Info.GetDurationMs() <= 0) yield return 0;

        // Cancels earlier watchers, such as a previous CheckVideoState, before the new one is
        // started below.
        StopAllCoroutines();
        videoLength = player.Info.GetDurationMs();
        msPerFrame = videoLength / FrameCount;
        if (fileType == FileType.PointCloud || fileType == FileType.Video_3D) {
            StartCoroutine(CheckVideoState());
        }
        yield return 0;
    }

    public IEnumerator LoadPicture(VRData.File fo) {
        CameraReset();

        fileType = (FileType)fo.type;
        // Stops any running video watcher so it no longer seeks the stopped player.
        StopAllCoroutines();
        player.Stop();
        video.SetActive(false);

        //圖片
        var ext = Path.GetExtension(fo.path);
        ext = ext.ToUpper();
        if (ext == ".JPG" || ext == ".PNG" || ext == ".BMP") {
            panoBall.GetComponent<PanoLoader>().PanoUrl = fo.path;
            panoBall.GetComponent<PanoLoader>().RequestImage();
        }
        else {
            print("格式不正確");
        }

        panoBall.SetActive(true);


        yield return new WaitForSeconds(1);

        yield return 0;
    }

    /// <summary>
    /// Converts a frame index to milliseconds: frame 361 at 10 ms per frame seeks to 3610 ms.
    /// </summary>
    public void SetFrame(int frame) {
        player.Control.Seek(frame * msPerFrame);
    }

    /// <summary>
    /// Flips the half, then plays at 10x so the clip runs quickly into the other half;
    /// CheckVideoSide restores the configured speed once it gets there.
    /// </summary>
    public void ChangeSide() {
        if (side == Side.X) {
            side = Side.Y;
        } else {
            side = Side.X;
        }
        StopAllCoroutines();
        StartCoroutine(CheckVideoSide());

        player.Play();
        player.Control.SetPlaybackRate(10f);
    }

    /// <summary>
    /// For X it passes once the time is below frame 360, rewinding if the end is reached so
    /// playback wraps to the start; for Y it passes once the time is beyond frame 361. It then
    /// hands over to CheckVideoState.
    /// </summary>
    IEnumerator CheckVideoSide() {
        var pass = false;
        while (!pass) {
            var currentTime = player.Control.GetCurrentTimeMs();
            switch (side) {
            case Side.X:
                if (currentTime < 360 * msPerFrame) { pass = true; }
                if (currentTime >= videoLength) { player.Rewind(false); }
                break;
            case Side.Y:
                if (currentTime > (int)Side.Y * msPerFrame) { pass = true;  }
                break;
            }
            yield return 0;
        }
        StartCoroutine(CheckVideoState());
        Config.instance.updateConfig();
        player.Control.SetPlaybackRate(Config.instance.playSpeed);
    }

    public void CameraReset() {
        cam.transform.rotation = Quaternion.identity;
        camRot = Vector3.zero;
    }

    /// <summary>
    /// Angles accumulate in camRot and are applied as Euler angles, so repeated presses add up;
    /// CameraReset zeroes both.
    /// </summary>
    public void CameraRot(Vector3 rot) {
        camRot += rot;
        cam.transform.rotation = Quaternion.Euler(camRot);
    }

    public Camera cam;

    public enum Direction { NoMove = 0, Up = 1, Down, Left, Right };
    /// <summary>
    /// Frame-stepped types map Up and Left to one frame back and Down and Right to one frame
    /// forward; 360, VR and picture types turn the camera 5 degrees per call; NoMove does nothing.
    /// </summary>
    public void CtrlInput(Direction dir) {
        if (fileType == FileType.PointCloud || fileType == FileType.Video_3D) {
            switch (dir) {
            case Direction.Up:
                PreFrame();
                break;
            case Direction.Down:
                NextFrame();
                break;
            case Direction.Left:
                PreFrame();
                break;
            case Direction.Right:
                NextFrame();
                break;
            }
        }
        if (fileType == FileType.Video_360 || fileType == FileType.Video_VR || fileType == FileType.Picture) {
            switch (dir) {
            case Direction.Up:
                CameraRot(Vector3.left * 5);
                break;
            case Direction.Down:
                CameraRot(Vector3.right * 5);
                break;
            case Direction.Left:
                CameraRot(Vector3.down * 5);
                break;
            case Direction.Right:
                CameraRot(Vector3.up * 5);
                break;
            }
        }
    }

    public void PauseVideo() {
        if (player.Control.IsPlaying()) {
            player.Pause();
        } else {
            player.Play();
        }
    }

    /// <summary>
    /// Wraps within the current half. At 10 ms per frame on side X, 3605 ms becomes 3615 ms, which
    /// exceeds 3610 ms and goes to 0; on side Y, stepping past the end returns to 3610 ms.
    /// </summary>
    public void NextFrame() {
        var newFrame = player.Control.GetCurrentTimeMs();
        newFrame += msPerFrame;

        switch (side) {
        case Side.X:
            if (newFrame > (int)Side.Y * msPerFrame) {
                newFrame = 0;
            }
            break;
        case Side.Y:
            if (newFrame > videoLength) {
                newFrame = (int)Side.Y * msPerFrame;
            }
            break;
        }
        player.Control.Seek(newFrame);
    }

    /// <summary>
    /// Steps back one frame. On side X, going below 0 jumps to frame 360; on side Y, going below
    /// frame 361 jumps to 40 ms before the end.
    /// </summary>
    public void PreFrame() {
        var newFrame = player.Control.GetCurrentTimeMs();
        newFrame -= msPerFrame;
        switch (side) {
        case Side.X:
            if (newFrame < 0) {
                newFrame =  360 * msPerFrame;
            }
            break;
        case Side.Y:
            if (newFrame < (int)Side.Y * msPerFrame) {
                newFrame = videoLength - 40;
            }
            break;
        }
        player.Control.Seek(newFrame);
    }

    /// <summary>
    /// Only logs ReadyToPlay; all other events are ignored.
    /// </summary>
    public void OnMediaPlayerEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode) {
        if (et == MediaPlayerEvent.EventType.ReadyToPlay) {
            print("ReadyToPlay");
        }
    }
}
