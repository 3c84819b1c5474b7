// A new game from the main menu into the first board, quitting, and the
// instructions windows.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	static UIWindow window(MonoBehaviour ui) { return Play.field<UIWindow>(ui, "mCurrentWindow"); }

	static void press(UIWindow w, string button)
	{
		w.CurrentPanel.transform.Find(button + "/button").GetComponent<Button>().Press();
		Play.frames(20);
	}

	// Taps once a second until the condition holds, as a player moving dialogs and newspapers on.
	static void clickUntil(System.Func<bool> condition, float seconds)
	{
		for (float t = 0; !condition(); t += 1)
		{
			Assert.True(t < seconds, "still in " + GameHost.CurrentScene + " " + Play.Game.State);
			Play.frames(20);
			Play.click(Vector2.zero);
		}
	}

	// Main menu, name, New Game, easy, the hello line, the intro dialogs, the newspaper and the first
	// dialog: ends on level 01's first board with its instructions open.
	static void newGame()
	{
		Play.start();
		MainMenuUI menu = Play.nameFirstProfile("Anna");
		// The player lingers until the menu's track begins to fade out.
		Play.until(() => GameObject.Find("music").GetComponent<AudioSource>().volume < 0.7f, 20);
		Assert.Equal("New game", Play.find("Canvas/buttons/newgame_button/button/text").GetComponent<Text>().text);
		Play.press("Canvas/buttons/newgame_button");
		Assert.IsType<RichDifficultyWindow>(window(menu));
		press(window(menu), "close_button");
		Assert.Null(window(menu));
		Play.frames(60);
		Assert.True(Play.find("Canvas/dialog_text").GetComponent<Text>().enabled);
		Assert.Equal("mainmenu", GameHost.CurrentScene);
		clickUntil(() => GameHost.CurrentScene == "intro", 3);
		IntroScript intro = GameObject.Find("camera").GetComponent<IntroScript>();
		Play.until(() => Play.field<CharacterScript>(intro, "CharacterScript") != null, 10);
		Assert.Equal("00_character_dialog_01", Play.field<CharacterScript>(intro, "CharacterScript").Dialog.Character);
		// The intro's single looped track plays at the profile's music volume, not at the menu
		// track's fade.
		Assert.Equal(0.75f, GameObject.Find("music").GetComponent<AudioSource>().volume, 3);
		clickUntil(() => GameHost.CurrentScene == "mahjong", 20);
		clickUntil(() => Play.Game.State == GameScript.GameState.Mahjong, 20);
		MahjongUI ui = GameObject.Find("camera").GetComponent<MahjongUI>();
		Play.until(() => ui.State == MahjongUI.WindowState.Instructions, 10);
	}

	[Fact]
	public void NewGameGoesFromTheMenuThroughTheIntroToTheFirstBoard()
	{
		newGame();
		Level level = Play.Game.Level;
		Assert.Equal(("01", 0, 8), (level.LevelName, level.CurrentLayoutIndex, level.CurrentLayout.Tiles.Count));
		Assert.All(level.CurrentLayout.Tiles, t => Assert.True(t.GameObject is GameObject && t.FaceId > 0));
		Assert.All(level.CurrentLayout.Tiles.GroupBy(t => t.FaceId), g => Assert.Equal(0, g.Count() % 2));
		Assert.False(Play.Game.HardMode);
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void AWindowFadedOutAtOnceIsDestroyed()
	{
		Play.start();
		GameObject panel = new GameObject("panel");
		proc.Processor processor = new proc.Processor();
		proc.AppearLerp fade = new proc.AppearLerp(panel, false, true);
		processor.add(fade);
		processor.instant(fade);
		Play.frames();
		Assert.True(panel == null && !processor.Busy);
	}

	[Fact]
	public void WithAGamepadTheMapShowsNoInstructionsOrDifficultyButton()
	{
		Play.start();
		Play.nameFirstProfile("Anna");
		Play.Game.State = GameScript.GameState.Mahjong;
		Play.Game.ProfileMgr.set("mapshown", true);
		Joystick.Impl = new KeyboardJoystick();
		try
		{
			Play.press("Canvas/buttons/newgame_button");
			Play.toScene("map");
			Play.frames(30);
			Assert.True(Play.find("play_button/button").GetComponent<Button>().interactable);
			Assert.False(Play.find("instructions_button/button").GetComponent<Button>().interactable);
			Assert.False(Play.find("difficulty_button/button").GetComponent<Button>().interactable);
			Assert.Empty(EngineLoop.Exceptions);
		}
		finally
		{
			Joystick.Impl = new NoneJoystick();
		}
	}

	[Fact]
	public void QuitAsksFirstNoKeepsTheGameAndYesEndsIt()
	{
		Play.start();
		MainMenuUI menu = Play.nameFirstProfile("Anna");
		Play.press("Canvas/quitbk/quit_button");
		UIWindow alert = window(menu);
		Assert.IsType<AlertQuitWindow>(alert);
		Assert.Equal("Do you really want to quit?", alert.CurrentPanel.transform.Find("text").GetComponent<Text>().text);
		press(alert, "no_button");
		Assert.Null(window(menu));
		Assert.Equal(MainMenuUI.WindowState.None, menu.State);
		Assert.False(GameHost.run(1));

		// A tap beside the window closes it too.
		Play.press("Canvas/quitbk/quit_button");
		Play.frames(20);
		Play.find("Canvas/ui_fader").GetComponent<Button>().Press();
		Play.frames(20);
		Assert.Null(window(menu));
		Assert.Equal(UIFaderScript.FaderState.Hidden, Play.find("Canvas/ui_fader").GetComponent<UIFaderScript>().State);

		Play.press("Canvas/quitbk/quit_button");
		press(window(menu), "yes_button");
		Assert.True(GameHost.run(1));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void InstructionsOpenOnTheFirstBoardAndOnTheMapAndClose()
	{
		newGame();
		MahjongUI ui = GameObject.Find("camera").GetComponent<MahjongUI>();
		UIWindow instructions = window(ui);
		Assert.StartsWith("Remove pairs of matching free tiles.", instructions.CurrentPanel.transform.Find("comment").GetComponent<Text>().text);
		Assert.True(Play.field<ProgressButtonScript>(ui, "HintButton").Paused);
		// A tap beside the window closes it.
		Play.find("Canvas/ui_fader").GetComponent<Button>().Press();
		Play.frames(20);
		Assert.Equal((MahjongUI.WindowState.None, null), (ui.State, window(ui)));
		Assert.False(Play.field<ProgressButtonScript>(ui, "HintButton").Paused);
		// Shown once: the flag is saved at once, so a quit here does not bring them back.
		Assert.Contains("<param name=\"mahjongstarted\" value=\"1\" />", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "data")));

		// Menu, then its main menu button leads to the map, whose instructions open on the first visit.
		Play.press("Canvas/menu_button");
		press(window(ui), "mainmenu_button");
		Play.toScene("map", 5);
		MapUI map = GameObject.Find("camera").GetComponent<MapUI>();
		Play.until(() => window(map) is InstructionsWindow, 1);
		Assert.Equal("Choose a level on the map and press Play.", window(map).CurrentPanel.transform.Find("comment").GetComponent<Text>().text);
		press(window(map), "close_button");
		Assert.Null(window(map));
		Play.press("instructions_button");
		Assert.IsType<InstructionsWindow>(window(map));
		Play.find("Canvas/ui_fader").GetComponent<Button>().Press();
		Play.frames(20);
		Assert.Null(window(map));
		Assert.Equal(UIFaderScript.FaderState.Hidden, Play.find("Canvas/ui_fader").GetComponent<UIFaderScript>().State);
		Assert.Empty(EngineLoop.Exceptions);
	}
}
