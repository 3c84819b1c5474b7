/*
 * Reads the XML text asset "buildsettings" from Resources and exposes its root attributes and
 * language keys through read-only properties, which hold empty values until load() runs.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Per-build configuration, read from Resources "buildsettings".
/// </summary>
public class BuildSettings
{
    // Localisation keys, each loaded from loc/<key>.
    public string[] Languages { get { return mLanguages; } }
    public string DefaultLanguage { get { return mDefaultLanguage; } }
    public string Portal { get { return mPortal; } }
    public string GameName { get { return mGameName; } }

    private string[] mLanguages = new string[0];
    private string mDefaultLanguage = string.Empty;
    private string mPortal = string.Empty;
    private string mGameName = string.Empty;

    public void load()
    {
        TextAsset textAsset = (TextAsset)Resources.Load("buildsettings");
        XmlDocument doc = new XmlDocument();
        // With no resolver, no external DTDs or entities are fetched while parsing.
        doc.XmlResolver = null;
        doc.LoadXml(textAsset.text);

        XmlNode node = doc.SelectSingleNode("buildsettings");
        // The root element and all three attributes must be present; a missing one leaves a null
        // whose Value access throws.
        mDefaultLanguage = node.Attributes["defaultlanguage"].Value;
        mPortal = node.Attributes["portal"].Value;
        mGameName = node.Attributes["gamename"].Value;

        List<string> languages = new List<string>();
        // Keys stay in file order, duplicates included.
        foreach (XmlNode langNode in node.SelectNodes("language"))
        {
            languages.Add(langNode.Attributes["key"].Value);
        }
        mLanguages = languages.ToArray();
    }
}
