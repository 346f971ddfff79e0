/*
 * Runs the ZallaVan level editor on top of the generic editor. It fills new levels with default
 * wheel-segment weights and, on load, copies a loaded level's game mode, board text, rates,
 * weights and random-letter groups into the editor's own level data. On save it checks
 * random-letter bubble counts. Three toggles show or hide their panels, and a button flips a
 * static flag for red wrong letters. Random-letter groups live in levelData.randomLetterBubbles:
 * GetRandomLetterStringValue reads them, SetRandomLetterStringValue pads and writes them, and
 * Randomize turns them into shuffled static id lists before the base randomizer runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using Utils;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.ZallaVan.LevelEditor
{
    public class ZallaVanLevelEditor : GenericLevelEditor<LevelData>
    {
        /// <summary>
        /// Static, so the flag is shared by every instance of the class; RedLetterButtonClicked
        /// flips it and UpdateRedLetterText shows it on the button.
        /// </summary>
        public static bool m_editorShowRedLetters = true;
        /// <summary>
        /// Filled by Randomize. The key is the group index into randomLetterBubbles, and the value
        /// is that group's nonzero letter bubble ids in shuffled order.
        /// </summary>
        public static Dictionary<int, List<int>> m_randomLettersForEditor = new Dictionary<int, List<int>>();
        /// <summary>
        /// Also filled by Randomize, with 0 for each group index; both dictionaries are cleared at
        /// the start of every Randomize call.
        /// </summary>
        public static Dictionary<int, int> m_randomLetterIndexes = new Dictionary<int, int>();

        [SerializeField] private Button m_redLetterButton;
        [SerializeField] private Text m_redLetterButtonText;

        public Toggle zallavanPanelTab;
        public RectTransform zallavanPanel;
        public Toggle letterSwapperTab;
        public RectTransform letterSwapperPanel;
        public CWheelEditorData m_pZallaVanSaveLoad;
        public GameModeButton gameModeButton;
        public Toggle randomLetterTab;
        public RectTransform randomLetterPanel;
        public RandomLetterTextFieldSetter[] m_randomLetterTextfields;

        /// <summary>
        /// Bubble type id that Save counts as a random-letter bubble when checking group sizes.
        /// </summary>
        private const int RANDOM_LETTER_BUBBLE = 1009;

        /// <summary>
        /// Pushes each tab's current state onto its panel once, because onValueChanged fires only
        /// when a toggle's value changes, then sets the red-letter button text from the static
        /// flag.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            OnZallaVanTabValueChanged(zallavanPanelTab.isOn);
            OnLetterSwapperTabValueChanged(letterSwapperTab.isOn);
            OnRandomLetterTabValueChanged(randomLetterTab.isOn);
            UpdateRedLetterText();
        }

        /// <summary>
        /// Keeps the level's game mode and the mode button's display in step. It is also the
        /// handler for the button's GameModeChangedEvent, so a button change is written into
        /// levelData. With no levelData it logs and changes nothing.
        /// </summary>
        private void ChangeGameMode(GameMode newGameMode)
        {
            if (levelData == null)
            {
                LogIt.Error(this, "null levelData");
                return;
            }

            levelData.gameMode = newGameMode;
            gameModeButton.gameMode = newGameMode;
        }
        /// <summary>
        /// After the base defaults, sets regular mode, builds three fresh 24-slot weight arrays for
        /// the start, booster and IAP wheels, and refreshes the wheel UI. Each slot is indexed by a
        /// TypeEnum value cast to int, so any value outside 0 to 23 would throw
        /// IndexOutOfRangeException.
        /// </summary>
        protected override void SetDefaultLevelSettings()
        {
            base.SetDefaultLevelSettings();
            ChangeGameMode(GameMode.regular);

            // Start wheel weights add up to 100: 5×10 + 5×4.4 + 4×0.75 + 10 + 2 + 2 + 5×1 + 2×3.
            levelData.levelSettings.wheelSettingsStart.segmentWeights = new float[24];
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Star] = 10f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Coins] = 10f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Power_Boost] = 10f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Spell_Check] = 10f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Extra_Bubble] = 10f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Color_Blaster] = 4.4f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Wild_Blaster] = 4.4f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Picker] = 4.4f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Fill_Shot] = 4.4f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Bubble_Bomb] = 4.4f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Normal_3X] = 0.75f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Normal_4X] = 0.75f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Final_Shot_25] = 0.75f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Hammer_500] = 0.75f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Empty] = 10f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Free_Spin] = 2f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Sparker] = 2f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.ScratchPad] = 1f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Expert] = 1f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Chance] = 1f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Bust] = 1f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Master] = 1f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Trash_1K] = 3f;
            levelData.levelSettings.wheelSettingsStart.segmentWeights[(int)CWheelSegmentData.TypeEnum.Trash_2K] = 3f;

            // Booster wheel weights also add up to 100: 5×4.2 + 5×2 + 4×0.75 + 4 + 2×15 + 2×10 +
            // 2×5 + 1 + 2×0.5.
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights = new float[24];
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Star] = 4.2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Coins] = 4.2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Power_Boost] = 4.2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Spell_Check] = 4.2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Extra_Bubble] = 4.2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Color_Blaster] = 2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Wild_Blaster] = 2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Picker] = 2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Fill_Shot] = 2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Bubble_Bomb] = 2f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Normal_3X] = 0.75f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Normal_4X] = 0.75f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Final_Shot_25] = 0.75f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Hammer_500] = 0.75f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Empty] = 4f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Free_Spin] = 15f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Sparker] = 15f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.ScratchPad] = 10f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Expert] = 10f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Chance] = 5f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Bust] = 5f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Master] = 1f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Trash_1K] = 0.5f;
            levelData.levelSettings.wheelSettingsBoosters.segmentWeights[(int)CWheelSegmentData.TypeEnum.Trash_2K] = 0.5f;


            // IAP wheel weights add up to 84: twelve slots at 1, eight at 9, and four at 0
            // (Extra_Bubble, Color_Blaster and both Trash slots).
            levelData.levelSettings.wheelSettingsIAP.segmentWeights = new float[24];
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Star] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Coins] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Power_Boost] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Spell_Check] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Extra_Bubble] = 0f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Color_Blaster] = 0f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Wild_Blaster] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Picker] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Fill_Shot] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Bubble_Bomb] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Normal_3X] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Normal_4X] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Final_Shot_25] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Hammer_500] = 1f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Empty] = 9f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Free_Spin] = 9f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Sparker] = 9f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.ScratchPad] = 9f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Expert] = 9f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Chance] = 9f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Bust] = 9f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Master] = 9f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Trash_1K] = 0f;
            levelData.levelSettings.wheelSettingsIAP.segmentWeights[(int)CWheelSegmentData.TypeEnum.Trash_2K] = 0f;

            // Shows the new defaults in the wheel editor UI; TryLoad calls UpdateUI again after it
            // overwrites the weights.
            m_pZallaVanSaveLoad.UpdateUI(levelData);
        }

        /// <summary>
        /// Builds the editor level from a loaded one field by field. After the defaults, it copies
        /// the game mode, clue prompt, answer and the two super rates, then the three weight
        /// arrays, then the random-letter groups. It then refreshes the wheel UI and the letter
        /// text fields, calls UndoTimeLord.Reset, and finally returns the result of base.TryLoad.
        /// </summary>
        protected override bool TryLoad(LevelData loadedLevelData)
        {
            SetDefaultLevelSettings(); // Need to set defaults in case there isn't any saved ZallaVan data

            ChangeGameMode(loadedLevelData.gameMode);
            levelData.levelSettings.gameBoard.cluePrompt = loadedLevelData.levelSettings.gameBoard.cluePrompt;
            levelData.levelSettings.gameBoard.answer = loadedLevelData.levelSettings.gameBoard.answer;
            levelData.levelSettings.gameBoard.superFillRate = loadedLevelData.levelSettings.gameBoard.superFillRate;
            levelData.levelSettings.gameBoard.superDrainRate = loadedLevelData.levelSettings.gameBoard.superDrainRate;
            // Each loop copies only up to the shorter array. For example, 20 saved weights
            // overwrite slots 0 to 19 and leave slots 20 to 23 at their defaults; extra saved
            // weights are ignored.
            for (int i = 0; i < levelData.levelSettings.wheelSettingsStart.segmentWeights.Length && i < loadedLevelData.levelSettings.wheelSettingsStart.segmentWeights.Length; ++i)
            {
                levelData.levelSettings.wheelSettingsStart.segmentWeights[i] = loadedLevelData.levelSettings.wheelSettingsStart.segmentWeights[i];
            }
            for (int i = 0; i < levelData.levelSettings.wheelSettingsBoosters.segmentWeights.Length && i < loadedLevelData.levelSettings.wheelSettingsBoosters.segmentWeights.Length; ++i)
            {
                levelData.levelSettings.wheelSettingsBoosters.segmentWeights[i] = loadedLevelData.levelSettings.wheelSettingsBoosters.segmentWeights[i];
            }
            for (int i = 0; i < levelData.levelSettings.wheelSettingsIAP.segmentWeights.Length && i < loadedLevelData.levelSettings.wheelSettingsIAP.segmentWeights.Length; ++i)
            {
                levelData.levelSettings.wheelSettingsIAP.segmentWeights[i] = loadedLevelData.levelSettings.wheelSettingsIAP.segmentWeights[i];
            }
            m_pZallaVanSaveLoad.UpdateUI(levelData);
            // Assigned after the wheel UI refresh but before the text fields update, so
            // UpdatetextFields runs with the loaded groups already in levelData.
            levelData.randomLetterBubbles = loadedLevelData.randomLetterBubbles;

            if (m_randomLetterTextfields.Length > 0)
            {
                for (int i = 0; i < m_randomLetterTextfields.Length; i++)
                {
                    m_randomLetterTextfields[i].UpdatetextFields();
                }
            }
            UndoTimeLord.Reset();
            return base.TryLoad(loadedLevelData);
        }
        /// <summary>
        /// Writes the wheel data and runs the base save first. It then checks that, for each
        /// random-letter group used on the board, the number of bubbles tagged with that group
        /// equals the number of its letters not set to "?". A mismatch makes the method return
        /// false, but the check comes after base.Save and does not undo that call. With no bubbles
        /// or no groups, the check is skipped and the base result is returned.
        /// </summary>
        public override bool Save(string fileName)
        {
            m_pZallaVanSaveLoad.Save(levelData);
            bool saved = base.Save(fileName);
            bool hasRandomLetterError = false;
            string errorMessage = string.Empty;
            if (levelData.bubbles != null && levelData.bubbles.Count > 0 && levelData.randomLetterBubbles != null && levelData.randomLetterBubbles.Length > 0)
            {
                Dictionary<int, int> bubbleCounts = new Dictionary<int, int>();
                for (int i = 0; i < levelData.bubbles.Count; i++)
                {
                    if (levelData.bubbles[i].bubbleType == RANDOM_LETTER_BUBBLE)
                    {
                        Dictionary<string, object> bubbleData = levelData.bubbles[i].bubbleData;
                        // Only bubbles whose data carries the group key are counted;
                        // Convert.ToInt32 also accepts boxed numeric types other than int.
                        if (bubbleData.ContainsKey("zallavan_randomletterindex"))
                        {
                            int randomLetterIndex = Convert.ToInt32(bubbleData["zallavan_randomletterindex"]);
                            if (bubbleCounts.ContainsKey(randomLetterIndex))
                            {
                                bubbleCounts[randomLetterIndex]++;
                            }
                            else
                            {
                                bubbleCounts.Add(randomLetterIndex, 1);
                            }
                        }
                    }
                }

                if (bubbleCounts.Count > 0)
                {
                    foreach (KeyValuePair<int, int> pair in bubbleCounts)
                    {
                        // Group indexes past the end of randomLetterBubbles are skipped. Groups
                        // that no bubble uses are never checked, since only keys from bubbleCounts
                        // are visited.
                        if (levelData.randomLetterBubbles.Length > pair.Key)
                        {
                            int expectedCount = 0;
                            List<RandomLetterInfo> letterList = levelData.randomLetterBubbles[pair.Key].LetterList;
                            for (int j = 0; j < letterList.Count; j++)
                            {
                                string letterValue = letterList[j].LetterValueString;
                                // A letter counts unless it is exactly "?", so null or empty
                                // entries count too. Example: letters A, B, ?, ? give
                                // expectedCount 2; three bubbles with that index give "Too many",
                                // and one gives "Too few".
                                if (string.IsNullOrEmpty(letterValue) || letterValue != "?")
                                {
                                    expectedCount++;
                                }
                            }

                            // When several groups fail, hasRandomLetterError stays true and
                            // errorMessage holds the text for the last failing group visited.
                            if (expectedCount > pair.Value)
                            {
                                hasRandomLetterError = true;
                                errorMessage = "Too few random letter bubbles - Index = " + pair.Key + ". Got " + pair.Value + " was expecting " + expectedCount;
                            }
                            else if (expectedCount < pair.Value)
                            {
                                hasRandomLetterError = true;
                                errorMessage = "Too many random letter bubbles - Index = " + pair.Key + ". Got " + pair.Value + " was expecting " + expectedCount;
                            }
                        }
                    }
                }
            }

            if (hasRandomLetterError)
            {
                return false;
            }
            return saved;
        }

        /// <summary>
        /// Hands the level to the gameplay scene through named configuration keys, marked as a test
        /// run by file name, then loads that scene.
        /// </summary>
        protected override void TestLevel(string fileNameWithoutExt)
        {
            BaseGameInitializer.SetLevelConfiguration("gameMode", levelData.gameMode);
            BaseGameInitializer.SetLevelConfiguration("isTesting", true);
            BaseGameInitializer.SetLevelConfiguration("levelFileName", fileNameWithoutExt);
            // Items are not specified
            BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_MegaSpin", false);
            BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_PlusBubbles", false);
            BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_SpellCheck", false);
            BaseGameInitializer.PlayLevel(Scenes.Gameplay.Name);
        }

        /// <summary>
        /// Every listener added here is removed in Unbind, so the two methods must be changed
        /// together.
        /// </summary>
        protected override void Bind()
        {
            base.Bind();
            zallavanPanelTab.onValueChanged.AddListener(OnZallaVanTabValueChanged);
            letterSwapperTab.onValueChanged.AddListener(OnLetterSwapperTabValueChanged);
            randomLetterTab.onValueChanged.AddListener(OnRandomLetterTabValueChanged);
            gameModeButton.GameModeChangedEvent += ChangeGameMode;
            m_redLetterButton.onClick.AddListener(RedLetterButtonClicked);
        }

        protected override void Unbind()
        {
            zallavanPanelTab.onValueChanged.RemoveListener(OnZallaVanTabValueChanged);
            letterSwapperTab.onValueChanged.RemoveListener(OnLetterSwapperTabValueChanged);
            m_redLetterButton.onClick.RemoveListener(RedLetterButtonClicked);
            randomLetterTab.onValueChanged.RemoveListener(OnRandomLetterTabValueChanged);
            gameModeButton.GameModeChangedEvent -= ChangeGameMode;
            base.Unbind();
        }

        private void OnZallaVanTabValueChanged(bool isOn)
        {
            zallavanPanel.gameObject.SetActive(isOn);
        }

        private void OnLetterSwapperTabValueChanged(bool isOn)
        {
            letterSwapperPanel.gameObject.SetActive(isOn);
        }
        private void OnRandomLetterTabValueChanged(bool isOn)
        {
            randomLetterPanel.gameObject.SetActive(isOn);
        }

        /// <summary>
        /// Returns "?" when there are no groups or either index is past the end, which is the same
        /// text a blank padded entry holds.
        /// </summary>
        public string GetRandomLetterStringValue(int randomLetterIndex, int randomLetterInputFieldIndex)
        {
            string returnValue = "?";
            if (levelData.randomLetterBubbles != null &&
                levelData.randomLetterBubbles.Length > randomLetterIndex &&
                levelData.randomLetterBubbles[randomLetterIndex].LetterList.Count > randomLetterInputFieldIndex)
            {
                returnValue = levelData.randomLetterBubbles[randomLetterIndex].LetterList[randomLetterInputFieldIndex].LetterValueString;
            }
            return returnValue;
        }

        /// <summary>
        /// Writes one letter of one group. It copies the groups into a list, pads the list to
        /// MAX_RANDOM_LETTERS_TYPES groups, and pads each group's LetterList to MAX_LETTERS entries
        /// of "?". It then sets the chosen entry's id, correct-letter flag and text, and stores the
        /// list back as a new array. Returns false and logs a warning only when an index is at or
        /// above its maximum.
        /// </summary>
        public bool SetRandomLetterStringValue(int randomLetterIndex, int randomLetterInputFieldIndex, string newValue)
        {
            bool retVal = false;
            int maxRandomLetterIndex = RandomLetterData.MAX_RANDOM_LETTERS_TYPES;
            int maxLetters = RandomLetterData.MAX_LETTERS;
            if (randomLetterIndex < maxRandomLetterIndex && randomLetterInputFieldIndex < maxLetters)
            {
                List<RandomLetterData> LetterDataList = new List<RandomLetterData>();
                // A null array starts from an empty list, so the first edit on a new level creates
                // all groups at once.
                if (levelData.randomLetterBubbles != null)
                {
                    LetterDataList = new List<RandomLetterData>(levelData.randomLetterBubbles);
                }

                if (LetterDataList.Count < maxRandomLetterIndex)
                {
                    int currentListSize = LetterDataList.Count;
                    int difference = maxRandomLetterIndex - currentListSize;
                    for (int i = 0; i < difference; i++)
                    {
                        RandomLetterData blankLetterData;
                        blankLetterData = new RandomLetterData();
                        blankLetterData.LetterList = new List<RandomLetterInfo>();
                        for (int j = 0; j < maxLetters; j++)
                        {
                            blankLetterData.LetterList.Add(RandomLetterInfo.GetInstance(0, false, "?"));
                        }
                        LetterDataList.Add(RandomLetterData.GetClone(blankLetterData));
                    }
                }

                for (int i = 0; i < maxRandomLetterIndex; i++)
                {
                    // Groups that already exist but are shorter than MAX_LETTERS are padded too,
                    // so the entry lookup below stays within the list.
                    if (LetterDataList[i].LetterList.Count < maxLetters)
                    {                        
                        int currentListSize = LetterDataList[i].LetterList.Count;
                        int difference = maxLetters - currentListSize;
                        int blanksAdded = 0;
                        while (blanksAdded < difference)
                        {
                            LetterDataList[i].LetterList.Add(RandomLetterInfo.GetInstance(0, false, "?"));
                            blanksAdded++;
                        }
                    }
                }
                RandomLetterInfo dataRef = LetterDataList[randomLetterIndex].LetterList[randomLetterInputFieldIndex];
                dataRef.LetterBubbleId = RandomLetterInfo.GetLetterBubbleIdFromString(newValue);
                dataRef.IsCorrectLetter = IsPartOfAnswer(newValue);
                dataRef.LetterValueString = newValue;
                // Writing dataRef back keeps the change even if RandomLetterInfo is a value type,
                // where dataRef would be a copy.
                LetterDataList[randomLetterIndex].LetterList[randomLetterInputFieldIndex] = dataRef;

                retVal = true;
                // Replaced as a whole array, so randomLetterBubbles.Length equals
                // MAX_RANDOM_LETTERS_TYPES after any successful call.
                levelData.randomLetterBubbles = LetterDataList.ToArray();
            }

            if (!retVal)
            {
                LogIt.Warn(this, "SetRandomLetterStringValue() has failed.  Values are probably out of range.");
            }


            return retVal;
        }

        /// <summary>
        /// The correct-letter flag is computed when a letter is written, from the answer held in
        /// levelData at that moment.
        /// </summary>
        private bool IsPartOfAnswer(string value)
        {
            return levelData.levelSettings.gameBoard.answer.Contains(value);
        }

        /// <summary>
        /// Flips the static flag and relabels the button. It then assigns each LetterBubble on the
        /// board its own wrongLetter value.
        /// </summary>
        private void RedLetterButtonClicked(){
            m_editorShowRedLetters = !m_editorShowRedLetters;
            UpdateRedLetterText();
            if (board.cells.Length > 0)
            {
                for (int i = 0; i < board.cells.Length; i++)
                {
                    LetterBubble lb = board.cells[i] as LetterBubble;
                    if (lb != null)
                    {
                        lb.wrongLetter = lb.wrongLetter;
                    }
                }
            }
        }


        /// <summary>
        /// The label mirrors m_editorShowRedLetters; it is set at Start and after each button
        /// click.
        /// </summary>
        private void UpdateRedLetterText(){
            if (m_editorShowRedLetters)
            {
                m_redLetterButtonText.text = "Wrong Letters Red - On";
            }
            else
            {
                m_redLetterButtonText.text = "Wrong Letters Red - Off";
            }


        }
        /// <summary>
        /// Before the base randomizer runs, rebuilds both static tables from the level's groups.
        /// Each group index gets a counter of 0 and a list of its letter bubble ids, with id 0 left
        /// out, shuffled by MiscUtils.ShuffleList. Example: a group with ids 5, 0, 7 gives a
        /// two-item list holding 5 and 7 in either order.
        /// </summary>
        public override void Randomize()
        {
            m_randomLetterIndexes.Clear();
            m_randomLettersForEditor.Clear();
            // A new level has no groups (randomLetterBubbles null) until a letter field is edited.
            for (int i = 0; levelData.randomLetterBubbles != null && i < levelData.randomLetterBubbles.Length; i++)
            {
                m_randomLetterIndexes.Add(i,0);
                List<int> letterBubblesIDs = new List<int>();
                if (levelData.randomLetterBubbles[i].LetterList.Count > 0)
                {
                    for (int j = 0; j < levelData.randomLetterBubbles[i].LetterList.Count; j++)
                    {
                        if (levelData.randomLetterBubbles[i].LetterList[j].LetterBubbleId != 0)
                        {
                            letterBubblesIDs.Add(levelData.randomLetterBubbles[i].LetterList[j].LetterBubbleId);
                        }
                    }
                }
                m_randomLettersForEditor.Add(i , letterBubblesIDs);
                Utils.MiscUtils.ShuffleList(m_randomLettersForEditor[i]);
            }
            base.Randomize();
        }

    }
}
