// Drives the game through the host as a user would: starts it in a fresh data folder, runs frames,
// presses buttons and clicks the pointer at world points.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
	// Starts the game as a fresh process would: game statics cleared, user data in the given
	// (or a new) folder. Returns that folder.
	public static string start(string dataDir = null)
	{
		foreach (var (type, name) in new[] { (typeof(GameScript), "sInitialized"), (typeof(MusicScript), "sInitialized"), (typeof(PromoServiceScript), "Instance") })
			type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, null);
		dataDir = dataDir ?? Directory.CreateTempSubdirectory("mahjong").FullName;
		Application.persistentDataPath = dataDir;
		GameHost.start();
		return dataDir;
	}

	public static GameScript Game { get { return GameObject.Find("game").GetComponent<GameScript>(); } }

	public static void frames(int count = 1)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.Step(GameHost.FrameStep);
	}

	// Runs frames until the condition holds; fails after the given game time.
	public static void until(Func<bool> condition, float seconds = 60, string what = "condition")
	{
		for (float t = 0; !condition(); t += GameHost.FrameStep)
		{
			if (t > seconds)
				throw new Exception("timed out waiting for " + what + " in scene " + GameHost.CurrentScene);
			EngineLoop.Step(GameHost.FrameStep);
		}
	}

	public static void toScene(string scene, float seconds = 60)
	{
		until(() => GameHost.CurrentScene == scene, seconds, "scene " + scene);
		frames(2);
	}

	// "Canvas/buttons/newgame_button": a root object by name, then a path below it.
	public static GameObject find(string path)
	{
		int slash = path.IndexOf('/');
		GameObject root = GameObject.Find(slash < 0 ? path : path.Substring(0, slash));
		return slash < 0 ? root : root.transform.Find(path.Substring(slash + 1)).gameObject;
	}

	// Presses a button: a SimpleButtonScript's inner "button", or a Button on the object itself.
	public static void press(string path)
	{
		GameObject obj = find(path);
		Button button = obj.GetComponent<SimpleButtonScript>() != null ? obj.transform.Find("button").GetComponent<Button>() : obj.GetComponent<Button>();
		button.Press();
		frames();
	}

	// A tap of the pointer at a world point of the scene's camera.
	public static void click(Vector2 world, int holdFrames = 2)
	{
		Input.mousePosition = GameObject.Find("camera").GetComponent<Camera>().WorldToScreenPoint(world);
		frames();
		Input.SetMouseButton(0, true);
		frames(holdFrames);
		Input.SetMouseButton(0, false);
		frames(2);
	}

	// First start: the main menu asks for a name; the name is typed and confirmed. Returns the menu.
	public static MainMenuUI nameFirstProfile(string name)
	{
		toScene("mainmenu");
		MainMenuUI menu = GameObject.Find("camera").GetComponent<MainMenuUI>();
		until(() => menu.State == MainMenuUI.WindowState.NameRequest, 2, "the name request");
		GameObject panel = field<UIWindow>(menu, "mCurrentWindow").CurrentPanel;
		panel.transform.Find("InputField").GetComponent<InputField>().SubmitText(name);
		panel.transform.Find("ok_button/button").GetComponent<Button>().Press();
		frames(20);
		return menu;
	}

	public static T field<T>(object obj, string name)
	{
		for (Type type = obj.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo info = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (info != null)
				return (T)info.GetValue(obj);
			PropertyInfo prop = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (prop != null)
				return (T)prop.GetValue(obj);
		}
		throw new MissingMemberException(obj.GetType().Name, name);
	}
}
