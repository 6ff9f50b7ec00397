/*
 * Opens the InfoClass view for one of two themes. Each button assigns the theme's list address
 * from ThemesUrl (index 0 or 1) and its status prefix, then asks Nav to switch from this view to
 * InfoClass.
 */
using UnityEngine;

public class InfoMenu : MonoBehaviour {

	public string[] ThemesUrl = new string[2];
	
	public GameObject Nav;
	public GameObject InfoClass;


	public void DatabaseClicked()
	{
		// Assigned before the view switch, so if the switch enables InfoClass, the polling started
		// in its OnEnable uses the chosen address.
		this.InfoClass.GetComponent<InfoClass> ().InfosUrl = ThemesUrl [0];
		this.InfoClass.GetComponent<InfoClass> ().ModeTheme = "資訊導覽 ＞ 文化部影音資料 ＞ ";
		Nav.GetComponent<Nav> ().ViewChanged (this.gameObject, InfoClass);
	}

	public void SpecialClicked()
	{
		this.InfoClass.GetComponent<InfoClass> ().InfosUrl = ThemesUrl [1];
		this.InfoClass.GetComponent<InfoClass> ().ModeTheme = "資訊導覽 ＞ 特展內容 ＞ ";
		Nav.GetComponent<Nav> ().ViewChanged (this.gameObject, InfoClass);
	}
}
