using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// One hidden-object round on prefab ispy_pref. The objects come from ispy/&lt;layout ispy&gt;.xml, or
/// from GameScript.IspyData when a saved round resumes. Single modes: a click finds an object. Pairs
/// modes: the player drags an object onto its twin to find both.
/// </summary>
public class IspyScript : MonoBehaviour
{
    // Set by MahjongScript right after Instantiate, so it is read in Start.
    public Layout.IspyMode GameMode { get; set; }

    public int ObjectsCount { get { return mObjects.Count; } }

    public bool IsCaptured { get { return mCaptured != null; } }

    private List<IspyData.Item> mObjects = new List<IspyData.Item>();
    private Dictionary<IspyData.Item, GameObject> mGameObjects = new Dictionary<IspyData.Item, GameObject>();
    private IspyData.Item mCaptured;
    private Vector2 mCaptureOffset;
    private Sprite mBlankSprite;

    private void Start()
    {
        GameScript gameScript = GameObject.Find("game").GetComponent<GameScript>();
        Layout layout = gameScript.Level.CurrentLayout;

        IspyData data = gameScript.IspyData;
        if (data == null || data.Objects.Count == 0)
        {
            TextAsset text = (TextAsset)Resources.Load("ispy/" + layout.Ispy);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.text);
            data = new IspyData();
            data.loadFromXml(doc.SelectSingleNode("ispy"));
        }

        // Silhouettes are drawn black; transparentispy draws the objects half transparent.
        Color color = GameMode == Layout.IspyMode.SingleSilhouette ? new Color(0, 0, 0) : layout.Color;
        if (layout.TransparentIspy)
        {
            color = new Color(color.r, color.g, color.b, 0.5f);
        }

        mBlankSprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100f);

        foreach (IspyData.Item item in data.Objects)
        {
            Sprite sprite = Resources.Load("ispy/" + layout.Ispy + "/" + item.Name, typeof(Sprite)) as Sprite;
            GameObject go = makeSprite(item.Name, sprite != null ? sprite : mBlankSprite, transform, item.Size, color, 1000);
            go.transform.position = item.Position;
            mObjects.Add(item);
            mGameObjects[item] = go;
        }
    }

    public IspyData makeIspyData()
    {
        IspyData data = new IspyData();
        data.Objects.AddRange(mObjects);
        return data;
    }

    /// <summary>
    /// Marks one object still to find with a child "hint" sprite.
    /// </summary>
    public void hint()
    {
        if (mObjects.Count == 0)
        {
            return;
        }

        GameObject go = mGameObjects[mObjects[0]];
        if (go.transform.childCount == 0)
        {
            // Child scale is relative to the object, so 1.2 frames it.
            makeSprite("hint", mBlankSprite, go.transform, new Vector2(1.2f, 1.2f), new Color(1, 1, 0, 0.5f), 1002);
        }
    }

    public void explodeAll()
    {
        mObjects.Clear();
        mCaptured = null;
        Destroy(gameObject);
    }

    public void onSingleTouchDown(Vector2 worldPos)
    {
        if (GameMode != Layout.IspyMode.PairsNormal && GameMode != Layout.IspyMode.PairsIdentical)
        {
            return;
        }

        mCaptured = getTouched(worldPos, null);
        if (mCaptured != null)
        {
            mCaptureOffset = mCaptured.Position - worldPos;
            mGameObjects[mCaptured].GetComponent<SpriteRenderer>().sortingOrder = 1001;
        }
    }

    public void onSingleTouchMove(Vector2 worldPos)
    {
        if (mCaptured != null)
        {
            mGameObjects[mCaptured].transform.position = worldPos + mCaptureOffset;
        }
    }

    /// <summary>
    /// Finds the object under worldPos (single modes) or the dragged object and its twin under
    /// worldPos (pairs modes); true when the last object is found.
    /// </summary>
    public bool onSingleTouchUp(Vector2 worldPos)
    {
        IspyData.Item item;
        if (mCaptured != null)
        {
            item = mCaptured;
            mCaptured = null;
            IspyData.Item twin = getTouched(worldPos, item);
            if (twin == null || twin.Pair != item.Pair)
            {
                // Dropped elsewhere: back to its place.
                GameObject go = mGameObjects[item];
                go.transform.position = item.Position;
                go.GetComponent<SpriteRenderer>().sortingOrder = 1000;
                return false;
            }

            find(twin);
        }
        else if (GameMode == Layout.IspyMode.SingleNormal || GameMode == Layout.IspyMode.SingleSilhouette)
        {
            item = getTouched(worldPos, null);
            if (item == null)
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        find(item);
        if (mObjects.Count > 0)
        {
            return false;
        }

        Destroy(gameObject);
        return true;
    }

    private void find(IspyData.Item item)
    {
        mObjects.Remove(item);
        Destroy(mGameObjects[item]);
        mGameObjects.Remove(item);
    }

    private IspyData.Item getTouched(Vector2 worldPos, IspyData.Item except)
    {
        foreach (IspyData.Item item in mObjects)
        {
            if (item != except && Mathf.Abs(worldPos.x - item.Position.x) <= item.Size.x / 2 && Mathf.Abs(worldPos.y - item.Position.y) <= item.Size.y / 2)
            {
                return item;
            }
        }

        return null;
    }

    private static GameObject makeSprite(string name, Sprite sprite, Transform parent, Vector2 size, Color color, int sortingOrder)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = sprite;
        spriteRenderer.color = color;
        spriteRenderer.sortingOrder = sortingOrder;
        // Scaled so the sprite covers size world units (local units for a child).
        go.transform.localScale = new Vector3(size.x / sprite.bounds.size.x, size.y / sprite.bounds.size.y, 1);
        return go;
    }
}
