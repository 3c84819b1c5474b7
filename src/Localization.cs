/*
 * Loads translated strings from per-language XML documents and looks them up by key for the
 * selected language. load takes the language keys from the build settings, tries each as a
 * streaming file and then as a bundled resource, parses it into a Language, and registers it under
 * its lowercased, trimmed name attribute. After loading it selects the default language. getString
 * then delegates to that language, and both levels return the key itself when nothing matches.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Localization
{
    public class Language
    {
        internal Language() {}

        /// <summary>
        /// Reads the root element's name, then reads every "str" child into the table keyed by its
        /// name attribute; a repeated key keeps the last text. An empty name leaves the table
        /// empty.
        /// </summary>
        internal void loadFromXml(XmlNode xmlNode)
        {
            mName = xmlNode.Attributes["name"].Value;
            if (mName == string.Empty) { return; }
            
            XmlNodeList nodes = xmlNode.ChildNodes;
            foreach(XmlNode node in nodes)
            {
                if (node.Name != "str") { continue; }
                string key = node.Attributes["name"].Value;
                mStrings[key] = node.InnerText;
            }
        }
        internal void loadFromXmlData(string text)
        {
            XmlDocument doc = new XmlDocument();
            // With a null resolver, references to external resources in the text are not fetched
            // while parsing.
            doc.XmlResolver = null;
            doc.LoadXml(text);
            // Only the first "loc" element at the document root is read.
            loadFromXml(doc.SelectNodes("loc")[0]);
        }
        public string getString(string key)
        {
            if (!mStrings.ContainsKey(key)) { return key; }
            return mStrings[key];
        }
        public string Name { get { return mName; } }

        private Dictionary<string, string>  mStrings = new Dictionary<string, string>();
        private string                      mName = string.Empty;
    }

    private void loadFromXmlData(string text)
    {
        Language lang = new Language();
        lang.loadFromXmlData(text);
        // Registration uses the name from the XML, not the file key. An empty name is dropped, and
        // when two files carry the same name the first one loaded wins.
        if (lang.Name != string.Empty && !mLanguages.ContainsKey(lang.Name.ToLower().Trim()))
            mLanguages[lang.Name.ToLower().Trim()] = lang;
    }

    private bool loadFromResources(string fileName)
    {
        TextAsset textAsset = (TextAsset)Resources.Load(fileName);
        if (textAsset != null) { loadFromXmlData(textAsset.text); return true; }
        return false;
    }

    private bool loadFromFile(bool streaming, string path)
    {
        string text = FileSystem.Impl.load(streaming, path);
        if (!string.IsNullOrEmpty(text)) { loadFromXmlData(text); return true; }
        return false;
    }

    private void loadLanguage(string locKey)
    {
        // The streaming file is tried first, e.g. "loc/en.xml"; the resource path has no
        // extension, e.g. "loc/en".
        if (!loadFromFile(true, "loc/" + locKey + ".xml")) 
            {loadFromResources("loc/" + locKey);}
    }

    public void load(BuildSettings buildSettings)
    {
        BuildSettings = buildSettings;

        foreach(string locKey in LocKeys)
            { loadLanguage(locKey); }
        selectLanguage(BuildSettings.DefaultLanguage);
    }

    public bool hasLanguage(string languageName)
    {
        // Compares against the configured keys, not against languages that actually loaded.
        foreach(string locKey in LocKeys)
            { if (locKey.ToLower().Trim() == languageName.ToLower().Trim()) { return true; } }
        return false;
    }

    public void selectLanguage(string languageName)
    {
        // An unknown name leaves the current language unchanged.
        if (!mLanguages.ContainsKey(languageName.ToLower().Trim())) { return; }
        mCurrentLanguage = mLanguages[languageName.ToLower().Trim()];
    }

    public string getString(string key)
    {
        if (mCurrentLanguage == null) { return key; }
        return mCurrentLanguage.getString(key);
    }

    public string[] LocKeys { get { return BuildSettings != null ? BuildSettings.Languages : null; } }
    public string CurrentLanguage { get { return mCurrentLanguage != null ? mCurrentLanguage.Name : string.Empty; } }

    private BuildSettings                       BuildSettings;
    private Language                            mCurrentLanguage = null;
    private Dictionary<string, Language>        mLanguages = new Dictionary<string, Language>();
}
