using System;
using System.Linq;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Xunit;
using static Hall;

public class ControlTests
{
	static MediaManagerLight Media { get { return Go("MediaManager").GetComponent<MediaManagerLight>(); } }
	static MediaPlayer Player { get { return Media.player; } }

	// A VR page for the n-th of these files (type, path), once its video has been measured.
	static Hall VRPage(int n, float playSpeed, params (int type, string path)[] files)
	{
		// Serves one class holding the given files; the tests below treat type 0 as a point cloud
		// and type 2 as a 360 video.
		var hall = new Hall(h => h.Write("vr/classes", new
		{
			typeNames = new[] { "點雲", "3D影片", "360影片", "VR程式", "環景圖片" },
			classes = new[] { new { classname = "類別", files = files.Select(f => new { title = "檔案", thumb = h.Image("t.png"), f.type, f.path, body = "", panorama_list = new object[0] }) } }
		}), playSpeed);
		hall.LogIn();
		hall.Do("click Canvas/Zone/ProjectBtn", "click Canvas/ProjectMode/VRBtn");
		hall.Until(() => Shown("Canvas/VRTheme/Table/Rows/Item(Clone)"));
		hall.Do("click Canvas/VRTheme/Table/Rows/Item(Clone)/GoBtn", "click Canvas/VRFiles/Files/File(Clone)[" + n + "]");
		if (files[n].path.EndsWith(".mp4")) hall.Until(() => Media.videoLength > 0);
		return hall;
	}

	/// <summary>
	/// ±1 ms is under a quarter of a frame (3200 ms over 720 frames is about 4.44 ms), so a match
	/// pins one exact frame.
	/// </summary>
	static void Near(float expected, float actual) { Assert.InRange(actual, expected - 1f, expected + 1f); }

	[Fact]
	public void PanelPublishesItsOrdersOnItsTopicOnlyOnceThePageHasSent()
	{
		using (var hall = VRPage(0, 1, (0, Video)))
		{
			hall.Do("click Canvas/VRPage/VRCP/Desc");
			hall.Do("click Canvas/VRPage/SetBtn");
			hall.Until(() => Log.Contains("Client connected"));
			foreach (var b in new[] { "U", "R", "D", "L", "Desc", "PlayPause", "ChangeSide", "In", "Out" }) hall.Do("click Canvas/VRPage/VRCP/" + b);
			// Exactly 9 is awaited: an order from the Desc or SetBtn clicks made before connecting
			// would push the count past 9 and the wait would time out.
			hall.Until(() => hall.Server.Messages.Count == 9);
			Assert.All(hall.Server.Messages, m => Assert.Equal("braranor/270/vr/control", m.Key));
			var orders = hall.Server.Messages.Select(m => Newtonsoft.Json.Linq.JObject.Parse(m.Value)).ToList();
			// U, R, D and L give dir 1, 4, 2 and 3; In and Out give frame +1 and -1.
			Assert.Equal(new[] { 1, 4, 2, 3 }, orders.Take(4).Select(o => (int)o["dir"]));
			Assert.True((bool)orders[4]["showInfo"] && (bool)orders[5]["playOrPause"] && (bool)orders[6]["changeSide"]);
			Assert.Equal(new[] { 1, -1 }, orders.Skip(7).Select(o => (int)o["frame"]));
			hall.Until(() => Log.Contains("Topic: 270/vr/control, Payload : "));
		}
	}

