// Hidden-object rounds: played, left and resumed, hinted and skipped through the host.
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class IspyTests
{
	private static MahjongScript Script { get { return GameObject.Find("camera").GetComponent<MahjongScript>(); } }
	private static MahjongUI UI { get { return GameObject.Find("camera").GetComponent<MahjongUI>(); } }

	// Starts a game, makes a profile through the name request and saves the game at the start of the
	// given level's ispy round, as leaving the round at once saves it; then enters the round. Returns
	// the data folder.
	private static string toRound(string level)
	{
		string dir = Play.start();
		Play.nameFirstProfile("Tester");

		GameScript game = Play.Game;
		game.Level.loadFromFile(level);
		game.Level.CurrentLayoutIndex = game.Level.Layouts.Count - 1;
		game.State = GameScript.GameState.Ispy;
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(((TextAsset)Resources.Load("ispy/" + game.Level.CurrentLayout.Ispy)).text);
		game.IspyData = new IspyData();
		game.IspyData.loadFromXml(doc.SelectSingleNode("ispy"));
		game.saveGame();
		enter(dir);
		return dir;
	}

	// Starts the game on dir: main menu → continue → map → play, closing the instructions on the way.
	private static void enter(string dir)
	{
		Play.start(dir);
		Play.toScene("mainmenu");
		bool mapShown = Play.Game.ProfileMgr.getBool("mapshown");
		Play.press("Canvas/buttons/newgame_button");
		Play.toScene("map");
		if (!mapShown)
			closeWindow(GameObject.Find("camera").GetComponent<MapUI>(), "close_button");
		Play.press("play_button");
		Play.toScene("mahjong");
		closeWindow(UI, "close_button");
	}

	// Waits for the window the UI shows and presses one of its buttons (none: only waits).
	private static UIWindow closeWindow(MonoBehaviour ui, string button)
	{
		Play.until(() => Play.field<UIWindow>(ui, "mCurrentWindow") != null, 10, "window");
		Play.frames(10);
		UIWindow window = Play.field<UIWindow>(ui, "mCurrentWindow");
		if (button != null)
		{
			window.CurrentPanel.transform.Find(button + "/button").GetComponent<Button>().Press();
			Play.frames(15);
		}
		return window;
	}

	// Pointer down at one world point, moved over ten frames, up at another.
	private static void drag(Vector2 from, Vector2 to)
	{
		Camera camera = GameObject.Find("camera").GetComponent<Camera>();
		Input.mousePosition = camera.WorldToScreenPoint(from);
		Play.frames();
		Input.SetMouseButton(0, true);
		Play.frames(2);
		for (int i = 1; i <= 10; i++)
		{
			Input.mousePosition = camera.WorldToScreenPoint(Vector2.Lerp(from, to, i / 10f));
			Play.frames();
		}
		Input.SetMouseButton(0, false);
		Play.frames(2);
	}

	private static string objects()
	{
		string names = "";
		foreach (Transform child in Script.IspyScript.transform)
			names += child.name + " ";
		return names.Trim();
	}

	private static string gameFile(string dir)
	{
		return File.ReadAllText(Path.Combine(dir, Play.Game.ProfileMgr.CurrentProfileFileName));
	}

	private static void waitReady(string button, float seconds)
	{
		ProgressButtonScript progress = Play.field<ProgressButtonScript>(UI, button);
		Play.until(() => progress.transform.Find("button").GetComponent<Button>().interactable, seconds, button);
	}

	[Fact]
	public void ClickingEachObjectOfASingleRoundGoesOnToTheNextLevel()
	{
		string dir = toRound("03");
		Assert.Equal("shell starfish anchor bottle", objects());
		Play.click(new Vector2(-4, 2));
		Play.click(new Vector2(3, 2));
		Play.click(new Vector2(-3, -2));
		Assert.Equal("bottle", objects());
		Play.click(new Vector2(4, -2));
		Assert.Null(Script.IspyScript);
		Play.until(() => Play.Game.Level.LevelName == "04", 10, "level 04");
		Assert.Equal(GameScript.GameState.Mahjong, Play.Game.State);
		Assert.Contains("<game state=\"mahjong\">", gameFile(dir));
		Assert.DoesNotContain("ispydata", gameFile(dir));
		Assert.Contains("<achievement name=\"independent\"", gameFile(dir));
		Assert.Contains("<param name=\"maxlevel\" value=\"3\" />", File.ReadAllText(Path.Combine(dir, "data")));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void DraggingEachObjectOntoItsTwinEndsAPairsRound()
	{
		string dir = toRound("07");
		drag(new Vector2(-4, 2), new Vector2(3, -2));
		Assert.Equal("flower1 flower2", objects());
		drag(new Vector2(0, 2), new Vector2(-3, -2));
		Assert.Null(Script.IspyScript);
		Play.until(() => Play.Game.Level.LevelName == "08", 10, "level 08");
		Assert.Contains("<game state=\"mahjong\">", gameFile(dir));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ARoundLeftThroughTheMenuResumesWithTheObjectsLeft()
	{
		string dir = toRound("03");
		Play.click(new Vector2(-4, 2));
		Play.press("Canvas/menu_button");
		closeWindow(UI, "mainmenu_button");
		Play.toScene("map");
		Assert.Contains("<game state=\"ispy\">", gameFile(dir));
		Assert.Equal(3, Regex.Matches(gameFile(dir), "<object ").Count);
		Assert.DoesNotContain("shell", gameFile(dir));

		enter(dir);
		Assert.Equal("starfish anchor bottle", objects());
		Play.click(new Vector2(3, 2));
		Assert.Equal("anchor bottle", objects());
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void HintMarksAnObjectAndAConfirmedSkipEndsTheRound()
	{
		string dir = toRound("03");
		waitReady("HintButton", 31);
		Play.press("Canvas/hint_button");
		Transform shell = Script.IspyScript.transform.Find("shell");
		Assert.Equal("hint", shell.GetChild(0).name);
		Assert.Contains("<param name=\"hintused\" value=\"1\" />", File.ReadAllText(Path.Combine(dir, "data")));

		waitReady("SkipButton", 121);
		Play.press("Canvas/skip_button");
		Assert.IsType<AlertSkipWindow>(closeWindow(UI, "yes_button"));
		Play.until(() => Play.Game.Level.LevelName == "04", 10, "level 04");
		Assert.Equal(GameScript.GameState.Mahjong, Play.Game.State);
		// A hinted round does not earn "independent", and the next level starts with no aids used.
		Assert.DoesNotContain("independent", gameFile(dir));
		Assert.Contains("<param name=\"shuffleused\" value=\"0\" />", File.ReadAllText(Path.Combine(dir, "data")));
		Assert.Contains("<param name=\"hintused\" value=\"0\" />", File.ReadAllText(Path.Combine(dir, "data")));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void MissedDropsAndADeclinedSkipLeaveThePairsRound()
	{
		toRound("07");
		// A tap, a drop on another pair's object and a drop on nothing find nothing.
		Play.click(new Vector2(-4, 2));
		drag(new Vector2(-4, 2), new Vector2(-3, -2));
		drag(new Vector2(-4, 2), new Vector2(0, -4));
		Assert.Equal("butterfly1 butterfly2 flower1 flower2", objects());
		Assert.Equal(new Vector3(-4, 2, 0), Script.IspyScript.transform.Find("butterfly1").position);

		waitReady("SkipButton", 121);
		Play.press("Canvas/skip_button");
		closeWindow(UI, "no_button");
		Play.frames(120);
		Assert.Equal(GameScript.GameState.Ispy, Play.Game.State);
		Assert.Equal(4, Script.IspyScript.ObjectsCount);
		Assert.Empty(EngineLoop.Exceptions);
	}
}
