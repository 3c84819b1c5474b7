using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The objects of a hidden-object round still to find. The same &lt;object&gt; elements form the
/// round's data file (ispy/&lt;name&gt;.xml) and the &lt;ispydata&gt; element of a saved game.
/// </summary>
public class IspyData
{
    public class Item
    {
        public string Name;
        // Twins in the pairs modes share this key; empty in the single modes.
        public string Pair;
        // Centre and size in world units.
        public Vector2 Position;
        public Vector2 Size;
    }

    public List<Item> Objects { get { return mObjects; } }

    private List<Item> mObjects = new List<Item>();

    public void saveToXml(XmlTextWriter textWriter)
    {
        foreach (Item item in mObjects)
        {
            textWriter.WriteStartElement("object");
            writeAttribute(textWriter, "name", item.Name);
            writeAttribute(textWriter, "pair", item.Pair);
            writeAttribute(textWriter, "x", item.Position.x);
            writeAttribute(textWriter, "y", item.Position.y);
            writeAttribute(textWriter, "w", item.Size.x);
            writeAttribute(textWriter, "h", item.Size.y);
            textWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Adds the &lt;object&gt; children of node; false when one is unreadable.
    /// </summary>
    public bool loadFromXml(XmlNode node)
    {
        try
        {
            foreach (XmlNode child in node.SelectNodes("object"))
            {
                Item item = new Item();
                item.Name = child.Attributes["name"].Value;
                item.Pair = child.Attributes["pair"] != null ? child.Attributes["pair"].Value : string.Empty;
                item.Position = new Vector2(readFloat(child, "x"), readFloat(child, "y"));
                item.Size = new Vector2(readFloat(child, "w"), readFloat(child, "h"));
                mObjects.Add(item);
            }
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    private static void writeAttribute(XmlTextWriter textWriter, string name, object value)
    {
        textWriter.WriteStartAttribute(name);
        textWriter.WriteValue(value);
        textWriter.WriteEndAttribute();
    }

    private static float readFloat(XmlNode node, string name)
    {
        return XmlConvert.ToSingle(node.Attributes[name].Value);
    }
}
