/*
 * Plays background music from one persistent instance: the first instance loads named groups of
 * clips and survives scene loads, and later copies destroy themselves. selectGroup picks a start
 * track and calls playNext, which advances CurrentTrack cyclically and plays that clip. For
 * multi-track groups it also schedules playNextCoroutine to move on after the clip's length.
 * Volume is the product of the profile "music" setting, a muffle factor driven by the fade
 * coroutines, and LoopedFade. muffleDown fades to silence and sets Muffling, which blocks playNext
 * until selectGroup clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicScript : MonoBehaviour
{
	public bool Paused = false;
	public bool Muffling = false;
	
	private GameScript GameScript;
	private float LoopedFade = 1.0f;
	
	AudioSource AudioSource;
	Dictionary<string, AudioClip[]> Tracks;
	string CurrentGroup = string.Empty;
	int CurrentTrack = -1;
	
	Coroutine MuffleDownCoroutine = null;
	Coroutine PlayNextCoroutine = null;
	
	/// <summary>
	/// Static, so it is shared by every instance; it is what makes later copies destroy themselves
	/// in Start.
	/// </summary>
	static bool sInitialized = false;
	
	// Use this for initialization
	void Start()
	{
		if (!sInitialized)
		{
			sInitialized = true;
			
			GameScript = GameObject.Find("game").GetComponent<GameScript>();
			
			AudioSource = GetComponent<AudioSource>();
			AudioSource.loop = false;
			
			// GameScript must already be set here, because updateVolume reads the music level from
			// its ProfileMgr.
			updateVolume(1);
			
			Tracks = new Dictionary<string, AudioClip[]>() {
				{"menu", new AudioClip[] {
					Resources.Load("sfx/CR_Afternoon Tea - FULL_Loop") as AudioClip,
					Resources.Load("sfx/CR_Happiness - FULL_Loop") as AudioClip,
					Resources.Load("sfx/CR_Starry Night - FULL_Loop") as AudioClip,
					Resources.Load("sfx/CR_Summer Love - FULL_Loop") as AudioClip,
					Resources.Load("sfx/CR_Sweetheart - FULL_Loop") as AudioClip} },
				{"game", new AudioClip[] {
					Resources.Load("sfx/CR_Afternoon Tea - FULL_Loop") as AudioClip,
					Resources.Load("sfx/CR_Happiness - FULL_Loop") as AudioClip,
					Resources.Load("sfx/CR_Starry Night - FULL_Loop") as AudioClip,
					Resources.Load("sfx/CR_Summer Love - FULL_Loop") as AudioClip,
					Resources.Load("sfx/CR_Sweetheart - FULL_Loop") as AudioClip} },
				{"positive", new AudioClip[] {
					Resources.Load("sfx/01_Intro_01_loop") as AudioClip} },
				{"sadness", new AudioClip[] {
					Resources.Load("sfx/01_Intro_03_loop") as AudioClip} },
			};
			
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			// A destroyed copy never gets an AudioSource, so any updateVolume call on it does
			// nothing.
			Destroy(gameObject);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if (Muffling)
			return;
	}
	
	void OnApplicationPause(bool paused)
	{
		Paused = paused;
		
		// Skipped while muffling, so a focus change does not undo a fade to silence.
		if (!Muffling)
			updateVolume(1); 
	}
	
	void OnApplicationFocus(bool hasFocus)
	{
		OnApplicationPause(!hasFocus);
	}
	
	public void updateVolume(float muffle)
	{
		if (AudioSource != null)
		{
			// Example: a music setting of 80, muffle 0.5 and LoopedFade 1 give a volume of 0.4;
			// while paused it is 0.
			float masterVolume = Paused ? 0 : GameScript.ProfileMgr.getInt("music")/100.0f;
			AudioSource.volume = masterVolume*muffle*LoopedFade;
		}
	}
	
	public void selectGroup(string group, string customTrack = "", bool muffleUp = false)
	{
		if (MuffleDownCoroutine != null)
		{
			StopCoroutine(MuffleDownCoroutine);
			MuffleDownCoroutine = null;
		}
		
		// Selecting the current group again is ignored unless it is muffled, in which case
		// playback restarts.
		if (CurrentGroup == group && !Muffling)
			return;
		
		// Cleared before playNext, which returns early while Muffling is set.
		Muffling = false;
		
		if (!Tracks.ContainsKey(group))
			return;
		
		CurrentGroup = group;
		
		CurrentTrack = -1;
		bool trackFound = false;

		if (customTrack != string.Empty)
		{
			for (int i = 0; i < Tracks[CurrentGroup].Length; i++)
			{
				if (Tracks[CurrentGroup][i].name == customTrack)
				{
					// Set one below the match because playNext increments before playing: a match
					// at index 2 stores 1, and index 2 plays.
					CurrentTrack = i - 1;
					trackFound = true;
					break;
				}
			}
		}

		// The random start in [0, Length) is also incremented by playNext, which wraps Length back
		// to 0. Single-track groups keep -1, so index 0 plays.
		if (!trackFound && (Tracks[CurrentGroup].Length > 1))
			CurrentTrack = UnityEngine.Random.Range(0, Tracks[CurrentGroup].Length);
		
		playNext();
		
		if (muffleUp)
			StartCoroutine(muffleUpCoroutine());
			
	}
	
	void playNext()
	{
		if (PlayNextCoroutine != null)
		{
			StopCoroutine(PlayNextCoroutine);
			PlayNextCoroutine = null;
		}

		if (Muffling)
		{
			return;
		}
		
		AudioSource.Stop();

		if (Tracks == null || CurrentGroup == string.Empty || !Tracks.ContainsKey(CurrentGroup)) 
			return;

		CurrentTrack++;

		if (CurrentTrack >= Tracks[CurrentGroup].Length)
			CurrentTrack = 0;

		AudioSource.clip = Tracks[CurrentGroup][CurrentTrack];
		AudioSource.Play();

		// A fade-out left by the previous track is undone, also for a single looped track.
		LoopedFade = 1.0f;
		updateVolume(1);

		// Looping is chosen by a case-insensitive "loop" substring in the clip name.
		bool loopedTrack = AudioSource.clip.name.ToLower().IndexOf("loop") != -1;
		AudioSource.loop = loopedTrack;

		// A lone looping clip just loops with no timer, so it never advances.
		if (loopedTrack && (Tracks[CurrentGroup].Length <= 1))
			return;

		// Example: a 120-second looping clip plays for a random span between 120 and 360 seconds
		// before the next track.
		float duration = loopedTrack ? (AudioSource.clip.length * UnityEngine.Random.Range(1.0f, 3.0f)) : AudioSource.clip.length;

		PlayNextCoroutine = StartCoroutine(playNextCoroutine(duration, loopedTrack));
	}
	
	public void muffleDown()
	{
		if (PlayNextCoroutine != null)
		{
			StopCoroutine(PlayNextCoroutine);
			PlayNextCoroutine = null;
		}
		
		// Auto-advance is stopped first, so a new track cannot start during the fade to silence.
		MuffleDownCoroutine = StartCoroutine(muffleDownCoroutine());
	}
	
	public IEnumerator muffleUpCoroutine()
	{
		if (Muffling)
			yield break;

		float muffle = 0.0f;

		// A muffleDown started meanwhile ends the fade-in.
		bool finished = false;
		while (!finished && !Muffling)
		{
			// The rate of 1 reaches full volume in about one second; muffleDownCoroutine's rate of
			// 1.5 silences in about two thirds of a second.
			muffle += Time.deltaTime*1.0f; 
			if (muffle >= 1.0f)
			{
				muffle = 1.0f;
				finished = true;
			}
			
			updateVolume(muffle);
			
			yield return null;
		}
	}

	public IEnumerator muffleDownCoroutine()
	{
		if (Muffling)
			yield break;

		Muffling = true;

		float muffle = 1.0f;
		
		bool finished = false;
		while (!finished)
		{
			muffle -= Time.deltaTime*1.5f; 
			if (muffle <= 0.0f)
			{
				muffle = 0.0f;
				finished = true;
			}
			
			updateVolume(muffle);

			yield return null;
		}

		MuffleDownCoroutine = null;
	}

	public IEnumerator playNextCoroutine(float duration, bool loopedTrack)
	{
		if (Muffling)
			yield break;

		// Example: a duration of 200 gives fadeStart 195, and at progress 197.5 LoopedFade is 0.5.
		// It reaches 0 as progress reaches duration.
		float fadeStart = duration - 5.0f;

		float progress = 0.0f;
		while (progress < duration)
		{
			progress += Time.deltaTime;

			if (loopedTrack && (progress > fadeStart))
			{
				LoopedFade = 1.0f - Mathf.Clamp01((progress-fadeStart)/5.0f);
				
				// While muffled, only LoopedFade is stored, and playNext resets it to 1 for the
				// next track.
				if (!Muffling)
					updateVolume(1);
			}
			
			yield return null;
		}

		MuffleDownCoroutine = null;
		playNext();
	}
}
