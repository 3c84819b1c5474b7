/*
 * Fetches a promotional XML feed, picks the games listed for the current portal and language other
 * than the running game, and loads a banner texture for each. Banners come first from a disk cache
 * keyed by an MD5 of the entry, then from the web as JPEG and, failing that, PNG; fresh downloads
 * are written back to the cache. A single persistent instance runs the work as a coroutine started
 * by start, and on success publishes GameDefinitions, sets IsReady and calls the supplied
 * callback. A changed date attribute on the feed wipes the cache so all banners are fetched again.
 */
using System.Collections;
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

public class PromoServiceScript : MonoBehaviour {
    /// <summary>
    /// Held by value, so the loading code copies an entry out, sets LoadedTexture and writes the
    /// copy back into the list.
    /// </summary>
    public struct GameDefinition {
        public string JpegUrl;
        public string PngUrl;
        public string Link;
        public string Name;
        public Texture2D LoadedTexture;

        /// <summary>
        /// Cache key: 32 lowercase hex characters from Name, Link and PngUrl joined, so changing
        /// any of them maps the banner to a new cache file.
        /// </summary>
        public string GetMd5Hash() {
            using (var md5Hash = MD5.Create()) {
                return PromoServiceScript.GetMd5Hash(md5Hash, Name + Link + PngUrl);
            }
        }
    }

    public GameDefinition[] GameDefinitions;

    public delegate void OnLoadCallback();
    public OnLoadCallback OnLoadFunc;

    public bool IsReady;

    public static PromoServiceScript Instance = null;

