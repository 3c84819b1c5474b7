/*
 * Fades a sprite in, holds it and fades it out, then disables the renderer; SplashScript waits for
 * the Disappeared state before destroying it. mState starts at Appear, the enum's default, and the
 * sprite starts fully transparent.
 */
using UnityEngine;

public class SplashPlaneScript : MonoBehaviour {
	public enum SplashPlaneState {
		Appear,
		Stay,
		Disappear,
		Disappeared,
	};
	private SpriteRenderer mSpriteRenderer;
	public Sprite Sprite;

	private SplashPlaneState mState;
	private float mProgress;

	void Start () {
		mSpriteRenderer = GetComponent<SpriteRenderer>();
		if (Sprite != null) {
			mSpriteRenderer.sprite = Sprite;
		}
		mSpriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	}
	
	void Update () {
		switch (mState) {
		case SplashPlaneState.Appear:
			// The progress rates set the timing: 2 per second gives a 0.5 s fade-in, 0.2 gives a 5
			// s hold and 0.5 gives a 2 s fade-out.
			mProgress += Time.deltaTime * 2.0f;
			if (mProgress >= 1.0f) {
				mProgress = 1.0f;
				mState = SplashPlaneState.Stay;
			}
			mSpriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, mProgress);
			if (mState != SplashPlaneState.Appear) {
				mProgress = 0.0f;
			}
			break;
		case SplashPlaneState.Stay:
			mProgress += Time.deltaTime * 0.2f;
			if (mProgress >= 1.0f) {
				mProgress = 0.0f;
				mState = SplashPlaneState.Disappear;
			}
			break;
		case SplashPlaneState.Disappear:
			mProgress += Time.deltaTime * 0.5f;
			if (mProgress >= 1.0f) {
				mProgress = 1.0f;
				mState = SplashPlaneState.Disappeared;
				mSpriteRenderer.enabled = false;
			}
			else {
				mSpriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - mProgress);
			}
			break;
		}
	}

	/// <summary>
	/// Skipping only cuts the hold: progress 1 makes the next Update switch to Disappear. A fade
	/// that is already running is not shortened.
	/// </summary>
	public void skip() {
		if (mState == SplashPlaneState.Stay) {
			mProgress = 1.0f;
		}
	}

	public SplashPlaneState State {
		get {
			return mState;
		}
	}
}
