using UnityEngine;

/// <summary>
/// Plays one-shot effects from Resources "sfx/&lt;name&gt;" on one AudioSource kept across scenes. A
/// missing clip plays nothing.
/// </summary>
public static class SoundManager
{
    private static float mVolume = 1f;
    private static AudioSource mSource;

    public static void playSound(string name)
    {
        playSoundCustomVolume(name, mVolume);
    }

    // Plays at the given volume instead of Volume (stingers use the music volume).
    public static void playSoundCustomVolume(string name, float volume)
    {
        AudioClip clip = Resources.Load("sfx/" + name) as AudioClip;
        if (clip == null) { return; }
        if (mSource == null)
        {
            GameObject obj = new GameObject("sound_manager");
            Object.DontDestroyOnLoad(obj);
            mSource = obj.AddComponent<AudioSource>();
        }
        mSource.PlayOneShot(clip, volume);
    }

    // Effects volume, 0..1.
    public static float Volume { get { return mVolume; } set { mVolume = value; } }
}
