/*
 * Shows the on-screen touch keyboard when this UI element is selected, and hides it when EndEdit
 * is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CallKeyboard : MonoBehaviour, ISelectHandler
{
    public void OnSelect(BaseEventData data)
    {
        VirtualKeyboard.Instance.ShowTouchKeyboard();
    }
    public void EndEdit()
    {
        VirtualKeyboard.Instance.HideTouchKeyboard();
    }
}
