using System.IO;
using UnityEngine;

/// <summary>
/// Desktop files: streaming data under streamingAssetsPath, user files under persistentDataPath.
/// </summary>
public class GenericFileSystem : FileSystem
{
    public override void init()
    {
    }

    public override string load(bool streaming, string path)
    {
        string fullPath = Path.Combine(streaming ? Application.streamingAssetsPath : Application.persistentDataPath, path);
        return File.Exists(fullPath) ? File.ReadAllText(fullPath) : null;
    }

    /// <summary>
    /// Writes the whole stream; callers flush but do not rewind it.
    /// </summary>
    public override void save(string path, MemoryStream data)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, path), data.ToArray());
    }

    // Desktop players pick and name their profiles themselves.
    public override bool UserSelectionAvailable { get { return true; } }

    public override string getNickname()
    {
        return string.Empty;
    }
}
