using System.IO;

/// <summary>
/// Platform access to text files: shipped read-only data ("streaming") and the user's own files.
/// </summary>
public abstract class FileSystem
{
    public static FileSystem Impl;

    public abstract void init();
    /// <summary>
    /// Null when the file does not exist.
    /// </summary>
    public abstract string load(bool streaming, string path);
    public abstract void save(string path, MemoryStream data);
    public abstract bool UserSelectionAvailable { get; }
    public abstract string getNickname();
}
