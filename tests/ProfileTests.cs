/*
 * Tests of user profiles. The first three tests use the main menu as a user would, through the
 * name request and the profile window, and check the "data" file and each profile's game file in a
 * fresh data folder. The last three tests build a ProfileMgr directly after Play.start. A second
 * Play.start on the same folder stands for a later launch of the game.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProfileTests
{
	/// <summary>
	/// Waits up to 20 s of game time for the main menu, then runs 10 more frames before reading the
	/// MainMenuUI on the camera object.
	/// </summary>
	static MainMenuUI toMenu()
	{
		Play.toScene("mainmenu", 20);
		Play.frames(10);
		return GameObject.Find("camera").GetComponent<MainMenuUI>();
	}

	/// <summary>
	/// Reads the menu's non-public window field by reflection; the field is null when no window is
	/// open.
	/// </summary>
	static UIWindow window(MainMenuUI menu) { return Play.field<UIWindow>(menu, "mCurrentWindow"); }

	/// <summary>
	/// The path is relative to the window's current panel, so the same helper works for the menu's
	/// window and for an overlapping one.
	/// </summary>
	static T part<T>(UIWindow w, string path) where T : Component { return w.CurrentPanel.transform.Find(path).GetComponent<T>(); }

	/// <summary>
	/// The named object wraps its clickable Button in a child called "button". The 20 frames after
	/// the press let the window change before anything is checked.
	/// </summary>
	static void press(UIWindow w, string button)
	{
		part<Button>(w, button + "/button").Press();
		Play.frames(20);
	}

	// Types a name into the name request and presses OK.
	static void enterName(UIWindow request, string name)
	{
		part<InputField>(request, "InputField").SubmitText(name);
		press(request, "ok_button");
	}

	/// <summary>
	/// File.ReadAllText throws when the file is missing, so a check on a file also requires that
	/// file to exist.
	/// </summary>
	static string file(string dir, string name) { return File.ReadAllText(Path.Combine(dir, name)); }

	/// <summary>
	/// The profile title button shows the current profile's name.
	/// </summary>
	static string title() { return Play.find("Canvas/profile_title_button/text").GetComponent<Text>().text; }

	[Fact]
	public void FirstStartBeginsLevel01AndALaterStartRestoresTheSavedGame()
	{
		string dir = Play.start();
		MainMenuUI menu = toMenu();
		GameScript game = Play.Game;
		// On the first start nothing is written until a name is given.
		Assert.Empty(Directory.GetFiles(dir));
		Assert.Equal(("01", 0, GameScript.GameState.DialogBefore), (game.Level.LevelName, game.Level.CurrentLayoutIndex, game.State));
		// The name is not ASCII, to check that it survives the save and load.
		enterName(window(menu), "Jürgen");
		// Play on: level 03 (as the map picks it, with the aids of the last board cleared), its second
		// board with one tile gone, an achievement reached.
		game.ProfileMgr.set("hintused", true);
		// Level index 2 is level "03".
		game.selectLevel(2);
		// Selecting a level saves at once and clears "hintused", even though it was set to true
		// just before.
		Assert.Contains("<param name=\"hintused\" value=\"0\" />", file(dir, "data"));
		// Two steps leave the game on the second board (index 1) in Mahjong state, which is what
		// the restart must bring back.
		game.nextStep();
		game.nextStep();
		game.Level.CurrentLayout.removeTile(game.Level.CurrentLayout.Tiles[0]);
		game.AchievementMgr.reach("diver");
		// Text beyond ASCII in the name and the game file is kept as written.
		game.Level.CurrentLayout.DialogAfter = "grüße";
		game.saveGame();
		// Layer and position of each remaining tile are taken before the restart and compared
		// after it.
		var tiles = game.Level.CurrentLayout.Tiles.Select(t => (t.Layer, t.Position)).ToList();

		Play.start(dir);
		menu = toMenu();
		game = Play.Game;
		// A stored profile means no name request on a later start.
		Assert.Equal(MainMenuUI.WindowState.None, menu.State);
		Assert.Equal(("Jürgen", "grüße"), (title(), game.Level.CurrentLayout.DialogAfter));
		Assert.Equal("Continue", Play.find("Canvas/buttons/newgame_button/button/text").GetComponent<Text>().text);
		Assert.Equal(("03", 1, GameScript.GameState.Mahjong), (game.Level.LevelName, game.Level.CurrentLayoutIndex, game.State));
		Assert.Equal(tiles, game.Level.CurrentLayout.Tiles.Select(t => (t.Layer, t.Position)));
		// The "just reached" flag of the achievement is saved and comes back too.
		Assert.True(game.AchievementMgr.isJustReached("diver"));
		Assert.False(game.AchievementMgr.isReached("winner"));
		// Exceptions thrown while frames run are collected rather than thrown, so each test checks
		// that none occurred.
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void ProfilesAreCreatedThroughTheNameRequestAndTheProfileWindow()
	{
		string dir = Play.start();
		MainMenuUI menu = toMenu();
		UIWindow request = window(menu);
		// The name field opens on the suggestion "Player1".
		Assert.Equal(("NameRequest", "Player1"), (menu.State.ToString(), part<InputField>(request, "InputField").text));
		// An empty name shows an error, keeps the request open and writes no file.
		enterName(request, "");
		Assert.Equal((true, "The name must not be empty."), (part<Text>(request, "error").enabled, part<Text>(request, "error").text));
		Assert.Equal(MainMenuUI.WindowState.NameRequest, menu.State);
		Assert.Empty(Directory.GetFiles(dir));
		enterName(request, "Anna");
		Assert.Equal(MainMenuUI.WindowState.None, menu.State);
		Assert.Equal("Anna", title());
		// The first profile gets file name "0000102", which is also written as the current one.
		Assert.Contains("current=\"0000102\"", file(dir, "data"));
		Assert.Contains("<profile name=\"Anna\" filename=\"0000102\">", file(dir, "data"));

		// This achievement goes to Anna, so the lack of any achievement in Bob's file shows that
		// achievements are kept per profile.
		Play.Game.AchievementMgr.reach("diver");
		Play.press("Canvas/buttons/profile_button");
		Play.frames(20);
		ProfileSelectWindow profiles = (ProfileSelectWindow)window(menu);
		press(profiles, "create_button");
		// The name request for a new profile opens as an overlap on the profile window.
		request = profiles.Overlap;
		Assert.Equal("Player1", part<InputField>(request, "InputField").text);
		enterName(request, "Anna");
		// A taken name is refused and no second profile is added.
		Assert.Equal("This name is already taken.", part<Text>(request, "error").text);
		Assert.Equal(1, Play.Game.ProfileMgr.getProfileCount());
		enterName(request, "Bob");
		Assert.Null(profiles.Overlap);
		// The next profile gets the next file name, 0000103, and becomes current.
		Assert.Contains("<profile name=\"Bob\" filename=\"0000103\">", file(dir, "data"));
		Assert.Contains("current=\"0000103\"", file(dir, "data"));
		// The new profile's game: a new one at level 01, with no achievements.
		Assert.Contains("<game state=\"dialogbefore\">", file(dir, "0000103"));
		Assert.Contains("background=\"01\"", file(dir, "0000103"));
		Assert.DoesNotContain("achievement ", file(dir, "0000103"));
		// The profile window lists Bob in its second slot.
		Assert.Equal("Bob", part<Text>(profiles, "profile_button_2/button/text").text);
		press(profiles, "ok_button");
		Assert.Equal("Bob", title());
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TheProfileWindowSwitchesAndRemovesProfiles()
	{
		string dir = Play.start();
		MainMenuUI menu = toMenu();
		enterName(window(menu), "Anna");
		Play.Game.selectLevel(2);
		Play.Game.saveGame();
		Play.press("Canvas/buttons/profile_button");
		Play.frames(20);
		ProfileSelectWindow profiles = (ProfileSelectWindow)window(menu);
		press(profiles, "create_button");
		enterName(profiles.Overlap, "Bob");
		// Creating Bob switches to his new game, at level 01.
		Assert.Equal("01", Play.Game.Level.LevelName);

		// Picking Anna's slot loads her saved game at level 03 and stores her as current in
		// "data".
		press(profiles, "profile_button_1");
		Assert.Equal(("Anna", "03"), (Play.Game.ProfileMgr.CurrentProfileName, Play.Game.Level.LevelName));
		Assert.Contains("current=\"0000102\"", file(dir, "data"));

		// Remove asks first; "no" keeps both profiles.
		press(profiles, "remove_button");
		UIWindow alert = profiles.Overlap;
		Assert.Equal("Remove this profile?", part<Text>(alert, "text").text);
		press(alert, "no_button");
		Assert.Equal(2, Play.Game.ProfileMgr.getProfileCount());
		press(profiles, "remove_button");
		// "yes" removes the selected profile, Anna; Bob becomes current and his game is loaded.
		press(profiles.Overlap, "yes_button");
		Assert.DoesNotContain("Anna", file(dir, "data"));
		Assert.Contains("current=\"0000103\"", file(dir, "data"));
		Assert.Equal(("Bob", "01"), (Play.Game.ProfileMgr.CurrentProfileName, Play.Game.Level.LevelName));
		press(profiles, "ok_button");
		Assert.Equal(("None", "Bob"), (menu.State.ToString(), title()));
		Assert.Empty(EngineLoop.Exceptions);
	}

	// A profile manager writing into a fresh data folder.
	static ProfileMgr profiles(out string dir)
	{
		// Play.start sets the data folder. The new ProfileMgr is separate from the one the game
		// holds, but writes into the same folder.
		dir = Play.start();
		Play.frames();
		return new ProfileMgr();
	}

	[Fact]
	public void ProfileMgrKeepsDefaultsAtMostFourProfilesAndNeverReusesAFileName()
	{
		ProfileMgr mgr = profiles(out string dir);
		// With no profile yet, a set is not kept: "sound" still reads its default of 85.
		mgr.set("sound", 10);
		Assert.Equal((85, 75, true, true, 0, ""), (mgr.getInt("sound"), mgr.getInt("music"), mgr.getBool("fullscreen"), mgr.getBool("customcursor"), mgr.getInt("maxlevel"), mgr.getStr("hardmode")));
		// An empty name creates nothing.
		Assert.Null(mgr.createProfile(""));
		mgr.createProfile("Anna");
		mgr.set("sound", 30);
		mgr.set("music", "loud");
		// A new profile takes the current one's settings; a stored non-number reads as the default.
		Assert.Equal(("0000103", 30, 75), (mgr.createProfile("Bob").FileName, mgr.getInt("sound"), mgr.getInt("music")));
		mgr.createProfile("Cleo");
		mgr.createProfile("Dan");
		Assert.Null(mgr.createProfile("Eve"));
		// Names get files 102 Anna, 103 Bob, 104 Cleo and 105 Dan; a fifth profile is refused.
		Assert.Equal((4, "Dan"), (mgr.getProfileCount(), mgr.CurrentProfileName));
		// Removing selects the last one left; the next profile gets a new file name, also after a restart.
		Assert.True(mgr.removeSelectedProfile());
		Assert.Equal("Cleo", mgr.CurrentProfileName);
		ProfileMgr again = new ProfileMgr();
		Assert.True(again.load());
		Assert.Equal(("Cleo", 3), (again.CurrentProfileName, again.getProfileCount()));
		// The counter is saved, so after 105 is removed the next file is 106, not 105 again.
		Assert.Equal("0000106", again.createProfile("Dan").FileName);
		Assert.Contains("counter=\"106\"", file(dir, "data"));
	}

	[Fact]
	public void BestResultsKeepTwoBitsPerLayoutAndOnlyRise()
	{
		ProfileMgr mgr = profiles(out string dir);
		// Without a profile no result is stored.
		Assert.False(mgr.addBestResult(3, 2, 1));
		mgr.createProfile("Anna");
		Assert.True(mgr.addBestResult(3, 2, 2));
		// A lower result than the stored one is refused.
		Assert.False(mgr.addBestResult(3, 2, 1));
		Assert.True(mgr.addBestResult(3, 0, 3));
		Assert.True(mgr.addBestResult(4, 15, 7));
		Assert.Equal((2, 3, 5, 0), (mgr.getBestResult(3, 2), mgr.getBestResult(3, 0), mgr.getTotalBestResult(3), mgr.getBestResult(3, 1)));
		// Layout 15 uses the top two bits, so 7 is stored as 3, giving 3 << 30.
		Assert.Equal(3 << 30, mgr.CurrentProfileData.BestResults[4]);
		mgr.save();
		// Level 3 packs layout 0 as 3 in bits 0–1 and layout 2 as 2 in bits 4–5: 3 + (2 << 4) =
		// 35. The total is 3 + 2 = 5.
		Assert.Contains("<bestresult level=\"3\" results=\"35\" />", file(dir, "data"));
		ProfileMgr again = new ProfileMgr();
		again.load();
		Assert.Equal((5, 3), (again.getTotalBestResult(3), again.getBestResult(4, 15)));
	}

	[Fact]
	public void AGameFileThatIsMissingEmptyOrHasNoLevelStartsANewGame()
	{
		ProfileMgr mgr = profiles(out string dir);
		mgr.createProfile("Anna");
		string game = Path.Combine(dir, "0000102");
		// The three cases are: file deleted, file empty, and achievements with no level.
		foreach (string saved in new[] { null, "", "<game state='mahjong'><achievements><achievement name='diver' justreached='False'/></achievements></game>" })
		{
			if (saved != null)
				File.WriteAllText(game, saved);
			else
				File.Delete(game);
			// Console output is captured during the start so the log lines can be checked.
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			// Each round restarts on the same folder; the game file is overwritten or deleted at
			// the top of the loop.
			Play.start(dir);
			Play.frames();
			Console.SetOut(console);
			Assert.Equal(("01", 0, GameScript.GameState.DialogBefore), (Play.Game.Level.LevelName, Play.Game.Level.CurrentLayoutIndex, Play.Game.State));
			Assert.Contains("STARTING NEW GAME...", log.ToString());
			bool noLevel = !string.IsNullOrEmpty(saved);
			// Both the missing and the empty file log the "does not exist" error; the file without
			// a level does not.
			Assert.Equal(!noLevel, log.ToString().Contains("ERROR file 0000102 does not exist!"));
			// The new game is saved in the profile; achievements read before the level check stay.
			Assert.Contains("background=\"01\"", file(dir, "0000102"));
			Assert.Equal(noLevel, Play.Game.AchievementMgr.isReached("diver"));
			Assert.Equal(noLevel, file(dir, "0000102").Contains("achievement name=\"diver\""));
		}
		Assert.Empty(EngineLoop.Exceptions);
	}
}
