/*
 * Covers the projection zone: slideshow, waterfall guide, VR files and live feeds. Each Hall is
 * built with a setup callback whose Write calls set the data served at a path, either a raw string
 * or an object serialised to JSON. The tests then check what the program posted back and what the
 * mode caption reads. Lists, Location and File build the reply shapes the screens read, and
 * PanoramaPage walks the waterfall to one location's panorama so two tests can start there. Mute
 * gives a separate address whose request count shows how often the program tries again.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Hall;

public class ProjectionTests
{
	/// <summary>
	/// Logs in and clicks through the project zone to one mode button; each test here reaches its
	/// screen through this or through PanoramaPage.
	/// </summary>
	static void Open(Hall hall, string button)
	{
		hall.LogIn();
		hall.Do("click Canvas/Zone/ProjectBtn", "click Canvas/ProjectMode/" + button);
	}

	[Fact]
	public void SlideshowIsFetchedAndPostedBack()
	{
		using (var hall = new Hall(h => h.Write("slideshow", "{\"images\":[\"a.png\"]}")))
		{
			Open(hall, "SlideshowBtn");
			// The slideshow data fetched from the server is posted back unchanged, so an exact
			// string comparison holds.
			Assert.Equal("{\"images\":[\"a.png\"]}", hall.Got("POST", "/slideshow").Body);
			hall.ModeIs("投影模式 > 輪播投影片");
		}
	}

	static object Lists()
	{
		// The three names label the dropdowns. 北部 has two second-level choices and 南部 has one, so
		// each pick visibly changes the lower dropdowns.
		var names = new[] { "區域", "類別", "主題" }.Select(n => new { name = n });
		var lists = new[]
		{
			new { list0 = "北部", childeren0 = new[] { new { list1 = "山", childeren1 = new[] { new { list2 = "步道" }, new { list2 = "瀑布" } } },
				new { list1 = "海", childeren1 = new[] { new { list2 = "港口" } } } } },
			new { list0 = "南部", childeren0 = new[] { new { list1 = "溪", childeren1 = new[] { new { list2 = "溫泉" } } } } },
		};
		return new { dropdownName = names, lists };
	}

	static object Location(string title, object[] panoramas) { return new { title, description = "說明", panorama_list = panoramas }; }

	static string[] Options(string path) { return Go(path).GetComponent<Dropdown>().options.Select(o => o.text).ToArray(); }

	[Fact]
	public void WaterfallCascadesChoicesPagesLocationsAndGuides()
	{
		using (var hall = new Hall(h =>
		{
			// The lists path carries id=1 because Menu1 is clicked below; PanoramaPage clicks
			// Menu0 and serves id=0.
			h.Write("waterfall/lists/id=1", Lists());
			// Six locations where only the first has a panorama, so both paging and PanoBtn
			// visibility can be checked.
			var locations = Enumerable.Range(1, 6).Select(i => Location("地點" + i, i == 1 ? new object[] { new { title = "p", type = 4, path = "x.png" } } : new object[0]));
			// Only this query has data, so the fetch succeeds only if the program sends menu 1 and
			// picks 0, 1 and 0 from the three dropdowns.
			h.Write("waterfall/locations/id0=1&id1=0&id2=1&id3=0", new { locations });
		}))
		{
			Open(hall, "WaterfallBtn");
			hall.ModeIs("瀑布導覽");
			hall.Do("click Canvas/WaterfallMenu/Menu1");
			// Two options in DP0 means the lists reply has arrived and filled the first level.
			hall.Until(() => Options("Canvas/WaterfallDP/DP0").Length == 2);
			Assert.Equal(new[] { "區域", "類別", "主題" }, new[] { 0, 1, 2 }.Select(i => Text("Canvas/WaterfallDP/DPLabel" + i)));
			// With DP0 and DP1 on their first entries, DP2 lists the children of 北部, 山.
			Assert.Equal(new[] { "步道", "瀑布" }, Options("Canvas/WaterfallDP/DP2"));
			// Picking 南部 refills both lower dropdowns from its single child 溪.
			hall.Do("pick Canvas/WaterfallDP/DP0 1");
			Assert.Equal(new[] { "溪" }, Options("Canvas/WaterfallDP/DP1"));
			Assert.Equal(new[] { "溫泉" }, Options("Canvas/WaterfallDP/DP2"));
			hall.Do("pick Canvas/WaterfallDP/DP0 0", "pick Canvas/WaterfallDP/DP1 1");
			Assert.Equal(new[] { "港口" }, Options("Canvas/WaterfallDP/DP2"));

			// GetBtn is disabled while fetching; the test's last line waits for it to be enabled
			// again.
			hall.Do("click Canvas/WaterfallDP/GetBtn");
			Assert.False(Go("Canvas/WaterfallDP/GetBtn").GetComponent<Button>().interactable);
			const string rows = "Canvas/WaterfallDP/Table/Rows";
			// Six locations fill five rows on page one and leave 地點6 alone on page two.
			hall.Until(() => Rows(rows) == 5);
			// The caption joins the chosen names with full-width commas after the menu path.
			Assert.Equal("瀑布導覽 > 人文 > 北部，海，港口", Mode.text);
			Assert.True(Shown(rows + "/LocItem(Clone)[0]/PanoBtn"));
			Assert.False(Shown(rows + "/LocItem(Clone)[1]/PanoBtn"));
			Assert.False(Shown("Canvas/WaterfallDP/Table/PrePageBtn"));
			hall.Do("click Canvas/WaterfallDP/Table/NextPageBtn");
			hall.Until(() => Rows(rows) == 1);
			Assert.Equal("地點6", Text(rows + "/LocItem(Clone)/Name"));
			Assert.Equal("2", Text("Canvas/WaterfallDP/Table/CurPage"));
			Assert.False(Shown("Canvas/WaterfallDP/Table/NextPageBtn"));

			// Starting the guide posts the location and adds 導覽 to the caption; closing it posts
			// closeguide and drops that word again.
			hall.Do("click " + rows + "/LocItem(Clone)/GuideBtn");
			Assert.Equal("地點6", JObject.Parse(hall.Got("POST", "/waterfall/guide").Body)["title"]);
			hall.ModeIs("瀑布導覽 > 人文 > 地點6 導覽");
			hall.Do("click Canvas/WaterfallDP/CloseGuideBtn");
			hall.Got("POST", "/waterfall/closeguide");
			hall.ModeIs("瀑布導覽 > 人文 > 地點6");
			hall.Until(() => Go("Canvas/WaterfallDP/GetBtn").GetComponent<Button>().interactable, 4);
		}
	}

	// The one location's panorama page, opened from the waterfall's first menu.
	static Hall PanoramaPage(System.Func<Hall, object[]> panoramas)
	{
		var hall = new Hall(h =>
		{
			h.Write("waterfall/lists/id=0", Lists());
			// panoramas receives the Hall so callers can serve their images from it through
			// h.Image.
			h.Write("waterfall/locations/id0=0&id1=0&id2=0&id3=0", new { locations = new[] { Location("古道", panoramas(h)) } });
		});
		Open(hall, "WaterfallBtn");
		hall.ModeIs("瀑布導覽");
		hall.Do("click Canvas/WaterfallMenu/Menu0");
		hall.Until(() => Options("Canvas/WaterfallDP/DP0").Length == 2);
		hall.Do("click Canvas/WaterfallDP/GetBtn");
		hall.Until(() => Rows("Canvas/WaterfallDP/Table/Rows") == 1);
		hall.Do("click Canvas/WaterfallDP/Table/Rows/LocItem(Clone)/PanoBtn");
		return hall;
	}

	[Fact]
	public void WaterfallPanoramasShowThumbnailsAndPreviewAndCloseOnLeaving()
	{
		using (var hall = PanoramaPage(h => Enumerable.Range(1, 6).Select(i => new { title = "環景", type = 4, thumb = h.Image("t" + i + ".png"), path = h.Image("p" + i + ".png") }).ToArray()))
		{
			// The first panorama is posted to the server and appears in the caption as 環景1.
			Assert.EndsWith("/p1.png", (string)JObject.Parse(hall.Got("POST", "/waterfall/pano").Body)["path"]);
			hall.ModeIs("瀑布導覽 > 自然 > 古道 環景1");
			var ball = Go("MediaManager/PanoBall");
			hall.Until(() => Shown("Canvas/WaterfallPano/Preview"));
			Assert.Equal(7, ((Texture2D)ball.GetComponent<MeshRenderer>().material.mainTexture).imageData.Length);
			const string thumbs = "Canvas/WaterfallPano/Thumbs";
			// Thumbnails come five to a page, so six panoramas give five and then one.
			Assert.Equal(5, Rows(thumbs));
			// Waiting for the last thumbnail on the first page to get its texture shows that the
			// page's images arrived.
			hall.Until(() => Go(thumbs + "/Thumb(Clone)[4]").GetComponent<RawImage>().texture != null);
			Assert.False(Shown("Canvas/WaterfallPano/PreThumbBtn"));
			hall.Do("click Canvas/WaterfallPano/NextThumbBtn");
			hall.Until(() => Rows(thumbs) == 1);
			hall.Do("click " + thumbs + "/Thumb(Clone)");
			hall.ModeIs("瀑布導覽 > 自然 > 古道 環景6");
			// Back from the panorama posts closepano and clears the caption.
			hall.Do("click Canvas/Nav/BackBtn");
			hall.Got("POST", "/waterfall/closepano");
			hall.ModeIs("");
		}
	}

	[Fact]
	public void PanoramaImagesAndItsClosingThatFailAreTriedAgainASecondLater()
	{
		using (var images = new Mute(true))
		using (var hall = PanoramaPage(h => new[] { new { title = "環景", type = 4, thumb = images.Url + "/t.png", path = images.Url + "/p.png" } }))
		{
			// Both images fail at the Mute address, so requests keep coming. Two seconds later the
			// count falls between 5 and 12, which fits repeated attempts about a second apart for
			// two images.
			hall.Until(() => images.Requests >= 3);
			hall.Wait(2f);
			Assert.InRange(images.Requests, 5, 12);
			using (var failing = new Mute(true))
			{
				// With ServerUrl pointed at a second failing server, the closepano request fails,
				// shows 連線問題 in the caption, and is tried two to four times within two seconds.
				Config.instance.ServerUrl = failing.Url;
				hall.Do("click Canvas/Nav/BackBtn");
				hall.Until(() => Mode.text.StartsWith("連線問題"));
				hall.Wait(2f);
				Assert.InRange(failing.Requests, 2, 4);
			}
		}
	}

	static object File(string thumb, string title, int type, string path, params object[] panoramas)
	{
		// body is the description shown on the VR page: the title followed by 說明.
		return new { title, thumb, type, path, body = title + "說明", panorama_list = panoramas };
	}

	[Fact]
	public void VRClassesFilesFilterAndPageLeadToThePageThatSetsTheFile()
	{
		using (var hall = new Hall(h =>
		{
			string thumb = h.Image("t.png");
			var pano = new { thumb, path = h.Image("p.png"), type = 4 };
			// The types index typeNames. Types 0, 1 and 3 plus six files of type 2 make nine
			// files, which page as eight and then one. Filter option 3 is 360影片 because 全部 sits
			// first, so it matches type 2 and shows the six files.
			var files = new[] { File(thumb, "古厝", 0, Video, pano), File(thumb, "廟會", 1, Video), File(thumb, "程式", 3, "") }
				.Concat(Enumerable.Range(1, 6).Select(i => File(thumb, "海岸" + i, 2, Video))).ToList();
			// Seven classes share the same files, giving six rows and then one on the next page.
			var classes = Enumerable.Range(0, 7).Select(i => new { classname = "類別" + i, files });
			h.Write("vr/classes", new { typeNames = new[] { "點雲", "3D影片", "360影片", "VR程式", "環景圖片" }, classes });
		}))
		{
			Open(hall, "VRBtn");
			const string rows = "Canvas/VRTheme/Table/Rows";
			hall.Until(() => Rows(rows) == 6);
			hall.Do("click Canvas/VRTheme/Table/NextPageBtn");
			Assert.Equal("類別6", Text(rows + "/Item(Clone)/Name"));
			hall.Do("click Canvas/VRTheme/Table/PrePageBtn", "click " + rows + "/Item(Clone)[0]/GoBtn");
			Assert.Equal(8, Rows("Canvas/VRFiles/Files"));
			Assert.Equal("3D影片", Text("Canvas/VRFiles/Files/File(Clone)[1]/Type"));
			Assert.Equal(new[] { "全部", "點雲", "3D影片", "360影片", "VR程式", "環景圖片" }, Options("Canvas/VRFiles/DPFilter"));
			hall.Do("click Canvas/VRFiles/NextFilesBtn");
			Assert.Equal(1, Rows("Canvas/VRFiles/Files"));
			hall.Do("pick Canvas/VRFiles/DPFilter 3");
			Assert.Equal(6, Rows("Canvas/VRFiles/Files"));
			Assert.False(Shown("Canvas/VRFiles/NextFilesBtn") || Shown("Canvas/VRFiles/PreFilesBtn"));
			hall.Do("pick Canvas/VRFiles/DPFilter 0", "click Canvas/VRFiles/Files/File(Clone)[0]");

			Assert.Equal("古厝說明", Text("Canvas/VRPage/Description"));
			// A type-0 file with a panorama shows the preview, the movie control and the panorama
			// button.
			Assert.True(Shown("Canvas/VRPage/Preview") && Shown("Canvas/VRPage/MovieControl") && Shown("Canvas/VRPage/VRPanoBtn"));
			hall.Do("click Canvas/VRPage/SetBtn");
			Assert.Equal("古厝", JObject.Parse(hall.Got("POST", "/vr/start").Body)["title"]);
			hall.ModeIs("VR導覽 > 類別0 > 古厝 點雲");
			hall.Do("click Canvas/VRPage/VRPanoBtn");
			Assert.EndsWith("/p.png", (string)JObject.Parse(hall.Got("POST", "/vr/pano").Body)["path"]);
			hall.ModeIs("VR導覽 > 類別0 > 古厝 點雲 環景1");
			hall.Until(() => Shown("Canvas/VRPano/Preview"));
			Assert.Equal(1, Rows("Canvas/VRPano/Thumbs"));

			// Two Backs return from the panorama and the page to the file list. The third file is
			// type 3 with an empty path, so its page shows only a thumbnail.
			hall.Do("click Canvas/Nav/BackBtn", "click Canvas/Nav/BackBtn", "click Canvas/VRFiles/Files/File(Clone)[2]");
			Assert.True(Shown("Canvas/VRPage/VRThumb"));
			Assert.False(Shown("Canvas/VRPage/Preview") || Shown("Canvas/VRPage/VRCP") || Shown("Canvas/VRPage/VRPanoBtn"));
			hall.Until(() => Go("Canvas/VRPage/VRThumb").GetComponent<RawImage>().texture != null);
		}
	}

	[Fact]
	public void LiveListPagesAndTheLivePageStartsTheFeed()
	{
		// Eight lives fill seven rows and leave 直播8 on page two.
		using (var hall = new Hall(h => h.Write("live/list", new { lives = Enumerable.Range(1, 8).Select(i => new { Title = "直播" + i, Description = "說明" + i, Feed = "feed" + i }) })))
		{
			Open(hall, "LiveBtn");
			const string rows = "Canvas/LvPTheme/Table/Rows";
			hall.Until(() => Rows(rows) == 7);
			hall.Do("click Canvas/LvPTheme/Table/NextPageBtn", "click " + rows + "/Item(Clone)/GoBtn");
			Assert.Equal("直播8", Text("Canvas/LvPPage/Title"));
			Assert.Equal("說明8", Text("Canvas/LvPPage/Description"));
			hall.Do("click Canvas/LvPPage/LiveBtn");
			// The posted body keeps the reply's field name Feed.
			Assert.Equal("feed8", JObject.Parse(hall.Got("POST", "/live/start").Body)["Feed"]);
			hall.ModeIs("活動直播 > 直播8");

			hall.AsksOnceOfASlowServer("click Canvas/Nav/BackBtn");
		}
	}

	[Fact]
	public void ListThatIsNotJsonShowsDataErrorAndServerDownShowsConnectionProblem()
	{
		// A reply of <html> cannot be parsed as JSON, so a 資料錯誤 pop appears on the VR theme
		// screen.
		using (var hall = new Hall(h => h.Write("vr/classes", "<html>")))
		{
			Open(hall, "VRBtn");
			hall.Until(() => Shown("Canvas/VRTheme/Pop(Clone)"));
			Assert.StartsWith("資料錯誤", Text("Canvas/VRTheme/Pop(Clone)"));
			hall.Do("click Canvas/Nav/BackBtn");
			// FreePort gives a port with nothing listening, so the slideshow fetch fails. The
			// caption then turns red with an alpha target of 0, unlike the black, opaque caption
			// of a working mode.
			Config.instance.ServerUrl = "http://localhost:" + FreePort();
			hall.Do("click Canvas/ProjectMode/SlideshowBtn");
			hall.Until(() => Mode.text.StartsWith("連線問題"));
			Assert.Equal(Color.red, Mode.color);
			Assert.Equal(0f, Mode.targetAlpha);
		}
	}
}
