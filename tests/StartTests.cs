using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartShowsTheSplashAndAClickSkipsItToTheMainMenu()
	{
		Play.start();
		Play.toScene("splash");
		SplashScript splash = GameObject.Find("camera").GetComponent<SplashScript>();
		Play.until(() => Play.field<SplashPlaneScript>(splash, "CurrentSplash") != null
			&& Play.field<SplashPlaneScript>(splash, "CurrentSplash").State == SplashPlaneScript.SplashPlaneState.Stay);
		Play.click(Vector2.zero);
		// Fade-out takes 2 s; without the click the hold alone takes 5 s.
		Play.toScene("mainmenu", 3);
		// A canvas scaled to fit 1024x768 in the 1920x1080 screen: its height decides.
		CanvasScaler scaler = GameHost.root("scaled", typeof(CanvasScaler), typeof(CustomGuiScaler)).GetComponent<CanvasScaler>();
		scaler.referenceResolution = new Vector2(1024, 768);
		Play.frames();
		Assert.Equal(1080f / 768f, scaler.scaleFactor, 3);
		Assert.Empty(EngineLoop.Exceptions);
	}
}
