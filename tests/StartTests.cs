/*
 * Checks start-up and shutdown. The Hall's settings flow into Config.instance, the first screen is
 * Login alone, and the close button asks for confirmation before the program quits.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Hall;

public class StartTests
{
	[Fact]
	public void StartReadsConfigAndShowsLogin()
	{
		using (var hall = new Hall(playSpeed: 2))
		{
			// The server address comes from the Hall, and the MQTT address is a tcp URL on the
			// Hall's MQTT port. playSpeed comes from the constructor argument.
			Assert.Equal(hall.Url, Config.instance.ServerUrl);
			Assert.Equal("tcp://localhost:" + hall.MqttPort, Config.instance.MqttUrl);
			Assert.Equal(2f, Config.instance.playSpeed);
			Assert.True(Shown("Canvas/Login"));
			Assert.False(Shown("Canvas/Nav"));
			Assert.False(Shown("Canvas/User"));
			Assert.False(Shown("Canvas/Zone"));
		}
	}

	[Fact]
	public void CloseAsksFirstAndQuitEndsTheProgram()
	{
		using (var hall = new Hall())
		{
			hall.Do("click Canvas/Close/CloseBtn");
			Assert.True(Shown("Canvas/Close/CloseWindow"));
			Assert.False(Shown("Canvas/Close/CloseBtn"));
			hall.Do("click Canvas/Close/CloseWindow/CancelBtn");
			Assert.True(Shown("Canvas/Close/CloseBtn"));
			Assert.False(Shown("Canvas/Close/CloseWindow"));
			// Cancel must leave QuitRequested false, so only the Quit button ends the program.
			Assert.False(Engine.QuitRequested);
			hall.Do("click Canvas/Close/CloseBtn", "click Canvas/Close/CloseWindow/QuitBtn");
			Assert.True(Engine.QuitRequested);
		}
	}
}
