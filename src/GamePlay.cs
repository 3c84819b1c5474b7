using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The ordered level list, read from Resources "gameplay".
/// </summary>
public class GamePlay
{
    public class LevelInfo
    {
        // Resources path level/<Name>, background and map object name.
        public string Name;
        // Mahjong boards (layouts) in the level; three stars each.
        public int Mahjongs;
    }

    public LevelInfo[] Levels { get { return mLevels; } }

    private LevelInfo[] mLevels = new LevelInfo[0];

    public void load()
    {
        TextAsset textAsset = (TextAsset)Resources.Load("gameplay");
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(textAsset.text);

        List<LevelInfo> levels = new List<LevelInfo>();
        foreach (XmlNode node in doc.SelectNodes("gameplay/level"))
        {
            LevelInfo info = new LevelInfo();
            info.Name = node.Attributes["name"].Value;
            info.Mahjongs = int.Parse(node.Attributes["mahjongs"].Value);
            levels.Add(info);
        }
        mLevels = levels.ToArray();
    }

    /// <summary>
    /// -1 for a name that is not a level.
    /// </summary>
    public int getLevelIndex(string levelName)
    {
        for (int i = 0; i < mLevels.Length; ++i)
        {
            if (mLevels[i].Name == levelName)
            {
                return i;
            }
        }
        return -1;
    }
}
