/*
 * Runs a bubble-shooter level editor inside Unity. Awake builds a board and a grid drawer under a
 * placement transform, wires UI buttons, input fields and palette entries to handlers, and creates
 * the undo history. Each frame, Update turns the mouse position into a hex grid cell and passes
 * clicks and hover to the active left-click and right-click paints. All level settings live in one
 * ILevelData object: UI edits write into it, and its change events write values back into the UI.
 * Save walks the board into that object and hands it to LevelLoader, while Load reads data through
 * LevelLoader from Resources and rebuilds the board from bubble prefabs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter.LevelEditor
{
    /// <summary>
    /// Implements IUndo by delegating to UndoTimeLord, which is created at the end of Awake, so
    /// TakeSnapshot, Undo and Redo reach a null history if called before Awake has run.
    /// </summary>
    public class LevelEditor : MonoBehaviour, ILevelEditor, IUndo
    {
        /// <summary>
        /// Save joins this path onto Application.dataPath, and Load checks whether an incoming file
        /// path contains it to decide whether the file is an original or a copy.
        /// </summary>
        public string levelDataDirectoryPath { get { return LevelLoader.Instance.DataPath; } }

        /// <summary>
        /// Serialized data stored under the name bubbleDatabase is read into this field, while that
        /// name in code belongs to the interface-typed property below.
        /// </summary>
        [FormerlySerializedAs("bubbleDatabase")]
        public BubbleDatabase m_bubbleDatabase;
        public IBubbleDatabase bubbleDatabase { get { return m_bubbleDatabase; } }

        public LevelEditorIconDatabase iconDatabase;

        /// <summary>
        /// Instantiated once in Awake and parented under boardPlacement at local position zero; the
        /// grid drawer prefab below is placed the same way and pointed at that board.
        /// </summary>
        [SerializeField]
        private Board boardPrefab;
        [SerializeField]
        private Transform boardPlacement;
        [SerializeField]
        private BoardGridDrawer boardGridDrawerPrefab;
        [SerializeField]
        protected Camera m_backgroundCamera;

        public Camera backgroundCamera { get { return m_backgroundCamera; } }

        protected virtual string resourcesLoadPath { get { return LevelLoader.Instance.ResourcesPath; } }

        /// <summary>
        /// Bind adds a listener to each of these buttons and Unbind removes the same listener, and
        /// both touch every button directly.
        /// </summary>
        public Button saveButton;
        public Button saveAsButton;
        public Button loadButton;
        public Button newButton;
        public Button clearButton;
        public Button topButton;
        public Button bottomButton;
        public Button randomizeButton;
        public Button redrawButton;
        public Button trimButton;
        public Button playButton;
        public InkSlots inkSlots;

        public Text versionLabel;
        public Text levelName;
        /// <summary>
        /// On end of edit, each field's text is parsed as a float into the matching
        /// ColorWeightPair; that pair's WeightChangedEvent writes the value back as text.
        /// </summary>
        public InputField blueWeightInputField;
        public InputField greenWeightInputField;
        public InputField redWeightInputField;
        public InputField yellowWeightInputField;
        public InputField purpleWeightInputField;
        public InputField tealWeightInputField;
        /// <summary>
        /// The three buttons map to startingBubbles indices 0, 1 and 2, in both directions, through
        /// the handlers near the end of the class.
        /// </summary>
        public StartingBubbleButton startingBubble1Button;
        public StartingBubbleButton startingBubble2Button;
        public StartingBubbleButton startingBubble3Button;
        /// <summary>
        /// Its value is written into levelData.bubbleCount as a short, and the data's
        /// BubbleCountChangedEvent writes it back.
        /// </summary>
        public BubbleCounter bubbleCounterUI;
        /// <summary>
        /// Parsed with int.TryParse into starScore1 to starScore3; non-integer text such as
        /// "1000.5" fails and takes the reset branch.
        /// </summary>
        public InputField starScore1InputField;
        public InputField starScore2InputField;
        public InputField starScore3InputField;
        /// <summary>
        /// Each toggle shows or hides its own panel; Start applies their initial state because
        /// onValueChanged fires only when a toggle changes.
        /// </summary>
        public Toggle obstaclesPanelTab;
        public Toggle randomsPanelTab;
        public Toggle tuningPanelTab;
        public RectTransform obstaclesPanel;
        public RectTransform randomsPanel;
        public RectTransform tuningPanel;

        /// <summary>
        /// Filled in Awake, one entry per colorWeights element keyed by color. Add throws if two
        /// elements share a color, and a weight handler whose color is absent throws
        /// KeyNotFoundException on lookup.
        /// </summary>
        private Dictionary<BubbleColorMask, ColorWeightPair> colorWeightPair;
        /// <summary>
        /// The single settings object the editor owns. TryLoad copies loaded values into it instead
        /// of replacing it, so the subscriptions Bind made on it and on its colorWeights elements
        /// stay attached.
        /// </summary>
        private ILevelData levelData;
        /// <summary>
        /// m_activePaint1 is chosen by left-clicking a palette entry and used with the left mouse
        /// button; m_activePaint2 is chosen by right-clicking and used with the right button.
        /// </summary>
        private IPaintable m_activePaint1;
        private IPaintable m_activePaint2;

        public event Action LoadEvent;
        public event Action SaveEvent;
        public event Action<IPaintable> ActivePaint1Changed;
        public event Action<IPaintable> ActivePaint2Changed;

        protected string m_fileNameWithoutExt;
        /// <summary>
        /// Setting the name also derives levelIndex from the part after the first underscore.
        /// </summary>
        public string fileNameWithoutExt
        {
            get { return m_fileNameWithoutExt; }
            protected set
            {
                m_fileNameWithoutExt = value;

                // Examples: "level_12" splits to ["level","12"], giving 12 and a levelIndex of 11.
                // A name with no underscore keeps the default of 1, giving index 0. "level_x"
                // fails to parse, TryParse sets the value to 0, and the index becomes -1.
                string[] tokens = m_fileNameWithoutExt.Split('_');
                int loadedLevelIndex = 1;
                if (tokens.Length >= 2)
                {
                    int.TryParse(tokens[1], out loadedLevelIndex);
                }
                levelIndex = loadedLevelIndex - 1;
            }
        }
        /// <summary>
        /// Zero-based; it is changed only through the fileNameWithoutExt setter.
        /// </summary>
        public int levelIndex { get; private set; }
        /// <summary>
        /// Set at the end of each Update that gets past its early returns. On the next frame it
        /// lets Update end the hover of a paint that has just been replaced.
        /// </summary>
        public IPaintable previousActivePaint1 { get; private set; }
        /// <summary>
        /// The setter raises ActivePaint1Changed only when the reference changes, so picking the
        /// same paint again raises nothing; activePaint2 below works the same way.
        /// </summary>
        public IPaintable activePaint1
        {
            get { return m_activePaint1; }
            set
            {
                IPaintable previous = m_activePaint1;
                m_activePaint1 = value;
                if (previous != m_activePaint1)
                {
                    if (ActivePaint1Changed != null)
                    {
                        ActivePaint1Changed(m_activePaint1);
                    }
                }
            }
        }

        public IPaintable activePaint2
        {
            get { return m_activePaint2; }
            set
            {
                IPaintable previous = m_activePaint2;
                m_activePaint2 = value;
                if (previous != m_activePaint2)
                {
                    if (ActivePaint2Changed != null)
                    {
                        ActivePaint2Changed(m_activePaint2);
                    }
                }
            }
        }
        public IBoard board { get; set; }
        public BoardGridDrawer boardGridDrawer { get; set; }

        /// <summary>
        /// Lazily filled, although Awake calls CachePaintables before Bind walks this array to
        /// subscribe to click events.
        /// </summary>
        private BasePaintable[] m_paintables;
        public BasePaintable[] paintables
        {
            get
            {
                if (m_paintables == null)
                {
                    CachePaintables();
                }
                return m_paintables;
            }
        }

        /// <summary>
        /// Its order is the sibling order in the hierarchy, and Awake pairs entry i with
        /// levelData.colorRandomizers[i].
        /// </summary>
        private RandomBubblePaintable[] m_randomPaintables;
        public RandomBubblePaintable[] randomPaintables
        {
            get
            {
                if (m_randomPaintables == null)
                {
                    CacheRandomPaintables();
                }
                return m_randomPaintables;
            }
        }

        /// <summary>
        /// Finds any one RandomBubblePaintable, then collects every RandomBubblePaintable among the
        /// children of that object's parent. The result therefore assumes all random palette
        /// entries are siblings under one parent.
        /// </summary>
        private void CacheRandomPaintables()
        {
            // FindObjectsOfType returns only active objects, so the search for the first entry
            // skips inactive ones. The sibling walk below, however, also includes inactive
            // children.
            GameObject[] all = FindObjectsOfType<GameObject>();
            List<RandomBubblePaintable> paintables = new List<RandomBubblePaintable>();

            RandomBubblePaintable parent = null;

            foreach (GameObject go in all)
            {
                RandomBubblePaintable p = go.GetComponent<RandomBubblePaintable>();
                if (p != null)
                {
                    parent = p;
                    break;
                }
            }

            // Uses Unity's object-to-bool conversion. When nothing is found an empty, non-null
            // array is cached, so the lazy getter does not scan the scene again.
            if (!parent)
            {
                DebugLogger.LogError("Can't find RandomBubblePaintable");
                m_randomPaintables = paintables.ToArray();
                return;
            }

            foreach (Transform child in parent.transform.parent)
            {
                RandomBubblePaintable p = child.GetComponent<RandomBubblePaintable>();
                if (p != null)
                {
                    paintables.Add(p);
                }
            }

            m_randomPaintables = paintables.ToArray();
        }

        /// <summary>
        /// Collects every active GameObject that has a BasePaintable. GetComponent returns one
        /// component per object, so an object holding two paintables contributes only the first.
        /// </summary>
        private void CachePaintables()
        {
            GameObject[] all = FindObjectsOfType<GameObject>();
            List<BasePaintable> paintables = new List<BasePaintable>();

            foreach (GameObject go in all)
            {
                BasePaintable p = go.GetComponent<BasePaintable>();
                if (p != null)
                {
                    paintables.Add(p);
                }
            }

            m_paintables = paintables.ToArray();
        }

        /// <summary>
        /// Passed to BaseGameInitializer.PlayLevel when a level is tested.
        /// </summary>
        public string gameplaySceneName = "Gameplay";

        [SerializeField]
        private LevelEditorView m_view;

        /// <summary>
        /// Cached in memory and also kept in PlayerPrefs, so the last saved or loaded level
        /// survives a restart. Start reloads it.
        /// </summary>
        private string m_lastLoadedLevel;
        protected string lastLoadedLevel
        {
            get
            {
                // When the cache is null or empty, the getter reads PlayerPrefs again, so clearing
                // the field alone does not forget the value.
                if (string.IsNullOrEmpty(m_lastLoadedLevel))
                {
                    m_lastLoadedLevel = PlayerPrefs.GetString("lastLoadedLevelKey", null);
                }
                return m_lastLoadedLevel;
            }
            set
            {
                m_lastLoadedLevel = value;
                PlayerPrefs.SetString("lastLoadedLevelKey", m_lastLoadedLevel);
            }
        }

        /// <summary>
        /// Copies the board into levelData and writes it out. The file name also becomes the
        /// editor's current name, which updates levelIndex, and is persisted as the last loaded
        /// level. The shown path always returns true.
        /// </summary>
        public virtual bool Save(string fileName)
        {
            // Any existing file at this dataPath-based location is deleted before the data is
            // written through LevelLoader.
            string path = Application.dataPath + levelDataDirectoryPath + fileName;
            if (File.Exists(path)) File.Delete(path);

            // The row count comes from the last occupied row. Example: bubbles reaching row 7
            // store a rowCount of 8.
            levelData.rowCount = board.lastOccupiedRow + 1;
            levelData.bubbles = new List<BubbleTypeBubbleDataPair>();

            // Bubbles are stored column by column, top row first within each column. Every
            // non-null bubble in a cell's list is saved, so stacked layers in one cell each get
            // their own entry.
            for (int col = 0; col < board.colCount; col++)
            {
                for (int row = 0; row < board.rowCount; row++)
                {
                    VectorHex gridPosition = VectorHex.FromColumnRowCoordinates(col, row);
                    List<IBubble> bubbles = board.GetCells(gridPosition);
                    if (bubbles == null)
                        continue;
                    foreach (IBubble bubble in bubbles)
                    {
                        if (bubble == null)
                        {
                            continue;
                        }
                        BubbleTypeBubbleDataPair pair = BubbleTypeBubbleDataPair.FromBubble(bubble);
                        levelData.bubbles.Add(pair);
                    }
                }
            }

            // Assigned before the write so levelIndex and the stored name match the file being
            // saved; RaiseSaveEvent then shows this name in the label.
            fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            SaveLevelDataToFile(fileName);
            lastLoadedLevel = fileNameWithoutExt;
            RaiseSaveEvent();

            return true;
        }

        /// <summary>
        /// The as-cast yields null when levelData is some other ILevelData type. A subclass that
        /// changes InitializeLevelData therefore reaches LevelLoader.Save with null unless it also
        /// overrides this method.
        /// </summary>
        protected virtual void SaveLevelDataToFile(string fileName)
        {
            ILevelData levelData = GetLevelData<PlaceholderLevelData>();
            LevelLoader.Instance.Save(fileName, levelData);
        }

        /// <summary>
        /// Looks the level up by bare file name through LevelLoader's Resources loading, and
        /// returns null when it cannot be loaded.
        /// </summary>
        protected virtual ILevelData LoadLevelDataFromFile(string filenameWithoutExtension)
        {
            ILevelData levelData;
            if (LevelLoader.Instance.TryLoadFromResources(filenameWithoutExtension, out levelData))
            {
                return levelData;
            }
            return null;
        }

        /// <summary>
        /// Accepts a full file path but loads by file name only. The path must contain
        /// "Resources/", otherwise the method returns without loading or logging.
        /// </summary>
        public void Load(string filePath)
        {
            if (string.IsNullOrEmpty(levelDataDirectoryPath))
            {
                LogIt.Error(this, "LevelLoader gave us a null levelDataDirectoryPath");
                return;
            }

            // Example: with a directory path of "/Resources/Levels/", a file at
            // ".../Resources/Levels/level_3" counts as an original, while one at
            // ".../Resources/Other/level_3" counts as a copy.
            bool isCopy = !filePath.Contains(levelDataDirectoryPath);
            string filenameWithoutExt = Path.GetFileNameWithoutExtension(filePath);

            string indicator = "Resources/";
            int indicatorIndex = filePath.IndexOf(indicator);

            if (indicatorIndex < 0)
            {
                return;
            }

            int start = indicatorIndex + indicator.Length;
            int filenameIndex = filePath.IndexOf(filenameWithoutExt);
            string path = filePath.Substring(start, filenameIndex - start);

            // When LevelLoader cannot load the file, the method returns here and the current board
            // and settings are left untouched.
            ILevelData levelData = LoadLevelDataFromFile(filenameWithoutExt);
            if (levelData == null) return;

            if (isCopy)
            {
                // to force fileName to be empty
                // copies do this because otherwise save directly overwrites the source file even if only loaded
                New();
                // For a copy, the TryLoad result is not checked, no file name is set,
                // lastLoadedLevel is not updated and LoadEvent is not raised.
                TryLoad(levelData);
            }
            else
            {
                // Only a successful load of an original sets the current name (and with it
                // levelIndex), persists it for the next start, updates the label and raises
                // LoadEvent.
                if (TryLoad(levelData))
                {
                    fileNameWithoutExt = filenameWithoutExt;
                    lastLoadedLevel = filenameWithoutExt;
                    levelName.text = filenameWithoutExt;
                    if (LoadEvent != null)
                    {
                        LoadEvent();
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies the loaded settings into the editor's own levelData, then rebuilds the board from
        /// the loaded bubble list. It returns false only when the data is null.
        /// </summary>
        protected virtual bool TryLoad(ILevelData levelData)
        {
            if (levelData == null)
            {
                DebugLogger.LogWarning("Cannot read level data.");
                return false;
            }
          
            // Scalar settings are always taken from the loaded data. The list and array copies
            // below run only up to the shorter of the two lengths, so extra entries on the
            // editor's side keep their earlier values.
            this.levelData.bubbleCount = levelData.bubbleCount;
            this.levelData.starScore1 = levelData.starScore1;
            this.levelData.starScore2 = levelData.starScore2;
            this.levelData.starScore3 = levelData.starScore3;

            // Starting bubbles are assigned by index into the existing list, so its Changed event
            // subscription from Bind stays in place.
            if (levelData.startingBubbles != null)
            {
                for (int i = 0; i < this.levelData.startingBubbles.Count && i < levelData.startingBubbles.Count; i++)
                {
                    this.levelData.startingBubbles[i] = levelData.startingBubbles[i];
                }
            }

            if (levelData.colorWeights != null)
            {
                for (int i = 0; i < this.levelData.colorWeights.Length && i < levelData.colorWeights.Length; i++)
                {
                    this.levelData.colorWeights[i].color = levelData.colorWeights[i].color;
                    this.levelData.colorWeights[i].weight = levelData.colorWeights[i].weight;
                }
            }

            // Maps each randomType to the editor's own ColorRandomizer object, not to the loaded
            // one, so placed bubbles share the objects whose settings the editor holds.
            Dictionary<RandomType, ColorRandomizer> typeRandomizer = new Dictionary<RandomType, ColorRandomizer>();

            if (levelData.colorRandomizers != null)
            {
                for (int i = 0; i < this.levelData.colorRandomizers.Length && i < levelData.colorRandomizers.Length; i++)
                {
                    this.levelData.colorRandomizers[i].randomType = levelData.colorRandomizers[i].randomType;
                    this.levelData.colorRandomizers[i].randomMethod = levelData.colorRandomizers[i].randomMethod;
                    this.levelData.colorRandomizers[i].blueRandomWeight = levelData.colorRandomizers[i].blueRandomWeight;
                    this.levelData.colorRandomizers[i].redRandomWeight = levelData.colorRandomizers[i].redRandomWeight;
                    this.levelData.colorRandomizers[i].greenRandomWeight = levelData.colorRandomizers[i].greenRandomWeight;
                    this.levelData.colorRandomizers[i].yellowRandomWeight = levelData.colorRandomizers[i].yellowRandomWeight;
                    this.levelData.colorRandomizers[i].purpleRandomWeight = levelData.colorRandomizers[i].purpleRandomWeight;
                    this.levelData.colorRandomizers[i].tealRandomWeight = levelData.colorRandomizers[i].tealRandomWeight;
                    // Dictionary.Add throws if the loaded data has two randomizers with the same
                    // randomType.
                    typeRandomizer.Add(this.levelData.colorRandomizers[i].randomType, this.levelData.colorRandomizers[i]);
                }
            }

            // The cell array is read before Clear so the bubble GameObjects can still be destroyed
            // after the board lets go of them.
            IBubble[] bubbles = board.cells;
            board.Clear();
            foreach (IBubble randomBubble in bubbles)
            {
                Destroy(randomBubble.gameObject);
            }
            // Shrinks the board to a single row while keeping its column count. The SetCell calls
            // below then place each loaded bubble by its own col, row and layer.
            board.Resize(board.colCount, 1);

            // Bubbles are recreated in stored order, with each one's position and layer coming
            // from its own data.
            foreach (BubbleTypeBubbleDataPair bubbleDataPair in levelData.bubbles)
            {
                int bubbleType = bubbleDataPair.bubbleType;
                GameObject prefab = bubbleDatabase.GetBubblePrefab(bubbleType);
                // A bubble type with no prefab in the database is rebuilt as type 0 instead.
                if (prefab == null)
                {
                    bubbleType = 0;
                    prefab = bubbleDatabase.GetBubblePrefab(bubbleType);
                }
                GameObject clone = Instantiate(prefab);
                IBubble bubble = clone.GetComponent<IBubble>();
                // The board and type are set first, and Load then restores the rest from the
                // stored data, including the col, row and layer that SetCell reads below.
                bubble.board = board;
                bubble.bubbleType = bubbleType;

                bubble.Load(bubbleDataPair.bubbleData);
                ColoredBubble coloredBubble = bubble as ColoredBubble;
                if (coloredBubble != null)
                {
                    // A colored bubble whose randomType has no randomizer in the loaded data stops
                    // being randomizable. Otherwise it is bound to the editor's randomizer for
                    // that type and normalized.
                    if (coloredBubble.isRandomizable && !typeRandomizer.ContainsKey(coloredBubble.randomType))
                    {
                        coloredBubble.isRandomizable = false;
                    }

                    if (coloredBubble.isRandomizable && typeRandomizer.ContainsKey(coloredBubble.randomType))
                    {
                        coloredBubble.colorRandomizer = typeRandomizer[coloredBubble.randomType];
                        coloredBubble.Normalize();
                    }
                }
                // Places the bubble at the column, row and layer that its Load call restored.
                board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
            }
            return true;
        }

        /// <summary>
        /// Resets only the settings, not the board. It writes startingBubbles indices 0 to 2
        /// directly, so that list must hold at least three entries. New calls it, and Start calls
        /// it before any saved level is loaded over it.
        /// </summary>
        protected virtual void SetDefaultLevelSettings()
        {
            foreach (ColorWeightPair cwp in levelData.colorWeights)
            {
                cwp.weight = 1f;
            }
            // Each starting bubble is set to a cast zero mask value.
            for (int i = 0; i < 3; i++)
            {
                levelData.startingBubbles[i] = (BubbleColorMask)0;
            }
            for (int i = 0; i < levelData.colorRandomizers.Length; i++)
            {
                levelData.colorRandomizers[i].randomMethod = RandomMethod.Weight;
                levelData.colorRandomizers[i].blueRandomWeight = 1f;
                levelData.colorRandomizers[i].redRandomWeight = 1f;
                levelData.colorRandomizers[i].greenRandomWeight = 1f;
                levelData.colorRandomizers[i].yellowRandomWeight = 1f;
                levelData.colorRandomizers[i].purpleRandomWeight = 0f;
                levelData.colorRandomizers[i].tealRandomWeight = 0f;
            }
            levelData.starScore1 = 1000;
            levelData.starScore2 = 2000;
            levelData.starScore3 = 3000;
            levelData.bubbleCount = 30;
        }

        /// <summary>
        /// Puts the testing flag and level file name into BaseGameInitializer's level
        /// configuration, then loads the gameplay scene through PlayLevel.
        /// </summary>
        protected virtual void TestLevel(string fileNameWithoutExt)
        {
            BaseGameInitializer.SetLevelConfiguration("isTesting", true);
            BaseGameInitializer.SetLevelConfiguration("levelFileName", fileNameWithoutExt);
            BaseGameInitializer.PlayLevel(gameplaySceneName);
        }

        /// <summary>
        /// The order matters. The caches must exist before Bind iterates paintables, and levelData
        /// must exist before the random paintables are initialized from it. The board is created
        /// before the grid drawer that points at it, and the undo history last, once the board
        /// exists.
        /// </summary>
        public virtual void Awake()
        {
            // Both caches are filled eagerly here, so their lazy getters later return these
            // arrays.
            CachePaintables();
            CacheRandomPaintables();
            // Goes through a virtual call so a subclass can supply its own ILevelData.
            levelData = InitializeLevelData();

            // The board is created before the grid drawer because the drawer is given this board
            // before its Init runs.
            board = Instantiate<Board>(boardPrefab);
            board.Transform.parent = boardPlacement;
            board.Transform.localPosition = Vector3.zero;

            board.Init();

            // Placed under the same boardPlacement at local zero as the board.
            boardGridDrawer = Instantiate<BoardGridDrawer>(boardGridDrawerPrefab);
            boardGridDrawer.transform.parent = boardPlacement;
            boardGridDrawer.transform.localPosition = Vector3.zero;
            boardGridDrawer.board = board;
            boardGridDrawer.Init();

            // Pairs palette entries with randomizers by index, up to the shorter count. Example: 3
            // randomizers and 4 entries leave the fourth entry uninitialized.
            for (int i = 0; i < levelData.colorRandomizers.Length && i < randomPaintables.Length; i++)
            {
                randomPaintables[i].Init(levelData.colorRandomizers[i]);
            }

            versionLabel.text = levelData.version;
            
            Bind();

            // Built after Bind; the weight handlers that read it run only on later user edits.
            colorWeightPair = new Dictionary<BubbleColorMask, ColorWeightPair>();

            foreach (ColorWeightPair cwp in levelData.colorWeights)
            {
                colorWeightPair.Add(cwp.color, cwp);
            }

            // The view gets a view model wrapping this editor. Update reads its
            // SelectionToolActive flag every frame, so the view model must exist before the first
            // Update.
            ViewModel = new LevelEditorViewModel(this);
            LogIt.Garth(this, "Setting ViewModel of " + m_view.name + " to " + ViewModel);
            m_view.ViewModel = ViewModel;

            // Created after the board exists, using the same board and bubble database the editor
            // uses.
            UndoTimeLord = new BoardTimeLord(board, bubbleDatabase);
        }

        public LevelEditorViewModel ViewModel { get; private set; }

        /// <summary>
        /// Defaults are applied first, and a saved level then overwrites them. Settings not covered
        /// by the loaded data keep their defaults.
        /// </summary>
        protected virtual void Start()
        {
            // Defaults come first so that settings missing from a loaded level fall back to them.
            SetDefaultLevelSettings();

            // Only a level name stored by a previous save or load triggers a reload here.
            if (!string.IsNullOrEmpty(lastLoadedLevel))
            {
                Load(levelDataDirectoryPath + lastLoadedLevel);
            }

            // Scrolls the board after any reload so the view matches the loaded level.
            Bottom();

            // Applies each tab's current state once, since the listeners Bind added react only to
            // later changes.
            OnObstacleTabValueChanged(obstaclesPanelTab.isOn);
            OnRandomsTabValueChanged(randomsPanelTab.isOn);
            OnTuningTabValueChanged(tuningPanelTab.isOn);
        }

        /// <summary>
        /// The base PlaceholderLevelData is the type SaveLevelDataToFile casts to.
        /// </summary>
        protected virtual ILevelData InitializeLevelData()
        {
            return new PlaceholderLevelData();
        }

        /// <summary>
        /// Returns null when levelData is not a T; it does no conversion.
        /// </summary>
        protected T GetLevelData<T>() where T : class, ILevelData
        {
            return levelData as T;
        }

        /// <summary>
        /// The label is updated before the event, so SaveEvent handlers see the new name displayed.
        /// </summary>
        protected void RaiseSaveEvent()
        {
            this.levelName.text = this.fileNameWithoutExt;
            if (SaveEvent != null)
            {
                SaveEvent();
            }
        }

        /// <summary>
        /// Unbind removes each of these subscriptions one for one. A subscription added here
        /// without a matching removal there would stay attached after OnDestroy.
        /// </summary>
        protected virtual void Bind()
        {
            saveButton.onClick.AddListener(OnSaveButtonClicked);
            saveAsButton.onClick.AddListener(OnSaveAsButtonClicked);
            loadButton.onClick.AddListener(OnLoadButtonClicked);
            newButton.onClick.AddListener(OnNewButtonClicked);
            clearButton.onClick.AddListener(OnClearButtonClicked);
            topButton.onClick.AddListener(OnTopButtonClicked);
            bottomButton.onClick.AddListener(OnBottomButtonClicked);
            randomizeButton.onClick.AddListener(OnRandomizeButtonClicked);
            redrawButton.onClick.AddListener(OnRedrawButtonClicked);
            trimButton.onClick.AddListener(OnTrimButtonClicked);
            playButton.onClick.AddListener(OnPlayButtonClicked);

            // Only palette entries found by CachePaintables get click handlers, so an entry that
            // was inactive at that point cannot be picked.
            foreach (BasePaintable paintable in paintables)
            {
                paintable.LeftClickEvent += OnBasePaintableLeftClick;
                paintable.RightClickEvent += OnBasePaintableRightClick;
            }

            blueWeightInputField.onEndEdit.AddListener(OnBlueWeightInputWeightEditEnd);
            greenWeightInputField.onEndEdit.AddListener(OnGreenWeightInputWeightEditEnd);
            redWeightInputField.onEndEdit.AddListener(OnRedWeightInputWeightEditEnd);
            yellowWeightInputField.onEndEdit.AddListener(OnYellowWeightInputWeightEditEnd);
            purpleWeightInputField.onEndEdit.AddListener(OnPurpleWeightInputWeightEditEnd);
            tealWeightInputField.onEndEdit.AddListener(OnTealWeightInputWeightEditEnd);
            starScore1InputField.onEndEdit.AddListener(OnStarScore1InputWeightEditEnd);
            starScore2InputField.onEndEdit.AddListener(OnStarScore2InputWeightEditEnd);
            starScore3InputField.onEndEdit.AddListener(OnStarScore3InputWeightEditEnd);
            startingBubble1Button.ColorChangedEvent += OnStartingBubble1ButtonChanged;
            startingBubble2Button.ColorChangedEvent += OnStartingBubble2ButtonChanged;
            startingBubble3Button.ColorChangedEvent += OnStartingBubble3ButtonChanged;
            bubbleCounterUI.ValueChanged += OnBubbleCounterGUIChanged;

            // Subscribes by color, so a weight entry with a color other than these six gets no UI
            // handler.
            foreach (ColorWeightPair cwp in levelData.colorWeights)
            {
                if (cwp.color == BubbleColorMask.Blue)
                {
                    cwp.WeightChangedEvent += OnBlueWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Green)
                {
                    cwp.WeightChangedEvent += OnGreenWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Red)
                {
                    cwp.WeightChangedEvent += OnRedWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Yellow)
                {
                    cwp.WeightChangedEvent += OnYellowWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Purple)
                {
                    cwp.WeightChangedEvent += OnPurpleWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Teal)
                {
                    cwp.WeightChangedEvent += OnTealWeightChanged;
                }
            }

            // Changes on the data object are pushed back into the UI controls through these
            // handlers.
            levelData.startingBubbles.Changed += OnStartingBubbleChanged;
            levelData.BubbleCountChangedEvent += OnBubbleCountChanged;
            levelData.StarScore1ChangedEvent += OnStarScore1Changed;
            levelData.StarScore2ChangedEvent += OnStarScore2Changed;
            levelData.StarScore3ChangedEvent += OnStarScore3Changed;

            obstaclesPanelTab.onValueChanged.AddListener(OnObstacleTabValueChanged);
            randomsPanelTab.onValueChanged.AddListener(OnRandomsTabValueChanged);
            tuningPanelTab.onValueChanged.AddListener(OnTuningTabValueChanged);
        }

        /// <summary>
        /// Mirrors Bind and runs from OnDestroy.
        /// </summary>
        protected virtual void Unbind()
        {
            saveButton.onClick.RemoveListener(OnSaveButtonClicked);
            saveAsButton.onClick.RemoveListener(OnSaveAsButtonClicked);
            loadButton.onClick.RemoveListener(OnLoadButtonClicked);
            newButton.onClick.RemoveListener(OnNewButtonClicked);
            clearButton.onClick.RemoveListener(OnClearButtonClicked);
            topButton.onClick.RemoveListener(OnTopButtonClicked);
            bottomButton.onClick.RemoveListener(OnBottomButtonClicked);
            randomizeButton.onClick.RemoveListener(OnRandomizeButtonClicked);
            redrawButton.onClick.RemoveListener(OnRedrawButtonClicked);
            trimButton.onClick.RemoveListener(OnTrimButtonClicked);
            playButton.onClick.RemoveListener(OnPlayButtonClicked);

            foreach (BasePaintable paintable in paintables)
            {
                // During scene teardown the cached components may already be destroyed, and
                // Unity's overloaded equality then reports them as null.
                if(paintable == null)
                {
                    continue;
                }
                paintable.LeftClickEvent -= OnBasePaintableLeftClick;
                paintable.RightClickEvent -= OnBasePaintableRightClick;
            }

            blueWeightInputField.onEndEdit.RemoveListener(OnBlueWeightInputWeightEditEnd);
            greenWeightInputField.onEndEdit.RemoveListener(OnGreenWeightInputWeightEditEnd);
            redWeightInputField.onEndEdit.RemoveListener(OnRedWeightInputWeightEditEnd);
            yellowWeightInputField.onEndEdit.RemoveListener(OnYellowWeightInputWeightEditEnd);
            purpleWeightInputField.onEndEdit.RemoveListener(OnPurpleWeightInputWeightEditEnd);
            tealWeightInputField.onEndEdit.RemoveListener(OnTealWeightInputWeightEditEnd);
            starScore1InputField.onEndEdit.RemoveListener(OnStarScore1InputWeightEditEnd);
            starScore2InputField.onEndEdit.RemoveListener(OnStarScore2InputWeightEditEnd);
            starScore3InputField.onEndEdit.RemoveListener(OnStarScore3InputWeightEditEnd);
            startingBubble1Button.ColorChangedEvent -= OnStartingBubble1ButtonChanged;
            startingBubble2Button.ColorChangedEvent -= OnStartingBubble2ButtonChanged;
            startingBubble3Button.ColorChangedEvent -= OnStartingBubble3ButtonChanged;
            bubbleCounterUI.ValueChanged -= OnBubbleCounterGUIChanged;

            foreach (ColorWeightPair cwp in levelData.colorWeights)
            {
                if (cwp.color == BubbleColorMask.Blue)
                {
                    cwp.WeightChangedEvent -= OnBlueWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Green)
                {
                    cwp.WeightChangedEvent -= OnGreenWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Red)
                {
                    cwp.WeightChangedEvent -= OnRedWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Yellow)
                {
                    cwp.WeightChangedEvent -= OnYellowWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Purple)
                {
                    cwp.WeightChangedEvent -= OnPurpleWeightChanged;
                }
                else if (cwp.color == BubbleColorMask.Teal)
                {
                    cwp.WeightChangedEvent -= OnTealWeightChanged;
                }
            }

            levelData.startingBubbles.Changed -= OnStartingBubbleChanged;
            levelData.BubbleCountChangedEvent -= OnBubbleCountChanged;
            levelData.StarScore1ChangedEvent -= OnStarScore1Changed;
            levelData.StarScore2ChangedEvent-= OnStarScore2Changed;
            levelData.StarScore3ChangedEvent -= OnStarScore3Changed;

            obstaclesPanelTab.onValueChanged.RemoveListener(OnObstacleTabValueChanged);
            randomsPanelTab.onValueChanged.RemoveListener(OnRandomsTabValueChanged);
            tuningPanelTab.onValueChanged.RemoveListener(OnTuningTabValueChanged);
        }

        /// <summary>
        /// A left click in the palette chooses the paint used with the left mouse button on the
        /// board.
        /// </summary>
        private void OnBasePaintableLeftClick(BasePaintable paintable)
        {
            activePaint1 = paintable;
        }

        private void OnBasePaintableRightClick(BasePaintable paintable)
        {
            activePaint2 = paintable;
        }

        /// <summary>
        /// Removes every listener Bind added so that none outlives this editor.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Unbind();
        }

        #region Update + Input Logic

        /// <summary>
        /// Each frame, ends hover on a replaced paint, then applies paints at the cell under the
        /// mouse. Once a paint has been applied and the left button is not held, it takes one undo
        /// snapshot.
        /// </summary>
        void Update()
        {
            // While the selection tool is active this skips painting, hover and the pending
            // snapshot alike.
            if(ViewModel.SelectionToolActive)
            {
                return;
            }

            // Uses Camera.main, not backgroundCamera, to map the mouse into world space before
            // finding the hex cell.
            Vector3 clickPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            VectorHex pos = board.GetIndexFromWorldPoint(clickPos);
            bool isValidPosition = board.IsValidGridPosition(pos);

            // Ends the hover of the previous left paint once a different one has been chosen,
            // whether or not the mouse is over the board.
            if (previousActivePaint1 != null && previousActivePaint1 != activePaint1 && previousActivePaint1.isHovering)
            {
                OnPaintableHoverExit(previousActivePaint1);
            }

            // With no left paint chosen, the frame ends here, so neither hover nor the snapshot
            // check runs and previousActivePaint1 is not updated.
            if(activePaint1 == null)
            {
                return;
            }

            if (isValidPosition)
            {

                // && binds tighter than ||, so this means (held and not clickOnly) or pressed this
                // frame. A drag paint applies every frame the button is held, while a clickOnly
                // paint applies only on the frame of the press.
                if (Input.GetMouseButton(0) && !activePaint1.clickOnly || Input.GetMouseButtonDown(0))
                {
                    OnPaintableClicked(activePaint1, pos);
                }
                else if (activePaint2 != null && (Input.GetMouseButton(1) && !activePaint2.clickOnly || Input.GetMouseButtonDown(1)))
                {
                    // The right paint is tried only when the left paint did not apply this frame,
                    // and it uses the same held-or-pressed rule.
                    OnPaintableClicked(activePaint2, pos);
                }

                // Hover always follows the left paint, even while the right button is painting.
                if (!activePaint1.isHovering)
                {
                    OnPaintableHoverEnter(activePaint1, pos);
                }
                else
                {
                    OnPaintableHoverStay(activePaint1, pos);
                }
            }
            else
            {
                // Leaving the board ends the hover state, so the next valid cell starts a new
                // hover enter.
                if (activePaint1.isHovering)
                {
                    OnPaintableHoverExit(activePaint1);
                }
            }

            // Recorded only after the hover handling, so the next frame can tell whether the left
            // paint was replaced.
            previousActivePaint1 = activePaint1;

            // A left-button drag yields one snapshot, taken on the first frame after release. A
            // right-button paint yields its snapshot in the same frame, because the left button is
            // not held.
            if (needToTakeUndoSnapshot && !Input.GetMouseButton(0))
            {
                needToTakeUndoSnapshot = false;
                IUndo undo = this;

                if (undo != null)
                {
                    undo.TakeSnapshot();
                }
            }
        }
        /// <summary>
        /// Set by any painting click and cleared when Update takes the snapshot.
        /// </summary>
        bool needToTakeUndoSnapshot;

        /// <summary>
        /// Every click marks a snapshot as pending before the paint edits the board.
        /// </summary>
        private void OnPaintableClicked(IPaintable paintable, VectorHex gridPosition)
        {
            needToTakeUndoSnapshot = true;
            paintable.OnClick(this, gridPosition);
        }

        private void OnPaintableHoverEnter(IPaintable paintable, VectorHex gridPosition)
        {
            paintable.OnHoverEnter(this, gridPosition);
        }

        private void OnPaintableHoverStay(IPaintable paintable, VectorHex gridPosition)
        {
            paintable.OnHoverStay(this, gridPosition);
        }

        private void OnPaintableHoverExit(IPaintable paintable)
        {
            paintable.OnHoverExit(this);
        }
        #endregion

        #region Button Logic

        public bool SaveAs()
        {
            return false;
        }

        /// <summary>
        /// Trims empty rows and scrolls before saving, so the stored rowCount reflects the trimmed
        /// board.
        /// </summary>
        public bool Save()
        {
            Trim();
            Bottom();
            // For an unnamed level the result of SaveAs is returned, and the shown SaveAs returns
            // false, so Test does not start play for a level that has never been named.
            if (string.IsNullOrEmpty(fileNameWithoutExt))
            {
                return SaveAs();
            }

            return Save(fileNameWithoutExt + LevelLoader.Instance.FileExtension);
        }

        /// <summary>
        /// Moves the bubble container so its y coordinate equals the board's maxY, keeping x and z.
        /// </summary>
        public void Top()
        {
            Vector3 temp = board.bubbleContainer.position;
            temp.y = board.maxY;
            board.bubbleContainer.position = temp;
        }

        /// <summary>
        /// Shifts the bubble container up by the amount GetScrollAmount returns for these
        /// arguments; it is relative to the current position.
        /// </summary>
        public void Bottom()
        {
            board.bubbleContainer.position += Vector3.up * board.GetScrollAmount(10, false);
        }

        /// <summary>
        /// Removes empty rows from the top and bottom of the board.
        /// </summary>
        public void Trim()
        {
            // Boards of one row or less are left as they are.
            if (board.rowCount <= 1)
            {
                return;
            }

            // Leading empty rows are removed only in an even count, which keeps the odd or even
            // index of every remaining row. Example: a first occupied row of 5 removes 4 rows, so
            // that row becomes row 1; a value of 1 removes nothing.
            int firstRow = board.firstOccupiedRow;

            if (firstRow >= 2)
            {
                if (firstRow % 2 != 0)
                {
                    firstRow--;
                }
                board.RemoveRows(0, firstRow);
            }

            // lastOccupiedRow is read after the top rows were removed, so it uses the new indices.
            // Example: 12 rows with the last occupied at 7 removes 4 rows starting at row 8.
            int lastRow = board.rowCount - 1;
            int totalRows = lastRow - board.lastOccupiedRow;
            board.RemoveRows(board.lastOccupiedRow + 1, totalRows);
        }

        /// <summary>
        /// Normalizes each randomizable bubble without choosing new colors. Null cells are skipped
        /// because the as-cast yields null.
        /// </summary>
        public virtual void Redraw()
        {
            IBubble[] bubbles = board.cells;
            foreach (IBubble randomBubble in bubbles)
            {
                IRandomizable r = randomBubble as IRandomizable;
                if (r != null)
                {
                    r.Normalize();
                }
            }
        }

        /// <summary>
        /// Resets each randomizer's active random bubble first, then asks every randomizable bubble
        /// to pick again.
        /// </summary>
        public virtual void Randomize()
        {
            foreach(ColorRandomizer colorRand in levelData.colorRandomizers)
            {
                colorRand.ResetActiveRandomBubble();
            }
            IBubble[] bubbles = board.cells;
            foreach (IBubble randomBubble in bubbles)
            {
                IRandomizable r = randomBubble as IRandomizable;
                if (r != null)
                {
                    r.Randomize();
                }
            }
        }

        /// <summary>
        /// Plays the level only when Save reports success, and uses the name that Save just stored.
        /// </summary>
        public virtual void Test()
        {
            if (Save())
            {
                TestLevel(fileNameWithoutExt);
            }
        }

        #endregion

        #region Event Listeners

        private void OnSaveButtonClicked()
        {
            Save();
        }

        private void OnSaveAsButtonClicked()
        {
            SaveAs();
        }

        private void OnLoadButtonClicked()
        {
        }

        private void OnNewButtonClicked()
        {
            New();
        }

        /// <summary>
        /// Clears the board, restores the default settings, and empties the file name, which sets
        /// levelIndex to 0. The stored lastLoadedLevel is not cleared.
        /// </summary>
        public virtual void New()
        {
            ClearBoard();
            SetDefaultLevelSettings();
            this.fileNameWithoutExt = string.Empty;
            levelName.text = fileNameWithoutExt;
        }

        private void OnClearButtonClicked()
        {
            ClearBoard();
        }

        /// <summary>
        /// Reads the cell array before Clear so the bubble GameObjects can still be destroyed
        /// afterwards. Unlike TryLoad, it does not resize the board.
        /// </summary>
        private void ClearBoard()
        {
            IBubble[] bubbles = board.cells;
            board.Clear();
            foreach (IBubble randomBubble in bubbles)
            {
                Destroy(randomBubble.gameObject);
            }
        }

        private void OnTopButtonClicked()
        {
            Top();
        }

        private void OnBottomButtonClicked()
        {
            Bottom();
        }

        private void OnRandomizeButtonClicked()
        {
            Randomize();
        }

        private void OnRedrawButtonClicked()
        {
            Redraw();
        }

        private void OnTrimButtonClicked()
        {
            Trim();
            Bottom();
        }

        private void OnPlayButtonClicked()
        {
            Test();
        }

        /// <summary>
        /// float.TryParse uses the current culture, so "1,5" parses in a culture with a comma
        /// decimal separator and fails in one with a dot. On failure the current weight is assigned
        /// to itself.
        /// </summary>
        private void OnBlueWeightInputWeightEditEnd(string text)
        {
            float result;
            if (float.TryParse(text, out result))
            {
                colorWeightPair[BubbleColorMask.Blue].weight = result;
            }
            else
            {
                colorWeightPair[BubbleColorMask.Blue].weight = colorWeightPair[BubbleColorMask.Blue].weight; // Reset
            }
        }

        private void OnGreenWeightInputWeightEditEnd(string text)
        {
            float result;
            if (float.TryParse(text, out result))
            {
                colorWeightPair[BubbleColorMask.Green].weight = result;
            }
            else
            {
                colorWeightPair[BubbleColorMask.Green].weight = colorWeightPair[BubbleColorMask.Green].weight; // Reset
            }
        }

        private void OnRedWeightInputWeightEditEnd(string text)
        {
            float result;
            if (float.TryParse(text, out result))
            {
                colorWeightPair[BubbleColorMask.Red].weight = result;
            }
            else
            {
                colorWeightPair[BubbleColorMask.Red].weight = colorWeightPair[BubbleColorMask.Red].weight; // Reset
            }
        }

        private void OnYellowWeightInputWeightEditEnd(string text)
        {
            float result;
            if (float.TryParse(text, out result))
            {
                colorWeightPair[BubbleColorMask.Yellow].weight = result;
            }
            else
            {
                colorWeightPair[BubbleColorMask.Yellow].weight = colorWeightPair[BubbleColorMask.Yellow].weight; // Reset
            }
        }

        private void OnPurpleWeightInputWeightEditEnd(string text)
        {
            float result;
            if (float.TryParse(text, out result))
            {
                colorWeightPair[BubbleColorMask.Purple].weight = result;
            }
            else
            {
                colorWeightPair[BubbleColorMask.Purple].weight = colorWeightPair[BubbleColorMask.Purple].weight; // Reset
            }
        }

        private void OnTealWeightInputWeightEditEnd(string text)
        {
            float result;
            if (float.TryParse(text, out result))
            {
                colorWeightPair[BubbleColorMask.Teal].weight = result;
            }
            else
            {
                colorWeightPair[BubbleColorMask.Teal].weight = colorWeightPair[BubbleColorMask.Teal].weight; // Reset
            }
        }

        /// <summary>
        /// The star score handlers follow the same pattern as the weight handlers, but with
        /// int.TryParse; on failure the current score is assigned to itself.
        /// </summary>
        private void OnStarScore1InputWeightEditEnd(string text)
        {
            int result;
            if (int.TryParse(text, out result))
            {
                levelData.starScore1 = result;
            }
            else
            {
                levelData.starScore1 = levelData.starScore1; // Reset
            }
        }

        private void OnStarScore2InputWeightEditEnd(string text)
        {
            int result;
            if (int.TryParse(text, out result))
            {
                levelData.starScore2 = result;
            }
            else
            {
                levelData.starScore2 = levelData.starScore2; // Reset
            }
        }

        private void OnStarScore3InputWeightEditEnd(string text)
        {
            int result;
            if (int.TryParse(text, out result))
            {
                levelData.starScore3 = result;
            }
            else
            {
                levelData.starScore3 = levelData.starScore3; // Reset
            }
        }

        /// <summary>
        /// Each starting-bubble button writes its own fixed index; the data's Changed event routes
        /// the value back to the button through OnStartingBubbleChanged.
        /// </summary>
        private void OnStartingBubble1ButtonChanged(BubbleColorMask color)
        {
            levelData.startingBubbles[0] = color;
        }

        private void OnStartingBubble2ButtonChanged(BubbleColorMask color)
        {
            levelData.startingBubbles[1] = color;
        }

        private void OnStartingBubble3ButtonChanged(BubbleColorMask color)
        {
            levelData.startingBubbles[2] = color;
        }

        /// <summary>
        /// The narrowing cast wraps in the default unchecked context. Example: 40000 becomes
        /// -25536.
        /// </summary>
        private void OnBubbleCounterGUIChanged(int value)
        {
            levelData.bubbleCount = (short)value;
        }

        /// <summary>
        /// ToString formats with the current culture, matching the culture float.TryParse uses when
        /// the field is edited.
        /// </summary>
        private void OnBlueWeightChanged(float value)
        {
            blueWeightInputField.text = value.ToString();
        }

        private void OnGreenWeightChanged(float value)
        {
            greenWeightInputField.text = value.ToString();
        }

        private void OnRedWeightChanged(float value)
        {
            redWeightInputField.text = value.ToString();
        }

        private void OnYellowWeightChanged(float value)
        {
            yellowWeightInputField.text = value.ToString();
        }

        private void OnPurpleWeightChanged(float value)
        {
            purpleWeightInputField.text = value.ToString();
        }

        private void OnTealWeightChanged(float value)
        {
            tealWeightInputField.text = value.ToString();
        }

        /// <summary>
        /// Routes a changed index to its button; indices other than 0 to 2 are ignored.
        /// </summary>
        private void OnStartingBubbleChanged(int index)
        {
            if (index == 0)
            {
                OnStartingBubble1Changed(levelData.startingBubbles[0]);
            }
            else if (index == 1)
            {
                OnStartingBubble2Changed(levelData.startingBubbles[1]);
            }
            else if (index == 2)
            {
                OnStartingBubble3Changed(levelData.startingBubbles[2]);
            }
        }

        private void OnStartingBubble1Changed(BubbleColorMask color)
        {
            startingBubble1Button.activeColorMask = color;
        }

        private void OnStartingBubble2Changed(BubbleColorMask color)
        {
            startingBubble2Button.activeColorMask = color;
        }

        private void OnStartingBubble3Changed(BubbleColorMask color)
        {
            startingBubble3Button.activeColorMask = color;
        }

        /// <summary>
        /// Keeps the counter control in step with levelData.bubbleCount after a load or a reset.
        /// </summary>
        private void OnBubbleCountChanged(int value)
        {
            bubbleCounterUI.value = value;
        }

        private void OnStarScore1Changed(int value)
        {
            starScore1InputField.text = value.ToString();
        }

        private void OnStarScore2Changed(int value)
        {
            starScore2InputField.text = value.ToString();
        }

        private void OnStarScore3Changed(int value)
        {
            starScore3InputField.text = value.ToString();
        }

        /// <summary>
        /// Each tab only shows or hides its own panel; nothing else changes with it.
        /// </summary>
        private void OnObstacleTabValueChanged(bool isOn)
        {
            obstaclesPanel.gameObject.SetActive(isOn);
        }

        private void OnRandomsTabValueChanged(bool isOn)
        {
            randomsPanel.gameObject.SetActive(isOn);
        }

        private void OnTuningTabValueChanged(bool isOn)
        {
            tuningPanel.gameObject.SetActive(isOn);
        }

        #endregion

        /// <summary>
        /// Holds the undo history for the board and is assigned once, at the end of Awake.
        /// </summary>
        public BoardTimeLord UndoTimeLord { get; private set; }

        /// <summary>
        /// Update calls this through IUndo once a paint stroke has ended, and Undo and Redo step
        /// through the snapshots taken this way.
        /// </summary>
        public void TakeSnapshot()
        {
            UndoTimeLord.TakeSnapshot();
        }

        public void Undo()
        {
            UndoTimeLord.Undo();
        }

        public void Redo()
        {
            UndoTimeLord.Redo();
        }
    }
}
