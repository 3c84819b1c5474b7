// Settings a user changes from the main menu (language, options, difficulty) and the localization
// rules they rest on.
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
	// Starts fresh (or again on the given data) and names the first profile in the name request.
	static MainMenuUI menu(string dir = null)
	{
		Play.start(dir);
		Play.toScene("mainmenu", 20);
		MainMenuUI menu = dir == null ? Play.nameFirstProfile("Anna") : GameObject.Find("camera").GetComponent<MainMenuUI>();
		Play.frames(30);
		return menu;
	}

	static XmlElement profile()
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(Path.Combine(Application.persistentDataPath, "data"));
		return (XmlElement)doc.SelectSingleNode("data/profile");
	}

	static string param(string name)
	{
		XmlNode node = profile().SelectSingleNode("param[@name='" + name + "']");
		return node == null ? null : node.Attributes["value"].Value;
	}

	static string newGameText()
	{
		return Play.find("Canvas/buttons/newgame_button/button/text").GetComponent<Text>().text;
	}

	[Fact]
	public void PickingGermanInTheLanguageWindowSavesItAndReloadsTheMenuInGerman()
	{
		MainMenuUI main = menu();
		string dir = Application.persistentDataPath;
		Assert.Equal("New game", newGameText());
		Play.field<Button>(main, "LanguageButton").Press();
		Play.frames(20);
		UIWindow win = Play.field<UIWindow>(main, "mCurrentWindow");
		Assert.IsType<LanguageWindow>(win);
		Play.find("Canvas/" + win.CurrentPanel.name + "/buttons/de").GetComponent<Button>().Press();
		Play.toScene("mainmenu", 2);
		Assert.Equal("Neues Spiel", newGameText());
		Assert.Equal("de", profile().ParentNode.Attributes["language"].Value);
		// A later start comes up in German.
		menu(dir);
		Assert.Equal(("de", "Neues Spiel"), (Play.Game.Localization.CurrentLanguage, newGameText()));
		Assert.Empty(EngineLoop.Exceptions);
	}

	// Holds a key of the keyboard gamepad for a few frames.
	static void hold(KeyCode key)
	{
		Input.SetKey(key, true);
		Play.frames(2);
		Input.SetKey(key, false);
		Play.frames(20);
	}

	[Fact]
	public void WithAGamepadTheLanguageWindowPassesOverALanguageThatHasNoFlag()
	{
		MainMenuUI main = menu();
		Joystick.Impl = new KeyboardJoystick();
		System.Reflection.FieldInfo languages = typeof(BuildSettings).GetField("mLanguages", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		try
		{
			// "xx" has no flag: the selection starts on the first flag, German, and A picks it.
			languages.SetValue(Play.Game.BuildSettings, new[] { "xx", "de" });
			Play.field<Button>(main, "LanguageButton").Press();
			Play.frames(20);
			hold(KeyCode.A);
			Play.toScene("mainmenu", 2);
			Assert.Equal("Neues Spiel", newGameText());
			// From German the stick moves right past "xx" to English.
			languages.SetValue(Play.Game.BuildSettings, new[] { "de", "xx", "en" });
			Play.field<Button>(GameObject.Find("camera").GetComponent<MainMenuUI>(), "LanguageButton").Press();
			Play.frames(20);
			hold(KeyCode.Keypad6);
			hold(KeyCode.A);
			Play.toScene("mainmenu", 2);
			Assert.Equal("New game", newGameText());
			Assert.Empty(EngineLoop.Exceptions);
		}
		finally
		{
			Joystick.Impl = new NoneJoystick();
		}
	}

	[Fact]
	public void OptionsSlidersAndTogglesSaveTheProfileSettings()
	{
		MainMenuUI main = menu();
		Play.press("Canvas/buttons/options_button");
		Play.frames(20);
		UIWindow win = Play.field<UIWindow>(main, "mCurrentWindow");
		Assert.Equal(MainMenuUI.WindowState.Options, main.State);
		Slider sfx = Play.field<Slider>(win, "SfxSlider"), music = Play.field<Slider>(win, "MusicSlider");
		// The sliders open on the profile's defaults, 85 and 75 percent.
		Assert.Equal((0.85f, 0.75f), (sfx.value, music.value));
		sfx.Drag(0.3f);
		music.Drag(0.456f);
		Assert.Equal(("30", "45", 0.3f), (param("sound"), param("music"), SoundManager.Volume));
		Play.field<Toggle>(win, "CursorToggle").isOn = false;
		Assert.Equal(("0", true), (param("customcursor"), UnityEngine.Cursor.visible));
		Play.field<Toggle>(win, "FullscreenToggle").isOn = false;
		Assert.Equal("0", param("fullscreen"));
		// The fullscreen change reloads the menu in a window.
		Play.toScene("mainmenu", 2);
		Assert.Equal((MainMenuUI.WindowState.None, false), (GameObject.Find("camera").GetComponent<MainMenuUI>().State, Screen.fullScreen));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void TheDifficultyWindowSavesHardThenEasyForTheProfile()
	{
		MainMenuUI main = menu();
		string dir = Application.persistentDataPath;
		Play.press("Canvas/buttons/newgame_button");
		Play.frames(20);
		UIWindow win = Play.field<UIWindow>(main, "mCurrentWindow");
		Assert.IsType<RichDifficultyWindow>(win);
		Toggle hard = win.CurrentPanel.transform.Find("hard_toggle").GetComponent<Toggle>();
		Assert.False(hard.isOn);
		hard.isOn = true;
		Play.press("Canvas/" + win.CurrentPanel.name + "/close_button");
		Assert.Equal("1", param("hardmode"));
		// Closing goes on into the new game: the hello dialog, then the intro after a click.
		Play.frames(60);
		Play.click(Vector2.zero);
		Play.toScene("intro", 3);
		// Next time the window opens with hard preselected; clearing it saves easy.
		main = menu(dir);
		Play.press("Canvas/buttons/newgame_button");
		win = Play.field<UIWindow>(main, "mCurrentWindow");
		hard = win.CurrentPanel.transform.Find("hard_toggle").GetComponent<Toggle>();
		Assert.True(hard.isOn);
		hard.isOn = false;
		Play.press("Canvas/" + win.CurrentPanel.name + "/close_button");
		Assert.Equal(("0", false), (param("hardmode"), Play.Game.HardMode));
		Assert.Empty(EngineLoop.Exceptions);
	}

	[Fact]
	public void LocalizationFallsBackToTheKeyAndTheFirstFileOfANameWins()
	{
		Assert.Equal("title", new Localization().getString("title"));
		FileSystem.Impl = new GenericFileSystem();
		BuildSettings settings = new BuildSettings();
		settings.load();
		// A streaming file comes before the bundled one; this one for "de" names itself " EN ".
		string file = Path.Combine(Application.streamingAssetsPath, "loc", "de.xml");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, "<loc name=\" EN \"><str name=\"main_menu.new_game\">Streamed</str></loc>");
		Localization loc = new Localization();
		try { loc.load(settings); }
		finally { File.Delete(file); }
		Assert.Equal(("en", "New game", "no.such.key"), (loc.CurrentLanguage, loc.getString("main_menu.new_game"), loc.getString("no.such.key")));
		// "de" is configured but was never loaded: selecting it keeps English.
		Assert.True(loc.hasLanguage("DE "));
		loc.selectLanguage("de");
		Assert.Equal("en", loc.CurrentLanguage);
	}
}
