/*
 * Keeps up to four player profiles and persists them all to one XML file named "data". Each
 * profile is a set of string settings with defaults plus packed best results per level. load reads
 * the language, the profile counter, the current profile filename and the profiles, and save
 * writes the same layout back. The current profile is identified by its generated filename, which
 * is the key in an insertion-ordered dictionary, so index lookups follow creation or load order.
 * The set and get helpers act on the current profile and fall back to the built-in defaults when
 * none is selected.
 */
using UnityEngine;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Collections.Generic;

public class ProfileMgr
{
    public class ProfileData
    {
        /// <summary>
        /// Fallback values, as strings, for keys missing from a profile; an unknown key gives an
        /// empty string, which getInt turns into 0. For "customcursor" the default is 1 on desktop
        /// and 0 on any other device type, including when FakeMobile forces a handheld type.
        /// </summary>
        internal static string getDefault(string key)
        {
            switch(key)
            {
            case "sound":           return mSoundDefaultValue.ToString();
            case "music":           return mMusicDefaultValue.ToString();
            case "fullscreen":      return mFullScreenDefaultValue.ToString();
            case "customcursor":
                if (PlatformHelper.DeviceType != DeviceType.Desktop) { return mCustomCursorDefaultValue.ToString(); }
                return 1.ToString();
            case "maxlevel":        return mMaxLevelDefaultValue.ToString();
            default: return string.Empty;
            }
        }

        private const int mSoundDefaultValue           = 85;
        private const int mMusicDefaultValue           = 75;
        private const int mFullScreenDefaultValue      = 1;
        private const int mMaxLevelDefaultValue        = 0;
        private const int mCustomCursorDefaultValue    = 0;

        private Dictionary<string, string> Map = new Dictionary<string, string>();
        public string Name = string.Empty;
        public string FileName = string.Empty;
        public Dictionary<int, int> BestResults = new Dictionary<int, int>();

        public void set(string key, string value)
        {
            if (Map.ContainsKey(key)) { Map[key] = value; }
            else { Map.Add(key, value); }
        }

        public void set(string key, int value)
        {
            set(key, value.ToString());
        }

        public string getStr(string key)
        {
            if (Map.ContainsKey(key)) { return Map[key]; }
            return getDefault(key);
        }

        /// <summary>
        /// A stored value that is not an integer is ignored in favour of the default. For example,
        /// "sound" stored as "loud" yields 85, and an unknown key with no stored value yields 0.
        /// </summary>
        public int getInt(string key)
        {
            int value = 0;
            if (Map.ContainsKey(key) && int.TryParse(Map[key], out value)) { return value; }
            if (int.TryParse(getDefault(key), out value)) { return value; }
            return 0;
        }

        /// <summary>
        /// Replaces the settings from "param" children, keeping the first of any duplicate names.
        /// It merges "bestresult" children into BestResults, where a repeated level keeps the last
        /// value. int.Parse throws on a non-numeric level or result.
        /// </summary>
        internal void load(XmlNode xmlNode)
        {
            Name        = xmlNode.Attributes["name"].Value;
            FileName    = xmlNode.Attributes["filename"].Value;

            Map.Clear();
            foreach(XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Name == "param")
                {
                    string key = node.Attributes["name"].Value;
                    string val = node.Attributes["value"].Value;
                    if (!Map.ContainsKey(key)) { Map.Add(key, val); }
                }
                else if (node.Name == "bestresult")
                {
                    int level       = int.Parse(node.Attributes["level"].Value);
                    int results     = int.Parse(node.Attributes["results"].Value);
                    BestResults[level] = results;
                }
            }
        }

