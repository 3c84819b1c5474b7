/*
 * Plays one AudioClip through the attached AudioSource at Volume, waits, and then destroys its own
 * game object, so each instance serves a single sound. A clip set in the inspector plays at Start;
 * otherwise play(AudioClip) starts one.
 */
using UnityEngine;
using System.Collections;

public class SimpleSoundScript : MonoBehaviour {
	private AudioSource AudioSource;
	public AudioClip AudioClip;
	public float Volume = 1.0f;

	void Start () {
		AudioSource = GetComponent<AudioSource>();
		if (AudioClip != null) {
			play();
		}
	}
	
	void Update () {
	
	}

	public void play() {
		if (AudioClip != null) {
			StartCoroutine(playCoroutine(AudioClip));
			// Clearing the clip stops a later play() call from starting it again.
			AudioClip = null;
		}
	}

	public void play(AudioClip audioClip) {
		AudioClip = audioClip;
		play();
	}

	IEnumerator playCoroutine(AudioClip audioClip) {
		AudioSource.clip = audioClip;
		AudioSource.volume = Volume;
		AudioSource.Play();

		yield return new WaitForSeconds(AudioClip.length);
		
		Destroy(this.gameObject);
	}
}
