/*
 * Drives the login screen and zone navigation through a Hall. Each test opens a fresh Hall in a
 * using block and feeds it scripted "type" and "click" actions on scene paths. It then checks
 * which Canvas children are shown, what text they hold and what requests reached the server. Where
 * a step finishes later, such as a server reply or a fade, the test waits with Until before
 * asserting.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Hall;

public class LoginTests
{
	[Fact]
	public void LogInShowsZoneWithTheUser()
	{
		using (var hall = new Hall())
		{
			hall.LogIn();
			// The form fields ac and pw carry the account and password. The expected values show
			// that LogIn submits account staff with password secret.
			var form = hall.Got("POST", "/login").Form;
			Assert.Equal("staff", form["ac"]);
			Assert.Equal("secret", form["pw"]);
			// The exact match also pins down the slash and trailing space that follow the user
			// name in the greeting.
			Assert.Equal("Hi,staff / ", Text("Canvas/User/UserInfo"));
			Assert.False(Shown("Canvas/Login"));
			Assert.True(Shown("Canvas/User"));
			// Right after login only the zone choice and the user bar are up; Nav appears once a
			// mode is opened.
			Assert.False(Shown("Canvas/Nav"));
		}
	}

	[Fact]
	public void EmptyPasswordShowsTheServersMessageThatFadesAndGoes()
	{
		using (var hall = new Hall())
		{
			// No password is typed, so the message in the pop comes from the server, and Login
			// stays visible because the login failed.
			hall.Do("type Canvas/Login/Ac staff", "click Canvas/Login/LoginBtn");
			hall.Until(() => Shown("Canvas/Pop(Clone)"));
			var pop = Go("Canvas/Pop(Clone)").GetComponent<Text>();
			Assert.Equal("pw 不可空白", pop.text);
			Assert.True(Shown("Canvas/Login"));
			// The pop's text first fades to zero alpha and only then is its clone removed, so both
			// stages are checked, each within the bound passed to Until.
			hall.Until(() => pop.targetAlpha == 0f, 4);
			hall.Until(() => Go("Canvas/Pop(Clone)") == null, 5);
		}
	}

	[Fact]
	public void TouchKeyboardErrorsAreLoggedAndTypingGoesOn()
	{
		using (var hall = new Hall())
		{
			hall.Do("type Canvas/Login/Ac staff");
			// Typing into the account field tries to open the touch keyboard. The log must name
			// both tabtip.exe and user32 while the typed text still lands in the field, so a
			// keyboard failure does not stop input.
			Assert.Contains("tabtip.exe", Log);
			Assert.Contains("user32", Log);
			Assert.Equal("staff", Go("Canvas/Login/Ac").GetComponent<InputField>().text);
		}
	}

	[Fact]
	public void LogOutShowsLoginAndResetsNav()
	{
		using (var hall = new Hall())
		{
			hall.LogIn();
			// Entering touch mode and then its browse menu moves Nav deeper than the zone, which
			// the logout must undo.
			hall.Do("click Canvas/Zone/TouchBtn", "click Canvas/TouchMode/BrowseBtn");
			hall.Do("click Canvas/User/LogOutBtn");
			Assert.True(Shown("Canvas/Login"));
			Assert.False(Shown("Canvas/BrowseMenu") || Shown("Canvas/Nav") || Shown("Canvas/User"));
			// Nav's CurrentView is reset to the Zone object itself, checked by reference.
			Assert.Same(Go("Canvas/Zone"), Go("Canvas/Nav").GetComponent<Nav>().CurrentView);
			hall.LogIn();
			// A second login lands on the zone again, not on the touch mode left open before
			// logout.
			Assert.False(Shown("Canvas/TouchMode"));
		}
	}

	[Fact]
	public void ZonesOpenTheirModeAndNavGoesBackAndHome()
	{
		using (var hall = new Hall())
		{
			hall.LogIn();
			hall.Do("click Canvas/Zone/ProjectBtn");
			Assert.True(Shown("Canvas/ProjectMode") && Shown("Canvas/ProjectTitle") && Shown("Canvas/Nav"));
			Assert.False(Shown("Canvas/Zone"));
			hall.Do("click Canvas/Nav/BackBtn");
			Assert.True(Shown("Canvas/Zone"));
			Assert.False(Shown("Canvas/ProjectTitle") || Shown("Canvas/Nav"));
			hall.Do("click Canvas/Zone/TouchBtn");
			Assert.True(Shown("Canvas/TouchMode") && Shown("Canvas/TouchTitle"));
			hall.Do("click Canvas/TouchMode/InfoBtn");
			// Right after a mode opens, its caption is black and fully opaque, unlike the red,
			// fading caption shown on a connection problem.
			hall.ModeIs("資訊導覽");
			Assert.Equal(Color.black, Mode.color);
			Assert.Equal(1f, Mode.targetAlpha);
			// Back from the database view returns one step to InfoMenu, while Home below clears
			// everything down to Zone.
			hall.Do("click Canvas/InfoMenu/DatabaseBtn", "click Canvas/Nav/BackBtn");
			Assert.True(Shown("Canvas/InfoMenu"));
			hall.Do("click Canvas/Nav/HomeBtn");
			Assert.True(Shown("Canvas/Zone"));
			Assert.False(Shown("Canvas/InfoMenu") || Shown("Canvas/TouchMode"));
		}
	}
}
