using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The game's achievements: index i is map object stella{i} and loc keys ach{i}.title/descr.
/// Kept in the profile's game file.
/// </summary>
public class AchievementMgr
{
    // 5, 7 and 8 are the ispy ones, which the map leaves out of gamepad navigation.
    public readonly string[] Achievements = {
        "intuitive", "detective", "professional", "diver", "naturalist",
        "independent", "environmentalist", "dashing", "watchful", "winner" };

    // Reached achievements; the value is the just-reached flag.
    private Dictionary<string, bool> mReached = new Dictionary<string, bool>();

    /// <summary>
    /// Reaching an already reached achievement again does not set just-reached again, so the map
    /// animates it once.
    /// </summary>
    public void reach(string name, bool justReached = true)
    {
        if (!justReached || !mReached.ContainsKey(name))
        {
            mReached[name] = justReached;
        }
    }

    public bool isReached(string name)
    {
        return mReached.ContainsKey(name);
    }

    public bool isJustReached(string name)
    {
        return mReached.ContainsKey(name) && mReached[name];
    }

    public void clear()
    {
        mReached.Clear();
    }

    public void saveToXml(XmlTextWriter textWriter)
    {
        foreach (KeyValuePair<string, bool> pair in mReached)
        {
            textWriter.WriteStartElement("achievement");
            textWriter.WriteStartAttribute("name");         textWriter.WriteValue(pair.Key);    textWriter.WriteEndAttribute();
            textWriter.WriteStartAttribute("justreached");  textWriter.WriteValue(pair.Value);  textWriter.WriteEndAttribute();
            textWriter.WriteEndElement();
        }
    }

    public void loadFromXml(XmlNode achievementsNode)
    {
        clear();
        foreach (XmlNode node in achievementsNode.ChildNodes)
        {
            if (node.Name == "achievement")
            {
                mReached[node.Attributes["name"].Value] = bool.Parse(node.Attributes["justreached"].Value);
            }
        }
    }
}
