/*
 * Logs out by resetting the navigation, hiding this panel and showing login.
 */
using UnityEngine;

public class User : MonoBehaviour
{
    public GameObject Nav;
    public GameObject Login;

    public void LogOutClick()
    {
        Nav.GetComponent<Nav>().ResetNavLogOut();
        gameObject.SetActive(false);
        Login.SetActive(true);
    }
}
