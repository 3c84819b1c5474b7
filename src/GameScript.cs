/*
 * Holds the game session that persists across scenes: the first instance to start sets up the file
 * system, input, settings, localization, profile and dialogs, then resumes the current profile's
 * saved game or starts the first level. Play moves through a per-layout state machine (opening
 * dialog, mahjong board, closing dialog, i-spy, finished) that nextStep advances. loadNextLevel
 * and selectLevel switch levels and clear the aid flags in the profile. saveGame and loadGame
 * write and read one XML document holding the state, level, achievements and optional i-spy data
 * in the profile's file. Start must run before anything else, since it installs FileSystem.Impl
 * and Joystick.Impl.
 */
using UnityEngine;
using System.IO;
using System.Xml;

public class GameScript : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives any single instance; the first GameScript to start sets it, and every
    /// later copy destroys itself instead of initializing again.
    /// </summary>
    private static bool sInitialized = false;
	private static bool sTempDestroy = false;

    public enum GameState
    {
        DialogBefore,
        Mahjong,
        DialogAfter,
        Ispy,
        Finished
    }

	public GameState State;
	public IspyData IspyData = null;

    public readonly GamePlay GamePlay = new GamePlay();
    public readonly BuildSettings BuildSettings = new BuildSettings();
    public readonly Localization Localization = new Localization();
    public readonly Level Level = new Level();
    public AchievementMgr AchievementMgr = new AchievementMgr();
	public ProfileMgr ProfileMgr = new ProfileMgr();
	public DialogMgr DialogMgr = new DialogMgr();

	/// <summary>
	/// Lower-case names stored in the save file's "state" attribute; string2state maps them back,
	/// and unknown text becomes Finished.
	/// </summary>
	public static string state2string(GameState state)
	{
		switch (state)
		{
		case GameState.DialogBefore: return "dialogbefore";
		case GameState.Mahjong: return "mahjong";
		case GameState.DialogAfter: return "dialogafter";
		case GameState.Ispy: return "ispy";
		default: return "finished";
		}
	}

	public static GameState string2state(string name)
	{
		switch (name)
		{
		case "dialogbefore": return GameState.DialogBefore;
		case "mahjong": return GameState.Mahjong;
		case "dialogafter": return GameState.DialogAfter;
		case "ispy": return GameState.Ispy;
		default: return GameState.Finished;
		}
	}
	
    /// <summary>
    /// Any failed load (no profile file name, empty file, or missing game or level node) falls back
    /// to a new game on the first level. That new game is written at once only when the profile has
    /// a file name. The last check moves a loaded DialogBefore state on to Mahjong when the current
    /// layout has no opening dialog.
    /// </summary>
    public void onProfileSelected()
    {
		if (!loadGame())
		{
			// new game
            Debug.Log("STARTING NEW GAME...");
            Level.loadFromFile(GamePlay.Levels[0].Name);
			State = (Level.CurrentLayout.DialogBefore != string.Empty) ? GameState.DialogBefore : GameState.Mahjong;
			if (ProfileMgr.CurrentProfileFileName != string.Empty)
				saveGame(); // if user has chosen a profile, create a new game in this profile
		}

		if (State == GameState.DialogBefore && Level.CurrentLayout.DialogBefore == string.Empty)
			State = GameState.Mahjong;
    }

    void Start()
    {
        // Order matters: the file system and joystick are installed before the managers load, and
        // the profile loads before its language and sound volume are applied.
        if (!sInitialized)
        {
            FileSystem.Impl = new GenericFileSystem(); // webgl file system has problems!
            Joystick.Impl = new NoneJoystick();
            FileSystem.Impl.init();
            if (Joystick.Impl.Enabled)
                Joystick.Impl.init();

			GamePlay.load();
			BuildSettings.load();
            Localization.load(BuildSettings);
			ProfileMgr.load();
			if (ProfileMgr.LocLanguage != string.Empty && ProfileMgr.LocLanguage != Localization.CurrentLanguage)
				Localization.selectLanguage(ProfileMgr.LocLanguage);
			updateSoundVolume();
			DialogMgr.load();

            GameObject.DontDestroyOnLoad(gameObject);
			sInitialized = true;

            onProfileSelected();
        }
        else
        {
			// A copy created later, for example by the scene loading again, removes itself so the
			// first instance keeps the only loaded state.
			sTempDestroy = true;
			Object.Destroy(gameObject); // i was just a temp copy
			sTempDestroy = false;
        }
    }

    void OnDestroy()
    {
    }

    void Update()
    {
        if (Joystick.Impl.Enabled)
            Joystick.Impl.update(Time.deltaTime);
    }

    /// <summary>
    /// Returns true when no level follows, meaning the current name was not found (-1) or was the
    /// last. Example: with 5 levels and current index 4, 5 &lt;= 5, so the Level is cleared and
    /// nothing loads; with index 2, Levels[3] is loaded and the method returns false.
    /// </summary>
    public bool loadNextLevel()
    {
		IspyData = null;
		int currIndex = GamePlay.getLevelIndex(Level.LevelName);
		if (currIndex == -1 || GamePlay.Levels.Length <= currIndex + 1)
		{
			// level not found or is the last one
			Level.clear(); // no level was loaded!
			return true;
		}
		Level.loadFromFile(GamePlay.Levels[currIndex + 1].Name);
		
		int maxlevel = ProfileMgr.getInt("maxlevel");
		// maxlevel holds the highest level index reached and is only raised here, never lowered.
		if (maxlevel < currIndex + 1)
		{
			ProfileMgr.set("maxlevel", currIndex + 1);
			ProfileMgr.save();
		}

		if (Level.CurrentLayout.DialogBefore == string.Empty)
			State = GameState.Mahjong;
		else
			State = GameState.DialogBefore;
		
		// A new level's boards start with the aid flags clear, as each new board does.
		ProfileMgr.set("shuffleused", false);
		ProfileMgr.set("hintused", false);
		ProfileMgr.save();
		return false;
    }

    public void selectLevel(int levelIndex)
    {
		Level.loadFromFile(GamePlay.Levels[levelIndex].Name);
		if (Level.CurrentLayout.DialogBefore == string.Empty)
			State = GameState.Mahjong;
		else
			State = GameState.DialogBefore;
		ProfileMgr.set("shuffleused", false);
		ProfileMgr.set("hintused", false);
		ProfileMgr.save();
    }

	/// <summary>
	/// Order within a layout: DialogBefore, Mahjong, DialogAfter if present, Ispy if present, then
	/// the next layout's first state, or Finished after the last layout. Finished has no case, so
	/// it stays Finished.
	/// </summary>
	public GameState nextStep()
	{
		switch (State)
		{
		case GameState.DialogBefore:
			State = GameState.Mahjong;
			break;
		case GameState.Mahjong:
		case GameState.DialogAfter:
			// Mahjong and DialogAfter share this branch; from DialogAfter, or from Mahjong with no
			// closing dialog, it goes straight to the i-spy or next-layout check.
			if (State == GameState.Mahjong && Level.CurrentLayout.DialogAfter != string.Empty)
			{
				State = GameState.DialogAfter;
			}
			else
			{
				if (Level.CurrentLayout.Ispy != string.Empty)
				{
					State = GameState.Ispy;
				}
				else if (Level.CurrentLayoutIndex < Level.Layouts.Count - 1)
				{
					Level.CurrentLayoutIndex++;
					if (Level.CurrentLayout.DialogBefore != string.Empty)
						State = GameState.DialogBefore;
					else
						State = GameState.Mahjong;
				}
				else
				{
					State = GameState.Finished;
				}

			}
			break;
		case GameState.Ispy:
			if (Level.CurrentLayoutIndex < Level.Layouts.Count - 1)
			{
				Level.CurrentLayoutIndex++;
				if (Level.CurrentLayout.DialogBefore != string.Empty)
					State = GameState.DialogBefore;
				else
					State = GameState.Mahjong;
			}
			else
			{
				State = GameState.Finished;
			}
			break;
		}

		// A layout with fewer than two tiles has no playable board, so it is skipped by recursing.
		// Each call moves forward a step or reaches Finished, so the recursion ends.
		if (State == GameState.Mahjong && Level.CurrentLayout.Tiles.Count < 2)
			return nextStep();

        // With a joystick enabled, the i-spy step is skipped and play moves to the next layout.
        if (Joystick.Impl.Enabled && State == GameState.Ispy)
            return nextStep();

		return State;
	}
	
	public void saveGame()
	{
        Debug.Log("SAVING GAME...");

		// The document is built in memory and the whole stream is handed to the file system; the
		// writer is flushed first so all buffered text reaches the stream, and closed only
		// afterwards.
		MemoryStream tempStream = new MemoryStream();
        XmlTextWriter xmlWriter = new XmlTextWriter(tempStream, System.Text.Encoding.UTF8);
        xmlWriter.Formatting = Formatting.Indented;
        xmlWriter.WriteStartDocument();
        xmlWriter.WriteStartElement("game");
		xmlWriter.WriteStartAttribute("state");
		xmlWriter.WriteValue(state2string(State));
		xmlWriter.WriteEndAttribute();
		xmlWriter.WriteStartElement("level");
        
        Level.saveToXml(xmlWriter);

        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement("achievements");
        AchievementMgr.saveToXml(xmlWriter);
        xmlWriter.WriteEndElement();
		
		if (IspyData != null)
		{
			xmlWriter.WriteStartElement("ispydata");
			IspyData.saveToXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
		
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndDocument();
        xmlWriter.Flush();

		FileSystem.Impl.save(ProfileMgr.CurrentProfileFileName, tempStream);
        xmlWriter.Close();
	}

	public bool loadGame()
	{
        Debug.Log("LOADING GAME...");
        // Clearing first means a failed load leaves no level loaded.
        Level.clear();

		if (ProfileMgr.CurrentProfileFileName == string.Empty)
			return false;

		string data = FileSystem.Impl.load(false, ProfileMgr.CurrentProfileFileName);

        if (string.IsNullOrEmpty(data))
        {
            Debug.Log("ERROR file " + ProfileMgr.CurrentProfileFileName + " does not exist!");
            return false;
        }

		XmlDocument gameDoc = new XmlDocument();
        // With no resolver, references to external resources in the document are not fetched.
        gameDoc.XmlResolver = null;
        gameDoc.LoadXml(data);

		XmlNode gameNode = gameDoc.SelectSingleNode("game");
        if (gameNode == null)
            return false;

        // Achievements are applied before the level check, so they are kept even when the level
        // node is missing or fails to load.
        XmlNode achievementsNode = gameNode.SelectSingleNode("achievements");
        if (achievementsNode != null)
            AchievementMgr.loadFromXml(achievementsNode);

        XmlNode levelNode = gameNode.SelectSingleNode("level");
		if (levelNode == null)
			return false;

		if (Level.loadFromXmlData(levelNode) == false)
			return false;

        XmlNode ispyNode = gameNode.SelectSingleNode("ispydata");
        if (ispyNode != null)
        {
			IspyData = new IspyData();
			// An i-spy block that does not parse is dropped instead of failing the whole load.
			if (!IspyData.loadFromXml(ispyNode))
				IspyData = null;
        }

		// A missing attribute leaves State unchanged.
		if (gameNode.Attributes["state"] != null)
			State = string2state(gameNode.Attributes["state"].Value);

        return true;
	}

    public void updateSoundVolume()
    {
        // The profile stores volume as an integer percentage, so 75 becomes 0.75.
        SoundManager.Volume = ProfileMgr.getInt("sound") / 100f;
    }

    #region HELPER PROPERTIES

    public bool HardMode
    {
        get { return ProfileMgr.getBool("hardmode"); }
        set { ProfileMgr.set("hardmode", value); }
    }

	/// <summary>
	/// False when no layout is loaded. Otherwise the game counts as started once anything differs
	/// from the new-game position: another level, a later layout, a state past the opening dialog,
	/// or maxlevel above 0. A first layout without an opening dialog begins in Mahjong, so it
	/// reports true at once.
	/// </summary>
	public bool IsStarted
	{
		get
		{
			if (Level.CurrentLayoutIndex == -1)
				return false;
			if (Level.LevelName != GamePlay.Levels[0].Name || Level.CurrentLayoutIndex != 0 || State != GameState.DialogBefore || ProfileMgr.getInt("maxlevel") > 0)
				return true;
			return false;
		}
	}

    public bool Cheater
    {
        // Trimming and upper-casing make case and surrounding spaces irrelevant.
        get { return ProfileMgr.CurrentProfileName.ToUpper().Trim() == "IWANTTOCHEAT"; }
    }
    #endregion
}
