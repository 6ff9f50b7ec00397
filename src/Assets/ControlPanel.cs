/*
 * Turns control button presses into actions on the local MediaManagerLight player. Once SetSent
 * has been called, each press also becomes a JSON order published over MQTT on ControlTopic. Each
 * handler builds a fresh CtrlOrder with one field set, serializes it with Json.NET and hands it to
 * the MqttHelper cached in Awake. Disabling the panel clears the send flag, so SetSent must be
 * called again after each re-enable before anything is published.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ControlPanel : MonoBehaviour {

    public string ControlTopic;

    public GameObject PopPre;
    public Vector3 PopLoc;

    GameObject p;
    /// <summary>
    /// Gates publishing only; the local player calls in the handlers run whether or not it is set.
    /// </summary>
    bool isSendClicked = false;

    public GameObject MqttHelper;
    MqttHelper mh;

    void Awake()
    {
        // Cached once so the click handlers don't look up the component on every press.
        this.mh = this.MqttHelper.GetComponent<MqttHelper> ();
    }

    public void SetSent()
    {
        isSendClicked = true;
        // Resets the local camera and frame 0 at the moment publishing is switched on.
        MediaManagerLight.Instance.CameraReset();
        MediaManagerLight.Instance.SetFrame(0);
    }

    void OnDisable()
    {
        isSendClicked = false;
    }

    public void UClicked()
    {
        MediaManagerLight.Instance.CtrlInput(MediaManagerLight.Direction.Up);
        if (isSendClicked)
        {
            // With only dir set, the order serializes as
            // {"dir":1,"playOrPause":false,"changeSide":false,"showInfo":false,"syncFrame":false,"frame":0},
            // because Json.NET writes every public field and writes enums as numbers.
            CtrlOrder order = new CtrlOrder();
            order.dir = Direction.Up;

            string json = "";
            json = JsonConvert.SerializeObject(order);

            mh.Publish(ControlTopic, json);
        }
    }

    public void RClicked()
    {
        MediaManagerLight.Instance.CtrlInput(MediaManagerLight.Direction.Right);
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.dir = Direction.Right;
            string json = "";
            json = JsonConvert.SerializeObject(order);
            mh.Publish(ControlTopic, json);
        }
    }

    public void DClicked()
    {
        MediaManagerLight.Instance.CtrlInput(MediaManagerLight.Direction.Down);
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.dir = Direction.Down;
            string json = "";
            json = JsonConvert.SerializeObject(order);
            mh.Publish(ControlTopic, json);
        }
    }

    public void LClicked()
    {
        MediaManagerLight.Instance.CtrlInput(MediaManagerLight.Direction.Left);
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.dir = Direction.Left;
            string json = "";
            json = JsonConvert.SerializeObject(order);
            mh.Publish(ControlTopic, json);
        }
    }

    public void DescClicked()
    {
        // Has no local effect; the description request is only published.
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.showInfo = true;
            string json = "";
            json = JsonConvert.SerializeObject(order);
            mh.Publish(ControlTopic, json);
        }
    }

    public void PlayPauseClicked()
    {
        MediaManagerLight.Instance.PauseVideo ();
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.playOrPause = true;
            string json = "";
            json = JsonConvert.SerializeObject(order);
            mh.Publish(ControlTopic, json);
        }
    }

    public void ChangeSideClicked()
    {
        MediaManagerLight.Instance.ChangeSide();
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.changeSide = true;
            string json = "";
            json = JsonConvert.SerializeObject(order);
            mh.Publish(ControlTopic, json);
        }
    }

    public void InClicked()
    {
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            // Frame steps are relative, +1 here and -1 in OutClicked, and neither changes the
            // local player.
            order.frame = 1;
            string json = "";
            json = JsonConvert.SerializeObject(order);
            mh.Publish(ControlTopic, json);
        }
    }

    public void OutClicked()
    {
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.frame = -1;
            string json = "";
            json = JsonConvert.SerializeObject(order);
            mh.Publish(ControlTopic, json);
        }
    }

    /// <summary>
    /// Message body of one control order; each handler sets a single field and leaves the rest at
    /// their defaults (NoMove, false, 0).
    /// </summary>
    public class CtrlOrder
    {
        public Direction dir;
        public bool playOrPause;
        public bool changeSide;
        public bool showInfo;
        public bool syncFrame;
        public int frame;
    }

    /// <summary>
    /// These numeric values are what gets published, so renumbering changes the messages. This enum
    /// is separate from MediaManagerLight.Direction.
    /// </summary>
    public enum Direction
    {
        NoMove = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4
    }
}
