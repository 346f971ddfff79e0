// The gameplay prefabs and assets that the Unity project holds and the Gameplay scene references: the
// bubble database with its bubble prefabs and their art, the board, the launcher (queue, thrower, aim
// line, shot counter), the word board, the shooter and the HUD, the boosters and the wheel's wedges,
// the guess-a-letter step and the letter keys of the two keyboards.
// Physics layers as the code casts them: 8 border (the board's ceiling), 9 queue (the launcher),
// 11 wall, 12 bubble.
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using SmoothMoves;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public static class Bubbles
	{
		const string Folder = "Gameplay/";
		const string IsOn = "IsOn";
		const int BorderLayer = 8, QueueLayer = 9, WallLayer = 11, BubbleLayer = 12;

		// Bubble type ids the code names: BubbleTypes.NORMAL and the shooters' RANDOM_LETTER_BUBBLE.
		public const int NormalBubble = (int)BubbleTypes.NORMAL;
		public const int RandomLetterBubble = 1009;

		// The special bubbles' type ids in the level files (the level designer's choice; the code
		// names only 1 and 1009) and the class that does each one's work.
		static readonly KeyValuePair<int, Type>[] s_specialBubbles =
		{
			new KeyValuePair<int, Type>(2, typeof(BombBubble)), new KeyValuePair<int, Type>(3, typeof(RainbowBubble)),
			new KeyValuePair<int, Type>(4, typeof(WildcardBubble)), new KeyValuePair<int, Type>(5, typeof(CoverBubble)),
			new KeyValuePair<int, Type>(7, typeof(SpikeBubble)), new KeyValuePair<int, Type>(9, typeof(FoamBubble)),
			new KeyValuePair<int, Type>(10, typeof(SmokeBubble)), new KeyValuePair<int, Type>(11, typeof(ZallaVanVanishingBubble)),
			new KeyValuePair<int, Type>(13, typeof(PlusBubble)),
			new KeyValuePair<int, Type>(14, typeof(CatNipBubble)), new KeyValuePair<int, Type>(15, typeof(CatScratchBubble)),
			new KeyValuePair<int, Type>(16, typeof(FireballBubble)), new KeyValuePair<int, Type>(17, typeof(FoodBubble)),
			new KeyValuePair<int, Type>(18, typeof(IngredientBubble)), new KeyValuePair<int, Type>(19, typeof(KittyLitterBubble)),
			new KeyValuePair<int, Type>(20, typeof(MorphBubble)), new KeyValuePair<int, Type>(21, typeof(MovingSteelBubble)),
			new KeyValuePair<int, Type>(22, typeof(PinataBubble)), new KeyValuePair<int, Type>(23, typeof(RacoonBubble)),
			new KeyValuePair<int, Type>(24, typeof(RetractableSpikeBubble)), new KeyValuePair<int, Type>(25, typeof(TwoHitBlockBubble)),
			new KeyValuePair<int, Type>(26, typeof(VerticalStrikeBubble)), new KeyValuePair<int, Type>(27, typeof(WildcardCloudBubble)),
			new KeyValuePair<int, Type>(28, typeof(VanishingBubble)), new KeyValuePair<int, Type>(29, typeof(ArbitraryLetterBubble)),
			new KeyValuePair<int, Type>(30, typeof(FireworkBubble)), new KeyValuePair<int, Type>(31, typeof(LetterSwapperBubble)),
			new KeyValuePair<int, Type>(32, typeof(MultiHitWildcardBubble)), new KeyValuePair<int, Type>(33, typeof(RocketBubble)),
			new KeyValuePair<int, Type>(34, typeof(SpeakerBubble)), new KeyValuePair<int, Type>(35, typeof(WaterBalloonBubble)),
			new KeyValuePair<int, Type>(36, typeof(WaveBlastBubble)),
		};

		// The bubble type id of a special bubble's class.
		public static int TypeId(Type type)
		{
			return Array.Find(s_specialBubbles, special => special.Value == type).Key;
		}

		// The special bubbles' classes, by type id.
		public static IEnumerable<KeyValuePair<int, Type>> SpecialBubbles()
		{
			return s_specialBubbles;
		}

		// The art folder of the coloured special bubbles whose code reads more than a sprite from
		// their art: an Animator for the states it sets, an IngredientBubbleArt for the ingredient.
		static readonly Dictionary<Type, string> s_artFolders = new Dictionary<Type, string>
		{
			{ typeof(RetractableSpikeBubble), "AnimatedArt/" }, { typeof(VanishingBubble), "AnimatedArt/" },
			{ typeof(IngredientBubble), "IngredientArt/" }, { typeof(LetterSwapperBubble), "AnimatedLetterArt/" },
			{ typeof(ArbitraryLetterBubble), "LetterArt/" },
		};

		// The board's size and place on the screen: an orthographic camera at the origin whose width
		// holds the 11 columns, with the board's top row below the word board.
		public const float CameraSize = 10.24f;
		const float CellRadius = 0.5f;
		const int Columns = 11;
		const float BoardTop = 6.5f;
		const float LauncherY = -7f;

		static readonly BubbleColorMask[] s_colors =
		{
			BubbleColorMask.Red, BubbleColorMask.Yellow, BubbleColorMask.Green, BubbleColorMask.Purple, BubbleColorMask.Teal, BubbleColorMask.Blue
		};

		static readonly string[] s_colorNames = { "Red", "Yellow", "Green", "Purple", "Teal", "Blue" };

		static readonly Color[] s_unityColors = { Color.red, Color.yellow, Color.green, new Color(0.5f, 0f, 0.5f), Color.cyan, Color.blue };

		static BubbleDatabase s_database;
		static WheelWedgeDatabase s_wedges;
		static BoosterDatabase s_boosters;

		// Registers the prefab paths once per engine run (again after EngineHost.Reset).
		public static void Register()
		{
			if (Resources.Load<GameObject>(Folder + "Board") != null) return;
			s_database = null;
			s_wedges = null;
			s_boosters = null;
			foreach (string color in s_colorNames)
			{
				EngineHost.RegisterPrefab(Folder + "Art/" + color, () => Art(color, false));
				EngineHost.RegisterPrefab(Folder + "LetterArt/" + color, () => Art(color, true));
				EngineHost.RegisterPrefab(Folder + "AnimatedArt/" + color, () => Art(color, false, typeof(Animator)));
				EngineHost.RegisterPrefab(Folder + "AnimatedLetterArt/" + color, () => Art(color, true, typeof(Animator)));
				EngineHost.RegisterPrefab(Folder + "IngredientArt/" + color, () => Art(color, false, typeof(IngredientBubbleArt)));
			}
			EngineHost.RegisterPrefab(Folder + "Art/Random", () => Art("Random", false));
			EngineHost.RegisterPrefab(Folder + "LetterArt/Random", () => Art("Random", true));
			EngineHost.RegisterPrefab(Folder + "LetterEffect", LetterEffect);
			EngineHost.RegisterPrefab(Folder + "LetterPopEffect", () => PopEffect("LetterPopEffect", false));
			EngineHost.RegisterPrefab(Folder + "WrongLetterEffect", () => PopEffect("WrongLetterEffect", true));
			EngineHost.RegisterPrefab(Folder + "GuessALetter", GuessALetterStep);
			EngineHost.RegisterPrefab(Folder + "CenterToBoardEffect", () => new GameObject("CenterToBoardEffect", typeof(ParticleTarget2)));
			EngineHost.RegisterPrefab(Folder + "AimLineCircle", () => new GameObject("AimLineCircle", typeof(SpriteRenderer), typeof(AimLineCircle)));
			EngineHost.RegisterPrefab(Folder + "ImpactArt", () => new GameObject("ImpactArt", typeof(SpriteRenderer), typeof(BubbleArtPoolable)));
			EngineHost.RegisterPrefab(Folder + "ColoredBubble", () => Bubble("ColoredBubble", typeof(ZallaVanColoredBubble), "Art/"));
			EngineHost.RegisterPrefab(Folder + "EditorColoredBubble", () => Bubble("ColoredBubble", typeof(ColoredBubble), "Art/"));
			EngineHost.RegisterPrefab(Folder + "LetterBubble", () => Bubble("LetterBubble", typeof(RandomLetterBubble), "LetterArt/"));
			foreach (KeyValuePair<int, Type> special in s_specialBubbles)
			{
				Type t = special.Value;
				EngineHost.RegisterPrefab(Folder + "Special/" + t.Name, () => SpecialBubble(t));
			}
			EngineHost.RegisterPrefab(Folder + "Board", Board);
			EngineHost.RegisterPrefab(Folder + "BubbleLauncher", Launcher);
			EngineHost.RegisterPrefab(Folder + "Thrower", () => BoneRig("Thrower"));
			EngineHost.RegisterPrefab(Folder + "Buddy", () => BoneRig("Buddy"));
			EngineHost.RegisterPrefab(Folder + "WordBoard", WordBoard);
			EngineHost.RegisterPrefab(Folder + "ScoreText", () => ScoreText("ScoreText"));
			EngineHost.RegisterPrefab(Folder + "BigScoreText", () => ScoreText("BigScoreText"));
			EngineHost.RegisterPrefab(Folder + "ZallaVanBubbleShooter", () => Shooter(typeof(ZallaVanBubbleShooter)));
			EngineHost.RegisterPrefab(Folder + "ZallaVanScrollingBubbleShooter", () => Shooter(typeof(ZallaVanScrollingBubbleShooter)));
			EngineHost.RegisterPrefab(Folder + "ZallaVanBonusModeBubbleShooter", () => Shooter(typeof(ZallaVanBonusModeBubbleShooter)));
			EngineHost.RegisterPrefab(Folder + "GameplayHud", Hud);
			foreach (BoosterType type in s_boosterTypes)
			{
				EngineHost.RegisterPrefab(Folder + "Boosters/" + type, () => Booster(type));
			}
			EngineHost.RegisterPrefab(Folder + "BubbleEffect", () => PopEffect("BubbleEffect", false));
			EngineHost.RegisterPrefab(Folder + "SuperSwapEffect", () => new GameObject("SuperSwapEffect", typeof(ParticleSystem), typeof(ParticleEffectPoolable)));
			EngineHost.RegisterPrefab(Folder + "WheelWedge", () => new GameObject("WheelWedge", typeof(RectTransform), typeof(Image)));
			DefineThrowerClips();
		}

		public static GameObject Load(string name)
		{
			Register();
			return Resources.Load<GameObject>(Folder + name);
		}

		// The thrower's and the buddy's clips with their lengths; each throw raises "Fire" halfway,
		// which releases the bubble held in the thrower's hand.
		static void DefineThrowerClips()
		{
			var fire = new KeyValuePair<float, string>(0.25f, "Fire");
			foreach (string clip in new[] { "throw_left", "throw_middle", "throw_right", "throw_left_endangered", "throw_center_endangered", "throw_right_endangered" })
				BoneAnimation.DefineClip(clip, 0.5f, WrapMode.Once, fire);
			foreach (string clip in new[] { "idle", "endangered_idle" })
				BoneAnimation.DefineClip(clip, 1f, WrapMode.Loop);
		}

		// The BubbleDatabase asset: each bubble type id of the level files and its prefab.
		public static BubbleDatabase Database()
		{
			Register();
			if (s_database != null) return s_database;
			s_database = ScriptableObject.CreateInstance<BubbleDatabase>();
			s_database.name = "BubbleDatabase";
			s_database.bubbles.Add(new BubbleDatabase.Entry { bubbleType = NormalBubble, prefab = Load("ColoredBubble") });
			s_database.bubbles.Add(new BubbleDatabase.Entry { bubbleType = RandomLetterBubble, prefab = Load("LetterBubble") });
			foreach (KeyValuePair<int, Type> special in s_specialBubbles)
				s_database.bubbles.Add(new BubbleDatabase.Entry { bubbleType = special.Key, prefab = Load("Special/" + special.Value.Name) });
			return s_database;
		}

		// The level editor's bubble database: the game's, with a plain coloured bubble (no pop sounds
		// to take turns) for the normal type, the bubble its brushes turn into special ones.
		public static BubbleDatabase EditorDatabase()
		{
			BubbleDatabase database = ScriptableObject.CreateInstance<BubbleDatabase>();
			database.name = "LevelEditorBubbleDatabase";
			foreach (BubbleDatabase.Entry entry in Database().bubbles)
				database.bubbles.Add(entry.bubbleType == NormalBubble ? new BubbleDatabase.Entry { bubbleType = NormalBubble, prefab = Load("EditorColoredBubble") } : entry);
			return database;
		}

		// The wheel's wedges (the intro, super and purchased wheels share one list): boosters that
		// apply to the bubble types and letters the level holds. No combo or plus3 wedge: the wheels
		// turn those into a pick from the special wedges (special bubbles), and there are none.
		public static WheelWedgeDatabase Wedges()
		{
			if (s_wedges != null) return s_wedges;
			s_wedges = ScriptableObject.CreateInstance<WheelWedgeDatabase>();
			s_wedges.name = "WheelWedgeDatabase";
			var wedges = new List<WheelWedgeData>();
			foreach (BoosterType type in new[] { BoosterType.plus2, BoosterType.freeVowel, BoosterType.plus4, BoosterType.aimLine, BoosterType.plus5, BoosterType.freeConsonant })
				wedges.Add(new WheelWedgeData { boosterType = type, texture = Sprite(type.ToString()), weightIndex = 1f });
			SceneTable.Set(s_wedges, "m_wedgeData", wedges.ToArray());
			SceneTable.Set(s_wedges, "m_specialWedgeData", new WheelWedgeData[0]);
			return s_wedges;
		}

		// The booster list: one prefab per booster the wheels grant, by the class that does its
		// work. A plus booster puts its number of wildcard bubbles into the queue as extra shots.
		public static BoosterDatabase Boosters()
		{
			Register();
			if (s_boosters != null) return s_boosters;
			s_boosters = ScriptableObject.CreateInstance<BoosterDatabase>();
			s_boosters.name = "BoosterDatabase";
			var infos = new List<BoosterInfo>();
			foreach (BoosterType type in s_boosterTypes)
			{
				BoosterInfo info = new BoosterInfo();
				SceneTable.Set(info, "m_boosterPrefab", Load("Boosters/" + type).GetComponent<BaseBooster>());
				SceneTable.Set(info, "m_boosterImage", Sprite(type.ToString()));
				SceneTable.Set(info, "m_nameId", "Booster - " + type);
				SceneTable.Set(info, "m_descriptionId", "Booster - " + type + " - Description");
				infos.Add(info);
			}
			SceneTable.Set(s_boosters, "m_boosterInfo", infos.ToArray());
			return s_boosters;
		}

		static readonly BoosterType[] s_boosterTypes =
		{
			BoosterType.aimLine, BoosterType.freeVowel, BoosterType.freeConsonant, BoosterType.plus2, BoosterType.plus3, BoosterType.plus4,
			BoosterType.plus5, BoosterType.plus6, BoosterType.plus7, BoosterType.plus8, BoosterType.plus9, BoosterType.plus10
		};

		static GameObject Booster(BoosterType type)
		{
			GameObject go = new GameObject(type.ToString());
			BaseBooster booster;
			if (type == BoosterType.aimLine)
				booster = go.AddComponent<AimLineBooster>();
			else if (type == BoosterType.freeVowel || type == BoosterType.freeConsonant)
			{
				booster = go.AddComponent<LetterBooster>();
				SceneTable.Set(booster, "m_letterType", type == BoosterType.freeVowel ? LetterType.Vowel : LetterType.Consonant);
			}
			else
			{
				PlusBubbleBooster plus = go.AddComponent<PlusBubbleBooster>();
				plus.additionalBubble = int.Parse(type.ToString().Substring("plus".Length));
				plus.giveSpecialBubble = true;
				SceneTable.Set(plus, "m_bubbleType", Array.Find(s_specialBubbles, p => p.Value == typeof(WildcardBubble)).Key);
				booster = plus;
			}
			SceneTable.Set(booster, "m_boosterType", type);
			return go;
		}

		// The booster store's list; no popup the game opens sells boosters from it.
		public static BoosterStoreDatabase BoosterStore()
		{
			BoosterStoreDatabase store = ScriptableObject.CreateInstance<BoosterStoreDatabase>();
			store.name = "BoosterStoreDatabase";
			SceneTable.Set(store, "m_boosterType", new BoosterType[0]);
			return store;
		}

		// What the wheel popups (WheelPopup, WheelPopupFast) hold beyond the wiring: the booster
		// list, the wedge each loaded wedge copies (an Image), the spin's ease, the texts its
		// localizers fill, the fly-to image, and an outro clip: the prize flies to the board while
		// the wheel closes, before the popup service turns it off.
		public static void SetUpWheel(Component popup)
		{
			AnimationClip outro = new AnimationClip { name = "IsOn=false", length = 0.5f };
			popup.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { outro } };
			SceneTable.Set(popup, "m_boosterDatabase", Boosters());
			SceneTable.Set(popup, "m_wheelWedgePrefab", Load("WheelWedge"));
			SceneTable.Set(popup, "curve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
			foreach (string label in new[] { "wheelLabel", "wedgeTitle", "wedgeDescription" })
			{
				GameObject text = new GameObject(label, typeof(RectTransform), typeof(Text), typeof(ZallaVanLocalizer));
				text.transform.SetParent(popup.transform, false);
				SceneTable.Set(popup, label, text.GetComponent<ZallaVanLocalizer>());
			}
			GameObject flyTo = new GameObject("flyTo", typeof(RectTransform), typeof(Image), typeof(FlyToThenEffect));
			flyTo.transform.SetParent(popup.transform, false);
			SceneTable.Set(popup, "flyTo", flyTo.GetComponent<FlyToThenEffect>());
		}

		static Sprite Sprite(string name)
		{
			Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		// A bubble's art for one colour; a letter bubble's art also shows its letter.
		static GameObject Art(string color, bool letter, params Type[] more)
		{
			GameObject go = new GameObject(color, typeof(SpriteRenderer), typeof(BubbleArtPoolable));
			if (letter) go.AddComponent<LetterBubbleArt>();
			foreach (Type t in more) go.AddComponent(t);
			return go;
		}

		// The letter that flies from a popped letter bubble (or a guessed letter) to its tiles on the
		// word board, then pops.
		static GameObject LetterEffect()
		{
			GameObject go = new GameObject("LetterEffect", typeof(LetterEffect2));
			go.GetComponent<LetterEffect2>().centerToBoardEffectPrefab = Load("CenterToBoardEffect");
			go.GetComponent<LetterEffect2>().popEffectPrefab = Load("LetterPopEffect");
			return go;
		}

		// The guess-a-letter step: the letter that flies to the board on a hit, and the letter that
		// pops in place on a miss (a particle effect that returns itself to the pool).
		static GameObject GuessALetterStep()
		{
			GameObject go = new GameObject("GuessALetter", typeof(GuessALetter));
			SceneTable.Set(go.GetComponent<GuessALetter>(), "m_letterEffect2Prefab", Load("LetterEffect"));
			SceneTable.Set(go.GetComponent<GuessALetter>(), "m_wrongLetterPopEffectPrefab", Load("WrongLetterEffect"));
			return go;
		}

		static GameObject PopEffect(string name, bool withLetter)
		{
			GameObject go = new GameObject(name, typeof(ParticleSystem), typeof(ParticleEffectPoolable));
			ParticleEffectPoolable effect = go.GetComponent<ParticleEffectPoolable>();
			effect.autoDestroy = true;
			effect.poolOnDestroy = true;
			if (withLetter) new GameObject("letter", typeof(Text)).transform.SetParent(go.transform, false);
			return go;
		}

		// The keyboards (popup prefabs GuessALetterKeyboard and SolveThePuzzleKeyboard): 26 letter
		// keys A..Z in index order, the index GuessALetter and SolveThePuzzle turn back into the
		// letter; a guess key also has its correct and incorrect marks. The solve keyboard's
		// backspace, solve and cancel buttons are its serialized Button fields.
		public static void SetUpGuessKeyboard(Component popup)
		{
			Keys<GuessALetterKeyboardButton>(popup);
		}

		public static void SetUpSolveKeyboard(Component popup)
		{
			if (!Keys<ZallaVanKeyboardButton>(popup)) return;
			foreach (string name in new[] { "backspaceButton", "solveButton", "cancelButton" })
			{
				GameObject button = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
				button.transform.SetParent(popup.transform, false);
				SceneTable.Set(popup, "m_" + name, button.GetComponent<Button>());
			}
		}

		static bool Keys<T>(Component popup) where T : ZallaVanKeyboardButton
		{
			if (SceneTable.Get<Button[]>(popup, "m_buttons").Length > 0) return false;
			Button[] keys = new Button[26];
			for (int i = 0; i < keys.Length; i++)
			{
				string letter = ((char)('A' + i)).ToString();
				GameObject key = new GameObject(letter, typeof(RectTransform), typeof(Image), typeof(T));
				key.transform.SetParent(popup.transform, false);
				key.transform.localPosition = new Vector3(-450f + 90f * (i % 10), -100f * (i / 10), 0f);
				GameObject label = new GameObject("label", typeof(RectTransform), typeof(Text));
				label.transform.SetParent(key.transform, false);
				label.GetComponent<Text>().text = letter;
				T button = key.GetComponent<T>();
				SceneTable.Set(button, "m_character", letter[0]);
				if (button is GuessALetterKeyboardButton)
				{
					SceneTable.Set(button, "m_correctOverlay", Overlay(key.transform, "correctOverlay"));
					SceneTable.Set(button, "m_incorrectOverlay", Overlay(key.transform, "incorrectOverlay"));
				}
				keys[i] = button;
			}
			SceneTable.Set(popup, "m_buttons", keys);
			return true;
		}

		static GameObject Overlay(Transform key, string name)
		{
			GameObject overlay = new GameObject(name, typeof(RectTransform), typeof(Image));
			overlay.transform.SetParent(key, false);
			overlay.SetActive(false);
			return overlay;
		}

		static GameObject Bubble(string name, Type type, string artFolder)
		{
			GameObject go = new GameObject(name, typeof(CircleCollider2D), type);
			go.layer = BubbleLayer;
			go.GetComponent<CircleCollider2D>().radius = CellRadius;
			Transform placement = new GameObject("artPlacement").transform;
			placement.SetParent(go.transform, false);
			ColoredBubble bubble = (ColoredBubble)go.GetComponent(type);
			bubble.artPlacement = placement;
			var pairs = new List<ColorGameObjectPlacement>();
			for (int i = 0; i < s_colors.Length; i++)
				pairs.Add(new ColorGameObjectPlacement(s_colors[i], Load(artFolder + s_colorNames[i]), placement));
			SceneTable.Set(bubble, "artPrefabPairs", pairs.ToArray());
			SceneTable.Set(bubble, "randomBubbleArtPrefab", Load(artFolder + "Random"));
			if (bubble is ZallaVanColoredBubble)
				SceneTable.Set(bubble, "newPopSfx", new List<AudioClip> { Sounds.Clip("pop") });
			if (bubble is LetterBubble letterBubble)
				letterBubble.letterEffect2Prefab = Load("LetterEffect");
			return go;
		}

		// A special bubble: its collider on the bubble layer, the placement its art goes under and
		// its art (blank, named after the bubble, on an Animator for the states its code sets); the
		// coloured ones take one art per colour (the kitty litter its own while it has none), the
		// wildcards too (their own art while they have no colour yet), the wildcard also a
		// colour-change effect per colour. Each effect its code plays (pop, blast, scratch,
		// transition, transform, and per colour) is a particle effect. The cat nip pops two rings.
		static GameObject SpecialBubble(Type type)
		{
			GameObject go = typeof(ColoredBubble).IsAssignableFrom(type) ? ColoredSpecialBubble(type) : PlainSpecialBubble(type);
			Component bubble = go.GetComponent(type);
			if (bubble is CatNipBubble) SceneTable.Set(bubble, "m_radius", 3);
			GameObject effect = Load("BubbleEffect");
			for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (System.Reflection.FieldInfo field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					if (field.GetValue(bubble) != null) continue;
					if (field.FieldType == typeof(GameObject) && (field.Name.EndsWith("Prefab") || field.Name.EndsWith("VFX")) && field.Name.IndexOf("art", StringComparison.OrdinalIgnoreCase) < 0)
						field.SetValue(bubble, effect);
					else if (field.FieldType == typeof(ParticleEffectPoolable))
						field.SetValue(bubble, effect.GetComponent<ParticleEffectPoolable>());
					else if (field.FieldType == typeof(ColorGameObjectPair[]))
						field.SetValue(bubble, Array.ConvertAll(s_colors, c => new ColorGameObjectPair(c, effect)));
				}
			return go;
		}

		static GameObject ColoredSpecialBubble(Type type)
		{
			string folder;
			GameObject go = Bubble(type.Name, type, s_artFolders.TryGetValue(type, out folder) ? folder : "Art/");
			if (type == typeof(KittyLitterBubble))
			{
				ColoredBubble bubble = (ColoredBubble)go.GetComponent(type);
				var pairs = new List<ColorGameObjectPlacement>(SceneTable.Get<ColorGameObjectPlacement[]>(bubble, "artPrefabPairs"));
				pairs.Add(new ColorGameObjectPlacement(BubbleColorMask.None, Art(type.Name, false), bubble.artPlacement));
				SceneTable.Set(bubble, "artPrefabPairs", pairs.ToArray());
			}
			return go;
		}

		static GameObject PlainSpecialBubble(Type type)
		{
			GameObject go = new GameObject(type.Name, typeof(CircleCollider2D), type);
			go.layer = BubbleLayer;
			go.GetComponent<CircleCollider2D>().radius = CellRadius;
			Transform placement = new GameObject("artPlacement").transform;
			placement.SetParent(go.transform, false);
			BaseBubble bubble = (BaseBubble)go.GetComponent(type);
			bubble.artPlacement = placement;
			GameObject art = Art(type.Name, false, typeof(Animator));
			foreach (string field in new[] { "artPrefab", "m_artPrefab", "artPrefab1", "m_oneLifeArtwork", "m_twoLifeArtwork", "m_threeLifeArtwork" })
				if (type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
					SceneTable.Set(bubble, field, art);
			if (bubble is WildcardBubble)
			{
				var arts = new List<ColorGameObjectPlacement> { new ColorGameObjectPlacement(BubbleColorMask.None, art, placement) };
				var effects = new List<ColorGameObjectPair>();
				for (int i = 0; i < s_colors.Length; i++)
				{
					arts.Add(new ColorGameObjectPlacement(s_colors[i], Load("Art/" + s_colorNames[i]), placement));
					effects.Add(new ColorGameObjectPair(s_colors[i], Load("SuperSwapEffect")));
				}
				SceneTable.Set(bubble, "artPrefabPairs", arts.ToArray());
				SceneTable.Set(bubble, "changeColorEffectPrefabPairs", effects.ToArray());
			}
			return go;
		}

		// The board: bubbles hang in its container from the top row down; the ceiling above row 0 is
		// the border the aim stops at, and a wall on each side bounces the shot.
		static GameObject Board()
		{
			GameObject go = new GameObject("Board", typeof(Board));
			go.transform.position = new Vector3(-Columns * CellRadius - 0.25f, BoardTop, 0f);
			float width = Columns * 2f * CellRadius + CellRadius;
			Transform container = new GameObject("bubbleContainer").transform;
			container.SetParent(go.transform, false);
			GameObject ceiling = new GameObject("ceiling", typeof(BoxCollider2D));
			ceiling.layer = BorderLayer;
			ceiling.transform.SetParent(container, false);
			BoxCollider2D ceilingBox = ceiling.GetComponent<BoxCollider2D>();
			ceilingBox.offset = new Vector2(width / 2f, 2f * CellRadius);
			ceilingBox.size = new Vector2(width + 2f, 2f * CellRadius);
			new GameObject("ceilingArt", typeof(MeshRenderer)).transform.SetParent(ceiling.transform, false);
			Wall(go.transform, "leftWall", -0.5f);
			Wall(go.transform, "rightWall", width + 0.5f);
			Board board = go.GetComponent<Board>();
			SceneTable.Set(board, "m_bubbleContainer", container);
			SceneTable.Set(board, "m_ceiling", ceiling.transform);
			return go;
		}

		static void Wall(Transform board, string name, float x)
		{
			GameObject wall = new GameObject(name, typeof(BoxCollider2D));
			wall.layer = WallLayer;
			wall.transform.SetParent(board, false);
			wall.transform.localPosition = new Vector3(x, -10f, 0f);
			wall.GetComponent<BoxCollider2D>().size = new Vector2(1f, 60f);
		}

		// A SmoothMoves character: the clips come from DefineClip; the thrower holds the bubble in its
		// "hand" bone until the throw fires.
		static GameObject BoneRig(string name)
		{
			GameObject go = new GameObject(name, typeof(BoneAnimation));
			new GameObject("hand").transform.SetParent(go.transform, false);
			return go;
		}

		// The launcher: the queue with its spawn points and swap collider, the firework launcher for
		// the shots left at a win, the thrower and the buddy, the aim line (basic: cut after the first
		// bounce, until an aim line booster) and the shot counter.
		static GameObject Launcher()
		{
			GameObject go = new GameObject("BubbleLauncher", typeof(BoxCollider2D), typeof(ZallaVanBubbleLauncher), typeof(BubbleQueue),
				typeof(BubbleFireworkLauncher), typeof(VannaShooter), typeof(BuddyLoader));
			go.layer = QueueLayer;
			go.transform.position = new Vector3(0f, LauncherY, 0f);
			go.GetComponent<BoxCollider2D>().size = new Vector2(3f, 2f);
			SceneTable.Set(go.GetComponent<ZallaVanBubbleLauncher>(), "m_aimLineMode", BubbleLauncher.AimLineMode.basic);

			SceneTable.Set(go.GetComponent<BubbleFireworkLauncher>(), "vfxOnParameter", "On");

			BubbleQueue queue = go.GetComponent<BubbleQueue>();
			queue.bubbleDatabase = Database();
			queue.firstBubbleSpawnPoint = Point(go.transform, "firstBubbleSpawnPoint", 0f, 0f);
			queue.secondBubbleSpawnPoint = Point(go.transform, "secondBubbleSpawnPoint", -1.5f, -0.5f);
			queue.newBubbleSpawnPoint = Point(go.transform, "newBubbleSpawnPoint", -2.5f, -0.5f);
			queue.bubbleFireworkSpawnPoint = Point(go.transform, "bubbleFireworkSpawnPoint", 0f, 0.5f);
			queue.bubbleQueueAnimator = Point(go.transform, "bubbleQueueAnimator", 0f, 0f).gameObject.AddComponent<Animator>();
			queue.bubbleQueueAnimator.defaultState = queue.idleParameter;
			queue.bubbleQueueAnimator.AddBehaviour(SpawnPointsClip.Create(queue.secondBubbleSpawnPoint, queue.firstBubbleSpawnPoint), queue.swapParameter);
			queue.bubbleQueueAnimator.AddBehaviour(SpawnPointsClip.Create(queue.firstBubbleSpawnPoint, queue.secondBubbleSpawnPoint), queue.idleParameter);

			VannaShooter thrower = go.GetComponent<VannaShooter>();
			SceneTable.Set(thrower, "vannasHandName", "hand");
			SceneTable.Set(thrower, "boneAnimationPrefab", Load("Thrower").GetComponent<BoneAnimation>());
			SceneTable.Set(thrower, "animationPlacement", Point(go.transform, "thrower", 1.5f, 0f));
			SceneTable.Set(thrower, "winClipName", "Win");
			SceneTable.Set(thrower, "loseClipNames", new List<string> { "Lose" });

			var buddies = new List<Buddy>();
			foreach (string buddyName in new[] { BuddyManager.dogName, BuddyManager.catName })
			{
				Transform placement = Point(go.transform, buddyName, 3f, -0.5f);
				BuddyAnimation animation = placement.gameObject.AddComponent<BuddyAnimation>();
				SceneTable.Set(animation, "idleClips", new[] { new WeightAnimationPair { weight = 1f, clipName = "idle" } });
				SceneTable.Set(animation, "swapClipName", "swap");
				SceneTable.Set(animation, "excitedClipName", "excited");
				SceneTable.Set(animation, "winClipName", "win");
				SceneTable.Set(animation, "loseClipName", "lose");
				buddies.Add(new Buddy { buddyName = buddyName, boneAnimationPrefab = Load("Buddy").GetComponent<BoneAnimation>(), animationPlacement = placement, buddyAnimation = animation });
			}
			SceneTable.Set(go.GetComponent<BuddyLoader>(), "buddyArray", buddies.ToArray());

			GameObject aim = new GameObject("aimLine", typeof(ZallaVanAimline), typeof(NormalAimLine));
			aim.transform.SetParent(go.transform, false);
			ZallaVanAimline aimLine = aim.GetComponent<ZallaVanAimline>();
			var colorPairs = new List<ColorUnityColorPair> { new ColorUnityColorPair(BubbleColorMask.None, Color.white) };
			for (int i = 0; i < s_colors.Length; i++) colorPairs.Add(new ColorUnityColorPair(s_colors[i], s_unityColors[i]));
			SceneTable.Set(aimLine, "m_colorPairsArray", colorPairs.ToArray());
			aimLine.normalAimLine = aim.GetComponent<NormalAimLine>();
			aimLine.normalAimLine.circlePrefab = Load("AimLineCircle");
			GameObject impact = new GameObject("impact", typeof(SingleBubbleImpactAimline));
			impact.transform.SetParent(aim.transform, false);
			SceneTable.Set(aimLine, "m_impactAimlinesDefault", impact.GetComponent<SingleBubbleImpactAimline>());
			SceneTable.Set(impact.GetComponent<SingleBubbleImpactAimline>(), "m_impactEmptyArtwork", Load("ImpactArt").GetComponent<BubbleArtPoolable>());
			SceneTable.Set(go.GetComponent<ZallaVanBubbleLauncher>(), "aimLine", aimLine);

			GameObject counter = new GameObject("BubbleCounter", typeof(BubbleCounterLabel), typeof(Animator));
			counter.transform.SetParent(go.transform, false);
			counter.transform.localPosition = new Vector3(0f, -1.2f, 0f);
			GameObject countText = new GameObject("countText", typeof(Text));
			countText.transform.SetParent(counter.transform, false);
			GameObject infinity = new GameObject("infinitySymbol");
			infinity.transform.SetParent(counter.transform, false);
			infinity.SetActive(false);
			SceneTable.Set(counter.GetComponent<BubbleCounterLabel>(), "countText", countText.GetComponent<Text>());
			SceneTable.Set(counter.GetComponent<BubbleCounterLabel>(), "infinitySymbol", infinity);
			SceneTable.Set(counter.GetComponent<BubbleCounterLabel>(), "bubbleCountAnimator", counter.GetComponent<Animator>());
			SceneTable.Set(counter.GetComponent<BubbleCounterLabel>(), "countParameter", "count");

			Popup(go.transform, "LauncherPopup");
			return go;
		}

		// The queue animator's clips: "swap" moves the first and second spawn points to each other's
		// places, "idle" puts them back where the launcher has them.
		class SpawnPointsClip : StateMachineBehaviour
		{
			Vector3 first, second;

			public static SpawnPointsClip Create(Transform first, Transform second)
			{
				SpawnPointsClip clip = ScriptableObject.CreateInstance<SpawnPointsClip>();
				clip.first = first.localPosition;
				clip.second = second.localPosition;
				return clip;
			}

			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				BubbleQueue queue = animator.GetComponentInParent<BubbleQueue>();
				queue.firstBubbleSpawnPoint.localPosition = first;
				queue.secondBubbleSpawnPoint.localPosition = second;
			}
		}

		static Transform Point(Transform parent, string name, float x, float y)
		{
			Transform t = new GameObject(name).transform;
			t.SetParent(parent, false);
			t.localPosition = new Vector3(x, y, 0f);
			return t;
		}

		// An AnimatorPopup on its own object, run by an Animator whose "IsOn" bool enters the states
		// that AnimatorPopupIntro/Outro watch.
		static AnimatorPopup Popup(Transform parent, string name)
		{
			GameObject go = new GameObject(name, typeof(Animator), typeof(CanvasGroup), typeof(AnimatorPopup));
			if (parent != null) go.transform.SetParent(parent, false);
			return SetUpPopup(go.GetComponent<AnimatorPopup>());
		}

		static AnimatorPopup SetUpPopup(AnimatorPopup popup)
		{
			Animator animator = popup.GetComponent<Animator>();
			animator.AddBehaviour(ScriptableObject.CreateInstance<AnimatorPopupIntro>(), IsOn + "=true");
			animator.AddBehaviour(ScriptableObject.CreateInstance<AnimatorPopupOutro>(), IsOn + "=false");
			SceneTable.Set(popup, "animator", animator);
			SceneTable.Set(popup, "isOnParameter", IsOn);
			SceneTable.Set(popup, "canvasGroup", popup.GetComponent<CanvasGroup>());
			return popup;
		}

		// The word board: the clue, and the puzzle grid that the answer is laid onto: rows of 12, 14,
		// 14 and 12 letter blocks (tiles 0, 12, 26 and 40 on), the short rows one column in.
		static GameObject WordBoard()
		{
			GameObject go = new GameObject("WordBoard", typeof(Animator), typeof(CanvasGroup), typeof(AnimatorPopup), typeof(Canvas), typeof(WordBoard));
			go.transform.position = new Vector3(0f, 8.5f, 0f);
			AnimatorPopup popup = SetUpPopup(go.GetComponent<AnimatorPopup>());
			WordBoard board = go.GetComponent<WordBoard>();
			SceneTable.Set(board, "m_animatorPopup", popup);
			SceneTable.Set(board, "m_wordBoardAnimator", go.GetComponent<Animator>());
			SceneTable.Set(board, "letterCanvas", go.GetComponent<Canvas>());
			GameObject hint = new GameObject("hintText", typeof(Text));
			hint.transform.SetParent(go.transform, false);
			SceneTable.Set(board, "hintText", hint.GetComponent<Text>());
			var roots = new Transform[3];
			for (int i = 0; i < roots.Length; i++) roots[i] = Point(go.transform, "root" + i, 0f, 0f);
			SceneTable.Set(board, "m_roots", roots);
			int tile = 0;
			for (int row = 0; row < 4; row++)
			{
				Transform line = Point(go.transform, "row" + row, 0f, -0.8f * row);
				int edge = row == 0 || row == 3 ? 1 : 0;
				for (int col = edge; col < 14 - edge; col++)
				{
					GameObject block = new GameObject("tile" + tile++, typeof(LetterBlock));
					block.transform.SetParent(line, false);
					block.transform.localPosition = new Vector3(-5.2f + 0.8f * col, 0f, 0f);
					new GameObject("back", typeof(SpriteRenderer)).transform.SetParent(block.transform, false);
					new GameObject("letter", typeof(Text)).transform.SetParent(block.transform, false);
				}
			}
			return go;
		}

		// A score that rises from a pop: its text and the Animator it plays on.
		static GameObject ScoreText(string name)
		{
			GameObject go = new GameObject(name, typeof(Animator), typeof(ScoreTextEffect));
			new GameObject("text", typeof(Text)).transform.SetParent(go.transform, false);
			SceneTable.Set(go.GetComponent<ScoreTextEffect>(), "playParameter", "Play");
			return go;
		}

		// The game prefabs of the Gameplay scene, one per game mode (GameInitializer picks one by the
		// level's mode): each with the shooter of its mode and the HUD.
		public static void SetUpGames(GameInitializer initializer)
		{
			var shooters = new Dictionary<string, string>
			{
				{ "gamePrefab", "ZallaVanBubbleShooter" }, { "treasureHuntGamePrefab", "ZallaVanBubbleShooter" },
				{ "scrollingGamePrefab", "ZallaVanScrollingBubbleShooter" }, { "treasureHuntScrollingGamePrefab", "ZallaVanScrollingBubbleShooter" },
				{ "bonusModeGamePrefab", "ZallaVanBonusModeBubbleShooter" }, { "treasureHuntBonusModeGamePrefab", "ZallaVanBonusModeBubbleShooter" },
			};
			foreach (KeyValuePair<string, string> pair in shooters)
			{
				RegularGame game = SceneTable.Get<RegularGame>(initializer, pair.Key);
				SceneTable.Set(game, "bubbleShooterPrefab", Load(pair.Value).GetComponent<QuameVio.BubbleShooter.BubbleShooter>());
				SceneTable.Set(game, "hudPrefab", Load("GameplayHud").GetComponent<ZallaVanGameplayHud>());
			}
		}

		// The shooter of a game mode (regular, scrolling, bonus) with the prefabs and assets it
		// builds the level from; the bonus shooter takes its phrase from the phrase database.
		static GameObject Shooter(Type type)
		{
			GameObject go = new GameObject(type.Name, type);
			Component shooter = go.GetComponent(type);
			if (shooter is ZallaVanBonusModeBubbleShooter)
				SceneTable.Set(shooter, "m_phraseDatabase", Resources.Load<PhraseDatabase>("PhraseDatabase"));
			SceneTable.Set(shooter, "bubbleDatabase", Database());
			SceneTable.Set(shooter, "boardPrefab", Load("Board").GetComponent<Board>());
			SceneTable.Set(shooter, "bubbleLauncherPrefab", Load("BubbleLauncher").GetComponent<BubbleLauncher>());
			SceneTable.Set(shooter, "wordBoardPrefab", Load("WordBoard").GetComponent<WordBoard>());
			SceneTable.Set(shooter, "scoreTextEffectPrefab", Load("ScoreText"));
			SceneTable.Set(shooter, "bigGoodScoreTextEffectPrefab", Load("BigScoreText"));
			SceneTable.Set(shooter, "bigBadScoreTextEffectPrefab", Load("BigScoreText"));
			SceneTable.Set(shooter, "m_onBoardSuperSwapEffectPrefab", Load("SuperSwapEffect").GetComponent<ParticleEffectPoolable>());
			SceneTable.Set(shooter, "m_guessALetterPrefab", Load("GuessALetter").GetComponent<GuessALetter>());

			GameObject boosters = new GameObject("boosterManager", typeof(BoosterManager));
			boosters.transform.SetParent(go.transform, false);
			SceneTable.Set(boosters.GetComponent<BoosterManager>(), "m_boosterDatabase", Boosters());
			SceneTable.Set(boosters.GetComponent<BoosterManager>(), "m_boosterStoreDatabase", BoosterStore());
			SceneTable.Set(shooter, "m_boosterManager", boosters.GetComponent<BoosterManager>());

			GameObject wheel = new GameObject("wheelRandomizer", typeof(WheelRandomizer));
			wheel.transform.SetParent(go.transform, false);
			WheelRandomizer randomizer = wheel.GetComponent<WheelRandomizer>();
			SceneTable.Set(randomizer, "m_boosterManager", boosters.GetComponent<BoosterManager>());
			SceneTable.Set(randomizer, "m_superWheelWedgeDatabase", Wedges());
			SceneTable.Set(randomizer, "m_iapWheelWedgeDatabase", Wedges());
			SceneTable.Set(shooter, "m_wheelRandomizer", randomizer);
			return go;
		}

		// The HUD: score meter and score, pause and booster buttons.
		static GameObject Hud()
		{
			GameObject go = new GameObject("GameplayHud", typeof(Canvas), typeof(CanvasGroup), typeof(ZallaVanGameplayHud));
			ZallaVanGameplayHud hud = go.GetComponent<ZallaVanGameplayHud>();
			hud.canvas = go.GetComponent<Canvas>();
			hud.canvasGroup = go.GetComponent<CanvasGroup>();
			hud.animatorPopup = Popup(go.transform, "hudPopup");
			GameObject meter = new GameObject("scoreMeter", typeof(ScoreMeter));
			meter.transform.SetParent(go.transform, false);
			SceneTable.Set(hud, "scoreMeterObject", meter);
			GameObject score = new GameObject("score", typeof(Text), typeof(UITextInteger));
			score.transform.SetParent(go.transform, false);
			SceneTable.Set(score.GetComponent<UITextInteger>(), "text", score.GetComponent<Text>());
			SceneTable.Set(hud, "scoreTextObject", score);
			ComboCounter combo = new GameObject("comboCounter", typeof(ComboCounter)).GetComponent<ComboCounter>();
			combo.transform.SetParent(go.transform, false);
			combo.streakParam = "streak";
			combo.newScoreParam = "newScore";
			SceneTable.Set(hud, "comboCounter", combo);
			SceneTable.Set(hud, "m_buyMoreBubblesButton", LabelledButton(go.transform, "buyMoreBubblesButton", hud, "m_buyMoreBubblesCount"));
			SceneTable.Set(hud, "m_boosterCheatButton", LabelledButton(go.transform, "boosterCheatButton", hud, "m_boosterCheatButtonText"));
			return go;
		}

		// A button with its label as a child.
		static Button LabelledButton(Transform parent, string name, Component owner, string labelField)
		{
			GameObject button = new GameObject(name, typeof(Image), typeof(Button));
			button.transform.SetParent(parent, false);
			GameObject label = new GameObject("label", typeof(Text));
			label.transform.SetParent(button.transform, false);
			SceneTable.Set(owner, labelField, label.GetComponent<Text>());
			return button.GetComponent<Button>();
		}
	}
}