    /// <summary>
    /// Any later copy, such as one in a reloaded scene, destroys itself, leaving the first instance
    /// alive across scene loads.
    /// </summary>
    private void Awake() {
        if (Instance != null) {
            Destroy(gameObject);
        }
        else {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    private static string GetMd5Hash(MD5 md5Hash, string input) {
        var data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

        var sBuilder = new StringBuilder();
        foreach (var t in data) {
            // Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a".
            sBuilder.Append(t.ToString("x2"));
        }

        return sBuilder.ToString();
    }

    void Start () {

    }

    /// <summary>
    /// OnLoadFunc is replaced on each call, and each call starts its own coroutine.
    /// </summary>
    public void start(GameScript gameScript, string promoUrl, OnLoadCallback onLoadFunc) {
        OnLoadFunc = onLoadFunc;
        StartCoroutine(Load(gameScript, promoUrl));
    }

    IEnumerator Load(GameScript gameScript, string url) {

        while (!Caching.ready) {
            yield return null;
        }

        WWW xml = new WWW (url);
        yield return xml;

        // A failed request ends the coroutine quietly: IsReady stays false and the callback is not
        // called.
        if (string.IsNullOrEmpty (xml.error)) {
            string promoLang = gameScript.BuildSettings.DefaultLanguage.ToLower().Trim();
            string portal = gameScript.BuildSettings.Portal;       
            string gameName = gameScript.BuildSettings.GameName;

            // Parse response
            XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
            // With no resolver, the parser does not fetch external DTDs or entities referenced by
            // the feed.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml (xml.text);
            XmlNode promoNode = xmlDoc.SelectSingleNode ("/promo");

            if (promoNode != null) {
                Debug.Log ("PROMO: Node isn't null");

                if (promoNode.Attributes ["date"] != null) {
                    string promoDate = promoNode.Attributes ["date"].InnerText;
                    // The date is compared only for inequality; any change stores it and deletes
                    // the banner cache.
                    if (promoDate != PlayerPrefs.GetString ("promo_date")) {
                        PlayerPrefs.SetString ("promo_date", promoDate);
                        ResetCache ();
                    }
                }

                // The language is lowercased and trimmed first, so " EN " selects
                // /promo/publishers/<portal>/en/game.
                XmlNodeList gameNodes = xmlDoc.SelectNodes (string.Format ("/promo/publishers/{0}/{1}/game", portal, promoLang));
                List<GameDefinition> definitions = new List<GameDefinition> ();

                if (gameNodes != null) {
                    Debug.Log ("PROMO: Load games");

                    foreach (XmlNode gameNode in gameNodes) {
                        // Entries lacking name, image or link, or with any of them empty, are
                        // skipped, as is the entry naming this game, compared ignoring case and
                        // surrounding spaces.
                        if (gameNode.Attributes != null && gameNode.Attributes ["name"] != null && gameNode.Attributes ["image"] != null && gameNode.Attributes ["link"] != null) {
                            string gameNodeName = gameNode.Attributes ["name"].InnerText;
                            string imageBanner = gameNode.Attributes ["image"].InnerText;
                            string appLink = gameNode.Attributes ["link"].InnerText;   
                            
                            if (!string.IsNullOrEmpty (gameNodeName) &&
                                !string.IsNullOrEmpty (imageBanner) &&
                                !string.IsNullOrEmpty (appLink) &&
                                gameNodeName.ToLower ().Trim () != gameName.ToLower ().Trim ()
                               ) {

                                // The JPEG URL is the PNG URL with every ".png" replaced, e.g.
                                // banner.png becomes banner.jpg.
                                string jpegBanner = imageBanner.Replace (".png", ".jpg");

                                definitions.Add (new GameDefinition () {
                                    Name = gameNodeName,
                                    JpegUrl = jpegBanner,
                                    PngUrl = imageBanner,
                                    Link = appLink,
                                    LoadedTexture = null
                                });
                            }
                        }
                    }
                }

                if (definitions.Count > 0) {
                    // Load cached banners

                    for (int i = 0; i < definitions.Count; i++) {
                        string key = definitions [i].GetMd5Hash ();

                        // Banners read from disk here skip both download passes.
                        if (CheckTextureCache (key)) {
                            GameDefinition def = definitions [i];
                            def.LoadedTexture = LoadTexturePng (GetCachePath (key));
                            definitions [i] = def;
                        }
                    }

                    // Load images
                    List<WWW> asyncLoadersJpeg = new List<WWW> ();
                    foreach (GameDefinition def in definitions) {
                        // Null placeholders keep this list index-aligned with definitions; all
                        // requests start before the first yield, so downloads run in parallel and
                        // the waits below last until the slowest finishes.
                        asyncLoadersJpeg.Add ((def.LoadedTexture == null) ? new WWW (def.JpegUrl) : null);
                    }

                    // Wait for yield
                    foreach (WWW asyncLoader in asyncLoadersJpeg) {
                        if (asyncLoader != null) {
                            yield return asyncLoader;
                        }
                    }

                    for (int i = 0; i < definitions.Count; i++) {
                        // A failed JPEG leaves LoadedTexture null so the PNG pass below retries
                        // that entry.
                        if (asyncLoadersJpeg [i] != null && string.IsNullOrEmpty (asyncLoadersJpeg [i].error)) {
                            GameDefinition def = definitions [i];
                            def.LoadedTexture = asyncLoadersJpeg [i].texture;
                            definitions [i] = def;
                        }
                    }

                    // Load images
                    List<WWW> asyncLoadersPng = new List<WWW> ();
                    foreach (GameDefinition def in definitions) {
                        // Only entries still without a texture get a PNG request.
                        asyncLoadersPng.Add ((def.LoadedTexture == null) ? new WWW (def.PngUrl) : null);
                    }

                    // Wait for yield
                    foreach (WWW asyncLoader in asyncLoadersPng) {
                        if (asyncLoader != null) {
                            yield return asyncLoader;
                        }
                    }

                    for (int i = 0; i < definitions.Count; i++) {
                        if (asyncLoadersPng [i] != null && string.IsNullOrEmpty (asyncLoadersPng [i].error)) {
                            GameDefinition def = definitions [i];
                            def.LoadedTexture = asyncLoadersPng [i].texture;
                            definitions [i] = def;
                        }
                    }

                    for (int i = 0; i < definitions.Count; i++) {
                        if (definitions [i].LoadedTexture != null) {
                            // Only banners not already on disk are written; the cache stores PNG
                            // even for JPEG downloads.
                            if (!CheckTextureCache (definitions [i].GetMd5Hash ())) {
                                UpdateTextureCache (definitions [i].GetMd5Hash (), definitions [i].LoadedTexture);
                            }
                        }
                    }

                    // Entries whose banner came from neither the cache nor either URL are dropped.
                    GameDefinitions = definitions.Where (x => x.LoadedTexture != null).ToArray ();

                    // If no banner loaded, the load ends without setting IsReady or calling the
                    // callback.
                    if (GameDefinitions.Length > 0) {
                        IsReady = true;

                        if (OnLoadFunc != null) {
                            OnLoadFunc.Invoke ();
                        }
                    }
                }
            }
        }
    }

    public static byte[] LoadBytes(string path) {
        var info = new FileInfo(path);
        var fileStream = File.OpenRead(path);

        var reader = new BinaryReader (fileStream);
        // Reads the whole file in one call; closing the reader also closes the file stream.
        var fileContents = reader.ReadBytes ((int) info.Length);
            
        reader.Close ();

        return fileContents;
    }

    public static Texture2D LoadTexturePng(string path, TextureFormat format = TextureFormat.ARGB32, bool isRepeat = true, bool isMipMap = true, bool compressed = false, int maxsize = -1) {
        byte[] pngBytes = LoadBytes (path);

        // The 1x1 size is a placeholder; LoadImage resizes the texture to the decoded image.
        Texture2D texture = new Texture2D(1, 1, format, isMipMap);
        texture.wrapMode = isRepeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
        texture.LoadImage(pngBytes);
        return texture;
    }

    private string GetAssetCachePath() {
        // Banners live in a hidden folder under persistent data, one file per hash with no
        // extension.
        return Application.persistentDataPath + "/.promocache";
    }

    private void ResetCache() {
        if (Directory.Exists (GetAssetCachePath ())) {
            // The recursive delete removes every cached banner.
            Directory.Delete (GetAssetCachePath (), true);
        }
    }

    private bool CheckTextureCache(string key) {
        return File.Exists(GetCachePath(key));
    }

    private void UpdateTextureCache(string key, Texture2D texture) {
        // The folder is created on first write, since ResetCache may have removed it.
        if (!Directory.Exists(GetAssetCachePath())) {
            Directory.CreateDirectory(GetAssetCachePath());
        }

        byte[] png = texture.EncodeToPNG();
        File.WriteAllBytes(GetCachePath(key), png);
    }

    private string GetCachePath(string key) {
        return Path.Combine(GetAssetCachePath(), key);
    }
}
