/*
 * Runs one scene of a level and steps it through dialog before, mahjong tile matching, dialog
 * after, hidden-object play and the finished state, each step decided by GameScript.State and
 * advanced by doGameStep. Start loads prefabs, sprites and the back planes, then either plays the
 * intro newspaper or calls doGameStep to build the current step. Touch input reaches
 * processInputState from InputHandler in LateUpdate, and gamepad input reaches handleJoystick
 * through Joystick events. Tile matching lives mainly in onSingleTouchUp, which shares
 * FocusedTile, TileOnTouchDown and the StickMap selection with the hint, shuffle and stick code.
 * Most animations run as coroutines that end by calling doGameStep(true) or by loading another
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MahjongScript : MonoBehaviour
{
    public const bool FORCEALLOWZOOM = false;
    /// <summary>
    /// Mid-game autosave interval: after a matched pair is removed, the game is saved when the
    /// remaining tile count modulo 32 equals 16, so at 80, 48 and 16 tiles left.
    /// </summary>
    public const int SAVESTEPS = 32;

    /// <summary>
    /// ColorHard matches ColorTouchable, so in hard mode touchable and untouchable tiles are tinted
    /// the same and only the focused tile, drawn white, stands out.
    /// </summary>
    private static readonly Color ColorHard = new Color(0.85f, 0.85f, 0.85f, 1f);
    private static readonly Color ColorTouchable = new Color(0.85f, 0.85f, 0.85f, 1f);
    private static readonly Color ColorUntouchable = new Color(0.6f, 0.6f, 0.6f, 1f);
    private static readonly Color ColorSelected = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// Face sprites tile01 to tile44 in load order; a tile's FaceId is 1-based, so FaceId 1 uses
    /// index 0.
    /// </summary>
    private List<Sprite> FaceSprites = new List<Sprite>();

    /// <summary>
    /// Local bounds of the tile prefab's sprite, read in Start; used to turn pixel layout metrics
    /// into world units and to size joystick search offsets.
    /// </summary>
    private Bounds TileBounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));

    /// <summary>
    /// Tile under the pointer when a press began; onSingleTouchUp compares it with the tile under
    /// the release, so a tap only counts when both are the same tile.
    /// </summary>
    private Tile TileOnTouchDown = null;

    /// <summary>
    /// Tile the player has picked and is waiting to pair; it is cleared on a match, on a deselect,
    /// on a mismatched tap and when tiles fly out.
    /// </summary>
    private Tile FocusedTile = null;

    public GameScript GameScript;

    public MusicScript MusicScript;

    public MahjongUI MahjongUI;

    private InputHandler InputHandler;

    private CameraCtrl CameraCtrl;

    public SpriteRenderer BackPlaneSprite;

    private Collider BackPlaneCollider;

    public SpriteRenderer PrettyPlaneSprite;

    private Sprite UnknownFaceSprite;

    private GameObject TilePref;

    private SpriteRenderer TileSelect;

    private GameObject FaderPref;

    private GameObject IspyPref;

    private GameObject CharacterPref;

    private GameObject HintParticlesPref;

    public IspyScript IspyScript;

    private CharacterScript CharacterScript;

    /// <summary>
    /// Navigation graph over the currently touchable tiles for gamepad play; SelectedNode is
    /// non-null only while a stick selection is shown.
    /// </summary>
    private StickMap StickMap = new StickMap();

    private StickSelectionScript StickSelection;

    /// <summary>
    /// Seconds spent in the current step. doGameStep resets it to 0 when advancing and to 600 when
    /// resuming, so a resumed step can never earn the achievements that require finishing under 300
    /// seconds.
    /// </summary>
    private float StateTimer = 0;

    /// <summary>
    /// Restarts the current layout by reloading the level file and clearing every earlier layout,
    /// so the reloaded level resumes at the same layout index with fresh tiles. The aid flags are
    /// reset and saved before the scene reload so the replay can earn full stars.
    /// </summary>
    public void replayCurrentMahjong()
    {
        int mahjongIndex = GameScript.Level.CurrentLayoutIndex;

        // A layout index of -1 or an empty level name means there is nothing to replay, and the
        // call does nothing.
        if (mahjongIndex != -1 && !string.IsNullOrEmpty(GameScript.Level.LevelName))
        {
            GameScript.Level.loadFromFile(GameScript.Level.LevelName);

            for (int i = 0; i < mahjongIndex; i++)
            {
                GameScript.Level.Layouts[i].clear();
            }

            GameScript.Level.CurrentLayoutIndex = mahjongIndex;

            GameScript.State = GameScript.GameState.Mahjong;

            GameScript.ProfileMgr.set("shuffleused", false);

            GameScript.ProfileMgr.set("hintused", false);

            GameScript.ProfileMgr.save();

            SceneManager.LoadScene("mahjong");
        }
    }

    /// <summary>
    /// Only a live hidden-object session in the Ispy state is snapshotted; in every other case
    /// IspyData is set to null so that an older snapshot is not written out with the save.
    /// </summary>
    public void saveGame()
    {
        if (GameScript.State == GameScript.GameState.Ispy && IspyScript != null)
        {
            GameScript.IspyData = IspyScript.makeIspyData();
        }
        else
        {
            GameScript.IspyData = null;
        }

        GameScript.saveGame();
    }

    /// <summary>
    /// Shuffling is allowed only in the Mahjong state. Using it marks the shuffle flag, which caps
    /// the mahjong rating at two stars in finishMahjongCoroutine.
    /// </summary>
    public void shuffle()
    {
        if (GameScript.State != GameScript.GameState.Mahjong)
        {
            return;
        }

        if (!GameScript.ProfileMgr.getBool("shuffleused"))
        {
            GameScript.ProfileMgr.set("shuffleused", true);

            GameScript.ProfileMgr.save();
        }

        // calcFaceIds assigns faces to the remaining tiles and its result picks the path: true
        // flies the tiles out and back in with their new faces, false ends the layout through
        // skipCoroutine(true), which records one or two stars.
        bool canShuffle = GameScript.Level.CurrentLayout.calcFaceIds();

        if (canShuffle)
        {
            StartCoroutine(tilesFlyOutCoroutine(true));
        }
        else
        {
            StartCoroutine(skipCoroutine(true));
        }
    }

    /// <summary>
    /// Marking the hint flag first means any hint, even one that falls back to shuffle, limits the
    /// mahjong rating to one star and blocks the no-hint achievements.
    /// </summary>
    public void hint()
    {
        if (!GameScript.ProfileMgr.getBool("hintused"))
        {
            GameScript.ProfileMgr.set("hintused", true);

            GameScript.ProfileMgr.save();
        }

        if (IspyScript != null)
        {
            IspyScript.hint();
        }
        else
        {
            Tile tileA;
            Tile tileB;
            if (GameScript.Level.CurrentLayout.getRandomPair(out tileA, out tileB))
            {
                // With a gamepad selection that sits on neither hinted tile, the selection jumps
                // to whichever of the two tiles is nearer to it, measured in world space from the
                // selected node's position.
                if (StickMap.SelectedNode != null)
                {
                    if (StickMap.SelectedNode.Name != (tileA.GameObject as GameObject).name && StickMap.SelectedNode.Name != (tileB.GameObject as GameObject).name)
                    {
                        StickMap.Node nodeHint = (StickMap.SelectedNode.Position - (Vector2)(tileA.GameObject as GameObject).transform.position).magnitude < (StickMap.SelectedNode.Position - (Vector2)(tileB.GameObject as GameObject).transform.position).magnitude ? StickMap.getNode((tileA.GameObject as GameObject).name) : StickMap.getNode((tileB.GameObject as GameObject).name);

                        stickSelect(nodeHint);
                    }
                }

                // Both tiles pulse once over one second (speed 1) growing by 0.25 at the peak,
                // drawn in front of all other tiles and with hint particles attached.
                StartCoroutine(beatCoroutine((tileA.GameObject as GameObject), null, 1, 0.25f, true, HintParticlesPref));

                StartCoroutine(beatCoroutine((tileB.GameObject as GameObject), null, 1, 0.25f, true, HintParticlesPref));

                SoundManager.playSound("mahjonghint");
            }
            else
            {
                // No free pair is left, so a hint turns into a shuffle, which marks the shuffle
                // flag too.
                shuffle();
            }
        }
    }

    public void skip()
    {
        // Adds a 60-second penalty to the timer that doGameStep compares against 300 for the
        // fast-finish achievements, so a skip at 250 seconds no longer qualifies.
        StateTimer += 60;

        // A skip counts as using both aids. This removes the no-help achievements and, through
        // finishMahjongCoroutine's rating, keeps the result at one star.
        GameScript.ProfileMgr.set("shuffleused", true);

        GameScript.ProfileMgr.set("hintused", true);

        if (GameScript.State == GameScript.GameState.Mahjong)
        {
            StartCoroutine(skipCoroutine(false));
        }
        else if (GameScript.State == GameScript.GameState.Ispy && IspyScript != null)
        {
            StartCoroutine(skipIspyCoroutine());
        }
    }

    /// <summary>
    /// Order matters here: the tile prefab must be loaded before TileBounds and the tile scale are
    /// derived, and GameScript must be found before the level data decides the background, the
    /// first step and the intro.
    /// </summary>
    private void Start()
    {
        InputHandler = new InputHandler();

        TilePref = Resources.Load("prefabs/scene/tile_pref", typeof(GameObject)) as GameObject;

        GameObject tileSelectTemplatePref = Resources.Load("prefabs/scene/tile_select_pref", typeof(GameObject)) as GameObject;

        GameObject tileSelectInstance = Instantiate(tileSelectTemplatePref);

        TileSelect = tileSelectInstance.GetComponent<SpriteRenderer>();

        TileSelect.enabled = false;

        TileBounds = TilePref.GetComponent<SpriteRenderer>().sprite.bounds;

        FaderPref = Resources.Load("prefabs/ui/mahjong_fader_pref", typeof(GameObject)) as GameObject;

        IspyPref = Resources.Load("prefabs/scene/ispy_pref", typeof(GameObject)) as GameObject;

        CharacterPref = Resources.Load("prefabs/scene/character_pref", typeof(GameObject)) as GameObject;

        GameScript = GameObject.Find("game").GetComponent<GameScript>();

        GameObject cameraInstance = GameObject.Find("camera");

        Camera camera = cameraInstance.GetComponent<Camera>();

        CameraCtrl = new CameraCtrl(camera);

        float cameraAspectDelta = CameraCtrl.getAspectDelta(camera);

        // Tiles grow with the camera's aspect delta; for example a delta of 0.5 gives 0.475 + 0.05
        // = 0.525. The scale is written onto the prefab itself, so every tile instantiated later
        // inherits it.
        float tileScale = 0.475f + 0.1f * cameraAspectDelta;

        TilePref.transform.localScale = new Vector3(tileScale, tileScale, tileScale);

        TileSelect.transform.localScale = new Vector3(tileScale, tileScale, tileScale);

        MahjongUI = cameraInstance.GetComponent<MahjongUI>();

        GameObject backPlanePref = Resources.Load("prefabs/scene/back_plane_pref", typeof(GameObject)) as GameObject;

        GameObject backPlaneInstance = Instantiate(backPlanePref);

        BackPlaneSprite = backPlaneInstance.GetComponent<SpriteRenderer>();

        // A level background also gets a second copy of the back plane as an overlay, drawn at
        // order 999 with its collider removed so that hitBackPlane rays only hit the original
        // plane. The overlay uses the background sprite name plus the suffix done and stays hidden
        // until the Ispy step.
        if (GameScript.Level.BackGround != string.Empty)
        {
            BackPlaneSprite.sprite = Resources.Load("gfx/back/" + GameScript.Level.BackGround, typeof(Sprite)) as Sprite;

            GameObject backPlanePrettyInstance = Instantiate(backPlanePref);

            PrettyPlaneSprite = backPlanePrettyInstance.GetComponent<SpriteRenderer>();

            PrettyPlaneSprite.sortingOrder = 999;

            Destroy(backPlanePrettyInstance.GetComponent<Collider>());

            PrettyPlaneSprite.sprite = Resources.Load("gfx/back/" + GameScript.Level.BackGround + "done", typeof(Sprite)) as Sprite;

            if (GameScript.State != GameScript.GameState.Ispy)
            {
                PrettyPlaneSprite.enabled = false;
            }
        }

        BackPlaneCollider = backPlaneInstance.GetComponent<Collider>();

        HintParticlesPref = Resources.Load("prefabs/scene/hint_particles_pref", typeof(GameObject)) as GameObject;

        // Loads 44 face sprites named with two digits, tile01 through tile44.
        for (int i = 1; i <= 44; i++)
        {
            FaceSprites.Add(Resources.Load("gfx/tile/tile" + i.ToString("00"), typeof(Sprite)) as Sprite);
        }

        UnknownFaceSprite = Resources.Load("gfx/tile/unknown", typeof(Sprite)) as Sprite;

        // nextStep is true when the saved step has nothing left to play: Ispy with no data or no
        // objects, or Mahjong with fewer than two tiles. doGameStep then moves straight on instead
        // of rebuilding that step.
        bool nextStep = false;

        if (GameScript.State == GameScript.GameState.Ispy)
        {
            if (GameScript.IspyData == null || GameScript.IspyData.Objects.Count == 0)
            {
                nextStep = true;
            }
        }

        if (GameScript.State == GameScript.GameState.Mahjong && GameScript.Level.CurrentLayout.Tiles.Count < 2)
        {
            nextStep = true;
        }

        // The intro newspaper plays only at the very start of the game: the first level of
        // GamePlay, its first layout and the DialogBefore state. newspapersCoroutine later calls
        // doGameStep(false) itself to start that dialog.
        bool beforeFirstScenePlayed = GameScript.Level.LevelName == GameScript.GamePlay.Levels[0].Name && GameScript.Level.CurrentLayoutIndex == 0 && GameScript.State == GameScript.GameState.DialogBefore;

        if (beforeFirstScenePlayed)
        {
            StartCoroutine(newspapersCoroutine(false));
        }
        else
        {
            doGameStep(nextStep);
        }

        GameObject fogPref = Resources.Load("prefabs/scene/fog/fog", typeof(GameObject)) as GameObject;

        MeshRenderer fogRenderer = Instantiate(fogPref).GetComponent<MeshRenderer>();

        fogRenderer.sortingOrder = 90;

        GameObject dustPref = Resources.Load("prefabs/scene/dust/dust", typeof(GameObject)) as GameObject;

        Instantiate(dustPref);

        MusicScript = GameObject.Find("music").GetComponent<MusicScript>();

        MusicScript.selectGroup("game");

        // Gamepad support subscribes handleJoystick here and unsubscribes it in OnDestroy; the
        // stick selection marker is scaled like the tiles and starts hidden.
        if (Joystick.Impl.Enabled)
        {
            Joystick.Impl.EventFunc += handleJoystick;

            GameObject stickSelectionPref = Resources.Load("prefabs/scene/stick_selection_pref", typeof(GameObject)) as GameObject;

            StickSelection = Instantiate(stickSelectionPref).GetComponent<StickSelectionScript>();

            StickSelection.transform.localScale = TilePref.transform.localScale;

            StickSelection.show(false);
        }

        Debug.Log("screen diagonal is " + RenderHelper.getScreenDiagonal());
    }

    private void Update()
    {
        CameraCtrl.update(Time.deltaTime);

        StateTimer += Time.deltaTime;
    }

    /// <summary>
    /// Input is handled in LateUpdate, after Update has moved the camera, so screen-to-world
    /// conversions in processInputState use this frame's camera.
    /// </summary>
    private void LateUpdate()
    {
        InputHandler.update(processInputState);

        processJoystick(Time.deltaTime);
    }

    /// <summary>
    /// Tile objects belong to this scene and are destroyed with it, so each tile's reference is
    /// cleared; updateTiles then instantiates new objects when the layout is shown again.
    /// </summary>
    private void OnDestroy()
    {
        if (GameScript.Level.CurrentLayout != null)
        {
            foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
            {
                tile.GameObject = null;
            }
        }

        if (Joystick.Impl.Enabled)
        {
            Joystick.Impl.EventFunc -= handleJoystick;
        }
    }

    private void OnApplicationQuit()
    {
        // The && checks bind tighter than ||, so the game is saved when Mahjong has at least two
        // tiles left or when a live Ispy session has at least two objects left; a nearly finished
        // step is not saved.
        if (GameScript.State == GameScript.GameState.Mahjong && GameScript.Level.CurrentLayout.Tiles.Count >= 2 || GameScript.State == GameScript.GameState.Ispy && IspyScript != null && IspyScript.ObjectsCount >= 2)
        {
            saveGame();
        }
    }

    /// <summary>
    /// Rebuilds the gamepad navigation graph from touchable tiles only, so the stick can never move
    /// onto a blocked tile. It must run again after tiles are removed or touchability changes.
    /// </summary>
    private void updateStickMap()
    {
        List<GameObject> candidates = new List<GameObject>();

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            if (tile.Touchable)
            {
                candidates.Add(tile.GameObject as GameObject);
            }
        }

        StickMap.initNodes(candidates.ToArray());
    }

    /// <summary>
    /// Does nothing without a gamepad, since StickSelection is only created when the joystick is
    /// enabled. A null node, or a node whose name does not map to a tile of the current layout,
    /// hides the marker and clears the selection.
    /// </summary>
    private void stickSelect(StickMap.Node node)
    {
        if (StickSelection == null)
        {
            return;
        }

        // name2uid reads the uid back from a tile object's name as set by updateTiles; 0 is
        // treated as no tile.
        int uid = node != null ? Tile.name2uid(node.Name) : 0;

        Tile tile = uid != 0 ? GameScript.Level.CurrentLayout.getTile(uid) : null;

        if (tile == null)
        {
            StickSelection.show(false);

            StickMap.SelectedNode = null;

            return;
        }

        StickSelection.show(true);

        StickSelection.transform.position = node.Position;

        StickMap.SelectedNode = node;
    }

    /// <summary>
    /// Works only in the Mahjong state. Holding the right stick button pans the camera at 8 world
    /// units per second at full deflection; ZR zooms in and ZL zooms out at 2 per second, so
    /// holding both cancels out.
    /// </summary>
    private void processJoystick(float dt)
    {
        if (!Joystick.Impl.Enabled || GameScript.State != GameScript.GameState.Mahjong)
        {
            return;
        }

        if (Joystick.Impl.isPressed(Joystick.ButtonType.StickR))
        {
            Vector2 rawStickR = Joystick.Impl.AnalogStickR;

            CameraCtrl.translate(rawStickR.x * dt * 8, rawStickR.y * dt * 8);
        }

        float virtualZoomRate = 0;

        if (Joystick.Impl.isPressed(Joystick.ButtonType.ZR))
        {
            virtualZoomRate += dt * 2;
        }

        if (Joystick.Impl.isPressed(Joystick.ButtonType.ZL))
        {
            virtualZoomRate -= dt * 2;
        }

        if (virtualZoomRate != 0)
        {
            CameraCtrl.zoom(virtualZoomRate);
        }
    }

    /// <summary>
    /// Called by InputHandler with the current and previous gesture state. A change of state
    /// triggers press and release handling; an unchanged state handles dragging, scrolling and
    /// pinch zoom.
    /// </summary>
    private void processInputState(InputHandler.InputState state, InputHandler.InputState lastState)
    {
        EventSystem eventSystem = EventSystem.current;
        // Presses over UI elements are ignored, but the None state still passes, so a release over
        // the UI still reaches the release handling below.
        if (state != InputHandler.InputState.None && eventSystem.IsPointerOverGameObject())
        {
            return;
        }

        Vector2 worldPosition = hitBackPlane(InputHandler.Position);

        if (state != lastState)
        {
            switch (state)
            {
                case InputHandler.InputState.Navigate:
                    {
                        onSingleTouchDown();
                        break;
                    }

                case InputHandler.InputState.None:
                    {
                        // A tap is only completed from Navigate; a gesture that became Scroll ends
                        // without onSingleTouchUp, so dragging the board never selects a tile.
                        if (lastState == InputHandler.InputState.Navigate)
                        {
                            if (StickMap.SelectedNode != null)
                            {
                                stickSelect(null);
                            }

                            onSingleTouchUp();
                        }

                        break;
                    }
            }
        }
        else
        {
            InputHandler.InputState toState = InputHandler.InputState.None;

            Vector2 worldPositionLast = hitBackPlane(InputHandler.PositionLast);

            switch (state)
            {
                case InputHandler.InputState.Scroll:
                    {
                        if (!InputHandler.SkipScrolling && (PlatformHelper.DeviceType == DeviceType.Handheld || PlatformHelper.DeviceType == DeviceType.Console))
                        {
                            // The camera moves against the finger's world-space motion so the
                            // board appears to follow the drag. Scrolling and pinch zoom are
                            // limited to handheld and console devices.
                            Vector2 deltaPosition = worldPosition - worldPositionLast;

                            CameraCtrl.translate(-deltaPosition.x, -deltaPosition.y);
                        }

                        break;
                    }

                case InputHandler.InputState.Navigate:
                    {
                        onSingleTouchMove();

                        Vector2 worldPositionBegin = hitBackPlane(InputHandler.BeginNavigatePosition);

                        Vector2 navigationDelta = worldPosition - worldPositionBegin;

                        // A drag longer than 0.2 world units from the press point turns the tap
                        // into a scroll, unless the hidden-object game has captured the drag. The
                        // switch itself is only applied on handheld and console devices below.
                        if (navigationDelta.magnitude > 0.2f)
                        {
                            if (IspyScript == null || !IspyScript.IsCaptured)
                            {
                                toState = InputHandler.InputState.Scroll;
                            }
                        }

                        break;
                    }
            }

            if (PlatformHelper.DeviceType == DeviceType.Handheld || PlatformHelper.DeviceType == DeviceType.Console)
            {
                if (Mathf.Abs(InputHandler.RelativeZoom) > 0.001f)
                {
                    CameraCtrl.zoom(InputHandler.RelativeZoom * 2);
                }

                if (toState != InputHandler.InputState.None)
                {
                    InputHandler.switchToState(toState, processInputState);
                }
            }
        }
    }

    /// <summary>
    /// Maps a tile's grid cell and layer to a world position. One grid step is the layout floor
    /// size divided by Tile.Size, turned from pixels into world units via TileBounds and the tile
    /// scale. The grid is centred on (0, -0.5): a tile at Position.x equal to half of GridSize.x
    /// lands at x = 0. Grid y grows downward, so it is subtracted. Each layer adds the
    /// ceil-minus-floor offset once, with its y negated for the same reason, giving raised tiles
    /// their stacked shift.
    /// </summary>
    public Vector2 getTileTargetPosition(Tile tile)
    {
        Vector2 tileTileStep = new Vector2(Tile.TileFloor.width / (float)Tile.Size.x * (TileBounds.size.x / Tile.TileSize.x) * TilePref.transform.localScale.x, Tile.TileFloor.height / (float)Tile.Size.y * (TileBounds.size.y / Tile.TileSize.y) * TilePref.transform.localScale.y);

        Vector2 tileLayerOffset = new Vector2((Tile.TileCeil.x - Tile.TileFloor.x) * (TileBounds.size.x / Tile.TileSize.x) * TilePref.transform.localScale.x, -(Tile.TileCeil.y - Tile.TileFloor.y) * (TileBounds.size.y / Tile.TileSize.y) * TilePref.transform.localScale.y);

        Vector2 layerStart = new Vector2(0f, -0.5f);

        Vector2 layerBegin = new Vector2(layerStart.x - Layer.GridSize.x * tileTileStep.x / 2f, layerStart.y + Layer.GridSize.y * tileTileStep.y / 2f);

        Vector2 tilePosition = new Vector2(layerBegin.x + tile.Position.x * tileTileStep.x, layerBegin.y - tile.Position.y * tileTileStep.y);

        return tilePosition + tileLayerOffset * tile.Layer;
    }

    /// <summary>
    /// Creates a sprite object for each tile that has none, named from its TileId so touches and
    /// stick nodes can find the tile again, and placed at its target position. Sorting orders
    /// follow list order from 100, so with n tiles they run 100 to 100 + n - 1 and later tiles draw
    /// over earlier ones.
    /// </summary>
    private void updateTiles()
    {
        int sortingOrderStart = 100;

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            GameObject gameObject = null;

            if (tile.GameObject == null)
            {
                gameObject = Instantiate(TilePref);

                gameObject.name = Tile.uid2name(tile.TileId);

                gameObject.transform.position = getTileTargetPosition(tile);

                tile.GameObject = gameObject;
            }
            else
            {
                gameObject = tile.GameObject as GameObject;
            }

            SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();

            // Faces are only set for FaceId above 0; an Unknown tile shows the shared back sprite
            // until turnCoroutine flips it.
            if (tile.FaceId > 0)
            {
                spriteRenderer.sprite = tile.Unknown ? UnknownFaceSprite : FaceSprites[tile.FaceId - 1];
            }

            spriteRenderer.sortingOrder = sortingOrderStart++;
        }
    }

    /// <summary>
    /// Converts a screen point to a point on the back plane's 3D collider within 100 units. If the
    /// ray misses, result keeps its default value and (0, 0) is returned.
    /// </summary>
    public Vector2 hitBackPlane(Vector2 pos)
    {
        Ray ray = CameraCtrl.Camera.ScreenPointToRay(pos);

        RaycastHit result;
        BackPlaneCollider.Raycast(ray, out result, 100);

        return result.point;
    }

    /// <summary>
    /// The layout recalculates which tiles are free, then each shown tile is tinted: the focused
    /// tile white if it is touchable, other touchable tiles light grey, blocked tiles darker,
    /// except in hard mode, where touchable and blocked tiles share one tint.
    /// </summary>
    private void updateTouchableTiles()
    {
        if (GameScript.Level == null || GameScript.Level.CurrentLayout == null)
        {
            return;
        }

        GameScript.Level.CurrentLayout.updateTouchableTiles();

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            if (tile.GameObject == null)
            {
                continue;
            }

            GameObject gameObject = tile.GameObject as GameObject;

            gameObject.GetComponent<SpriteRenderer>().color = tile.Touchable ? (tile == FocusedTile ? ColorSelected : TouchableColor) : UntouchableColor;
        }
    }

    private Color UntouchableColor
    {
        get
        {
            return GameScript.HardMode ? ColorHard : ColorUntouchable;
        }
    }

    private Color TouchableColor
    {
        get
        {
            return GameScript.HardMode ? ColorHard : ColorTouchable;
        }
    }

    /// <summary>
    /// A gamepad selection that still maps to a tile takes priority; otherwise the focus is
    /// whatever touchable tile lies under the pointer, or null.
    /// </summary>
    private void updateFocused()
    {
        if (StickMap.SelectedNode != null)
        {
            int uid = Tile.name2uid(StickMap.SelectedNode.Name);

            if (uid != 0)
            {
                FocusedTile = GameScript.Level.CurrentLayout.getTile(uid);

                if (FocusedTile != null)
                {
                    return;
                }
            }
        }

        FocusedTile = getTouched(InputHandler.WorldPosition);
    }

    /// <summary>
    /// Collects the touchable tiles whose 2D colliders contain the point, skipping colliders whose
    /// names are not tile uids or whose uids have left the layout, and returns the one on the
    /// highest layer. Ties on the same layer are not ordered, since List.Sort is not stable.
    /// </summary>
    private Tile getTouched(Vector2 worldPosition)
    {
        Collider2D[] touchedColliders = Physics2D.OverlapPointAll(worldPosition);

        if (touchedColliders != null)
        {
            List<Tile> touchedTiles = new List<Tile>();

            foreach (Collider2D touchedCollider in touchedColliders)
            {
                int uid = Tile.name2uid(touchedCollider.name);

                if (uid == 0)
                {
                    continue;
                }

                Tile touchedTile = GameScript.Level.CurrentLayout.getTile(uid);

                if (touchedTile == null)
                {
                    continue;
                }

                if (!touchedTile.Touchable)
                {
                    continue;
                }

                touchedTiles.Add(touchedTile);
            }

            if (touchedTiles.Count > 1)
            {
                touchedTiles.Sort(delegate (Tile a, Tile b) { return b.Layer.CompareTo(a.Layer); });
            }

            if (touchedTiles.Count > 0)
            {
                return touchedTiles[0];
            }
        }

        return null;
    }

    /// <summary>
    /// Destroy is given the IspyScript component, then the field is cleared so the rest of this
    /// class treats the hidden-object game as over.
    /// </summary>
    private void removeIspy()
    {
        if (IspyScript != null)
        {
            Destroy(IspyScript);

            IspyScript = null;
        }
    }

    /// <summary>
    /// The hidden-object mode comes from the current layout. While IspyScript is set, touch
    /// handling goes to it instead of to tiles.
    /// </summary>
    private void launchIspy()
    {
        if (IspyScript != null)
        {
            removeIspy();
        }

        GameObject ispyObject = Instantiate(IspyPref);

        IspyScript = ispyObject.GetComponent<IspyScript>();

        IspyScript.GameMode = GameScript.Level.CurrentLayout.IspyGameMode;

        MahjongUI.onIspyLaunched();
    }

    /// <summary>
    /// While CharacterScript is set, every release goes to the dialog via onSingleTouchUp until its
    /// onClick reports the dialog is done. The dialog's sound plays only when its name is
    /// non-empty.
    /// </summary>
    private void launchDialog(DialogMgr.Dialog dialog, bool before, bool playAppear)
    {
        GameObject characterObject = Instantiate(CharacterPref);

        CharacterScript = characterObject.GetComponent<CharacterScript>();

        CharacterScript.Dialog = dialog;

        CharacterScript.Before = before;

        CharacterScript.PlayAppear = playAppear;

        MahjongUI.onDialogLaunched();

        if (!string.IsNullOrEmpty(dialog.Sound))
        {
            SoundManager.playSound(dialog.Sound);
        }
    }

    /// <summary>
    /// A tile that is mid-flip is ignored. The selection frame is placed on the tile one sorting
    /// order above it. An unknown tile is flipped face up; a known tile gets a short pulse (speed
    /// 4, so a quarter second, growing by 0.05) that the frame follows.
    /// </summary>
    private void selectFocusedTile()
    {
        if (FocusedTile == null)
        {
            return;
        }

        if (FocusedTile.Turning)
        {
            return;
        }
        
        GameObject focusedGameObject = FocusedTile.GameObject as GameObject;

        TileSelect.enabled = true;

        TileSelect.transform.position = focusedGameObject.transform.position;

        TileSelect.sortingOrder = (FocusedTile.GameObject as GameObject).GetComponent<Renderer>().sortingOrder + 1;

        if (FocusedTile.Unknown)
        {
            StartCoroutine(turnCoroutine(FocusedTile, true));
        }
        else
        {
            StartCoroutine(beatCoroutine(focusedGameObject, TileSelect.gameObject, 4, 0.05f, false, HintParticlesPref));
        }
    }

    /// <summary>
    /// Works out an off-screen start point for each tile and moves its object there at once,
    /// returning the points by TileId. Each tile is pushed out from the origin along its target
    /// direction to a distance of 16 plus its target distance plus 4 per layer. Example: a target
    /// at (3, 4) on layer 1 has magnitude 5 and is scaled by (16 + 5 + 4) / 5 = 5 to (15, 20).
    /// </summary>
    private Dictionary<int, Vector2> getTileFallFromPositions()
    {
        Vector2 centerTargetPosition = new Vector2(0f, 0f);

        Dictionary<int, Vector2> positionsTo = new Dictionary<int, Vector2>();

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            GameObject gameObject = tile.GameObject as GameObject;

            Vector2 targetLocalPosition = getTileTargetPosition(tile);

            Vector2 targetDir = targetLocalPosition - centerTargetPosition;

            float magnitude = targetDir.magnitude;
            // A tile targeted at the origin has no direction, so it is sent straight down; with
            // magnitude forced to 1 its start is (0, -(17 + 4 * layer)).
            if (magnitude < 0.00001f)
            {
                targetDir.Set(0, -1);

                magnitude = 1;
            }

            targetDir *= (16 + magnitude + 4 * tile.Layer) / magnitude;

            gameObject.transform.position = centerTargetPosition + targetDir;

            positionsTo[tile.TileId] = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
        }

        return positionsTo;
    }

    /// <summary>
    /// Advances to the next step when switchToNext is true, first granting achievements for the
    /// step just finished, or rebuilds the current step when false, as when a saved game is
    /// resumed. The state returned by GameScript.nextStep decides what is launched. The timer is
    /// reset afterwards and the camera zooms to 0.3.
    /// </summary>
    public void doGameStep(bool switchToNext)
    {
        Debug.Log("doGameStep(" + switchToNext + "): " + StateTimer);

        if (switchToNext)
        {
            switch (GameScript.State)
            {
                case GameScript.GameState.Mahjong:
                    {
                        // Achievements for the finished mahjong: no shuffle, no hint, and under
                        // 300 seconds on the timer, which skip raises by 60.
                        if (!GameScript.ProfileMgr.getBool("shuffleused"))
                        {
                            GameScript.AchievementMgr.reach("intuitive");
                        }

                        if (!GameScript.ProfileMgr.getBool("hintused"))
                        {
                            GameScript.AchievementMgr.reach("detective");
                        }

                        if (StateTimer < 300)
                        {
                            GameScript.AchievementMgr.reach("professional");
                        }

                        break;
                    }

                case GameScript.GameState.Ispy:
                    {
                        if (!GameScript.ProfileMgr.getBool("hintused"))
                        {
                            GameScript.AchievementMgr.reach("independent");
                        }

                        if (StateTimer < 300)
                        {
                            GameScript.AchievementMgr.reach("dashing");
                        }

                        if (GameScript.Level.LevelName == "14")
                        {
                            GameScript.AchievementMgr.reach("watchful");
                        }

                        break;
                    }
            }
        }

        // nextStep moves the state on and returns it; resuming keeps the current state.
        GameScript.GameState gameState = switchToNext ? GameScript.nextStep() : GameScript.State;

        switch (gameState)
        {
            case GameScript.GameState.DialogBefore:
                {
                    StartCoroutine(launchDialogCoroutine(true, switchToNext));

                    if (switchToNext)
                    {
                        saveGame();
                    }

                    break;
                }

            case GameScript.GameState.Mahjong:
                {
                    // Faces are assigned before updateTiles so the new objects get the right
                    // sprites, and touchability is computed before the fly-in so the tints are
                    // right as the tiles land.
                    GameScript.Level.CurrentLayout.calcFaceIds();

                    updateTiles();

                    updateTouchableTiles();

                    StartCoroutine(tilesFlyInCoroutine(false));

                    MahjongUI.resetHintDuration();

                    MahjongUI.resetSkipDuration();

                    // Aid flags are cleared only on a fresh entry; on resume they are kept, so the
                    // rating still counts aids used before the game was saved.
                    if (switchToNext)
                    {
                        if (GameScript.ProfileMgr.getBool("shuffleused") || GameScript.ProfileMgr.getBool("hintused"))
                        {
                            GameScript.ProfileMgr.set("shuffleused", false);

                            GameScript.ProfileMgr.set("hintused", false);

                            GameScript.ProfileMgr.save();
                        }
                    }

                    break;
                }

            case GameScript.GameState.DialogAfter:
                {
                    StartCoroutine(launchDialogCoroutine(false, switchToNext));

                    if (switchToNext)
                    {
                        saveGame();
                    }

                    break;
                }

            case GameScript.GameState.Ispy:
                {
                    StartCoroutine(launchIspyCoroutine(switchToNext));

                    break;
                }

            case GameScript.GameState.Finished:
                {
                    // Only an advance into Finished ends the level; rebuilding Finished on resume
                    // launches nothing.
                    if (switchToNext) // final
                    {
                        bool completed = false;

                        // The cutscene name is read before loadNextLevel, which can replace the
                        // loaded level.
                        string cutscene = GameScript.Level.CutScene;

                        // A true result from loadNextLevel marks the whole game completed: the
                        // winner achievement is granted and the profile flag is saved, and
                        // reloadCoroutine plays the final newspaper before the map. Otherwise
                        // three level names grant their own achievements.
                        if (GameScript.loadNextLevel())
                        {
                            GameScript.AchievementMgr.reach("winner");

                            completed = true;
                        }
                        else
                        {
                            switch (GameScript.Level.LevelName)
                            {
                                case "03":
                                    {
                                        GameScript.AchievementMgr.reach("diver");

                                        break;
                                    }

                                case "07":
                                    {
                                        GameScript.AchievementMgr.reach("naturalist");

                                        break;
                                    }

                                case "11":
                                    {
                                        GameScript.AchievementMgr.reach("environmentalist");

                                        break;
                                    }
                            }
                        }

                        if (completed)
                        {
                            GameScript.ProfileMgr.set("completed", true);

                            GameScript.ProfileMgr.save();
                        }

                        saveGame();

                        StartCoroutine(reloadCoroutine(completed, cutscene));
                    }

                    break;
                }
        }

        StateTimer = switchToNext ? 0 : 600;

        CameraCtrl.zoomTo(0.3f);
    }

    /// <summary>
    /// A press is handed to the hidden-object game when one is running; otherwise the touched tile
    /// is remembered so the release can check it.
    /// </summary>
    private void onSingleTouchDown()
    {
        if (IspyScript != null)
        {
            IspyScript.onSingleTouchDown(InputHandler.WorldPosition);

            return;
        }

        TileOnTouchDown = getTouched(InputHandler.WorldPosition);
    }

    /// <summary>
    /// Handles a tap release and also the gamepad A or X button, in priority order: an open dialog,
    /// then a running hidden-object game, then tile matching. The selection frame is hidden on
    /// every release and shown again only when a tile gets selected.
    /// </summary>
    private void onSingleTouchUp()
    {
        TileSelect.enabled = false;

        if (CharacterScript != null)
        {
            bool continueGame = CharacterScript.onClick();

            if (continueGame)
            {
                MahjongUI.onDialogFinished();

                CharacterScript = null;

                doGameStep(true);
            }

            return;
        }

        if (IspyScript != null)
        {
            bool finished = IspyScript.onSingleTouchUp(InputHandler.WorldPosition);

            if (finished)
            {
                IspyScript = null;

                MahjongUI.onIspyFinished();

                StartCoroutine(finishIspyCoroutine());
            }

            return;
        }

        // Releases are ignored while the focused tile is flipping, so the flip finishes before the
        // focus can change.
        if (FocusedTile != null)
        {
            if (FocusedTile.Turning)
            {
                return;
            }
        }

        Tile previousFocusedTile = FocusedTile;

        updateFocused();

        // With the pointer, press and release must land on the same tile; otherwise the tap is
        // cancelled and a face-up unknown tile is flipped back. A gamepad selection skips this
        // check.
        if (StickMap.SelectedNode == null && TileOnTouchDown != FocusedTile)
        {
            if (previousFocusedTile != null)
            {
                if (previousFocusedTile.Unknown)
                {
                    StartCoroutine(turnCoroutine(previousFocusedTile, false));
                }
            }

            FocusedTile = null;

            return;
        }

        if (FocusedTile != null)
        {
            SoundManager.playSound("mahjongclick");
        }

        updateTouchableTiles();

        bool turnRequired = false;

        if (previousFocusedTile != null)
        {
            if (FocusedTile != null)
            {
                if (previousFocusedTile != FocusedTile)
                {
                    // Two different tiles with the same face form a pair. Both are removed from
                    // the layout at once, so touchability is recomputed before the next tap, while
                    // their objects animate away at sorting order 1000 and are destroyed by
                    // flyApartCoroutine.
                    if (previousFocusedTile.FaceId == FocusedTile.FaceId)
                    {
                        GameScript.Level.CurrentLayout.removeTile(previousFocusedTile);

                        GameScript.Level.CurrentLayout.removeTile(FocusedTile);

                        SoundManager.playSound("mahjongdouble");

                        StartCoroutine(flyApartCoroutine(previousFocusedTile.GameObject as GameObject, FocusedTile.GameObject as GameObject, 1000));

                        updateTouchableTiles();

                        // The removed tiles may have been stick nodes, so the graph is rebuilt and
                        // the selection moves to the node nearest to where it was.
                        if (StickMap.SelectedNode != null)
                        {
                            Vector2 lastPosition = StickMap.SelectedNode.Position;

                            updateStickMap();

                            stickSelect(StickMap.getNearest(lastPosition));
                        }

                        FocusedTile = null;

                        // An empty layout ends the mahjong; otherwise the tile count is checked
                        // against SAVESTEPS, for example 48 left gives 48 % 32 = 16 and saves.
                        if (GameScript.Level.CurrentLayout.Tiles.Count == 0)
                        {
                            MahjongUI.showButtons(false);

                            StartCoroutine(finishMahjongCoroutine());
                        }
                        else if (GameScript.Level.CurrentLayout.Tiles.Count % SAVESTEPS == SAVESTEPS / 2)
                        {
                            saveGame();
                        }
                    }
                    else
                    {
                        // A different face replaces the previous pick: the new tile is selected
                        // and a previously flipped unknown tile is turned back.
                        selectFocusedTile();

                        if (previousFocusedTile.Unknown)
                        {
                            turnRequired = true;
                        }
                    }
                }
                else
                {
                    // Tapping the focused tile again deselects it.
                    FocusedTile = null;

                    updateTouchableTiles();

                    if (previousFocusedTile.Unknown)
                    {
                        turnRequired = true;
                    }
                }
            }
            else
            {
                // The release hit no touchable tile; selectFocusedTile returns at once for a null
                // focus, so this only turns a previously flipped unknown tile back.
                selectFocusedTile();

                if (previousFocusedTile != null)
                {
                    if (previousFocusedTile.Unknown)
                    {
                        turnRequired = true;
                    }
                }
            }
        }
        else
        {
            selectFocusedTile();
        }

        // The flip back runs last so it starts after the new selection has been set up.
        if (turnRequired)
        {
            StartCoroutine(turnCoroutine(previousFocusedTile, false));
        }
    }

    private void onSingleTouchMove()
    {
        if (IspyScript != null)
        {
            IspyScript.onSingleTouchMove(InputHandler.WorldPosition);

            return;
        }
    }

    /// <summary>
    /// Flies the tiles off screen without returning them, then ends the layout. When reached from
    /// shuffle with no moves left, one star is recorded if a hint was used and two otherwise; the
    /// skip button records nothing and shows a result of 0 beside the best so far.
    /// </summary>
    private IEnumerator skipCoroutine(bool fromUnshuffled)
    {
        yield return tilesFlyOutCoroutine(false);

        int result = 0;

        int levelIndex = GameScript.GamePlay.getLevelIndex(GameScript.Level.LevelName);

        if (fromUnshuffled && levelIndex != -1)
        {
            bool hintused = GameScript.ProfileMgr.getBool("hintused");

            result = hintused ? 1 : 2;

            bool saveProfile = GameScript.ProfileMgr.addBestResult(levelIndex, GameScript.Level.CurrentLayoutIndex, result);

            if (saveProfile)
            {
                GameScript.ProfileMgr.save();
            }
        }

        // The layout is cleared only after the fly-out, which still needs the tiles' positions and
        // objects.
        GameScript.Level.CurrentLayout.clear();

        if (levelIndex != -1)
        {
            MahjongUI.showMahjongComplete(result, GameScript.ProfileMgr.getBestResult(levelIndex, GameScript.Level.CurrentLayoutIndex));

            // Waits until the player closes the result window before advancing. When the level is
            // not found in GamePlay, no window is shown and the step advances at once.
            while (MahjongUI.State != MahjongUI.WindowState.None)
            {
                yield return null;
            }
        }

        doGameStep(true);
    }

    /// <summary>
    /// Lays a full-screen black image under the Canvas and lowers its alpha from 1 to 0 over one
    /// second, then destroys it.
    /// </summary>
    private IEnumerator fadeOutCoroutine()
    {
        float progress = 1;

        bool finished = false;

        GameObject canvasObject = GameObject.Find("Canvas");

        GameObject faderObject = Instantiate(FaderPref);

        Image fader = faderObject.GetComponent<Image>();

        fader.transform.SetParent(canvasObject.transform, false);

        while (!finished)
        {
            progress -= Time.deltaTime * 1f;
            if (progress <= 0)
            {
                progress = 0;

                finished = true;
            }

            fader.color = new Color(0, 0, 0, progress);

            yield return null;
        }

        Destroy(faderObject);
    }

    /// <summary>
    /// When advancing, the character appears after a one-second pause; on resume it is shown at
    /// once. The dialog is looked up by the index stored on the current layout for the before or
    /// after slot.
    /// </summary>
    public IEnumerator launchDialogCoroutine(bool before, bool playAppear)
    {
        if (playAppear)
        {
            yield return new WaitForSeconds(1f);
        }

        DialogMgr.Dialog dialog = before ? GameScript.DialogMgr.Dialogs[GameScript.Level.CurrentLayout.DialogBefore] : GameScript.DialogMgr.Dialogs[GameScript.Level.CurrentLayout.DialogAfter];

        launchDialog(dialog, before, playAppear);
    }

    /// <summary>
    /// Shows the finished background overlay before the hidden-object game. When animated, the
    /// overlay starts transparent, waits one second, fades in over two seconds at 0.5 per second
    /// and holds one more second; otherwise it is shown at once. The game launches one second later
    /// and its instructions appear one second after that, so the animated path reaches the
    /// instructions after about six seconds.
    /// </summary>
    public IEnumerator launchIspyCoroutine(bool animatePrettySprite)
    {
        if (PrettyPlaneSprite != null)
        {
            PrettyPlaneSprite.enabled = true;

            if (animatePrettySprite)
            {
                PrettyPlaneSprite.color = new Color(1, 1, 1, 0);

                yield return new WaitForSeconds(1f);

                bool finished = false;

                float progress = 0f;

                while (!finished)
                {
                    progress += Time.deltaTime * 0.5f;

                    if (progress >= 1)
                    {
                        progress = 1f;

                        finished = true;
                    }

                    PrettyPlaneSprite.color = new Color(1, 1, 1, progress);

                    yield return null;
                }

                yield return new WaitForSeconds(1f);
            }
            else
            {
                PrettyPlaneSprite.color = new Color(1, 1, 1, 1);
            }
        }

        yield return new WaitForSeconds(1f);

        launchIspy();

        yield return new WaitForSeconds(1f);

        MahjongUI.showIspyInstructions(IspyScript.GameMode);
    }

    /// <summary>
    /// Fireworks play for three seconds and are then stopped; objects already spawned clean
    /// themselves up, since showFireworks destroys each after three seconds.
    /// </summary>
    private IEnumerator finishIspyCoroutine()
    {
        Coroutine coroutine = StartCoroutine(burstCoroutine(0));

        yield return new WaitForSeconds(3f);

        StopCoroutine(coroutine);

        doGameStep(true);
    }

    /// <summary>
    /// Rates the finished mahjong after three seconds of fireworks: three stars, two if shuffle was
    /// used, one if a hint was used, with hint taking precedence. The best result is read before
    /// the new one is recorded, so the window compares against the previous best.
    /// </summary>
    private IEnumerator finishMahjongCoroutine()
    {
        Coroutine coroutine = StartCoroutine(burstCoroutine(3));

        yield return new WaitForSeconds(3f);

        StopCoroutine(coroutine);

        int levelIndex = GameScript.GamePlay.getLevelIndex(GameScript.Level.LevelName);

        if (levelIndex != -1)
        {
            bool shuffleused = GameScript.ProfileMgr.getBool("shuffleused");

            bool hintused = GameScript.ProfileMgr.getBool("hintused");

            int result = 3;

            if (hintused)
            {
                result = 1;
            }
            else if (shuffleused)
            {
                result = 2;
            }

            int bestResult = GameScript.ProfileMgr.getBestResult(levelIndex, GameScript.Level.CurrentLayoutIndex);

            bool saveProfile = GameScript.ProfileMgr.addBestResult(levelIndex, GameScript.Level.CurrentLayoutIndex, result);

            if (saveProfile)
            {
                GameScript.ProfileMgr.save();
            }

            MahjongUI.showMahjongComplete(result, bestResult);

            while (MahjongUI.State != MahjongUI.WindowState.None)
            {
                yield return null;
            }
        }

        doGameStep(true);
    }

    /// <summary>
    /// Clears any selection, records each tile's current position and gets off-screen targets.
    /// getTileFallFromPositions moves the objects there at once, but the loop puts them back on
    /// their path before the first frame is drawn. Tiles travel out in half a second while growing
    /// to four times their base scale.
    /// </summary>
    private IEnumerator tilesFlyOutCoroutine(bool doFlyIn)
    {
        stickSelect(null);

        MahjongUI.onTilesFlyOut();

        SoundManager.playSound("mahjongflyout");

        FocusedTile = null;

        TileSelect.enabled = false;


        Dictionary<int, Vector2> positionsFrom = new Dictionary<int, Vector2>();

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            positionsFrom.Add(tile.TileId, (tile.GameObject as GameObject).transform.position);
        }

        Dictionary<int, Vector2> positionsTo = getTileFallFromPositions();

        float progress = 0f;

        bool finished = false;

        while (!finished)
        {
            progress += Time.deltaTime * 2f;
            if (progress >= 1)
            {
                progress = 1;

                finished = true;
            }

            float rprogress = progress;

            float scale = TilePref.transform.localScale.x + 3 * TilePref.transform.localScale.x * rprogress;

            foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
            { 
                GameObject gameObject = tile.GameObject as GameObject;

                Vector2 from = positionsFrom[tile.TileId];

                Vector2 to = positionsTo[tile.TileId];

                gameObject.transform.position = from + (to - from) * rprogress;

                gameObject.transform.localScale = new Vector3(scale, scale, scale);
            }

            yield return null;
        }

        // After a shuffle the tiles are refreshed with their new faces and fly back in; a skip
        // leaves them off screen.
        if (doFlyIn)
        {
            updateTiles();

            yield return tilesFlyInCoroutine(false);
        }
    }

    private void playFlyInShortSound()
    {
        SoundManager.playSound("mahjongflyinshort");
    }

    /// <summary>
    /// Tiles fall back into place layer by layer and, within a layer, lower rows first, each over
    /// one second with sine easing while shrinking from four times to the base scale. Fewer than 20
    /// tiles uses a short sound delayed by 0.7 seconds.
    /// </summary>
    private IEnumerator tilesFlyInCoroutine(bool fadeOut)
    {
        MahjongUI.onTilesFlyIn();

        bool shortSound = GameScript.Level.CurrentLayout.Tiles.Count < 20;

        if (!shortSound)
        {
            SoundManager.playSound("mahjongflyin");
        }
        else
        {
            Invoke("playFlyInShortSound", 0.7f);
        }

        if (fadeOut)
        {
            StartCoroutine(fadeOutCoroutine());
        }

        // Minimum and maximum rows start at -1, which is treated as unset; this relies on row
        // indices never being negative.
        int minY = -1;

        int maxY = -1;

        Dictionary<int, Vector2> positionsFrom = getTileFallFromPositions();

        List<List<Tile>> tileLayers = new List<List<Tile>>();

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            while (tileLayers.Count <= tile.Layer)
            {
                tileLayers.Add(new List<Tile>());
            }

            tileLayers[tile.Layer].Add(tile);

            if (minY == -1 || minY > tile.Position.y)
            {
                minY = tile.Position.y;
            }

            if (maxY == -1 || maxY < tile.Position.y)
            {
                maxY = tile.Position.y;
            }
        }       

        float progress = 0f;

        // The last tile starts at most at 0.5 * layerCount and ends one second later, so 1.5 + 0.5
        // * layerCount always covers it with half a second to spare. With no tiles the wait is 1.5
        // seconds.
        float commonDuration = 1.5f + 0.5f * tileLayers.Count;

        bool finished = false;

        while (!finished)
        {
            progress += Time.deltaTime;
            if (progress >= commonDuration)
            {
                progress = commonDuration;

                finished = true;
            }

            for (int index = 0; index < tileLayers.Count; index++)
            {
                foreach (Tile tile in tileLayers[index])
                {
                    // Rows are spread over half a second: with rows 0 to 3, row 3 gives 1 - 3/4 =
                    // 0.25 and starts 0.125 seconds after its layer, while row 0 starts 0.5
                    // seconds after it.
                    float localProgress = 1 - (tile.Position.y - minY) / (float)(maxY - minY + 1);

                    float start = tile.Layer * 0.5f + localProgress * 0.5f;

                    float end = start + 1;

                    float tileProgress = Mathf.Clamp01(Mathf.Lerp(0f, 1f, (progress - start) / (end - start)));

                    float rprogress = Mathf.Sin(Mathf.PI * 0.5f * tileProgress);

                    float scale = TilePref.transform.localScale.x + 3 * TilePref.transform.localScale.x * (1f - rprogress);

                    GameObject gameObject = tile.GameObject as GameObject;

                    Vector2 from = positionsFrom[tile.TileId];

                    Vector2 to = getTileTargetPosition(tile);

                    gameObject.transform.position = Vector2.Lerp(from, to, rprogress);

                    gameObject.transform.localScale = new Vector3(scale, scale, scale);

                    // Each tile starts rotated by twice the angle between its flight path and
                    // straight down, mirrored for targets left of centre, and unwinds to zero as
                    // it lands.
                    float startRotation = Vector2.Angle(to - from, Vector2.down) * 2;

                    if (to.x < 0)
                    {
                        startRotation *= -1;
                    }

                    gameObject.transform.rotation = Quaternion.Euler(0f, 0f, (1f - rprogress) * startRotation);
                }
            }

            yield return null;
        }

        MahjongUI.onTilesFliedIn();

        if (!GameScript.ProfileMgr.getBool("mahjongstarted"))
        {
            MahjongUI.showMahjongInstructions();

            GameScript.ProfileMgr.set("mahjongstarted", true);
            GameScript.ProfileMgr.save();
        }

        // The stick graph is built only after the tiles land, and the selection starts at the tile
        // nearest the origin.
        updateStickMap();

        stickSelect(StickMap.getNearest(new Vector2(0f, 0f)));
    }

    /// <summary>
    /// Drops every tile at once over one second with Pow(progress, 1.5) easing, then plays smoke at
    /// each layer-0 target, behind the tiles at order 2 and in front at order 20000, and bounces
    /// once. A random 0-to-1 factor per tile sets the size of its bounce.
    /// </summary>
    private IEnumerator tilesFlyInCoroutine2(bool fadeOut)
    {
        MahjongUI.onTilesFlyIn();

        SoundManager.playSound("mahjongappear");

        if (fadeOut)
        {
            StartCoroutine(fadeOutCoroutine());
        }

        Dictionary<int, Vector2> positionsFrom = getTileFallFromPositions();

        Dictionary<int, float> errorFall = new Dictionary<int, float>();

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            errorFall[tile.TileId] = UnityEngine.Random.Range(0f, 1f);
        }

        List<ParticleSystem> particleSystemsList = new List<ParticleSystem>();

        GameObject tileBottomSmokePref = Resources.Load("prefabs/scene/fall_bottom_particles_pref", typeof(GameObject)) as GameObject;

        GameObject tileTopSmokePref = Resources.Load("prefabs/scene/fall_top_particles_pref", typeof(GameObject)) as GameObject;

        foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
        {
            if (tile.Layer != 0)
            {
                continue;
            }

            Vector2 to = getTileTargetPosition(tile);

            GameObject bottomSmokeParticles = Instantiate(tileBottomSmokePref);

            bottomSmokeParticles.transform.position = to;

            ParticleSystem bottomSmokeParticleSystem = bottomSmokeParticles.GetComponent<ParticleSystem>();

            bottomSmokeParticleSystem.GetComponent<ParticleSystemRenderer>().sortingOrder = 2;

            particleSystemsList.Add(bottomSmokeParticleSystem);

            GameObject topSmokeParticles = Instantiate(tileTopSmokePref);

            topSmokeParticles.transform.position = to;

            ParticleSystem topSmokeParticleSystem = topSmokeParticles.GetComponent<ParticleSystem>();

            topSmokeParticleSystem.GetComponent<ParticleSystemRenderer>().sortingOrder = 20000;

            particleSystemsList.Add(topSmokeParticleSystem);
        }

        float progress = 0f;

        bool finished = false;

        while (!finished)
        {
            progress += Time.deltaTime * 1f;
            if (progress >= 1)
            {
                progress = 1;

                finished = true;
            }

            float rprogress = Mathf.Pow(progress, 1.5f);

            float scale = TilePref.transform.localScale.x + 3 * TilePref.transform.localScale.x * (1f - rprogress);

            foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
            {
                GameObject gameObject = tile.GameObject as GameObject;

                Vector2 from = positionsFrom[tile.TileId];

                Vector2 to = getTileTargetPosition(tile);

                gameObject.transform.position = from + (to - from) * rprogress;

                gameObject.transform.localScale = new Vector3(scale, scale, scale);
            }

            yield return null;
        }

        foreach (ParticleSystem particleSystem in particleSystemsList)
        {
            particleSystem.Play();

            Destroy(particleSystem.gameObject, particleSystem.main.duration);
        }

        int phases = 1;

        for (int phase = 0; phase < phases; phase++)
        {
            finished = false;

            progress = 0f;

            while (!finished)
            {
                progress += Time.deltaTime * (2f + 1f * phase);
                if (progress >= 1)
                {
                    progress = 1;

                    finished = true;
                }

                // rprogress runs 0, 1, 0 over the half-second phase, so a tile dips back to 99% of
                // its path and grows by up to 0.5 times base scale times its random factor at the
                // midpoint, then settles exactly on target.
                float rprogress = Mathf.Cos((progress - 0.5f) * Mathf.PI);

                foreach (Tile tile in GameScript.Level.CurrentLayout.Tiles)
                {
                    GameObject gameObject = tile.GameObject as GameObject;

                    Vector2 from = positionsFrom[tile.TileId];

                    Vector2 to = getTileTargetPosition(tile);

                    gameObject.transform.position = from + (to - from) * (0.99f + 0.003f * phase + (1 - rprogress) * (0.01f - 0.003f * phase));

                    float scale = TilePref.transform.localScale.x + (0.5f - 0.2f * phase) * TilePref.transform.localScale.x * rprogress * errorFall[tile.TileId];

                    gameObject.transform.localScale = new Vector3(scale, scale, scale);
                }

                yield return null;
            }
        }

        MahjongUI.onTilesFliedIn();

        if (!GameScript.ProfileMgr.getBool("mahjongstarted"))
        {
            MahjongUI.showMahjongInstructions();

            GameScript.ProfileMgr.set("mahjongstarted", true);
        }

        updateStickMap();

        stickSelect(StickMap.getNearest(new Vector2(0f, 0f)));
    }

    /// <summary>
    /// Animates one or two objects away and destroys them. Colliders are disabled first, so the
    /// objects cannot be picked while they fly. With two objects, go1 is made the left one so that
    /// each moves outward.
    /// </summary>
    public static IEnumerator flyApartCoroutine(GameObject go1, GameObject go2, int sortingOrder)
    {
        Collider objectCollider = go1.GetComponent<Collider>();

        if (objectCollider != null)
        {
            objectCollider.enabled = false;
        }

        if (go2 != null)
        {
            objectCollider = go2.GetComponent<Collider>();

            if (objectCollider != null)
            {
                objectCollider.enabled = false;
            }
        }

        if (go2 != null)
        {
            if (go1.transform.position.x > go2.transform.position.x)
            {
                GameObject swap = go1;

                go1 = go2;

                go2 = swap;
            }
        }

        // A lone object picks a random side to fly to.
        bool invertDirections = go2 == null && UnityEngine.Random.Range(0, 100) < 50;

        SpriteRenderer spriteRenderer1 = go1.GetComponent<SpriteRenderer>();

        spriteRenderer1.sortingOrder = sortingOrder;

        spriteRenderer1.color = ColorSelected;

        SpriteRenderer spriteRenderer2 = go2 != null ? go2.GetComponent<SpriteRenderer>() : null;

        if (spriteRenderer2 != null)
        {
            spriteRenderer2.sortingOrder = sortingOrder;

            spriteRenderer2.color = ColorSelected;
        }

        bool finished = false;

        float progress = 0f;

        Vector2 go1init = go1.transform.position;

        Vector2 go2init = go2 != null ? go2.transform.position : new Vector3(0f, 0f, 0f);

        Vector3 initScale = go1.transform.localScale;

        float seedL = UnityEngine.Random.Range(0.5f, 1.5f);

        float seedR = UnityEngine.Random.Range(0.5f, 1.5f);

        // The first half of the progress takes a quarter second and the second half one second,
        // 1.25 seconds in all.
        while (!finished)
        {
            if (progress < 0.5f)
            {
                progress += Time.deltaTime * 2;
            }
            else
            {
                progress += Time.deltaTime * 0.5f;
            }

            if (progress >= 1f)
            {
                progress = 1f;

                finished = true;
            }

            // Height rises by a sine arc up to 1 at the halfway point, then sin * 16 - 15
            // continues from 1 and ends 15 units below the start, a drop off screen.
            float sf = progress < 0.5f ? Mathf.Sin(progress * Mathf.PI) : Mathf.Sin(progress * Mathf.PI) * 16 - 15;

            // Horizontal progress doubles its rate after the halfway point and reaches 1.5 at the
            // end, scaled per side by a random 0.5-to-1.5 seed.
            float xs = progress < 0.5f ? progress : 0.5f + (progress - 0.5f) * 2;

            if (invertDirections)
            {
                xs = -xs;
            }

            go1.transform.position = new Vector3(go1init.x - xs * seedL, go1init.y + sf, 0f);

            if (go2 != null)
            {
                go2.transform.position = new Vector3(go2init.x + xs * seedR, go2init.y + sf, 0f);
            }

            float sc = Mathf.Sin(progress * Mathf.PI / 2);

            go1.transform.localScale = initScale * (1f + sc);

            if (go2 != null)
            {
                go2.transform.localScale = initScale * (1f + sc);
            }

            // Spin starts at 300 degrees per second and eases to 210 as the scale reaches double;
            // the two objects spin in opposite directions.
            float rt = Time.deltaTime * 300f * (1f - sc * 0.3f);

            if (invertDirections)
            {
                rt = -rt;
            }

            go1.transform.Rotate(0f, 0f, rt);

            if (go2 != null)
            {
                go2.transform.Rotate(0f, 0f, -rt);
            }

            yield return null;
        }

        Destroy(go1);

        Destroy(go2);
    }

    /// <summary>
    /// Pulses an object's scale along a sine arc over 1 / speed seconds, peaking at scaleinc above
    /// the start, and copies that scale to the selection frame if one is given. bringToFront raises
    /// the sprite to order 1000 during the pulse and restores its old order afterwards; particles
    /// are parented to the object, stopped at the end and destroyed one second later.
    /// </summary>
    public static IEnumerator beatCoroutine(GameObject obj, GameObject objSelection, float speed, float scaleinc, bool bringToFront, GameObject particlesPref)
    {
        float progress = 0f;

        bool finished = false;

        GameObject particlesObject = null;

        ParticleSystem particles = null;

        if (particlesPref != null)
        {
            particlesObject = Instantiate(particlesPref);

            particlesObject.transform.SetParent(obj.transform, false);

            particles = particlesObject.GetComponent<ParticleSystem>();

            particles.Play();

            particlesObject.GetComponent<ParticleSystemRenderer>().sortingOrder = 1001;
        }

        Vector3 scale = obj.transform.localScale;

        SpriteRenderer spriteRenderer = bringToFront ? obj.GetComponent<SpriteRenderer>() : null;

        int sortingOrder = bringToFront ? spriteRenderer.sortingOrder : 0;

        if (bringToFront)
        {
            spriteRenderer.sortingOrder = 1000;
        }

        while (!finished)
        {
            progress += Time.deltaTime * speed;
            if (progress >= 1)
            {
                progress = 1;

                finished = true;
            }

            float sf = Mathf.Sin(progress * Mathf.PI);

            obj.transform.localScale = new Vector3(scale.x + sf * scaleinc, scale.y + sf * scaleinc, scale.z + sf * scaleinc);

            if (objSelection != null)
            {
                objSelection.transform.localScale = obj.transform.localScale;
            }

            yield return null;
        }

        if (bringToFront)
        {
            spriteRenderer.sortingOrder = sortingOrder;
        }

        if (particles != null)
        {
            particles.Stop();

            Destroy(particlesObject, 1);
        }
    }

    /// <summary>
    /// Flips a tile in a sixth of a second by squeezing its width to 25% and back, swapping the
    /// sprite at the halfway point. Turning is set for the whole flip, which makes
    /// selectFocusedTile and onSingleTouchUp ignore the tile. Example: at progress 0.25 the width
    /// factor is 0.25 + 0.5 * 0.75 = 0.625.
    /// </summary>
    public IEnumerator turnCoroutine(Tile focusedTile, bool showFace)
    {
        focusedTile.Turning = true;

        GameObject focusedGameObject = focusedTile.GameObject as GameObject;

        Vector3 initScale = focusedGameObject.transform.localScale;

        bool turned = false;

        float progress = 0f;

        bool finished = false;

        while (!finished)
        {
            progress += Time.deltaTime * 6f;
            if (progress >= 1f)
            {
                progress = 1f;

                finished = true;
            }

            float scale = progress < 0.5f ? 1 - progress * 2 : (progress - 0.5f) * 2;

            scale = 0.25f + scale * 0.75f;

            // Width is taken from initScale.y, so this relies on tiles having a uniform scale.
            focusedGameObject.transform.localScale = new Vector3(initScale.y * scale, initScale.y, initScale.z);

            if (showFace)
            {
                TileSelect.transform.localScale = focusedGameObject.transform.localScale;
            }

            if (turned == false)
            {
                if (progress >= 0.5)
                {
                    turned = true;

                    if (showFace)
                    {
                        focusedGameObject.GetComponent<SpriteRenderer>().sprite = FaceSprites[focusedTile.FaceId - 1];
                    }
                    else
                    {
                        focusedGameObject.GetComponent<SpriteRenderer>().sprite = UnknownFaceSprite;
                    }
                }
            }

            yield return null;
        }

        focusedTile.Turning = false;
    }

    /// <summary>
    /// Ends the hidden-object game at once: every object is exploded, the session is dropped, and
    /// then three seconds of fireworks play before advancing, as after a normal finish.
    /// </summary>
    private IEnumerator skipIspyCoroutine()
    {
        IspyScript.explodeAll();

        IspyScript = null;

        MahjongUI.onIspyFinished();

        Coroutine coroutine = StartCoroutine(burstCoroutine(0));

        yield return new WaitForSeconds(3f);

        StopCoroutine(coroutine);

        doGameStep(true);
    }

    /// <summary>
    /// Plays one of two finish sounds and one of two magic particle prefabs, chosen by the flag,
    /// destroys the effect after 3.75 seconds and returns that lifetime.
    /// </summary>
    float showMagic(bool pentagram)
    {
        if (pentagram)
        {
            SoundManager.playSound("mahjongfinish");
        }
        else
        {
            SoundManager.playSound("hogfinish");
        }

        GameObject particlesPrefab = pentagram ? Resources.Load("creepycat/psmagic_18_pref", typeof(GameObject)) as GameObject : Resources.Load("creepycat/psmagic_02_pref", typeof(GameObject)) as GameObject;

        GameObject burstParticlesObject = Instantiate(particlesPrefab);

        ParticleSystem burstParticles = burstParticlesObject.GetComponent<ParticleSystem>();

        burstParticles.Play();

        burstParticles.GetComponent<ParticleSystemRenderer>().sortingOrder = 1001;

        Destroy(burstParticlesObject, 3.75f);

        return 3.75f;
    }

    /// <summary>
    /// Spawns one firework at a random point in x -6..6, y -3..3 with a random size of 1 to 2
    /// applied to both its explosion and glow children, drawn above the tiles, and destroys it
    /// after three seconds.
    /// </summary>
    float showFireworks()
    {
        GameObject fireworksPref = Resources.Load("prefabs/scene/fireworks_pref", typeof(GameObject)) as GameObject;

        GameObject fireworksInstance = Instantiate(fireworksPref);

        fireworksInstance.transform.position = new Vector3(UnityEngine.Random.Range(-6f, 6f), UnityEngine.Random.Range(-3f, 3f));

        float scale = UnityEngine.Random.Range(1f, 2f);

        GameObject explosion = fireworksInstance.transform.Find("explosion").gameObject;
        explosion.GetComponent<ParticleSystemRenderer>().sortingOrder = 1002;
        explosion.transform.localScale = new Vector3(scale, scale, scale);

        GameObject glowdot = fireworksInstance.transform.Find("glowdot").gameObject;
        glowdot.GetComponent<ParticleSystemRenderer>().sortingOrder = 1001;
        glowdot.transform.localScale = new Vector3(scale, scale, scale);

        float duration = 3f;

        Destroy(fireworksInstance, duration);

        return duration;
    }

    /// <summary>
    /// The index picks the prefab by name; the effect lives for twice its particle system's main
    /// duration, which is also returned.
    /// </summary>
    float showStarBurst(int index)
    {
        GameObject particlesPref = Resources.Load("uetools/starburst" + index + "_pref", typeof(GameObject)) as GameObject;

        GameObject particlesInstance = Instantiate(particlesPref);

        particlesInstance.transform.position = new Vector3(UnityEngine.Random.Range(-6f, 6f), UnityEngine.Random.Range(-3f, 3f));

        ParticleSystem particles = particlesInstance.GetComponent<ParticleSystem>();

        particles.Play();

        particles.GetComponent<ParticleSystemRenderer>().sortingOrder = 1001;

        float duration = particles.main.duration * 2;

        Destroy(particlesInstance, duration);

        return duration;
    }

    float showLightBurst(int index)
    {
        GameObject particlesPref = Resources.Load("uetools/lightburst" + index + "_pref", typeof(GameObject)) as GameObject;

        GameObject particlesInstance = Instantiate(particlesPref);

        particlesInstance.transform.position = new Vector3(UnityEngine.Random.Range(-6f, 6f), UnityEngine.Random.Range(-3f, 3f));

        ParticleSystem particles = particlesInstance.GetComponent<ParticleSystem>();

        particles.Play();

        particles.GetComponent<ParticleSystemRenderer>().sortingOrder = 1001;

        float duration = particles.main.duration * 2;

        Destroy(particlesInstance, duration);

        return duration;
    }

    /// <summary>
    /// Spawns fireworks until the caller stops the coroutine. The modes differ only in the random
    /// pause between spawns. Sound is throttled: the second sound can follow the first on the next
    /// spawn, since the timer starts at 0, but later sounds are at least 1.25 seconds apart.
    /// </summary>
    IEnumerator burstCoroutine(int mode)
    {
        float remaining = 0;

        bool allowSound = true;

        float allowSoundTime = 0;

        while (true)
        {
            if (!allowSound)
            {
                allowSoundTime -= Time.deltaTime;

                if (allowSoundTime <= 0)
                {
                    allowSoundTime = 1.25f;

                    allowSound = true;
                }
            }

            remaining -= Time.deltaTime;
            if (remaining <= 0)
            {
                switch (mode)
                {
                    case 0:
                        {
                            remaining = UnityEngine.Random.Range(0.1f, 0.3f);

                            showFireworks();

                            break;
                        }

                    case 1:
                        {
                            remaining = UnityEngine.Random.Range(0.05f, 0.3f);

                            showFireworks();

                            break;
                        }

                    case 2:
                        {
                            remaining = UnityEngine.Random.Range(0.1f, 0.5f);

                            showFireworks();

                            break;
                        }

                    case 3:
                        {
                            remaining = UnityEngine.Random.Range(0.1f, 0.5f);

                            showFireworks();

                            break;
                        }
                }

                if (allowSound)
                {
                    SoundManager.playSound("fireworks");

                    allowSound = false;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Leaves the level. A normal finish shows fireworks for two seconds, then the level-complete
    /// window until it is closed; completing the game plays the final newspaper instead. After a
    /// one-second fade the cutscene scene is loaded if there is one and this is not the final
    /// level, otherwise the map, and the music is muffled exactly when the map is next.
    /// </summary>
    public IEnumerator reloadCoroutine(bool loadFinal, string scene)
    {
        if (!loadFinal)
        {
            Coroutine coroutine = StartCoroutine(burstCoroutine(2));

            yield return new WaitForSeconds(2f);

            MahjongUI.showLevelComplete();

            while (MahjongUI.State != MahjongUI.WindowState.None)
            {
                yield return null;
            }

            StopCoroutine(coroutine);
        }
        else
        {
            yield return newspapersCoroutine(true);
        }

        MahjongUI.fadeIn(1f);

        if (loadFinal || scene == string.Empty)
        {
            MusicScript.muffleDown();
        }

        yield return new WaitForSeconds(1f);

        if (!loadFinal && scene != string.Empty)
        {
            SceneManager.LoadScene(scene);
        }
        else
        {
            SceneManager.LoadScene("map");
        }
    }

    /// <summary>
    /// Shows the newspaper scene until it reports Done; any touch state other than None asks it to
    /// skip. The final version first switches the music to the positive group and then plays the
    /// closing text; the intro version starts the current step with doGameStep(false).
    /// </summary>
    private IEnumerator newspapersCoroutine(bool final)
    {
        if (final && MusicScript != null)
        {
            MusicScript.muffleDown();

            yield return new WaitForSeconds(0.5f);

            MusicScript.selectGroup("positive");
        }

        GameObject newspaperScenePref = Resources.Load("prefabs/scene/newspaper_scene_pref", typeof(GameObject)) as GameObject;

        NewspaperSceneScript newspaper = Instantiate(newspaperScenePref).GetComponent<NewspaperSceneScript>();

        newspaper.MahjongUI = MahjongUI;

        newspaper.GameScript = GameScript;

        newspaper.Final = final;

        while (!newspaper.Done)
        {
            if (InputHandler.State != InputHandler.InputState.None)
            {
                newspaper.skip();
            }

            yield return null;
        }

        Destroy(newspaper);

        if (final)
        {
            yield return theendCoroutine();
        }

        if (!final)
        {
            doGameStep(false);
        }
    }

    /// <summary>
    /// Plays the localized closing text in three two-second phases: fading in while growing from
    /// 0.1 to 0.2 in scale, holding from 0.2 to 0.3, and fading out from 0.3 to 0.4. Its height
    /// wobbles with sin(scale * 50) * scale; for example at scale 0.15 that is about 0.94 * 0.15,
    /// or 0.14.
    /// </summary>
    private IEnumerator theendCoroutine()
    {
        GameObject theendPref = Resources.Load("prefabs/scene/theend_pref", typeof(GameObject)) as GameObject;

        MeshRenderer theend = Instantiate(theendPref).GetComponent<MeshRenderer>();

        theend.sortingOrder = 6001;

        TextMesh text = theend.GetComponent<TextMesh>();

        text.text = GameScript.Localization.getString("theend");

        Color initColor = text.color;

        text.color = new Color(initColor.r, initColor.g, initColor.b, 0f);

        float downscale = 0.1f;

        bool finished = false;

        float progress = 0f;

        while (!finished)
        {
            progress += Time.deltaTime * 0.5f;
            if (progress >= 1f)
            {
                progress = 1f;

                finished = true;
            }

            text.color = new Color(initColor.r, initColor.g, initColor.b, progress);

            float scale = (1 + progress) * downscale;

            text.transform.localScale = new Vector3(scale, scale, scale);

            float ydist = scale;

            float yp = Mathf.Sin(scale * 50) * ydist * 1f;

            text.transform.position = new Vector3(0f, yp, 0f);
            
            yield return null;
        }

        finished = false;

        progress = 0f;

        while (!finished)
        {
            progress += Time.deltaTime * 0.5f;
            if (progress >= 1f)
            {
                progress = 1f;

                finished = true;
            }

            float scale = (2 + progress) * downscale;

            text.transform.localScale = new Vector3(scale, scale, scale);

            float ydist = scale;

            float yp = Mathf.Sin(scale * 50) * ydist * 1f;

            text.transform.position = new Vector3(0f, yp, 0f);

            yield return null;
        }

        finished = false;

        progress = 0f;

        while (!finished)
        {
            progress += Time.deltaTime * 0.5f;
            if (progress >= 1f)
            {
                progress = 1f;

                finished = true;
            }

            float scale = (3 + progress) * downscale;

            text.transform.localScale = new Vector3(scale, scale, scale);

            text.color = new Color(initColor.r, initColor.g, initColor.b, 1 - progress);

            float ydist = scale;

            float yp = Mathf.Sin(scale * 50) * ydist * 1f;

            text.transform.position = new Vector3(0f, yp, 0f);

            yield return null;
        }

        Destroy(theend.gameObject);
    }

    /// <summary>
    /// Gamepad events are ignored while any UI window is open. A or X advances an open dialog, and
    /// in the Mahjong state A acts as a tap on the stick-selected tile; since a selection exists,
    /// the press-and-release check in onSingleTouchUp is skipped.
    /// </summary>
    void handleJoystick(Joystick.ButtonState button, Vector2 analogStickL, Vector2 analogStickR)
    {
        if (MahjongUI.State != MahjongUI.WindowState.None)
        {
            return;
        }

        if (button.PressState == Joystick.ButtonPressState.JustPressed)
        {
            if (button.Button == Joystick.ButtonType.A || button.Button == Joystick.ButtonType.X)
            {
                if (CharacterScript != null)
                {
                    onSingleTouchUp();
                }
                else if (button.Button == Joystick.ButtonType.A && GameScript.State == GameScript.GameState.Mahjong)
                {
                    onSingleTouchUp();
                }
            }
        }

        if (button.Button == Joystick.ButtonType.StickL)
        {
            if (button.PressState == Joystick.ButtonPressState.JustPressed || button.PressState == Joystick.ButtonPressState.Pressed)
            {
                // The first stick movement with nothing selected builds the graph and selects the
                // tile nearest the origin before moving.
                if (StickMap.SelectedNode == null)
                {
                    updateStickMap();

                    stickSelect(StickMap.getNearest(new Vector2(0f, 0f)));
                }

                StickMap.Node newNode = StickMap.stickNoNeighbor(analogStickL);

                if (newNode == null)
                {
                    if (StickMap.SelectedNode != null)
                    {
                        // When no neighbour lies in the stick direction, the search is retried
                        // from a point 30 tile widths behind the selection, opposite the stick, so
                        // the move can land on a tile beyond the immediate neighbours.
                        newNode = StickMap.stickNoNeighbor(StickMap.SelectedNode.Position - analogStickL * TileBounds.size.x * 30f, analogStickL);
                    }
                }

                if (newNode != null)
                {
                    stickSelect(newNode);

                    // The graph is rebuilt after each move so it matches the current touchable
                    // tiles.
                    updateStickMap();
                }
            }
        } 
    }
}
