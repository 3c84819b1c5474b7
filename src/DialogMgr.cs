using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Story dialogs by name, read from Resources "dialogs".
/// </summary>
public class DialogMgr
{
    public class Dialog
    {
        // Sprite gfx/character/<Character>; may be empty.
        public string Character = string.Empty;
        // Localisation keys, one per click.
        public List<string> Speeches = new List<string>();
        // Sound played when the dialog opens; may be empty.
        public string Sound = string.Empty;
    }

    public Dictionary<string, Dialog> Dialogs { get { return mDialogs; } }

    private Dictionary<string, Dialog> mDialogs = new Dictionary<string, Dialog>();

    public void load()
    {
        TextAsset textAsset = (TextAsset)Resources.Load("dialogs");
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(textAsset.text);

        mDialogs.Clear();
        foreach (XmlNode node in doc.SelectNodes("dialogs/dialog"))
        {
            Dialog dialog = new Dialog();
            if (node.Attributes["character"] != null) { dialog.Character = node.Attributes["character"].Value; }
            if (node.Attributes["sound"] != null) { dialog.Sound = node.Attributes["sound"].Value; }
            foreach (XmlNode speech in node.SelectNodes("speech"))
            {
                dialog.Speeches.Add(speech.Attributes["key"].Value);
            }
            mDialogs[node.Attributes["name"].Value] = dialog;
        }
    }
}
