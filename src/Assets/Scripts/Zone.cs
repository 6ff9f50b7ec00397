/*
 * Entry screen that switches to project or touch mode through Nav, showing Nav and the matching
 * title only after a choice.
 */
using UnityEngine;
using Newtonsoft.Json;

public class Zone : MonoBehaviour
{
	public GameObject User;
	public GameObject Nav;
	public GameObject ProjectMode;
	public GameObject TouchMode;
	public GameObject ProjectTitle;
	public GameObject TouchTitle;
	public void ProjectBtnClicked()
	{
		Nav.GetComponent<Nav>().ViewChanged(this.gameObject, ProjectMode);
		ProjectTitle.SetActive(true);
		Nav.SetActive(true);
	}
	public void TouchBtnClicked()
	{
		Nav.GetComponent<Nav>().ViewChanged(this.gameObject, TouchMode);
		TouchTitle.SetActive(true);
		Nav.SetActive(true);
	}

	/// <summary>
	/// Entering resets the screen: User shown, Nav and both titles hidden.
	/// </summary>
	private void OnEnable()
	{
		User.SetActive(true);
		Nav.SetActive(false);
		ProjectTitle.SetActive(false);
		TouchTitle.SetActive(false);
	}
}