	[Fact]
	public void PanelStepsFramesOfPointCloudsAndTurnsTheCameraFor360Videos()
	{
		using (var hall = VRPage(0, 1, (0, Video), (2, Video)))
		{
			float frame = Media.msPerFrame;
			Near(3200f / 720, frame);
			hall.Do("click Canvas/VRPage/VRCP/R");
			Near(frame, Player.Control.GetCurrentTimeMs());
			// Two L clicks from frame 1 end at frame 360, not at -1 or 0, so stepping back below
			// the first frame does not stop there.
			hall.Do("click Canvas/VRPage/VRCP/L", "click Canvas/VRPage/VRCP/L");
			Near(360 * frame, Player.Control.GetCurrentTimeMs());
			Assert.Equal(Quaternion.identity, Media.cam.transform.rotation);
			hall.Do("click Canvas/Nav/BackBtn", "click Canvas/VRFiles/Files/File(Clone)[1]");
			hall.Do("click Canvas/VRPage/VRCP/L");
			var turned = Media.cam.transform.rotation;
			// A quaternion's y is -sin(θ/2); -0.0436 gives θ/2 ≈ 2.5°, so one L click turns the
			// camera 5° about y, and x + z is checked to be 0.
			Assert.InRange(turned.y, -0.0437f, -0.0435f);
			Assert.Equal(0f, turned.x + turned.z);
		}
	}

	[Fact]
	public void NamedOrdersPublishWhatTheButtonIsCalled()
	{
		using (var hall = VRPage(0, 1, (0, Video)))
		{
			hall.Until(() => Log.Contains("Client connected"));
			hall.Do("click Canvas/VRPage/MovieControl/Play", "click Canvas/VRPage/MovieControl/Flip");
			hall.Until(() => hall.Server.Messages.Count == 2);
			// Each named button sends the whole order, with every other field at its default.
			Assert.Equal("{\"dir\":0,\"playOrPause\":true,\"changeSide\":false,\"showInfo\":false,\"frame\":0}", hall.Server.Messages[0].Value);
			Assert.Equal("{\"dir\":0,\"playOrPause\":false,\"changeSide\":true,\"showInfo\":false,\"frame\":0}", hall.Server.Messages[1].Value);
			Assert.Equal("braranor/270/vr/control", hall.Server.Messages[1].Key);
		}
	}

	[Fact]
	public void MqttLinkConnectsAgainWhenTheBrokerComesBack()
	{
		using (var hall = new Hall())
		{
			hall.Until(() => Log.Contains("Client connected"));
			hall.Server.StopBroker();
			hall.Until(() => Log.Contains("Client connection lost"));
			hall.Server.StartBroker();
			// Two occurrences split the log into three parts: the first connection and the one
			// after the broker restarts.
			hall.Until(() => Log.Split("Client connected").Length == 3);
		}
	}

	[Fact]
	public void PointCloudWaitsAtPlaySpeedAndChangesSide()
	{
		using (var hall = VRPage(0, 2, (0, Video)))
		{
			Near(3200f, Player.Info.GetDurationMs());
			Assert.False(Player.Control.IsPlaying());
			hall.Do("click Canvas/VRPage/VRCP/ChangeSide");
			Assert.Equal(MediaManagerLight.Side.Y, Media.side);
			// 361 and 360 frames are about 1604 and 1600 ms, either side of the middle of the 3200
			// ms clip: side Y runs in the second half, and switching back brings the time under
			// the middle; each wait allows 3 s.
			hall.Until(() => Player.Control.GetCurrentTimeMs() > 361 * Media.msPerFrame, 3);
			hall.Do("click Canvas/VRPage/VRCP/ChangeSide");
			hall.Until(() => Player.Control.GetCurrentTimeMs() < 360 * Media.msPerFrame, 3);
			Assert.Equal(MediaManagerLight.Side.X, Media.side);
		}
	}

	[Fact]
	public void OtherVideosPlayAndLoopAndAWrongExtensionIsSaid()
	{
		using (var hall = VRPage(0, 1, (2, Video), (2, "clip.mkv")))
		{
			Assert.True(Player.Control.IsPlaying());
			// Passing 2500 ms and then falling below 1000 ms shows the 3200 ms clip wrapping round
			// while it keeps playing.
			hall.Until(() => Player.Control.GetCurrentTimeMs() > 2500, 4);
			hall.Until(() => Player.Control.GetCurrentTimeMs() < 1000, 2);
			Assert.True(Player.Control.IsPlaying());
			hall.Do("click Canvas/Nav/BackBtn", "click Canvas/VRFiles/Files/File(Clone)[1]");
			Assert.Contains("格式不正確", Log);
		}
	}
}
