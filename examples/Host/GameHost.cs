// The start: does the host's part that Unity would do. It builds the first scene, builds each scene's
// root objects (the game scripts a scene carries) when the game loads that scene, and runs frames.
// Everything else a scene or prefab would hold is a blank placeholder of the engine stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
	public const float FrameStep = 1.0f / 30.0f;

	// The root objects each scene carries, with the components on them.
	public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>()
	{
		{ "splash", () => root("camera", typeof(Camera), typeof(SplashScript)) },
		{ "mainmenu", () => { music(); root("camera", typeof(Camera), typeof(MainMenuUI), typeof(UIAffector)); root("promo", typeof(PromoServiceScript)); } },
		{ "intro", () => { music(); root("camera", typeof(Camera), typeof(IntroScript)); } },
		{ "map", () => { music(); root("camera", typeof(Camera), typeof(MapUI), typeof(UIAffector)); } },
		{ "mahjong", () => { music(); root("camera", typeof(Camera), typeof(MahjongScript), typeof(MahjongUI), typeof(UIAffector)); } },
	};

	public static string CurrentScene { get; private set; }

	public static GameObject root(string name, params Type[] components)
	{
		GameObject obj = new GameObject(name);
		foreach (Type type in components)
			obj.AddComponent(type);
		return obj;
	}

	private static void music()
	{
		root("music", typeof(AudioSource), typeof(MusicScript));
	}

	private static void onSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		CurrentScene = scene.name;
		Console.WriteLine("SCENE: " + scene.name);
		Action build;
		if (Scenes.TryGetValue(scene.name, out build))
			build();
	}

	// Builds the first scene: the "game" object with GameScript, the object with InitScript and the
	// cursor canvas that keeps itself across scenes.
	public static void start()
	{
		EngineLoop.Reset();
		SceneManager.sceneLoaded -= onSceneLoaded;
		SceneManager.sceneLoaded += onSceneLoaded;
		CurrentScene = "init";
		root("game", typeof(GameScript));
		root("init", typeof(InitScript));
		root("CanvasTop", typeof(Canvas), typeof(CursorScript));
	}

	// Runs frames until the given game time has passed or the game quits; true if it quit.
	public static bool run(float seconds)
	{
		for (float t = 0; t < seconds && !EngineLoop.QuitRequested; t += FrameStep)
			EngineLoop.Step(FrameStep);
		return EngineLoop.QuitRequested;
	}

	public static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 60.0f;
		start();
		run(seconds);
		Console.WriteLine(EngineLoop.QuitRequested ? "QUIT" : "STOPPED after " + seconds + " s in scene " + CurrentScene);
		return 0;
	}
}
