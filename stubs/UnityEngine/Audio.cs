// Stand-in for the Unity engine: AudioClip and AudioSource; they hold state and play no sound.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	public class AudioBehaviour : Behaviour { }

	public class AudioSource : AudioBehaviour
	{
		bool mPlaying;
		float mStart;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		// A clip that does not loop ends after its length.
		public bool isPlaying => mPlaying && clip != null && (loop || Time.time - mStart < clip.length);
		public void Play() { mPlaying = true; mStart = Time.time; }
		public void Stop() { mPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}
