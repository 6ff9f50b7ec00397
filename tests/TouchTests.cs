/*
 * Covers the touch zone: the information database, public and private websites, the monitor login
 * and the touch-wall live list. Open logs in, enters the touch zone and one mode, then waits until
 * that mode's view is shown, since some views appear only after a fetch. Urls builds the
 * browse/urls reply with one public address and a chosen number of private ones.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using Xunit;
using static Hall;

public class TouchTests
{
	static void Open(Hall hall, string button, string view)
	{
		hall.LogIn();
		hall.Do("click Canvas/Zone/TouchBtn", "click Canvas/TouchMode/" + button);
		hall.Until(() => Shown(view));
	}

	[Fact]
	public void InformationStartsAnItemAndTheToggleSwitchesTheScreens()
	{
		var titles = new[] { "臺灣傳統建築影音資料庫第一輯" }.Concat(Enumerable.Range(2, 6).Select(i => "影音" + i));
		using (var hall = new Hall(h => h.Write("info/database", new { Infos = titles.Select(t => new { Title = t, Datas = new object[0] }) })))
		{
			Open(hall, "InfoBtn", "Canvas/InfoMenu");
			hall.Do("click Canvas/InfoMenu/DatabaseBtn");
			const string rows = "Canvas/InfoClass/Table/Rows";
			// Seven infos give six rows and then one.
			hall.Until(() => Rows(rows) == 6);
			hall.Do("click Canvas/InfoClass/Table/NextPageBtn");
			Assert.Equal("影音7", Text(rows + "/InfoItem(Clone)/Name"));
			// Back on page one, the first toggle makes the mode sent to info/ctrl 0; toggling
			// again below sends 1.
			hall.Do("click Canvas/InfoClass/Table/PrePageBtn", "toggle Canvas/InfoClass/SingleToggle");
			hall.Do("click " + rows + "/InfoItem(Clone)[0]/StartBtn");
			// While an item runs, the other start buttons stay disabled; the final wait sees them
			// enabled again.
			Assert.False(Go(rows + "/InfoItem(Clone)[1]/StartBtn").GetComponent<Button>().interactable);
			Assert.Equal("臺灣傳統建築影音資料庫第一輯", JObject.Parse(hall.Got("POST", "/info/set").Body)["Title"]);
			Assert.Equal("{\"mode\":0}", hall.Got("POST", "/info/ctrl").Body);
			hall.Do("toggle Canvas/InfoClass/SingleToggle");
			// The third argument picks the second ctrl request, and the count at the end confirms
			// that exactly two were sent.
			Assert.Equal("{\"mode\":1}", hall.Got("POST", "/info/ctrl", 2).Body);
			hall.ModeIs("資訊導覽 ＞ 文化部影音資料 ＞ 臺灣傳統建築影音資料庫 ＞ 分割畫面");
			hall.Until(() => Go(rows + "/InfoItem(Clone)[1]/StartBtn").GetComponent<Button>().interactable, 4);
			Assert.Equal(2, hall.Server.Requests.Count(r => r.Path == "/info/ctrl"));
		}
	}

	static object Urls(int privateCount)
	{
		// With Urls(4) the menu opens without an error pop, while Urls(3) brings up the 網址數量有異
		// message.
		return new { openUrls = new[] { new { url = "http://open" } }, privateUrls = Enumerable.Range(0, privateCount).Select(i => new { url = "http://p" + i }) };
	}

	[Fact]
	public void WebsitesOpenThePublicOnesOrTheMonitorMenu()
	{
		using (var hall = new Hall(h => h.Write("browse/urls", Urls(4))))
		{
			Open(hall, "BrowseBtn", "Canvas/BrowseMenu/Btns");
			hall.Do("click Canvas/BrowseMenu/Btns/PublicBtn");
			// The public button posts the open URLs as a JSON array.
			Assert.Equal("http://open", JArray.Parse(hall.Got("POST", "/browse/public").Body)[0]["url"]);
			hall.ModeIs("資訊局系統導覽 ＞ 公開資訊網站");
			hall.Do("click Canvas/BrowseMenu/Btns/MonitorBtn");
			hall.Got("POST", "/browse/private");
			Assert.True(Shown("Canvas/MonitorMenu"));
			Assert.False(Shown("Canvas/BrowseMenu/Pop(Clone)"));
		}
	}

	[Fact]
	public void WebsitesWithoutFourPrivateUrlsSayTheCountIsWrong()
	{
		using (var hall = new Hall(h => h.Write("browse/urls", Urls(3))))
		{
			Open(hall, "BrowseBtn", "Canvas/BrowseMenu/Btns");
			Assert.Equal("資料錯誤 : 網址數量有異 ", Text("Canvas/BrowseMenu/Pop(Clone)"));
		}
	}

	[Fact]
	public void MonitorLogsInAndOutOfTheChosenSite()
	{
		using (var hall = new Hall(h => h.Write("browse/urls", Urls(4))))
		{
			Open(hall, "BrowseBtn", "Canvas/BrowseMenu/Btns");
			hall.Do("click Canvas/BrowseMenu/Btns/MonitorBtn", "click Canvas/MonitorMenu/Browse2");
			// Browse2 sends key 2, which the login and logout requests below repeat.
			Assert.Equal("2", hall.Got("POST", "/monitor").Form["key"]);
			hall.Until(() => Shown("Canvas/MonitorLogin"));
			hall.Do("type Canvas/MonitorLogin/Ac admin", "type Canvas/MonitorLogin/Pw pass", "click Canvas/MonitorLogin/LoginBtn");
			hall.Until(() => Shown("Canvas/Pop(Clone)"));
			// Leaving the code field empty brings up a 不可空白 pop, as an empty password does at
			// login.
			Assert.Equal("code 不可空白", Text("Canvas/Pop(Clone)"));
			hall.Do("type Canvas/MonitorLogin/Ca 1234", "click Canvas/MonitorLogin/LoginBtn");
			// The second login request carries all four fields.
			var form = hall.Got("POST", "/monitor/login", 2).Form;
			Assert.Equal(new[] { "2", "admin", "pass", "1234" }, new[] { "key", "username", "password", "code" }.Select(k => form[k]));
			hall.ModeIs("監控網站三");
			hall.Do("click Canvas/MonitorLogin/LogOutBtn");
			Assert.Equal("2", hall.Got("POST", "/monitor/logout").Form["key"]);
			hall.ModeIs("");
			// After logout the caption is empty and Nav's buttons are shown.
			Assert.True(Shown("Canvas/Nav/HomeBtn") && Shown("Canvas/Nav/BackBtn"));
		}
	}

	[Fact]
	public void TouchWallLiveListPagesAndTheLivePageStartsTheFeed()
	{
		using (var hall = new Hall(h => h.Write("touchlive/list", new { lives = Enumerable.Range(1, 8).Select(i => new { title = "牆" + i, description = "說明" + i, feed = "feed" + i }) })))
		{
			Open(hall, "LiveBtn", "Canvas/LvTTheme");
			const string rows = "Canvas/LvTTheme/Table/Rows";
			hall.Until(() => Rows(rows) == 7);
			hall.Do("click Canvas/LvTTheme/Table/NextPageBtn", "click " + rows + "/Item(Clone)/GoBtn");
			Assert.Equal("牆8", Text("Canvas/LvTPage/Title"));
			Assert.Equal("說明8", Text("Canvas/LvTPage/Description"));
			hall.Do("click Canvas/LvTPage/LiveBtn");
			// The touch wall uses lower-case field names, unlike the projection live list.
			Assert.Equal("feed8", JObject.Parse(hall.Got("POST", "/touchlive/start").Body)["feed"]);
			hall.ModeIs("活動直播 > 牆8");

			hall.AsksOnceOfASlowServer("click Canvas/Nav/BackBtn");
		}
	}
}
