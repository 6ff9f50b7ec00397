/*
 * Implements a two-step quit: CloseClicked swaps the close button for a confirmation window,
 * CancelClicked swaps them back, and RealCloseClicked ends the application.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Close: MonoBehaviour {
	public GameObject CloseWindow;
	public GameObject CloseBtn;
	
	public void CloseClicked()
	{
			CloseWindow.SetActive (true);
			CloseBtn.SetActive (false);
			
	}
	
	public void RealCloseClicked()
	{
		// Application.Quit has no effect while running inside the Unity Editor.
		Application.Quit ();
	}
	
	public void CancelClicked()
	{
		CloseBtn.SetActive (true);
		CloseWindow.SetActive (false);
	}
	
}
