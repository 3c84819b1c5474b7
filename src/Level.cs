/*
 * Holds a level as a list of layouts with a selected index, and reads and writes it as XML.
 * saveToFile wraps saveToXml in a level root element and hands the bytes to FileSystem.Impl;
 * loading clears the level, rebuilds layouts and tiles through addLayout and Layout.addTile, then
 * applies the level attributes. Only tile layers and positions are stored, so tile ids are new
 * after each load.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

public class Level
{
    /// <summary>
    /// Indexes Layouts; CurrentLayout gives null when it is out of range, -1 included.
    /// </summary>
    public int CurrentLayoutIndex = 0;

    public string LevelName = string.Empty;
    public string BackGround = string.Empty;
    public readonly List<Layout> Layouts = new List<Layout>();
    public string CutScene = string.Empty;
    public Level()
    {
        addLayout();
    }

    public void clear()
    {
        Layouts.Clear();
        // Leaves no layouts, so CurrentLayout stays null until one is added or loaded.
        CurrentLayoutIndex = -1;

        BackGround = string.Empty;
        LevelName = string.Empty;
    }

    public Layout addLayout()
    {
        Layouts.Add(new Layout());
        CurrentLayoutIndex = Layouts.Count - 1;
        return CurrentLayout;
    }

    /// <summary>
    /// Keeps at least one layout and moves the selection to the last one when it falls off the end:
    /// with three layouts and index 2, removal leaves two and index 1, while index 0 stays 0 and
    /// now selects the former second.
    /// </summary>
    public void removeCurrentLayout()
    {
        if (CurrentLayout != null)
        {
            Layouts.RemoveAt(CurrentLayoutIndex);
        }
        if (Layouts.Count == 0)
        {
            Layouts.Add(new Layout());
        }

        if (CurrentLayoutIndex >= Layouts.Count || CurrentLayoutIndex < 0)
        {
            CurrentLayoutIndex = Layouts.Count - 1;
        }
    }

    public Layout CurrentLayout { get { return (CurrentLayoutIndex >= 0 && CurrentLayoutIndex < Layouts.Count) ? Layouts[CurrentLayoutIndex] : null; } }

    public void saveToXml(XmlTextWriter textWriter)
    {
        // Level attributes are written before any layout element, since XmlTextWriter accepts
        // attributes only before an element's content.
        textWriter.WriteStartAttribute("currentlayout");
        textWriter.WriteValue(CurrentLayoutIndex);
        textWriter.WriteEndAttribute();

        textWriter.WriteStartAttribute("background");
        textWriter.WriteValue(BackGround);
        textWriter.WriteEndAttribute();

        textWriter.WriteStartAttribute("cutscene");
        textWriter.WriteValue(CutScene);
        textWriter.WriteEndAttribute();

        foreach (var layout in Layouts)
        {
            textWriter.WriteStartElement("layout");


            textWriter.WriteStartAttribute("dialog_before");
            textWriter.WriteValue(layout.DialogBefore);
            textWriter.WriteEndAttribute();

            textWriter.WriteStartAttribute("dialog_after");
            textWriter.WriteValue(layout.DialogAfter);
            textWriter.WriteEndAttribute();

            textWriter.WriteStartAttribute("ispy");
            textWriter.WriteValue(layout.Ispy);
            textWriter.WriteEndAttribute();

            // Mode, transparency and colour are written only for layouts with an ispy value;
            // loading then gives the others SingleNormal, false and white.
            if (layout.Ispy != string.Empty)
            {

                textWriter.WriteStartAttribute("ispymode");
                textWriter.WriteValue(Layout.mode2str(layout.IspyGameMode));
                textWriter.WriteEndAttribute();

                textWriter.WriteStartAttribute("transparentispy");
                textWriter.WriteValue(layout.TransparentIspy);
                textWriter.WriteEndAttribute();

                textWriter.WriteStartAttribute("colorr");
                // Channels are stored as truncated 0 to 255 integers, so 0.5 becomes 127 and loads
                // back as 127/255, about 0.498.
                textWriter.WriteValue((int)(layout.Color.r * 255));
                textWriter.WriteEndAttribute();
                textWriter.WriteStartAttribute("colorg");
                textWriter.WriteValue((int)(layout.Color.g * 255));
                textWriter.WriteEndAttribute();
                textWriter.WriteStartAttribute("colorb");
                textWriter.WriteValue((int)(layout.Color.b * 255));
                textWriter.WriteEndAttribute();
            }

            foreach (var tile in layout.Tiles)
            {
                textWriter.WriteStartElement("tile");

                textWriter.WriteStartAttribute("layer");
                textWriter.WriteValue(tile.Layer);
                textWriter.WriteEndAttribute();

                textWriter.WriteStartAttribute("x");
                textWriter.WriteValue(tile.Position.x);
                textWriter.WriteEndAttribute();

                textWriter.WriteStartAttribute("y");
                textWriter.WriteValue(tile.Position.y);
                textWriter.WriteEndAttribute();

                textWriter.WriteEndElement();
            }

            textWriter.WriteEndElement();
        }
    }

    public void saveToFile(string filename)
    {
        MemoryStream memoryStream = new MemoryStream();
        XmlTextWriter textWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);

        textWriter.Formatting = Formatting.Indented;
        textWriter.WriteStartDocument();
        textWriter.WriteStartElement("level");

        saveToXml(textWriter);

        textWriter.WriteEndElement();
        textWriter.WriteEndDocument();
        // Flushes before the stream is passed on, so all written XML is in memoryStream; the
        // writer is closed only afterwards.
        textWriter.Flush();

        FileSystem.Impl.save(filename, memoryStream);
        textWriter.Close();

    }

    public bool loadFromXmlData(XmlNode levelNode)
    {
        XmlNodeList levelChildNodes = levelNode.ChildNodes;
        foreach (XmlNode child in levelChildNodes)
        {
            if (child.Name == "layout")
            {
                // addLayout also selects the new layout; the currentlayout attribute read below
                // overrides that.
                Layout layout = addLayout();

                layout.DialogBefore = child.Attributes["dialog_before"] != null ? child.Attributes["dialog_before"].Value : string.Empty;
                layout.DialogAfter = child.Attributes["dialog_after"] != null ? child.Attributes["dialog_after"].Value : string.Empty;
                layout.Ispy = child.Attributes["ispy"] != null ? child.Attributes["ispy"].Value : string.Empty;
                // bool.Parse and the int.Parse calls throw on malformed values rather than falling
                // back to defaults.
                layout.TransparentIspy = child.Attributes["transparentispy"] != null ? bool.Parse(child.Attributes["transparentispy"].Value) : false;
                if (child.Attributes["colorr"] != null && child.Attributes["colorg"] != null && child.Attributes["colorb"] != null)
                {
                    layout.Color = new Color(int.Parse(child.Attributes["colorr"].Value) / 255.0f, int.Parse(child.Attributes["colorg"].Value) / 255.0f, int.Parse(child.Attributes["colorb"].Value) / 255.0f);
                }
                else
                {
                    layout.Color = Color.white;
                }

                if (child.Attributes["ispymode"] != null)
                {
                    layout.IspyGameMode = Layout.str2mode(child.Attributes["ispymode"].Value);
                }

                XmlNodeList layoutChildNodes = child.ChildNodes;
                foreach (XmlNode tileNode in layoutChildNodes)
                {
                    if (tileNode.Name == "tile")
                    {
                        int tileLayer = int.Parse(tileNode.Attributes["layer"].Value);
                        int tileX = int.Parse(tileNode.Attributes["x"].Value);
                        int tileY = int.Parse(tileNode.Attributes["y"].Value);
                        // Tiles are added in file order, and addTile clamps a layer past the top
                        // to the next new one, so layer numbers stay as saved when lower layers
                        // come first.
                        layout.addTile(tileLayer, new Vector2Int(tileX, tileY));
                    }
                }
            }
        }

        CutScene = levelNode.Attributes["cutscene"] != null ? levelNode.Attributes["cutscene"].Value : string.Empty;
        BackGround = levelNode.Attributes["background"] != null ? levelNode.Attributes["background"].Value : string.Empty;
        // LevelName follows the background attribute; loadFromFile then sets both to the resource
        // name.
        LevelName = BackGround;

        if (levelNode.Attributes["currentlayout"] != null)
        {
            // Taken as stored; a value outside Layouts makes CurrentLayout null, yet the method
            // returns true unless it is -1.
            CurrentLayoutIndex = int.Parse(levelNode.Attributes["currentlayout"].Value);
        }
        else
        {
            CurrentLayoutIndex = Layouts.Count > 0 ? 0 : -1;
        }

        return CurrentLayoutIndex != -1;
    }

    public bool loadFromXmlData(string text)
    {
        // Clearing first drops the layout made by the constructor, so the loaded text alone
        // decides the layouts.
        clear();

        XmlDocument xmldoc = new XmlDocument();
        // With no resolver the parser does not fetch external DTDs or entities; LoadXml throws on
        // malformed text rather than returning false.
        xmldoc.XmlResolver = null;
        xmldoc.LoadXml(text);

        // Only a root element named level is accepted; any other root gives false.
        XmlNode levelNode = xmldoc.SelectSingleNode("level");
        if (levelNode == null)
        {
            return false;
        }

        return loadFromXmlData(levelNode);
    }

    //Load resource TextAsset level/{levelName}
    public void loadFromFile(string levelName)
    {
        string resourcePath = "level/" + levelName;
        TextAsset levelText = (TextAsset)Resources.Load(resourcePath);
        loadFromXmlData(levelText.text);
        // Replaces the background and name read from the file with the resource name.
        BackGround = levelName;
        LevelName = levelName;
    }
}
