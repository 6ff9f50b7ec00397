// The start's scene: what the Unity scene holds. Every component of src/ on its GameObject, with its inspector
// values, each button wired to its handler. Load() builds it and activates the roots, as a scene load does.
using System.Collections.Generic;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the scene in code: Load makes every object, fills each script's fields and wires the
/// listeners, then activates the roots. The pop field carries the Pop template to the helpers that
/// need it.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Panel copies this into each ControlPanel, so Load must assign it before the first Panel
	/// call, which it does right after creating Prefabs.
	/// </summary>
	static GameObject pop;

	/// <summary>
	/// Sets the parent before activation, so the object's active state depends on its parent from
	/// the start.
	/// </summary>
	static GameObject Make(string name, GameObject parent, bool active = true)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform);
		// Roots always start inactive, whatever active says. For example, Make("Canvas", null)
		// stays off until the loop at the end of Load, and Make("Zone", canvas, false) stays off
		// after that too. Because each root is inactive during the build, scripts added under it
		// are not enabled while Load is still filling their fields.
		go.SetActive(active && parent != null);
		return go;
	}

	static T Add<T>(GameObject parent, string name, bool active = true) where T : Component, new()
	{
		return Make(name, parent, active).AddComponent<T>();
	}

	/// <summary>
	/// The Button's GameObject is returned because the scripts keep buttons in GameObject fields.
	/// </summary>
	static GameObject Btn(GameObject parent, string name, UnityAction onClick)
	{
		var b = Add<Button>(parent, name);
		b.onClick.AddListener(onClick);
		return b.gameObject;
	}

	static GameObject Label(GameObject parent, string name, string text = "")
	{
		var t = Add<Text>(parent, name);
		t.text = text;
		return t.gameObject;
	}

	/// <summary>
	/// Each field gets its own CallKeyboard, and its EndEdit runs whenever onEndEdit fires. That
	/// includes the type command in Commands, which fires onEndEdit after setting the text.
	/// </summary>
	static InputField Field(GameObject parent, string name)
	{
		var f = Add<InputField>(parent, name);
		var keyboard = f.gameObject.AddComponent<CallKeyboard>();
		f.onEndEdit.AddListener(text => keyboard.EndEdit());
		return f;
	}

	// A table: Rows, CurPage, PrePageBtn and NextPageBtn, the page buttons calling the view's own.
	static GameObject Table(GameObject view, UnityAction pre, UnityAction next, bool active = true)
	{
		// Only the table object takes the active flag. Its four parts are made active, so they
		// show whenever the table does.
		var table = Make("Table", view, active);
		Make("Rows", table);
		Label(table, "CurPage");
		Btn(table, "PrePageBtn", pre);
		Btn(table, "NextPageBtn", next);
		return table;
	}

	/// <summary>
	/// Looks up a slash path below go. Load uses it right after Table to hand the table's parts to
	/// the view that owns them.
	/// </summary>
	static GameObject Child(GameObject go, string path) { return go.transform.Find(path).gameObject; }

	/// <summary>
	/// Each panel gets its MQTT topic and the MqttHelper object. It also gets nine buttons, each
	/// wired to the panel's own handler.
	/// </summary>
	static ControlPanel Panel(GameObject view, string name, string topic, GameObject mqtt)
	{
		var cp = Add<ControlPanel>(view, name);
		cp.ControlTopic = topic;
		cp.MqttHelper = mqtt;
		cp.PopPre = pop;
		var go = cp.gameObject;
		Btn(go, "U", cp.UClicked);
		Btn(go, "R", cp.RClicked);
		Btn(go, "D", cp.DClicked);
		Btn(go, "L", cp.LClicked);
		Btn(go, "Desc", cp.DescClicked);
		Btn(go, "PlayPause", cp.PlayPauseClicked);
		Btn(go, "ChangeSide", cp.ChangeSideClicked);
		Btn(go, "In", cp.InClicked);
		Btn(go, "Out", cp.OutClicked);
		return cp;
	}

	public static void Load()
	{
		var roots = new List<GameObject>();
		// Every root made here is listed, so the last loop of Load can activate it.
		GameObject Root(string name) { var go = Make(name, null); roots.Add(go); return go; }

		Root("Config").AddComponent<Config>();
		Root("UrlData").AddComponent<UrlData>();
		Root("VRData").AddComponent<VRData>();
		var wfData = Root("WFData").AddComponent<WFData>();
		wfData.closePanoUrl = "/waterfall/closepano";
		Root("LvData").AddComponent<LvData>();
		Root("LvTData").AddComponent<LvTData>();
		var mqtt = Root("MqttHelper");
		mqtt.AddComponent<MqttHelper>();
		var sender = Root("MqttSender").AddComponent<MqttSender>();
		// The sender holds the MqttHelper component. The panels get the same object as a
		// GameObject.
		sender.mh = mqtt.GetComponent<MqttHelper>();
		Root("VirtualKeyboard").AddComponent<VirtualKeyboard>();

		var media = Root("MediaManager").AddComponent<MediaManagerLight>();
		media.player = Add<MediaPlayer>(media.gameObject, "Player");
		// Player events go to the manager's handler, as an inspector event binding would.
		media.player.Events.AddListener(media.OnMediaPlayerEvent);
		media.video = Make("Video", media.gameObject);
		// PanoBall starts hidden. Its MeshRenderer is where show reads a pano texture, and the
		// Camera's rotation is printed by show as well.
		media.panoBall = Make("PanoBall", media.gameObject, false);
		media.panoBall.AddComponent<MeshRenderer>();
		var panoLoader = media.panoBall.AddComponent<PanoLoader>();
		media.cam = Add<Camera>(media.gameObject, "Camera");

		var canvas = Root("Canvas");
		// Prefabs is left out of the final activation, so the templates under it (Pop, Item,
		// InfoItem, LocItem, Thumb, File) never run themselves. Pop, Thumb and File are also
		// inactive on their own.
		var prefabs = Root("Prefabs");
		pop = Make("Pop", prefabs, false);
		pop.AddComponent<Text>();
		pop.AddComponent<FadeAndDestroy>();
		var item = Make("Item", prefabs);
		Label(item, "Name");
		Add<Button>(item, "GoBtn");
		var infoItem = Make("InfoItem", prefabs);
		Label(infoItem, "Name");
		Add<Button>(infoItem, "StartBtn");
		var locItem = Make("LocItem", prefabs);
		Label(locItem, "Name");
		Add<Button>(locItem, "GuideBtn");
		Add<Button>(locItem, "PanoBtn");
		var thumb = Make("Thumb", prefabs, false);
		thumb.AddComponent<RawImage>();
		thumb.AddComponent<LoadThumbnail>();
		thumb.AddComponent<Button>();
		var file = Make("File", prefabs, false);
		file.AddComponent<Button>();
		Add<RawImage>(file, "Thumb").gameObject.AddComponent<LoadThumbnail>();
		Label(file, "Name");
		Label(file, "Type");
		// The PanoLoader was made before pop existed, so its pop fields are filled here.
		panoLoader.PopPre = pop;
		panoLoader.PopParent = canvas;

		// Nav, User, Close, the two titles and Login are made active. Every view from Zone on
		// starts hidden.
		var nav = Add<Nav>(canvas, "Nav");
		var user = Add<User>(canvas, "User");
		var close = Add<Close>(canvas, "Close");
		var projectTitle = Label(canvas, "ProjectTitle", "投影模式");
		var touchTitle = Label(canvas, "TouchTitle", "觸控模式");
		var login = Add<Login>(canvas, "Login");
		var zone = Add<Zone>(canvas, "Zone", false);
		var project = Add<ProjectMode>(canvas, "ProjectMode", false);
		var wfMenu = Add<WaterfallMenu>(canvas, "WaterfallMenu", false);
		var wfDP = Add<WaterfallDP>(canvas, "WaterfallDP", false);
		var wfPano = Add<WaterfallPano>(canvas, "WaterfallPano", false);
		var vrTheme = Add<VRTheme>(canvas, "VRTheme", false);
		var vrFiles = Add<VRFiles>(canvas, "VRFiles", false);
		var vrPage = Add<VRPage>(canvas, "VRPage", false);
		var vrPano = Add<VRPano>(canvas, "VRPano", false);
		var lvPTheme = Add<LvPTheme>(canvas, "LvPTheme", false);
		var lvPPage = Add<LvPPage>(canvas, "LvPPage", false);
		var touch = Add<TouchMode>(canvas, "TouchMode", false);
		var infoMenu = Add<InfoMenu>(canvas, "InfoMenu", false);
		var infoClass = Add<InfoClass>(canvas, "InfoClass", false);
		var browse = Add<BrowseMenu>(canvas, "BrowseMenu", false);
		var monitorMenu = Add<MonitorMenu>(canvas, "MonitorMenu", false);
		var monitorLogin = Add<MonitorLogin>(canvas, "MonitorLogin", false);
		var lvTTheme = Add<LvTTheme>(canvas, "LvTTheme", false);
		var lvTPage = Add<LvTPage>(canvas, "LvTPage", false);
		var navObject = nav.gameObject;
		wfData.Nav = navObject;

		// Home and CurrentView are both the Zone view.
		nav.Home = nav.CurrentView = zone.gameObject;
		nav.ErrorColor = Color.red;
		nav.Mode = Label(navObject, "Mode");
		Btn(navObject, "HomeBtn", nav.HomeBtnClicked);
		// Only the Back button's object is kept on Nav. HomeBtn is just wired to its handler.
		nav.PreviousViewBtn = Btn(navObject, "BackBtn", nav.PreViewClicked);

		user.Nav = navObject;
		user.Login = login.gameObject;
		// The label sits under User but is handed to Login below.
		var userInfo = Label(user.gameObject, "UserInfo");
		Btn(user.gameObject, "LogOutBtn", user.LogOutClick);

		close.CloseBtn = Btn(close.gameObject, "CloseBtn", close.CloseClicked);
		close.CloseWindow = Make("CloseWindow", close.gameObject, false);
		Btn(close.CloseWindow, "QuitBtn", close.RealCloseClicked);
		Btn(close.CloseWindow, "CancelBtn", close.CancelClicked);

		login.ZoneView = zone.gameObject;
		login.Nav = navObject;
		login.User = user.gameObject;
		login.UserInfo = userInfo;
		login.LoUrl = "/login";
		login.PopPre = pop;
		login.PopParent = canvas;
		// Field returns the InputField, while Login keeps the GameObjects.
		login.Ac = Field(login.gameObject, "Ac").gameObject;
		login.Pw = Field(login.gameObject, "Pw").gameObject;
		Btn(login.gameObject, "LoginBtn", login.loginClicked);

		zone.User = user.gameObject;
		zone.Nav = navObject;
		zone.ProjectMode = project.gameObject;
		zone.TouchMode = touch.gameObject;
		zone.ProjectTitle = projectTitle;
		zone.TouchTitle = touchTitle;
		Btn(zone.gameObject, "ProjectBtn", zone.ProjectBtnClicked);
		Btn(zone.gameObject, "TouchBtn", zone.TouchBtnClicked);

		project.Nav = navObject;
		project.WaterfallMenu = wfMenu.gameObject;
		project.VRTheme = vrTheme.gameObject;
		project.LvPTheme = lvPTheme.gameObject;
		project.SildeShowUrl = "/slideshow";
		project.SlideShowMessage = "投影模式 > 輪播投影片";
		// The URLs and messages are paired by index, so both arrays must stay the same length and
		// order.
		project.exeUrl = new[] { "/exe/waterfall", "/exe/vr", "/exe/live" };
		project.exeMessage = new[] { "瀑布導覽", "VR導覽", "活動直播" };
		Btn(project.gameObject, "SlideshowBtn", project.SlideshowBtnClicked);
		Btn(project.gameObject, "WaterfallBtn", project.WaterfallBtnClicked);
		Btn(project.gameObject, "VRBtn", project.VRBtnClicked);
		Btn(project.gameObject, "LiveBtn", project.LiveBtnClicked);

		wfMenu.DPView = wfDP.gameObject;
		wfMenu.Nav = navObject;
		for (int i = 0; i < 3; i++)
		{
			// The copy is needed because the for loop's i is one shared variable. Lambdas
			// capturing i directly would all see 3 once the loop ends, while n keeps 0, 1 and 2.
			int n = i;
			Btn(wfMenu.gameObject, "Menu" + i, () => wfMenu.menuButtonClicked(n));
		}

		var dp = wfDP.gameObject;
		wfDP.Nav = navObject;
		wfDP.DPUrl = "/waterfall/lists";
		wfDP.LocUrl = "/waterfall/locations";
		wfDP.GuideUrl = "/waterfall/guide";
		wfDP.CloseGuideUrl = "/waterfall/closeguide";
		wfDP.DPInfo = new[] { "瀑布導覽 > 自然", "瀑布導覽 > 人文", "瀑布導覽 > 產業" };
		wfDP.PanoPage = wfPano.gameObject;
		wfDP.TableItemPre = locItem;
		wfDP.PopPre = pop;
		for (int i = 0; i < 3; i++)
		{
			int n = i;
			// The new value v is dropped: only the dropdown's index n reaches
			// DropdownValueChanged.
			Add<Dropdown>(dp, "DP" + i).onValueChanged.AddListener(v => wfDP.DropdownValueChanged(n));
			Label(dp, "DPLabel" + i);
		}
		wfDP.GetBtn = Btn(dp, "GetBtn", wfDP.GetLocClicked);
		wfDP.CloseGuideBtn = Btn(dp, "CloseGuideBtn", wfDP.CloseGuideClick);
		// This table alone starts hidden. The other views pass no flag, so their tables are
		// active.
		wfDP.Table = Table(dp, wfDP.PrePageClicked, wfDP.NextPageClicked, false);
		wfDP.TableParent = Child(wfDP.Table, "Rows");
		wfDP.CurPage = Child(wfDP.Table, "CurPage");
		wfDP.PrePageBtn = Child(wfDP.Table, "PrePageBtn");
		wfDP.NextPageBtn = Child(wfDP.Table, "NextPageBtn");

		wfPano.Nav = navObject;
		wfPano.PanosUrl = "/waterfall/pano";
		wfPano.thumbPre = thumb;
		wfPano.Preview = Make("Preview", wfPano.gameObject);
		wfPano.thumbParent = Make("Thumbs", wfPano.gameObject);
		wfPano.PreThumbBtn = Btn(wfPano.gameObject, "PreThumbBtn", wfPano.PrePageClicked);
		wfPano.NextThumbBtn = Btn(wfPano.gameObject, "NextThumbBtn", wfPano.NextPageClicked);
		// Each pano view gets its own control panel under its own object.
		wfPano.PanoCP = Panel(wfPano.gameObject, "PanoCP", "braranor/270/flyput/control", mqtt).gameObject;

		vrTheme.Nav = navObject;
		vrTheme.ClassesUrl = "/vr/classes";
		vrTheme.TableItemPre = item;
		vrTheme.VRFiles = vrFiles.gameObject;
		vrTheme.PopPre = pop;
		var vrTable = Table(vrTheme.gameObject, vrTheme.PrePageClicked, vrTheme.NextPageClicked);
		vrTheme.TableParent = Child(vrTable, "Rows");
		vrTheme.CurPage = Child(vrTable, "CurPage");
		vrTheme.PrePageBtn = Child(vrTable, "PrePageBtn");
		vrTheme.NextPageBtn = Child(vrTable, "NextPageBtn");

		vrFiles.Nav = navObject;
		vrFiles.filePre = file;
		vrFiles.VRPage = vrPage.gameObject;
		var filter = Add<Dropdown>(vrFiles.gameObject, "DPFilter");
		filter.onValueChanged.AddListener(v => vrFiles.OnFilterChanged());
		vrFiles.DPFilter = filter.gameObject;
		vrFiles.fileParent = Make("Files", vrFiles.gameObject);
		vrFiles.CurPage = Label(vrFiles.gameObject, "CurPage");
		vrFiles.PreFilesBtn = Btn(vrFiles.gameObject, "PreFilesBtn", vrFiles.PreFilesClicked);
		vrFiles.NextFilesBtn = Btn(vrFiles.gameObject, "NextFilesBtn", vrFiles.NextFilesClicked);

		var page = vrPage.gameObject;
		vrPage.Nav = navObject;
		vrPage.StartUrl = "/vr/start";
		vrPage.VRPano = vrPano.gameObject;
		vrPage.Description = Label(page, "Description");
		vrPage.Preview = Make("Preview", page);
		Btn(page, "SetBtn", vrPage.SetVRClicked);
		vrPage.VRPanoBtn = Btn(page, "VRPanoBtn", vrPage.VRPanoClicked);
		// The VR thumbnail starts hidden and carries its own LoadThumbnail.
		vrPage.VRThumb = Add<RawImage>(page, "VRThumb", false).gameObject;
		vrPage.VRThumb.AddComponent<LoadThumbnail>();
		vrPage.VRCP = Panel(page, "VRCP", "braranor/270/vr/control", mqtt).gameObject;
		vrPage.MovieControl = Make("MovieControl", page);
		// Both variables are declared first so each lambda can name its own button. The lambdas
		// run only on a click, after the assignments below, so sender.Ctrl receives that button's
		// GameObject.
		GameObject play = null, flip = null;
		play = Btn(vrPage.MovieControl, "Play", () => sender.Ctrl(play));
		flip = Btn(vrPage.MovieControl, "Flip", () => sender.Ctrl(flip));
		// One MovieControl object is shared by the VR page and the waterfall pano view.
		wfPano.MovieControl = vrPage.MovieControl;

		vrPano.Nav = navObject;
		vrPano.PanosUrl = "/vr/pano";
		// Both pano views use the same Thumb template.
		vrPano.thumbPre = thumb;
		vrPano.Preview = Make("Preview", vrPano.gameObject);
		vrPano.thumbParent = Make("Thumbs", vrPano.gameObject);
		vrPano.PreThumbBtn = Btn(vrPano.gameObject, "PreThumbBtn", vrPano.PrePageClicked);
		vrPano.NextThumbBtn = Btn(vrPano.gameObject, "NextThumbBtn", vrPano.NextPageClicked);
		// This panel publishes on the same topic as VRCP.
		vrPano.PanoCP = Panel(vrPano.gameObject, "PanoCP", "braranor/270/vr/control", mqtt).gameObject;

		lvPTheme.Nav = navObject;
		lvPTheme.LvsUrl = "/live/list";
		lvPTheme.TableItemPre = item;
		lvPTheme.LvPPage = lvPPage.gameObject;
		lvPTheme.PopPre = pop;
		var lvPTable = Table(lvPTheme.gameObject, lvPTheme.PrePageClicked, lvPTheme.NextPageClicked);
		lvPTheme.TableParent = Child(lvPTable, "Rows");
		lvPTheme.CurPage = Child(lvPTable, "CurPage");
		lvPTheme.PrePageBtn = Child(lvPTable, "PrePageBtn");
		lvPTheme.NextPageBtn = Child(lvPTable, "NextPageBtn");

		lvPPage.Nav = navObject;
		lvPPage.StartUrl = "/live/start";
		lvPPage.Title = Label(lvPPage.gameObject, "Title");
		lvPPage.Description = Label(lvPPage.gameObject, "Description");
		Btn(lvPPage.gameObject, "LiveBtn", lvPPage.LiveClicked);
		lvPPage.LVPCP = Panel(lvPPage.gameObject, "LVPCP", "braranor/270/lv/control", mqtt).gameObject;

		touch.Nav = navObject;
		touch.InfoMenu = infoMenu.gameObject;
		touch.BrowseMenu = browse.gameObject;
		touch.LvTTheme = lvTTheme.gameObject;
		touch.exeUrl = new[] { "/exe/info", "/exe/touchlive" };
		touch.exeMessage = new[] { "資訊導覽", "活動直播" };
		Btn(touch.gameObject, "InfoBtn", touch.InfoClicked);
		Btn(touch.gameObject, "BrowseBtn", touch.BrowseClicked);
		Btn(touch.gameObject, "LiveBtn", touch.LiveClicked);

		infoMenu.ThemesUrl = new[] { "/info/database", "/info/special" };
		infoMenu.Nav = navObject;
		infoMenu.InfoClass = infoClass.gameObject;
		Btn(infoMenu.gameObject, "DatabaseBtn", infoMenu.DatabaseClicked);
		Btn(infoMenu.gameObject, "SpecialBtn", infoMenu.SpecialClicked);

		infoClass.setUrl = "/info/set";
		infoClass.ctrlUrl = "/info/ctrl";
		infoClass.SplitInfo = new[] { " ＞ 單一畫面", " ＞ 分割畫面" };
		infoClass.Nav = navObject;
		infoClass.TableItemPre = infoItem;
		infoClass.PopPre = pop;
		var single = Add<Toggle>(infoClass.gameObject, "SingleToggle");
		// The toggle's new bool is dropped, and SingleToggleChanged is called with no argument.
		single.onValueChanged.AddListener(on => infoClass.SingleToggleChanged());
		infoClass.SingleToggle = single.gameObject;
		var infoTable = Table(infoClass.gameObject, infoClass.PrePageClicked, infoClass.NextPageClicked);
		infoClass.TableParent = Child(infoTable, "Rows");
		infoClass.CurPage = Child(infoTable, "CurPage");
		infoClass.PrePageBtn = Child(infoTable, "PrePageBtn");
		infoClass.NextPageBtn = Child(infoTable, "NextPageBtn");

		browse.Nav = navObject;
		browse.MonitorMenu = monitorMenu.gameObject;
		browse.UrlsListUrl = "/browse/urls";
		browse.PublicUrl = "/browse/public";
		browse.PrivateUrl = "/browse/private";
		browse.PopPre = pop;
		// The PublicBtn and MonitorBtn group starts hidden.
		browse.Btns = Make("Btns", browse.gameObject, false);
		Btn(browse.Btns, "PublicBtn", browse.PublicClicked);
		Btn(browse.Btns, "MonitorBtn", browse.MonitorClicked);

		// Four names match the four Browse buttons below, one per index.
		monitorMenu.BrowseName = new[] { "監控網站一", "監控網站二", "監控網站三", "監控網站四" };
		monitorMenu.MonitorUrl = "/monitor";
		monitorMenu.Nav = navObject;
		monitorMenu.MonitorLogin = monitorLogin.gameObject;
		for (int i = 0; i < 4; i++)
		{
			// The copy gives each button its own index, for the same reason as in the
			// WaterfallMenu loop.
			int n = i;
			Btn(monitorMenu.gameObject, "Browse" + i, () => monitorMenu.BrowseClick(n));
		}

		monitorLogin.LoginUrl = "/monitor/login";
		monitorLogin.LogOutUrl = "/monitor/logout";
		monitorLogin.Nav = navObject;
		monitorLogin.PopPre = pop;
		monitorLogin.PopParent = canvas;
		monitorLogin.Ac = Field(monitorLogin.gameObject, "Ac").gameObject;
		monitorLogin.Pw = Field(monitorLogin.gameObject, "Pw").gameObject;
		monitorLogin.Ca = Field(monitorLogin.gameObject, "Ca").gameObject;
		Btn(monitorLogin.gameObject, "LoginBtn", monitorLogin.LoginRequest);
		Btn(monitorLogin.gameObject, "LogOutBtn", monitorLogin.LogOutRequest);

		lvTTheme.Nav = navObject;
		lvTTheme.LvsUrl = "/touchlive/list";
		lvTTheme.TableItemPre = item;
		lvTTheme.LvTPage = lvTPage.gameObject;
		lvTTheme.PopPre = pop;
		var lvTTable = Table(lvTTheme.gameObject, lvTTheme.PrePageClicked, lvTTheme.NextPageClicked);
		lvTTheme.TableParent = Child(lvTTable, "Rows");
		lvTTheme.CurPage = Child(lvTTable, "CurPage");
		lvTTheme.PrePageBtn = Child(lvTTable, "PrePageBtn");
		lvTTheme.NextPageBtn = Child(lvTTable, "NextPageBtn");

		lvTPage.Nav = navObject;
		lvTPage.StartUrl = "/touchlive/start";
		lvTPage.Title = Label(lvTPage.gameObject, "Title");
		lvTPage.Description = Label(lvTPage.gameObject, "Description");
		Btn(lvTPage.gameObject, "LiveBtn", lvTPage.LiveClicked);
		// This panel's topic targets the wall, not 270 like the others.
		lvTPage.LVTCP = Panel(lvTPage.gameObject, "LVTCP", "braranor/wall/lv/control", mqtt).gameObject;

		// This step plays the part of a scene load: every root but Prefabs turns active here, so
		// all scripts under them become active in the hierarchy only once every field above is
		// set.
		foreach (var root in roots)
			root.SetActive(root != prefabs);
	}
}
