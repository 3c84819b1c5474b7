using UnityEngine;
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
		Assert.Empty(EngineLoop.Exceptions);
	}
}
