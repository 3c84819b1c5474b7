// The promo feed and the more-games window, with the feed and banners served from 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PromoTests
{
	// Serves the given paths from a free port of 127.0.0.1 (404 for others) and logs each request.
	sealed class Server : IDisposable
	{
		readonly HttpListener mListener = new HttpListener();
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public readonly List<string> Requests = new List<string>();
		public readonly string Url;

		public Server()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			mListener.Prefixes.Add(Url);
			mListener.Start();
			Task.Run(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext ctx = mListener.GetContext();
						byte[] body;
						lock (Requests)
						{
							Requests.Add(ctx.Request.Url.AbsolutePath);
							Files.TryGetValue(ctx.Request.Url.AbsolutePath, out body);
						}
						if (body == null) ctx.Response.StatusCode = 404;
						else ctx.Response.OutputStream.Write(body, 0, body.Length);
						ctx.Response.Close();
					}
				}
				catch (Exception) { }
			});
		}

		public bool requested(string path) { lock (Requests) return Requests.Contains(path); }

		// A feed of the given date; games are (portal/language, name, banner file).
		public void feed(string date, params (string where, string name, string banner)[] games)
		{
			string xml = "<promo date=\"" + date + "\"><publishers>" + string.Concat(games.Select(g =>
				"<" + g.where.Replace("/", "><") + "><game name=\"" + g.name + "\" image=\"" + Url + g.banner + "\" link=\"http://store.example/"
				+ g.name + "\"/></" + string.Join("></", g.where.Split('/').Reverse()) + ">")) + "</publishers></promo>";
			lock (Requests) Files["/promo.xml"] = System.Text.Encoding.UTF8.GetBytes(xml);
		}

		public void Dispose() { mListener.Stop(); mListener.Close(); }
	}

	static byte[] png(int w, int h) { return new Texture2D(w, h).EncodeToPNG(); }

	// Runs frames until the condition holds, for at most 10 s of real time (downloads run beside).
	static void wait(Func<bool> condition)
	{
		var clock = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(clock.ElapsedMilliseconds < 10000, "timed out");
			Play.frames();
			Thread.Sleep(2);
		}
	}

	static string cacheDir(string dir) { return Path.Combine(dir, ".promocache"); }

	// Starts the game on the given data and loads the feed as MainMenuUI does; returns the calls.
	static int[] load(Server server, string dir = null)
	{
		dir = Play.start(dir);
		Play.toScene("mainmenu");
		var calls = new int[1];
		PromoServiceScript.Instance.start(Play.Game, server.Url + "promo.xml", () => calls[0]++);
		return calls;
	}

	[Fact]
	public void TheFeedGivesTheOtherGamesOfThisPortalAndLanguageWithTheirBannersCached()
	{
		using (var server = new Server())
		{
			server.Files["/tower.png"] = png(3, 2);
			server.Files["/garden.png"] = png(4, 5);
			server.feed("1", ("desktop/en", "Tower", "tower.png"), ("desktop/en", " MahJong ", "tower.png"),
				("desktop/de", "Turm", "tower.png"), ("mobile/en", "Phone", "tower.png"),
				("desktop/en", "Lost", "lost.png"), ("desktop/en", "Garden", "garden.png"));
			int[] calls = load(server);
			wait(() => calls[0] > 0);
			PromoServiceScript promo = PromoServiceScript.Instance;
			Assert.True(promo.IsReady);
			Assert.Equal(new[] { "Tower", "Garden" }, promo.GameDefinitions.Select(d => d.Name));
			Assert.Equal("http://store.example/Garden", promo.GameDefinitions[1].Link);
			Assert.Equal((4, 5), (promo.GameDefinitions[1].LoadedTexture.width, promo.GameDefinitions[1].LoadedTexture.height));
			// The JPEG is asked for first; with none the PNG is taken.
			Assert.True(server.requested("/garden.jpg") && server.requested("/lost.png"));
			Assert.Equal(promo.GameDefinitions.Select(d => d.GetMd5Hash()).OrderBy(n => n),
				Directory.GetFiles(cacheDir(Application.persistentDataPath)).Select(Path.GetFileName).OrderBy(n => n));
			Assert.Equal(1, calls[0]);
			Assert.Empty(EngineLoop.Exceptions);
		}
	}

	[Fact]
	public void WithALoadedFeedTheMoreGamesButtonAppearsAndOpensTheWindow()
	{
		using (var server = new Server())
		{
			server.Files["/tower.png"] = png(3, 2);
			server.feed("1", ("desktop/en", "Tower", "tower.png"));
			Play.start();
			MainMenuUI menu = Play.nameFirstProfile("Ann");
			Play.until(() => Play.field<UIWindow>(menu, "mCurrentWindow") == null, 2);
			Assert.Equal("Ann", Play.Game.ProfileMgr.CurrentProfileName);

			// The unreachable feed of the plain start left the button hidden.
			Button button = Play.find("Canvas/moregames_button/button").GetComponent<Button>();
			Assert.False(button.interactable);
			PromoServiceScript.Instance.start(Play.Game, server.Url + "promo.xml",
				(PromoServiceScript.OnLoadCallback)Delegate.CreateDelegate(typeof(PromoServiceScript.OnLoadCallback), menu, "onPromoLoaded"));
			wait(() => PromoServiceScript.Instance.IsReady);
			// A fresh game waits 5 s, then fades the button in over 2 s.
			Play.frames(4 * 30);
			Assert.False(button.interactable);
			Play.until(() => button.interactable && button.image.enabled, 2);
			Play.frames(3 * 30);
			Assert.Equal(1f, Play.find("Canvas/moregames_button").GetComponent<Image>().color.a);

			Play.press("Canvas/moregames_button");
			var window = Play.field<UIWindow>(menu, "mCurrentWindow") as MoreGamesWindow;
			Assert.NotNull(window);
			GameObject dialog = window.CurrentPanel;
			Assert.Equal("dialog_moregames_pref(Clone)", dialog.name);
			Assert.Equal("More games", dialog.transform.Find("text").GetComponent<Text>().text);
			Play.frames(30);
			Assert.True(dialog.activeInHierarchy);

			dialog.transform.Find("close_button/button").GetComponent<Button>().Press();
			Play.frames(30);
			Assert.Null(Play.field<UIWindow>(menu, "mCurrentWindow"));
			Assert.Null(window.CurrentPanel);
			Assert.True(dialog == null);
			Assert.Empty(EngineLoop.Exceptions);
		}
	}

	[Fact]
	public void CachedBannersAreReadNextTimeAndANewFeedDateEmptiesTheCache()
	{
		using (var server = new Server())
		{
			server.Files["/tower.png"] = png(3, 2);
			server.Files["/garden.png"] = png(4, 5);
			server.feed("1", ("desktop/en", "Tower", "tower.png"), ("desktop/en", "Garden", "garden.png"));
			int[] calls = load(server);
			wait(() => calls[0] > 0);
			string dir = Application.persistentDataPath;

			// Next start, same feed: the banners come from the cache, none is downloaded.
			server.Requests.Clear();
			server.Files.Remove("/tower.png");
			server.Files.Remove("/garden.png");
			calls = load(server, dir);
			wait(() => calls[0] > 0);
			Assert.Equal(new[] { "/promo.xml" }, server.Requests);
			Assert.Equal((3, 2), (PromoServiceScript.Instance.GameDefinitions[0].LoadedTexture.width, PromoServiceScript.Instance.GameDefinitions[0].LoadedTexture.height));

			// A new date drops the cache: Tower's file goes with it and its banner is fetched again.
			server.Files["/tower.png"] = png(3, 2);
			server.feed("2", ("desktop/en", "Tower", "tower.png"));
			calls = load(server, dir);
			wait(() => calls[0] > 0);
			Assert.True(server.requested("/tower.png"));
			Assert.Single(Directory.GetFiles(cacheDir(dir)));
			Assert.Contains("promo_date\t2", File.ReadAllText(Path.Combine(dir, "playerprefs.txt")));
			Assert.Empty(EngineLoop.Exceptions);
		}
	}

	[Fact]
	public void AFeedWithNoUsableGameLeavesTheServiceNotReady()
	{
		using (var server = new Server())
		{
			server.feed("1", ("desktop/en", "Mahjong", "tower.png"), ("desktop/en", "Lost", "lost.png"));
			server.Files["/tower.png"] = png(3, 2);
			int[] calls = load(server);
			wait(() => server.requested("/lost.png"));
			// The reply to the last request is let in before looking.
			Thread.Sleep(300);
			Play.frames(10);
			Assert.False(PromoServiceScript.Instance.IsReady);
			Assert.Equal(0, calls[0]);
			Assert.False(Directory.Exists(cacheDir(Application.persistentDataPath)));
			Assert.Empty(EngineLoop.Exceptions);
		}
	}
}
