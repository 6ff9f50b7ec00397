/*
 * Switches between UI views and shows a status line. ViewChanged pushes the view being left onto
 * History, PreViewClicked pops it back, and HomeBtnClicked and ResetNavLogOut clear it and return
 * to Home. ModeInfoChanged writes the status text and fades error messages out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Nav : MonoBehaviour {
    public GameObject Home;
    public GameObject CurrentView;
    public GameObject PreviousViewBtn;
    public GameObject Mode;
    public Color ErrorColor;
    private List<GameObject> History = new List<GameObject>();
    public string HomeInfo;
    public string ModeInfoText { get; private set; }
    public void ModeInfoChanged(string modeInfo, bool isError) {
        // Restores full opacity at once so an earlier error fade does not hide the new text.
        Mode.GetComponent<Text>().CrossFadeAlpha(1f, 0, false);
        ModeInfoText = modeInfo;

        if (isError) {
            Mode.GetComponent<Text>().color = ErrorColor;
            // Error text fades to invisible over 2 s, while normal text stays visible.
            Mode.GetComponent<Text>().CrossFadeAlpha(0f, 2f, false);
        } else {
            Mode.GetComponent<Text>().color = Color.black;
        }

        Mode.GetComponent<Text>().text = ModeInfoText;
    }

    public void ViewChanged(GameObject preView, GameObject nextView) {
        History.Add(preView);
        CurrentView = nextView;
        preView.SetActive(false);
        CurrentView.SetActive(true);
    }

    public void HomeBtnClicked() {
        History.Clear();
        CurrentView.SetActive(false);
        CurrentView = Home;
        Home.SetActive(true);
    }

    public void PreViewClicked() {
        // Does nothing when the history is empty.
        if (History.Count > 0) {
            CurrentView.SetActive(false);
            CurrentView = History[History.Count - 1];
            History[History.Count - 1].SetActive(true);
            History.RemoveAt(History.Count - 1);
        }
    }

    public void ResetNavLogOut() {
        History.Clear();
        CurrentView.SetActive(false);
        // Unlike HomeBtnClicked, this leaves Home's active state unchanged.
        CurrentView = Home;
    }
}
