/*
 * Turns taps on named control buttons into JSON commands published over MQTT. A single instance
 * survives scene loads and later copies destroy themselves. Ctrl builds a CtrlOrder from the
 * pressed object's name and passes it to MqttHelper.Publish on the VR control topic.
 */
using UnityEngine;

public class MqttSender : MonoBehaviour
{
    public static MqttSender Instance;
    public MqttHelper mh;
    private void Awake() {
        if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Any name not listed still publishes the default order: NoMove, all flags false and frame 0.
    /// </summary>
    public void Ctrl(GameObject g) {
        CtrlOrder order = new CtrlOrder();
        switch (g.name) {
        case "Play":
            order.dir = Direction.NoMove;
            order.playOrPause = true;
            order.changeSide = false;
            order.frame = 0;
            break;
        case "Flip":
            order.dir = Direction.NoMove;
            order.playOrPause = false;
            order.changeSide = true;
            order.frame = 0;
            break;
        case "Up":
            order.dir = Direction.Up;
            order.playOrPause = false;
            order.changeSide = false;
            order.frame = 0;
            break;
        case "Down":
            order.dir = Direction.Down;
            order.playOrPause = false;
            order.changeSide = false;
            order.frame = 0;
            break;
        case "Left":
            order.dir = Direction.Left;
            order.playOrPause = false;
            order.changeSide = false;
            order.frame = 0;
            break;
        case "Right":
            order.dir = Direction.Right;
            order.playOrPause = false;
            order.changeSide = false;
            order.frame = 0;
            break;
        case "Text":
            order.dir = Direction.NoMove;
            order.playOrPause = false;
            order.changeSide = false;
            // Only Text sets showInfo; every other case leaves it false.
            order.showInfo = true;
            order.frame = 0;
            break;
        }
        // JsonUtility writes enum fields as their integer values.
        string json = JsonUtility.ToJson(order);
        mh.Publish("braranor/270/vr/control", json);
    }

    public class CtrlOrder {
        public Direction dir;
        public bool playOrPause;
        public bool changeSide;
        public bool showInfo;
        public int frame;
    }

    /// <summary>
    /// The numbering matches MediaManagerLight.Direction, from NoMove 0 to Right 4.
    /// </summary>
    public enum Direction { NoMove = 0, Up, Down, Left, Right};
}
