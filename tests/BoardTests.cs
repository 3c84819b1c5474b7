// Playing a board, the board aids, and the way from board to level to map.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Seven of the eight tests set up a board through board(), drive it only through clicks, button
/// presses and frame steps, then check what is on screen and what was written to the profile's game
/// file and to the shared data file.
/// </summary>
public class BoardTests
{
	/// <summary>
	/// Looked up again on every read, so after a scene change or a replay it returns the component
	/// on the camera object that now exists.
	/// </summary>
	static MahjongUI UI { get { return GameObject.Find("camera").GetComponent<MahjongUI>(); } }
	/// <summary>
	/// Reads the private mCurrentWindow field of the current UI; the asserts treat null as no
	/// window open.
	/// </summary>
	static UIWindow Window { get { return Play.field<UIWindow>(UI, "mCurrentWindow"); } }
	/// <summary>
	/// Also resolved through Play.Game on every read, so after a replay it yields the freshly built
	/// layout.
	/// </summary>
	static Layout Board { get { return Play.Game.Level.CurrentLayout; } }

	[Fact]
	public void ClickingFreeTwinsClearsTheBoardAndNextGoesOn()
	{
		string dir = board("05", 1);
		MahjongScript mahjong = UI.MahjongScript;
		// Clicking a tile that is not Touchable must leave no tile focused and all 8 tiles in
		// place.
		Play.click(((GameObject)Board.Tiles.First(t => !t.Touchable).GameObject).transform.position);
		Assert.Null(Play.field<Tile>(mahjong, "FocusedTile"));
		Assert.Equal(8, Board.Tiles.Count);
		// One pair taken from the 8 tiles leaves 6, and the returned tile must be gone from the
		// list.
		Tile first = removePair();
		Assert.DoesNotContain(first, Board.Tiles);
		Assert.Equal(6, Board.Tiles.Count);
		// removePair uses Linq First, which throws if no free twin pair remains, so this loop only
		// finishes on a board that always offers a pair.
		while (Board.Tiles.Count > 0)
			removePair();
		Play.until(() => Window is MahjongCompleteWindow, 10);
		// Stars are read only once the window's star coroutine field has gone back to null.
		Play.until(() => ((MahjongCompleteWindow)Window).ShowStarsCoroutine == null, 10);
		Assert.True(Play.find("Canvas/dialog_mahjongcomplete_pref(Clone)/star3").activeSelf);
		Assert.Equal("Excellent!", Play.find("Canvas/dialog_mahjongcomplete_pref(Clone)/result_text").GetComponent<Text>().text);
		Assert.Contains("<bestresult level=\"4\" results=\"12\" />", File.ReadAllText(Path.Combine(dir, "data")));
		Play.press("Canvas/dialog_mahjongcomplete_pref(Clone)/next_button");
		// The next button leads into a character dialog; the test waits for MahjongScript's
		// CharacterScript field to be set.
		Play.until(() => Play.field<CharacterScript>(UI.MahjongScript, "CharacterScript") != null, 5);
		string game = File.ReadAllText(Path.Combine(dir, Play.Game.ProfileMgr.CurrentProfileFileName));
		Assert.Contains("<game state=\"dialogafter\">", game);
		Assert.Contains("<achievement name=\"intuitive\" justreached=\"true\" />", game);
		Assert.Contains("<achievement name=\"detective\" justreached=\"true\" />", game);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void HintShuffleAndSkipHelpOnTheBoard()
	{
		// Layout 0 of level 13 holds 16 tiles, the count checked after the declined skip.
		string dir = board("13", 0);
		Button hint = Play.find("Canvas/hint_button/button").GetComponent<Button>();
		// The hint button is not interactable at first, so the test polls until it becomes so.
		Play.until(() => hint.interactable, 35);
		hint.Press();
		Play.frames();
		// Hinted tiles are recognised by a SpriteRenderer sortingOrder of 1000; exactly two must
		// carry it.
		Tile[] hinted = Board.Tiles.Where(t => ((GameObject)t.GameObject).GetComponent<SpriteRenderer>().sortingOrder == 1000).ToArray();
		Assert.Equal(2, hinted.Length);
		Assert.True(hinted[0].Touchable && hinted[1].Touchable && hinted[0].FaceId == hinted[1].FaceId);
		Assert.Contains("<param name=\"hintused\" value=\"1\" />", File.ReadAllText(Path.Combine(dir, "data")));

		// Face ids are taken before the shuffle; xUnit compares the two arrays element by element,
		// so the shuffle must change at least one position.
		int[] faces = Board.Tiles.Select(t => t.FaceId).ToArray();
		Play.press("Canvas/shuffle_button");
		Play.frames(150);
		Assert.NotEqual(faces, Board.Tiles.Select(t => t.FaceId).ToArray());
		Assert.Contains("<param name=\"shuffleused\" value=\"1\" />", File.ReadAllText(Path.Combine(dir, "data")));

		Button skip = Play.find("Canvas/skip_button/button").GetComponent<Button>();
		// The skip button takes longer than the hint to become usable, hence the larger limit.
		Play.until(() => skip.interactable, 130);
		skip.Press();
		Play.frames(10);
		Assert.IsType<AlertSkipWindow>(Window);
		// Declining the skip closes the window and leaves all 16 tiles.
		Play.press("Canvas/dialog_alertquit_pref(Clone)/no_button");
		Play.frames(10);
		Assert.Null(Window);
		Assert.Equal(16, Board.Tiles.Count);
		// A skip confirmed with yes empties the board, earns no star and writes no bestresult.
		skip.Press();
		Play.frames(10);
		Play.press("Canvas/dialog_alertquit_pref(Clone)/yes_button");
		Play.until(() => Window is MahjongCompleteWindow, 10);
		Assert.Empty(Board.Tiles);
		Assert.False(Play.find("Canvas/dialog_mahjongcomplete_pref(Clone)/star1").activeSelf);
		Assert.Equal("Try again for a star!", Play.find("Canvas/dialog_mahjongcomplete_pref(Clone)/result_text").GetComponent<Text>().text);
		Assert.DoesNotContain("bestresult", File.ReadAllText(Path.Combine(dir, "data")));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void OnlyTwinsMatchAndASecondClickOrADragOffTheTileDeselects()
	{
		board("13", 0);
		MahjongScript mahjong = UI.MahjongScript;
		Tile a = Board.Tiles.First(t => t.Touchable);
		// b is free but has a different face from a, so clicking it after a moves the focus
		// instead of removing a pair.
		Tile b = Board.Tiles.First(t => t.Touchable && t.FaceId != a.FaceId);
		Vector2 posA = ((GameObject)a.GameObject).transform.position, posB = ((GameObject)b.GameObject).transform.position;
		Play.click(posA);
		Play.frames(6);
		Play.click(posB);
		Play.frames(6);
		Assert.Same(b, Play.field<Tile>(mahjong, "FocusedTile"));
		Assert.Equal(16, Board.Tiles.Count);
		// A second click on the focused tile clears the focus.
		Play.click(posB);
		Assert.Null(Play.field<Tile>(mahjong, "FocusedTile"));
		Play.click(posA);
		Play.frames(6);
		Assert.Same(a, Play.field<Tile>(mahjong, "FocusedTile"));
		// Button pressed over a, pointer moved to b's screen point, then released: a drag off the
		// tile must clear the focus and remove nothing.
		Input.SetMouseButton(0, true);
		Play.frames(2);
		Input.mousePosition = GameObject.Find("camera").GetComponent<Camera>().WorldToScreenPoint(posB);
		Play.frames(2);
		Input.SetMouseButton(0, false);
		Play.frames(2);
		Assert.Null(Play.field<Tile>(mahjong, "FocusedTile"));
		Assert.Equal(16, Board.Tiles.Count);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void AShuffledBoardRatesTwoStarsAndReplayFromTheCompleteWindowClearsTheAids()
	{
		string dir = board("13", 1);
		// Using the shuffle lowers the rating to "Very good!" with star3 off.
		Play.press("Canvas/shuffle_button");
		Play.frames(150);
		while (Board.Tiles.Count > 0)
			removePair();
		Play.until(() => Window is MahjongCompleteWindow && ((MahjongCompleteWindow)Window).ShowStarsCoroutine == null, 15);
		Assert.Equal("Very good!", Play.find("Canvas/dialog_mahjongcomplete_pref(Clone)/result_text").GetComponent<Text>().text);
		Assert.False(Play.find("Canvas/dialog_mahjongcomplete_pref(Clone)/star3").activeSelf);
		Assert.Contains("<bestresult level=\"12\" results=\"8\" />", File.ReadAllText(Path.Combine(dir, "data")));
		MahjongScript first = UI.MahjongScript;
		Play.press("Canvas/dialog_mahjongcomplete_pref(Clone)/replay_button");
		// A replay builds a new MahjongScript, so the wait is for a non-null one that differs from
		// the old one.
		Play.until(() => UI.MahjongScript != first && UI.MahjongScript != null, 5);
		Play.frames(150);
		Assert.Equal(8, Board.Tiles.Count);
		// The replay resets shuffleused to 0.
		Assert.Contains("<param name=\"shuffleused\" value=\"0\" />", File.ReadAllText(Path.Combine(dir, "data")));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ReplayLeaveToTheMapAndPlayALevelToItsEnd()
	{
		string dir = board("13", 1);
		MahjongScript first = UI.MahjongScript;
		removePair();
		Assert.Equal(6, Board.Tiles.Count);
		// The menu button opens an OptionsWindow; a press on the fader behind it closes it.
		Play.press("Canvas/menu_button");
		Assert.IsType<OptionsWindow>(Window);
		Play.frames(10);
		Play.find("Canvas/ui_fader").GetComponent<Button>().Press();
		Assert.Null(Window);
		Play.press("Canvas/menu_button");
		Play.press("Canvas/dialog_options_pref(Clone)/replay_button");
		Play.until(() => UI.MahjongScript != first && UI.MahjongScript != null, 5);
		Play.frames(150);
		Assert.Equal(8, Board.Tiles.Count);
		// After the replay every tile has a GameObject again.
		Assert.All(Board.Tiles, t => Assert.NotNull(t.GameObject));
		Play.press("Canvas/menu_button");
		Play.press("Canvas/dialog_options_pref(Clone)/mainmenu_button");
		Play.toScene("map", 3);
		string game = File.ReadAllText(Path.Combine(dir, Play.Game.ProfileMgr.CurrentProfileFileName));
		// Counting split pieces minus one gives the number of saved tile elements, 8 here since
		// leaving the board is what saves the game.
		Assert.Equal(8, game.Split("<tile ").Length - 1);

		MapUI map = GameObject.Find("camera").GetComponent<MapUI>();
		// Levels 14, 13 and 12 are moved to fixed world points so clicks can hit each of them.
		Play.find("levels/14").transform.position = new Vector3(3, 0, 0);
		Play.find("levels/13").transform.position = new Vector3(-3, 0, 0);
		Play.find("levels/12").transform.position = new Vector3(0, 3, 0);
		Play.click(new Vector2(3, 0));
		Play.click(new Vector2(0, 3));
		// After clicking level 14 and then level 12, SelectedIndex is 11; clicking level 13 once
		// gives 12 and still leaves the map open.
		Assert.Equal(11, Play.field<int>(map, "SelectedIndex"));
		Play.click(new Vector2(-3, 0));
		Assert.Equal(12, Play.field<int>(map, "SelectedIndex"));
		Assert.Equal("map", GameHost.CurrentScene);
		// A second click on the already selected level starts it.
		Play.click(new Vector2(-3, 0));
		Play.toScene("mahjong", 3);
		Play.frames(150);
		Assert.Equal(8, Board.Tiles.Count);
		while (Board.Tiles.Count > 0)
			removePair();
		Play.until(() => Window is MahjongCompleteWindow, 10);
		Play.until(() => ((MahjongCompleteWindow)Window).ShowStarsCoroutine == null, 10);
		Play.press("Canvas/dialog_mahjongcomplete_pref(Clone)/next_button");
		Play.until(() => Window is LevelCompleteWindow, 10);
		Assert.Equal("Level complete!", Play.find("Canvas/dialog_levelcomplete_pref(Clone)/caption").GetComponent<Text>().text);
		Assert.Contains("<param name=\"maxlevel\" value=\"13\" />", File.ReadAllText(Path.Combine(dir, "data")));
		Play.find("Canvas/ui_fader").GetComponent<Button>().Press();
		// Unlike the options window, the level complete window stays open when the fader is
		// pressed.
		Assert.IsType<LevelCompleteWindow>(Window);
		Play.press("Canvas/dialog_levelcomplete_pref(Clone)/ok_button");
		Play.toScene("map", 3);
		Assert.Equal("14", Play.Game.Level.LevelName);
		Assert.Equal(13, Play.field<int>(GameObject.Find("camera").GetComponent<MapUI>(), "MaxLevel"));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void FinishingTheLastLevelShowsTheEndAndCompletesTheProfile()
	{
		// The saved game starts at level 14's DialogAfter step.
		string dir = board("14", 1, GameScript.GameState.DialogAfter);
		// A click on every poll moves the dialog on until the state changes.
		Play.until(() => { Play.click(Vector2.zero); return Play.Game.State != GameScript.GameState.DialogAfter; }, 20);
		// If the level has a hidden-object round, its instructions are closed and the round is
		// skipped with yes.
		if (Play.Game.State == GameScript.GameState.Ispy)
		{
			// The level's ispy round, skipped.
			Play.until(() => Window is InstructionsWindow, 10);
			Play.press("Canvas/dialog_instructions_pref(Clone)/close_button");
			Button skip = Play.find("Canvas/skip_button/button").GetComponent<Button>();
			Play.until(() => skip.interactable, 130);
			skip.Press();
			Play.frames(10);
			Play.press("Canvas/dialog_alertquit_pref(Clone)/yes_button");
		}
		Play.until(() => Play.Game.State == GameScript.GameState.Finished, 10);
		// Three clicks, 30 frames apart, must keep the mahjong scene open before the final
		// newspaper's text is checked.
		for (int i = 0; i < 3; i++)
		{
			Play.frames(30);
			Assert.Equal("mahjong", GameHost.CurrentScene);
			Play.click(Vector2.zero);
		}
		Assert.Equal("Final news 1, line 1", Play.find("newspaper1_pref(Clone)/newspaper/text1").GetComponent<TextMesh>().text);
		Play.frames(45);
		Assert.Equal("The End", Play.find("theend_pref(Clone)").GetComponent<TextMesh>().text);
		Play.toScene("map", 10);
		Assert.Contains("<param name=\"completed\" value=\"1\" />", File.ReadAllText(Path.Combine(dir, "data")));
		Assert.Contains("<achievement name=\"winner\"", File.ReadAllText(Path.Combine(dir, Play.Game.ProfileMgr.CurrentProfileFileName)));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void OnAHandheldSpreadingTwoFingersZoomsTheBoardInAndClosingThemZoomsOut()
	{
		// The device type is static state; the finally block puts Desktop back for the tests that
		// follow.
		SystemInfo.deviceType = DeviceType.Handheld;
		try
		{
			board("13", 0);
			Camera camera = GameObject.Find("camera").GetComponent<Camera>();
			Vector3 start = camera.transform.position;
			// One finger drags: the board pans.
			foreach (float x in new[] { 900f, 960f, 1000f })
			{
				// The single finger moves through (900,500), (960,560) and ends at (1000,600), the
				// same point the first of the two fingers lands on next.
				Input.SetTouches(new Vector2(x, x - 400));
				Play.frames(2);
			}
			(float, Vector3) view = (camera.orthographicSize, camera.transform.position);
			Assert.NotEqual(start, view.Item2);
			// A second finger lands: the pointer jumps to the centre of the two, and nothing moves.
			Input.SetTouches(new Vector2(1000, 600), new Vector2(1100, 700));
			Play.frames(2);
			Assert.Equal(view, (camera.orthographicSize, camera.transform.position));
			for (int i = 1; i <= 5; i++)
			{
				// At i = 5 the fingers sit at (800,400) and (1300,900), about 707 pixels apart,
				// five times the start; the camera must zoom in below three quarters of its size
				// without moving.
				Input.SetTouches(new Vector2(1000 - 40 * i, 600 - 40 * i), new Vector2(1100 + 40 * i, 700 + 40 * i));
				Play.frames();
			}
			Play.frames();
			float zoomedIn = camera.orthographicSize;
			Assert.True(zoomedIn < view.Item1 * 0.75f, "zoomed in to " + zoomedIn);
			Assert.Equal(view.Item2, camera.transform.position);
			// Stepping back down to i = 0 restores the starting spacing, so the size must return
			// to its earlier value to three decimal places.
			for (int i = 4; i >= 0; i--)
			{
				Input.SetTouches(new Vector2(1000 - 40 * i, 600 - 40 * i), new Vector2(1100 + 40 * i, 700 + 40 * i));
				Play.frames();
			}
			Play.frames();
			Assert.Equal(view.Item1, camera.orthographicSize, 3);
			// No arguments lifts every finger.
			Input.SetTouches();
			Play.frames(2);
			Assert.Empty(EngineLoop.Exceptions);
		}
		finally
		{
			SystemInfo.deviceType = DeviceType.Desktop;
		}
	}

	[Fact]
	public void AProgressButtonLockedBeforeItsFirstFrameStaysLocked()
	{
		Play.start();
		Play.frames();
		// The hint button prefab is created and set Disabled before it has run a single frame; two
		// frames later its button must still not be interactable.
		GameObject obj = Object.Instantiate(Resources.Load("prefabs/ui/hint_button_pref", typeof(GameObject)) as GameObject);
		obj.GetComponent<ProgressButtonScript>().State = ProgressButtonScript.ProgressState.Disabled;
		Play.frames(2);
		Assert.False(obj.transform.Find("button").GetComponent<Button>().interactable);
		Assert.Empty(EngineLoop.Exceptions);
	}

	// Removes a free pair by clicking both tiles; returns the first.
	private static Tile removePair()
	{
		// First free tile that has a different free tile with the same face.
		Tile tile = Board.Tiles.First(t => t.Touchable && Board.Tiles.Any(u => u != t && u.Touchable && u.FaceId == t.FaceId));
		// Each tile is clicked at its world position, with six frames after each click for the
		// selection to register.
		foreach (Tile t in new[] { tile, Board.Tiles.First(u => u != tile && u.Touchable && u.FaceId == tile.FaceId) })
		{
			Play.click(((GameObject)t.GameObject).transform.position);
			Play.frames(6);
		}
		return tile;
	}

	// Starts the game, names the profile, puts the level's step in the profile's game (the level
	// unlocked, map and board instructions seen) and plays it from the map; returns the data folder
	// once the step is under way.
	private static string board(string level, int layout, GameScript.GameState state = GameScript.GameState.Mahjong)
	{
		// Play.start gives the data folder that is returned.
		string dir = Play.start();
		Play.nameFirstProfile("Tester");
		GameScript game = Play.Game;
		// Level, layout and state are written into the game file before the menu is used, so the
		// game continues at this step.
		game.Level.loadFromFile(level);
		game.Level.CurrentLayoutIndex = layout;
		game.State = state;
		game.saveGame();
		// maxlevel set to the level's index unlocks it, and the two flags keep the map and board
		// instructions from opening.
		game.ProfileMgr.set("maxlevel", game.GamePlay.getLevelIndex(level));
		game.ProfileMgr.set("mapshown", true);
		game.ProfileMgr.set("mahjongstarted", true);
		game.ProfileMgr.save();
		Play.press("Canvas/buttons/newgame_button");
		Play.toScene("map");
		Play.press("play_button");
		Play.toScene("mahjong");
		// 150 frames let the board finish setting up before the tests read its tiles.
		Play.frames(150);
		return dir;
	}
}
