/*
 * Shows or hides the renderer of the "sprite" child. A show call made before Start only stores the
 * flag, which Start then applies.
 */
using UnityEngine;

internal class StickSelectionScript : MonoBehaviour {
	private SpriteRenderer mSprite;
	private bool mVisible = true;

	void Start () {
		mSprite = transform.Find("sprite").GetComponent<SpriteRenderer>();
		mSprite.enabled = mVisible;
	}
	
	void Update () {
	}

	public void show(bool visible) {
		mVisible = visible;
		if (mSprite != null) {
			mSprite.enabled = mVisible;
		}
	}
}
