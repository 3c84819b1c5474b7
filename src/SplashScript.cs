/*
 * Shows a sequence of splash images one after another, then loads the "mainmenu" scene.
 * initSprites collects the images from numbered files in StreamingAssets/splash, or from Resources
 * when none are found there. splashCoroutine instantiates one SplashPlaneScript per image and
 * waits until it reports Disappeared. A touch release or the joystick A button skips the hold of
 * the current image.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class SplashScript : MonoBehaviour {
	private Sprite[] Sprites;
	private SplashPlaneScript SplashPref;

	private SplashPlaneScript CurrentSplash;

    private CameraCtrl CameraCtrl;
    private InputHandler InputHandler;

	private void initSprites() {
		string streamingAssetsPath = Application.streamingAssetsPath + "/";

		string splashPath = streamingAssetsPath + "splash/";

		List<Sprite> sprites = new List<Sprite>();

		int counter = 0;

		bool more = true;
		string[] extentions = new string[] {".png", ".jpg"};
		if (Directory.Exists(splashPath)) {
			while (more) {
				// Files are probed as splash1, splash2 and so on, trying .png before .jpg. The
				// loop stops at the first number with no loadable file, so if splash3 is missing,
				// splash4 and later are never reached.
				string file = splashPath + "splash" + (++counter);
				more = false;
				foreach (string extention in extentions) {
					string splash = file + extention;
					if (File.Exists(splash)) {
						Texture2D texture = PromoServiceScript.LoadTexturePng(splash, TextureFormat.ARGB32, true, true, false, -1);
						if (texture == null) {
							// A file that fails to load falls through to the next extension for
							// the same number.
							continue;
						}
						// Pixels per unit scale with image height so every splash has the same
						// world height: a 1080-pixel image gets 93 and a 2160-pixel image gets
						// 186.
						float pixelsPerUnit = 93.0f * (texture.height / 1080.0f);
						Sprite sprite = Sprite.Create(texture, 
						                              new Rect(0, 0, texture.width, texture.height), 
						                              new Vector2(0.5f, 0.5f), 
						                              pixelsPerUnit);

						if (sprite != null) {
							sprites.Add(sprite);
							more = true;
							break;
						}
					}
				}
			}
		}

		// The Resources fallback is used only when StreamingAssets gave no image. It follows the
		// same numbering and stops at the first gap in the same way.
		if (sprites.Count == 0) {
			counter = 0;
			more = true;
			while (more) {
				Sprite sprite = Resources.Load("splash/splash" + (++counter), typeof(Sprite)) as Sprite;
				if (sprite == null) {
					more = false;
				}
				else {
					sprites.Add(sprite);
				}
			}
		}

		Sprites = sprites.ToArray();
	}

	void Start () {
        InputHandler = new InputHandler();

        GameObject cameraGameObject = GameObject.Find("camera");
        Camera camera = cameraGameObject.GetComponent<Camera>();
        CameraCtrl = new CameraCtrl(camera);

		GameObject splashPrefab = Resources.Load("prefabs/scene/splash_plane_pref", typeof(GameObject)) as GameObject;
		SplashPref = splashPrefab.GetComponent<SplashPlaneScript>();

		initSprites();

		StartCoroutine(splashCoroutine());
		if (Joystick.Impl.Enabled) {
			// The handler is registered only while joystick input is enabled, and OnDestroy
			// removes it under the same condition.
			Joystick.Impl.EventFunc += handleJoystick;
		}
	}
	
	void Update () {
	
	}

    void LateUpdate() {
        InputHandler.update(processInputState);
    }

	void OnDestroy() {
		if (Joystick.Impl.Enabled) {
			Joystick.Impl.EventFunc -= handleJoystick;
		}
	}
    
    private void processInputState(InputHandler.InputState state, InputHandler.InputState lastState) {
        // Only a change of state counts, so a held touch skips once, on release.
        if (state != lastState) {
            if (state == InputHandler.InputState.Up) {
                onSingleTouchUp();
            }
        }
    }

	private void onSingleTouchUp() {
		if (CurrentSplash != null) {
			CurrentSplash.skip();
		}
	}

	IEnumerator splashCoroutine() {
		foreach (Sprite sprite in Sprites) {
			CurrentSplash = Object.Instantiate(SplashPref);
			// The sprite is set right after instantiation, before the plane's Start runs and
			// copies it to the renderer.
			CurrentSplash.Sprite = sprite;
			
			while (CurrentSplash.State != SplashPlaneScript.SplashPlaneState.Disappeared) {
				yield return null;
			}

			Destroy(CurrentSplash.gameObject);
			CurrentSplash = null;
		}

		// With no images found the loop is empty and the main menu loads at once.
		SceneManager.LoadScene("mainmenu");
	}

	private void handleJoystick(Joystick.ButtonState button, Vector2 analogStickL, Vector2 analogStickR) {
		if (button.PressState == Joystick.ButtonPressState.JustPressed && button.Button == Joystick.ButtonType.A) {
			onSingleTouchUp();
		}
	}
}