        /// <summary>
        /// Writes only attributes and child elements; the caller opens and closes the surrounding
        /// "profile" element.
        /// </summary>
        internal void save(XmlTextWriter textWriter)
        {
            textWriter.WriteStartAttribute("name");         textWriter.WriteValue(Name);            textWriter.WriteEndAttribute();
            textWriter.WriteStartAttribute("filename");     textWriter.WriteValue(FileName);        textWriter.WriteEndAttribute();

            foreach(KeyValuePair<string, string> pair in Map)
            {
                textWriter.WriteStartElement("param");
                textWriter.WriteStartAttribute("name");         textWriter.WriteValue(pair.Key);    textWriter.WriteEndAttribute();
                textWriter.WriteStartAttribute("value");        textWriter.WriteValue(pair.Value);  textWriter.WriteEndAttribute();
                textWriter.WriteEndElement();
            }

            foreach(KeyValuePair<int, int> pair in BestResults)
            {
                int level       = pair.Key;
                int results     = pair.Value;
                textWriter.WriteStartElement("bestresult");
                textWriter.WriteStartAttribute("level");        textWriter.WriteValue(level);       textWriter.WriteEndAttribute();
                textWriter.WriteStartAttribute("results");      textWriter.WriteValue(results);     textWriter.WriteEndAttribute();
                textWriter.WriteEndElement();
            }
        }
    }

    public const int MAXPROFILES = 4;

    /// <summary>
    /// Returns null for an empty name or when four profiles already exist. The sound, music,
    /// fullscreen and cursor values are read before switching, so the new profile copies the
    /// currently selected profile's settings, or the defaults when none is selected.
    /// </summary>
    public ProfileData createProfile(string name)
    {
        if (name == string.Empty) { return null; }
        if (Profiles.Count >= MAXPROFILES) { return null; }

        int sound       = getInt("sound");
        int music       = getInt("music");
        bool fullScreen = getBool("fullscreen");
        bool customCursor = getBool("customcursor");

        string filename = string.Empty;
        // The counter is pre-incremented until the filename is free, so starting from 101 the
        // first profile gets "0000102". The counter is saved, so numbers are not reused after a
        // profile is removed.
        for(bool nameTaken = true; nameTaken; )
        {
            filename = "0000" + (++ProfileCounter).ToString();
            nameTaken = Profiles.Contains(filename);
        }

        ProfileData profile = new ProfileData();
        profile.Name        = name;
        profile.FileName    = filename;
        Profiles.Add(filename, profile);
        
        // Must come before the set calls below, which write into whichever profile is current.
        CurrentProfile = filename;
        set("sound", sound);
        set("music", music);
        set("fullscreen", fullScreen);
        set("customcursor", customCursor);
        // Persists at once, including the advanced counter and the new selection.
        save();
        return profile;
    }

    public bool removeSelectedProfile()
    {
         if (CurrentProfile == string.Empty) { return false; }   
         if (Profiles.Contains(CurrentProfile))
         {
             Profiles.Remove(CurrentProfile);
             // Selects the last remaining profile, or clears the selection when none are left.
             // selectProfile saves as well, before the save below.
             selectProfile(Profiles.Count-1);
             save();
             return true;
         }
         return false;
    }

    public bool renameSelectedProfile(string name)
    {
         if (CurrentProfile == string.Empty) { return false; }   
         if (Profiles.Contains(CurrentProfile))
         {
             (Profiles[CurrentProfile] as ProfileData).Name = name;
             return true;
         }
         return false;
    }

    public int getProfileCount()
    {
        return Profiles.Count;
    }

    /// <summary>
    /// Linear search by display name that returns the first match in insertion order, or null.
    /// </summary>
    public ProfileData getProfileByName(string name)
    {
        ProfileData[] profiles = new ProfileData[Profiles.Count];
        Profiles.Values.CopyTo(profiles, 0);
        foreach(ProfileData profile in profiles)
        {
            if (profile.Name == name) { return profile; }
        }
        return null;
    }


    /// <summary>
    /// The index follows dictionary insertion order; an out-of-range index gives null.
    /// </summary>
    public ProfileData getProfile(int index)
    {
        if (index < 0 || index >= Profiles.Count) { return null; }
        string[] filenames = new string[Profiles.Count];
        Profiles.Keys.CopyTo(filenames, 0);
        return Profiles[filenames[index]] as ProfileData;
    }

    /// <summary>
    /// An invalid index clears the selection rather than keeping the old one, and the file is saved
    /// either way.
    /// </summary>
    public ProfileData selectProfile(int index)
    {
        ProfileData data = getProfile(index);
        if (data != null) { CurrentProfile = data.FileName; }
        else { CurrentProfile = string.Empty; }
        save();
        return data;
    }

    public string CurrentProfileFileName { get { return CurrentProfile; } }
    public string CurrentProfileName     {get 
                                            { 
                                                if (CurrentProfile == string.Empty) { return string.Empty; }
                                                if (Profiles.Contains(CurrentProfile)) 
                                                    { return (Profiles[CurrentProfile] as ProfileData).Name; }
                                                return string.Empty;
                                            } 
                                         }

    public ProfileData CurrentProfileData
                                        {get 
                                            { 
                                                if (CurrentProfile == string.Empty) { return null; } 
                                                if (Profiles.Contains(CurrentProfile)) 
                                                    { return Profiles[CurrentProfile] as ProfileData; }
                                                return null;
                                            } 
                                         }

    public string getFreePlayerName()
    {
        int playerNumber = 1;
        // Returns the lowest free "PlayerN" name, starting at "Player1"; e.g. "Player2" when only
        // "Player1" exists.
        while(getProfileByName("Player"+playerNumber) != null) {++playerNumber;}
        return "Player" + playerNumber;
    }

    /// <summary>
    /// Returns false when the file is empty or has no root "data" element. Profiles already in
    /// memory are kept, a filename seen before is skipped, and reading stops once four profiles are
    /// held. If no loaded profile has the stored current filename, CurrentProfileData is null.
    /// </summary>
    public bool load()
    {
        string text = FileSystem.Impl.load(false, "data");
        if (string.IsNullOrEmpty(text)) { return false; }

        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(text);

        XmlNode node = doc.SelectSingleNode("data");
        if ( node == null) { return false; }

        LocLanguage     = node.Attributes["language"].Value;
        // int.Parse throws on a non-numeric counter attribute.
        ProfileCounter  = int.Parse(node.Attributes["counter"].Value);
        CurrentProfile  = node.Attributes["current"].Value;

        foreach(XmlNode profileNode in node.ChildNodes)
        {
            if (profileNode.Name == "profile")
            {
                ProfileData profile = new ProfileData();
                profile.load(profileNode);
                if (!Profiles.Contains(profile.FileName)) {Profiles.Add(profile.FileName, profile);}
                if (Profiles.Count >= MAXPROFILES) { break; }
            }
        }

        return true;
    }

    public void save()
    {
        // Builds the XML in memory. Flush moves the writer's buffered output into the stream
        // before the stream goes to FileSystem.Impl.save, and the writer is closed only after that
        // hand-off.
        MemoryStream stream = new MemoryStream();
        XmlTextWriter textWriter = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
        textWriter.Formatting = Formatting.Indented;
        textWriter.WriteStartDocument();

        textWriter.WriteStartElement("data");
        textWriter.WriteStartAttribute("language"); textWriter.WriteValue(LocLanguage);     textWriter.WriteEndAttribute();
        textWriter.WriteStartAttribute("counter");  textWriter.WriteValue(ProfileCounter);  textWriter.WriteEndAttribute();
        textWriter.WriteStartAttribute("current");  textWriter.WriteValue(CurrentProfile);  textWriter.WriteEndAttribute();

        // Keys are copied to an array first, so profiles are written in insertion order, which
        // load restores.
        string[] keys = new string[Profiles.Count];
        Profiles.Keys.CopyTo(keys, 0);     

        foreach(string key in keys)
        {
            ProfileData profile = Profiles[key] as ProfileData;
            textWriter.WriteStartElement("profile");
            profile.save(textWriter);
            textWriter.WriteEndElement();
        }
        textWriter.WriteEndElement();

        textWriter.Flush();
        FileSystem.Impl.save("data", stream);
        textWriter.Close();
    }

    public void set(string key, string value)
    {
        ProfileData profile = CurrentProfileData;
        if (profile != null) { profile.set(key, value); }
    }

    public void set(string key, int value)
    {
        ProfileData profile = CurrentProfileData;
        if (profile != null) { profile.set(key, value); }
    }

    public void set(string key, bool value)
    {
        ProfileData profile = CurrentProfileData;
        // Booleans are stored as "1" or "0", and getBool treats any nonzero integer as true.
        if (profile != null) { profile.set(key, value ? 1 : 0); }
    }

    public bool getBool(string key)
    {
        return getInt(key) != 0;
    }

    /// <summary>
    /// Without a current profile the default is parsed directly, so unknown keys give 0.
    /// </summary>
    public int getInt(string key)
    {
        ProfileData profile = CurrentProfileData;
        if (profile == null) 
        { 
            int value;
            if (int.TryParse(ProfileData.getDefault(key), out value)) { return value; }
            return 0;
        }
        return profile.getInt(key);
    }

    public string getStr(string key)
    {
        ProfileData profile = CurrentProfileData;
        if (profile == null) { return ProfileData.getDefault(key); }
        return profile.getStr(key);
    }

    /// <summary>
    /// Sums the two-bit results of layouts 0 to 15 for the level, so the total ranges from 0 to 48.
    /// </summary>
    public int getTotalBestResult(int level)
    {
        int result = 0;
        for(int i=0; i<16; i++)
        { result += getBestResult(level, i); }
        return result;
    }

    /// <summary>
    /// Each level packs sixteen layout results of two bits each into one int, with layout n at bits
    /// 2n and 2n+1. For example, records 13 (binary 1101) gives 1 for layout 0 and 3 for layout 1.
    /// A missing level reads as 0.
    /// </summary>
    public int getBestResult(int level, int layout)
    {
        ProfileData profile = CurrentProfileData;
        if (profile == null) { return 0; }
        int records = profile.BestResults.ContainsKey(level) ? profile.BestResults[level] : 0;
        return (records >> layout*2) & 0x03;
    }
    
    /// <summary>
    /// Stores only a strictly higher result, writing just its low two bits. The slot is cleared
    /// with the mask before the new bits are ORed in: layout 1 with result 2 on records 5 gives 5
    /// &amp; ~12 = 1, then 1 | 8 = 9. Nothing is saved here.
    /// </summary>
    public bool addBestResult(int level, int layout, int result)
    {
        ProfileData profile = CurrentProfileData;
        if (profile == null) { return false; }

        int oldResult = getBestResult(level, layout);
        if (result > oldResult)
        {
            int records = profile.BestResults.ContainsKey(level) ? profile.BestResults[level] : 0;
            records &= ~(3 << layout*2);
            records |= ((result & 0x03) << layout*2);
            profile.BestResults[level] = records;
            return true;
        }
        return false;
    }

    public string LocLanguage = string.Empty;
    /// <summary>
    /// Filename of the selected profile, or empty when none is selected.
    /// </summary>
    private string CurrentProfile = string.Empty;
    /// <summary>
    /// Insertion-ordered map from filename to ProfileData, giving access both by key and by index.
    /// </summary>
    private OrderedDictionary Profiles = new OrderedDictionary();
    /// <summary>
    /// Last number used for a generated filename; persisted as the "counter" attribute.
    /// </summary>
    private int ProfileCounter = 101;
}
