// The LevelEditor scene's inspector values beyond what the wiring sets: the camera, the brush
// palette, the second and third starting-bubble buttons, the wheel and random-letter fields, the
// selection box's line, the keyboard shortcuts, the icon database and the scene's prefab assets.
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.ZallaVan;
using QuameVio.ZallaVan.LevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
	public static class LevelEditorScene
	{
		/// <summary>
		/// s_colors and s_colorNames are parallel arrays: index i pairs a colour with its name, so
		/// both must keep the same order and length. For example, index 2 gives BubbleColorMask.Red
		/// and "Red". The pairs name the colour brushes and the starting-bubble icons.
		/// </summary>
		static readonly BubbleColorMask[] s_colors = { BubbleColorMask.Blue, BubbleColorMask.Green, BubbleColorMask.Red, BubbleColorMask.Yellow, BubbleColorMask.Purple, BubbleColorMask.Teal };
		static readonly string[] s_colorNames = { "Blue", "Green", "Red", "Yellow", "Purple", "Teal" };

		/// <summary>
		/// Setup reads the editor from roots[0], so that root must carry a ZallaVanLevelEditor
		/// whose tabs, panels and buttons are already assigned, because they are dereferenced
		/// below. Every brush adds its name to iconKeys, so all brushes must be made before the
		/// icon database is built from that list.
		/// </summary>
		public static void Setup(GameObject[] roots)
		{
			// If roots[0] has no ZallaVanLevelEditor, editor is null and the next line throws.
			ZallaVanLevelEditor editor = roots[0].GetComponent<ZallaVanLevelEditor>();
			Transform root = editor.transform;

			// An orthographic camera that shows the 11 columns of the board, as in the Gameplay scene.
			Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
			camera.tag = "MainCamera";
			camera.orthographicSize = Bubbles.CameraSize;
			// A z of -10 puts the camera in front of content at z 0.
			camera.transform.position = new Vector3(0f, 0f, -10f);
			new GameObject("EventSystem").AddComponent<EventSystem>();

			SceneTable.Get<Transform>(editor, "boardPlacement").position = new Vector3(-5.5f, 9f, 0f);
			// The drawer prefab comes through Asset, and its two circle prefabs are Asset calls of
			// their own nested inside the builder.
			SceneTable.Set(editor, "boardGridDrawerPrefab", Asset("ZallaVanBoardGridDrawer", () =>
			{
				GameObject go = new GameObject("ZallaVanBoardGridDrawer");
				ZallaVanBoardGridDrawer drawer = go.AddComponent<ZallaVanBoardGridDrawer>();
				drawer.circle1Prefab = Asset("GridCircle1", () => new GameObject("GridCircle1", typeof(SpriteRenderer)));
				drawer.circle2Prefab = Asset("GridCircle2", () => new GameObject("GridCircle2", typeof(SpriteRenderer)));
				drawer.evenSegmentColor = new Color(0.5f, 0.5f, 0.5f, 1f);
				drawer.oddSegmentColor = new Color(0.3f, 0.3f, 0.6f, 1f);
				// Both row segment colours have zero alpha.
				drawer.evenRowSegmentColor = new Color(0f, 0f, 0f, 0f);
				drawer.oddRowSegmentColor = new Color(0.1f, 0.1f, 0.1f, 0f);
				return go;
			}).GetComponent<ZallaVanBoardGridDrawer>());
			editor.m_bubbleDatabase = Bubbles.EditorDatabase();

			// The tabs switch one panel on at a time, the obstacles panel first. The tuning panel
			// holds the level's numbers, the ZallaVan panel the wheels, clue, answer and game mode.
			ToggleGroup tabs = Child<ToggleGroup>(root, "Tabs");
			// Each of the six tabs moves under the Tabs object and joins its ToggleGroup. Turning
			// one tab on then turns the others in the group off.
			foreach (Toggle tab in new[] { editor.obstaclesPanelTab, editor.randomsPanelTab, editor.tuningPanelTab, editor.zallavanPanelTab, editor.letterSwapperTab, editor.randomLetterTab })
			{
				tab.transform.SetParent(tabs.transform, false);
				tab.group = tabs;
			}
			// The obstacles tab is switched on after all six tabs have joined the group.
			editor.obstaclesPanelTab.isOn = true;
			// SetParent with worldPositionStays false keeps each control's local layout under its
			// new parent.
			foreach (Component c in new Component[] { editor.blueWeightInputField, editor.greenWeightInputField, editor.redWeightInputField, editor.yellowWeightInputField,
				editor.purpleWeightInputField, editor.tealWeightInputField, editor.startingBubble1Button, editor.bubbleCounterUI,
				editor.starScore1InputField, editor.starScore2InputField, editor.starScore3InputField })
				c.transform.SetParent(editor.tuningPanel, false);
			editor.m_pZallaVanSaveLoad.transform.SetParent(editor.zallavanPanel, false);
			editor.gameModeButton.transform.SetParent(editor.zallavanPanel, false);

			// The brushes: colours, removers and rows on the obstacles tab, the random colours on
			// the randoms tab (siblings, one for each randomizer of the level, in order).
			List<string> iconKeys = new List<string>();
			Transform obstacles = editor.obstaclesPanel;
			for (int i = 0; i < s_colors.Length; i++)
			{
				// Each colour gets a brush named after it, for example "Blue", and that name also
				// becomes its icon key.
				ColoredBubblePaintable paint = Paintable<ColoredBubblePaintable>(obstacles, s_colorNames[i], iconKeys);
				paint.bubbleType = BubbleType.Colored;
				paint.color = s_colors[i];
			}
			// The remove and layer-remove brushes are kept in locals so the keyboard shortcuts can
			// be given them at the end.
			RemoveBubblePaintable remove = Paintable<RemoveBubblePaintable>(obstacles, "Remove", iconKeys);
			RemoveBubbleLayerPaintable removeLayer = Paintable<RemoveBubbleLayerPaintable>(obstacles, "RemoveLayer", iconKeys);
			removeLayer.bubbleType = BubbleType.Colored;
			// Both row brushes share this one preview prefab.
			GameObject rowsPreview = Asset("RowsPreview", () => new GameObject("RowsPreview", typeof(SpriteRenderer)));
			SceneTable.Set(Paintable<PlusTwoBubblesPaintable>(obstacles, "PlusTwoRows", iconKeys), "previewPrefab", rowsPreview);
			SceneTable.Set(Paintable<MinusTwoBubblesPaintable>(obstacles, "MinusTwoRows", iconKeys), "previewPrefab", rowsPreview);

			// A brush for each special bubble type that has no brush of its own, and the brushes
			// that set a bubble's cover, direction, lives, on/off, state, letter, food, ingredient,
			// speaker and firework; the letter-swapper panel paints a letter on a swapper bubble.
			var ownBrushes = new HashSet<Type> { typeof(CoverBubble), typeof(SmokeBubble), typeof(ZallaVanVanishingBubble), typeof(FoodBubble), typeof(IngredientBubble),
				typeof(MovingSteelBubble), typeof(RetractableSpikeBubble), typeof(VanishingBubble), typeof(FireworkBubble), typeof(LetterSwapperBubble),
				typeof(MultiHitWildcardBubble), typeof(SpeakerBubble) };
			// SpecialBubbles maps a type id to a bubble type. Types in ownBrushes are skipped here
			// because they get configured brushes below. Every other type gets a plain brush named
			// after the type's Name, with its id as bubbleType.
			foreach (KeyValuePair<int, Type> special in Bubbles.SpecialBubbles())
				if (!ownBrushes.Contains(special.Value))
					Paintable<BubblePaintable>(obstacles, special.Value.Name, iconKeys).bubbleType = special.Key;
			Brush<CoverBubblePaintable>(obstacles, "Cover", typeof(CoverBubble), iconKeys);
			Brush<FoodBubblePaintable>(obstacles, "Food", typeof(FoodBubble), iconKeys);
			Brush<IngredientBubblePaintable>(obstacles, "Ingredient", typeof(IngredientBubble), iconKeys);
			Brush<SpeakerBubblePaintable>(obstacles, "Speaker", typeof(SpeakerBubble), iconKeys).m_direction = 1;
			// One brush per Direction value, named "MovingSteel" plus the value's name.
			foreach (MovingSteelBubble.Direction direction in Enum.GetValues(typeof(MovingSteelBubble.Direction)))
				Brush<MovingSteelBubblePaintable>(obstacles, "MovingSteel" + direction, typeof(MovingSteelBubble), iconKeys).direction = direction;
			// Three brushes, MultiHitWildcard1 to MultiHitWildcard3, with liveStates 1, 2 and 3.
			for (int lives = 1; lives <= 3; lives++)
				Brush<MultiHitWildBubblePaintable>(obstacles, "MultiHitWildcard" + lives, typeof(MultiHitWildcardBubble), iconKeys).liveStates = lives;
			// Three brushes, Smoke0 to Smoke2, with state 0, 1 and 2.
			for (int state = 0; state < 3; state++)
				Brush<SmokeBubblePaintable>(obstacles, "Smoke" + state, typeof(SmokeBubble), iconKeys).state = state;
			// There are two passes. true gives the "On" brushes and FireworkLeft with m_shootLeft
			// set; false gives the "Off" brushes and FireworkRight.
			foreach (bool on in new[] { true, false })
			{
				string onOff = on ? "On" : "Off";
				Brush<RetractableSpikeBubblePaintable>(obstacles, "RetractableSpike" + onOff, typeof(RetractableSpikeBubble), iconKeys).isOn = on;
				Brush<VanishingBubblePaintable>(obstacles, "Vanishing" + onOff, typeof(VanishingBubble), iconKeys).isOn = on;
				Brush<ZallaVanVanishingBubblePaintable>(obstacles, "ZallaVanVanishing" + onOff, typeof(ZallaVanVanishingBubble), iconKeys).isOn = on;
				Brush<FireworkBubblePaintable>(obstacles, "Firework" + (on ? "Left" : "Right"), typeof(FireworkBubble), iconKeys).m_shootLeft = on;
			}
			// The loop runs over 26 letters, A to Z. Each letter gets a random-letter-typed brush
			// on the obstacles panel and a letter-swapper brush on the letter-swapper panel.
			for (char letter = 'A'; letter <= 'Z'; letter++)
			{
				LetterBubblePaintable paint = Paintable<LetterBubblePaintable>(obstacles, "Letter" + letter, iconKeys);
				paint.bubbleType = Bubbles.RandomLetterBubble;
				paint.letter = letter;
				Brush<LetterBubblePaintable>(editor.letterSwapperPanel, "LetterSwapper" + letter, typeof(LetterSwapperBubble), iconKeys).letter = letter;
			}

			Transform randoms = Child<RectTransform>(editor.randomsPanel, "RandomPaintables");
			// Each RandomType value gets a RandomBubblePaintable with six colour input fields and
			// a method button with its text. It also gets two complement brushes as children:
			// Once, and BY_POINT for the "Each" brush, keyed for example "Random" + type +
			// "ComplementEach".
			foreach (RandomType type in Enum.GetValues(typeof(RandomType)))
			{
				RandomBubblePaintable paint = Paintable<RandomBubblePaintable>(randoms, "Random" + type, iconKeys);
				paint.bubbleType = BubbleType.Colored;
				Transform t = paint.transform;
				paint.blueInputField = Child<InputField>(t, "Blue");
				paint.redInputField = Child<InputField>(t, "Red");
				paint.greenInputField = Child<InputField>(t, "Green");
				paint.yellowInputField = Child<InputField>(t, "Yellow");
				paint.purpleInputField = Child<InputField>(t, "Purple");
				paint.tealInputField = Child<InputField>(t, "Teal");
				paint.randomMethodButton = Child<Button>(t, "RandomMethod");
				paint.randomMethodButtonText = Child<Text>(paint.randomMethodButton.transform, "Text");
				paint.randomComplementOnce = Paintable<RandomComplementBubblePaintable>(t, "Random" + type + "ComplementOnce", iconKeys);
				paint.randomComplementOnce.bubbleType = BubbleType.Colored;
				paint.randomComplementOnce.randomComplementMethod = RandomComplementMethod.Once;
				paint.randomComplementEach = Paintable<RandomComplementBubblePaintable>(t, "Random" + type + "ComplementEach", iconKeys);
				paint.randomComplementEach.bubbleType = BubbleType.Colored;
				paint.randomComplementEach.randomComplementMethod = RandomComplementMethod.BY_POINT;
			}

			// A random-letter brush for each random-letter group, beside the group's letter fields.
			for (int i = 0; i < RandomLetterData.MAX_RANDOM_LETTERS_TYPES; i++)
			{
				// m_randomIndex i ties brush i to random-letter group i, the same index given to
				// setter i further down.
				RandomLetterBubblePaintable paint = Paintable<RandomLetterBubblePaintable>(editor.randomLetterPanel, "RandomLetter" + i, iconKeys);
				paint.bubbleType = Bubbles.RandomLetterBubble;
				paint.m_randomIndex = i;
			}

			// Every collected key gets a blank sprite named after it. The dictionary indexer
			// overwrites rather than throws, so a repeated key would keep one entry.
			LevelEditorIconDatabase icons = ScriptableObject.CreateInstance<LevelEditorIconDatabase>();
			Dictionary<string, Sprite> iconSprites = new Dictionary<string, Sprite>();
			foreach (string key in iconKeys)
				iconSprites[key] = Blank(key);
			SceneTable.Set(icons, "m_icons", iconSprites);
			// A blank sprite named "Default" is stored as m_defaultIcon.
			SceneTable.Set(icons, "m_defaultIcon", Blank("Default"));
			editor.iconDatabase = icons;

			// Three starting-bubble buttons, each with an icon per colour it cycles through.
			editor.startingBubble2Button = Child<StartingBubbleButton>(editor.tuningPanel, "startingBubble2Button");
			editor.startingBubble3Button = Child<StartingBubbleButton>(editor.tuningPanel, "startingBubble3Button");
			// Button 1 comes from the editor, and buttons 2 and 3 are made just above. colorName
			// is created only when it is missing. Each button ends with seven inactive icons:
			// RANDOM plus the six colours.
			foreach (StartingBubbleButton button in new[] { editor.startingBubble1Button, editor.startingBubble2Button, editor.startingBubble3Button })
			{
				if (button.colorName == null) button.colorName = Child<Text>(button.transform, "colorName");
				button.icons = new Dictionary<BubbleColorMask, GameObject>();
				button.icons[BubbleColorMask.RANDOM] = Icon(button.transform, "RANDOM");
				for (int i = 0; i < s_colors.Length; i++)
					button.icons[s_colors[i]] = Icon(button.transform, s_colorNames[i]);
			}

			// The prize wheels' 24 weights each, and the random-letter groups' 6 letters each.
			CWheelEditorData wheels = editor.m_pZallaVanSaveLoad;
			// Each wheel gets 24 input fields, named for example WheelStart0 to WheelStart23.
			wheels.m_pWheelStart = Fields(wheels.transform, "WheelStart", 24);
			wheels.m_pWheelSupers = Fields(wheels.transform, "WheelSupers", 24);
			wheels.m_pWheelIAP = Fields(wheels.transform, "WheelIAP", 24);
			// The array has one setter per random-letter group. Setter i gets the editor, index i,
			// and six fields m_letterField1 to m_letterField6 taken from children named Letter1 to
			// Letter6.
			editor.m_randomLetterTextfields = new RandomLetterTextFieldSetter[RandomLetterData.MAX_RANDOM_LETTERS_TYPES];
			for (int i = 0; i < editor.m_randomLetterTextfields.Length; i++)
			{
				RandomLetterTextFieldSetter setter = Child<RandomLetterTextFieldSetter>(editor.randomLetterPanel, "RandomLetterFields" + i);
				SceneTable.Set(setter, "m_levelEditor", editor);
				SceneTable.Set(setter, "m_randomLetterIndex", i);
				for (int j = 1; j <= 6; j++)
					SceneTable.Set(setter, "m_letterField" + j, Child<InputField>(setter.transform, "Letter" + j));
				editor.m_randomLetterTextfields[i] = setter;
			}

			// The selection box draws with a line on a child.
			SelectionBoxView selectionBox = SceneTable.Get<SelectionBoxView>(SceneTable.Get<LevelEditorView>(editor, "m_view"), "m_selectionBoxView");
			// A LineRenderer child named "Line" is added under the selection box; the returned
			// component is not kept.
			Child<LineRenderer>(selectionBox.transform, "Line");

			// The shortcuts object sits at the scene root with a background SpriteRenderer child,
			// and gets the editor and the two remove brushes made earlier.
			LevelEditorKeyboardShortcuts shortcuts = new GameObject("LevelEditorKeyboardShortcuts").AddComponent<LevelEditorKeyboardShortcuts>();
			shortcuts.levelEditor = editor;
			shortcuts.background = Child<SpriteRenderer>(shortcuts.transform, "background");
			shortcuts.m_removeBubblePaintable = remove;
			shortcuts.m_removeBubbleLayerPaintable = removeLayer;
		}

		/// <summary>
		/// The name is used three ways: as the object's name, as its m_iconKey and as an entry in
		/// iconKeys. That entry is how the icon database later gets a sprite for each brush. The
		/// added EventTrigger sits on each brush object.
		/// </summary>
		static T Paintable<T>(Transform parent, string name, List<string> iconKeys) where T : BasePaintable
		{
			T paint = Child<T>(parent, name);
			paint.gameObject.AddComponent<EventTrigger>();
			SceneTable.Set(paint, "m_iconKey", name);
			iconKeys.Add(name);
			return paint;
		}

		/// <summary>
		/// Brush is Paintable plus a bubbleType taken from Bubbles.TypeId of the given bubble
		/// class.
		/// </summary>
		static T Brush<T>(Transform parent, string name, Type bubble, List<string> iconKeys) where T : BubblePaintable
		{
			T paint = Paintable<T>(parent, name, iconKeys);
			paint.bubbleType = Bubbles.TypeId(bubble);
			return paint;
		}

		/// <summary>
		/// Icon adds an Image child with a blank sprite named after it and starts it inactive. It
		/// returns the object rather than the Image.
		/// </summary>
		static GameObject Icon(Transform parent, string name)
		{
			Image image = Child<Image>(parent, name);
			image.sprite = Blank(name);
			image.gameObject.SetActive(false);
			return image.gameObject;
		}

		/// <summary>
		/// Fields makes count input fields named name followed by an index starting at 0. For
		/// example, count 24 gives name0 to name23.
		/// </summary>
		static InputField[] Fields(Transform parent, string name, int count)
		{
			InputField[] fields = new InputField[count];
			for (int i = 0; i < count; i++)
				fields[i] = Child<InputField>(parent, name + i);
			return fields;
		}

		/// <summary>
		/// Blank makes a sprite from a new 1×1 texture, covering its full rect with a centred
		/// pivot, and names it so icons can be told apart.
		/// </summary>
		static Sprite Blank(string name)
		{
			Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		// A prefab asset of the scene: a template that Instantiate copies.
		static GameObject Asset(string name, Func<GameObject> build)
		{
			// The same "LevelEditor/" path is used to register the builder and to load the prefab.
			EngineHost.RegisterPrefab("LevelEditor/" + name, build);
			return Resources.Load<GameObject>("LevelEditor/" + name);
		}

		/// <summary>
		/// Child always creates a new object, even if a child with that name already exists.
		/// </summary>
		static T Child<T>(Transform parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			// A new object gets a RectTransform only under a RectTransform parent, so UI branches
			// stay RectTransform all the way down.
			if (parent is RectTransform) go.AddComponent<RectTransform>();
			go.transform.SetParent(parent, false);
			// GetComponent is checked first because asking for a component the object already has,
			// such as its RectTransform, must return that one instead of adding another.
			T component = go.GetComponent<T>();
			if (component == null) component = go.AddComponent<T>();
			return component;
		}
	}
}
