// The start: plays Unity's part. Registers each scene's root objects, boots the engine stand-in on the
// scene named on the command line (default Title) and runs the commands read from standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			SceneTable.RegisterAll();
			EngineHost.Boot(args.Length > 0 ? args[0] : "Title");
			EngineHost.Step(1);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				try { Run(line.Trim()); }
				catch (Exception e) { Debug.LogException(e); }
			}
			EngineHost.Step(10);
			EngineHost.Quit();
			return 0;
		}

		public static void Run(string line)
		{
			if (line.Length == 0 || line.StartsWith("#")) return;
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (words[0])
			{
				case "frames": EngineHost.Step(int.Parse(words[1])); break;
				case "click": Click(words[1]); EngineHost.Step(1); break;
				case "key": InputFeed.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1])); EngineHost.Step(2); break;
				case "touch": Drag(Point(words, 1), Point(words, 1)); break;
				case "drag": Drag(Enumerable.Range(0, (words.Length - 1) / 2).Select(i => Point(words, 1 + 2 * i)).ToArray()); break;
				case "type": Type(words[1], line.Substring(line.IndexOf(words[1], words[0].Length) + words[1].Length).Trim()); EngineHost.Step(1); break;
				case "pause": EngineHost.ApplicationPause(true); break;
				case "resume": EngineHost.ApplicationPause(false); break;
				case "focus": EngineHost.ApplicationFocus(words[1] == "on"); break;
				case "push": SwrveComponent.Instance.OpenedFromPushNotification(line.Substring(words[0].Length).Trim()); break;
				case "screen": Console.Write(Screen()); break;
				case "scene": Console.WriteLine(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name); break;
				default: Console.WriteLine("unknown command: " + words[0]); break;
			}
		}

		static Vector2 Point(string[] words, int i)
		{
			return new Vector2(float.Parse(words[i], CultureInfo.InvariantCulture), float.Parse(words[i + 1], CultureInfo.InvariantCulture));
		}

		// Pointer down at the first point, moves along each leg of the path, up at the last point.
		static void Drag(params Vector2[] path)
		{
			InputFeed.PointerDown(path[0]);
			EngineHost.Step(1);
			for (int leg = 1; leg < path.Length; leg++)
				for (int i = 1; i <= 4; i++)
				{
					InputFeed.PointerMove(Vector2.Lerp(path[leg - 1], path[leg], i / 4f));
					EngineHost.Step(1);
				}
			InputFeed.PointerUp(path[path.Length - 1]);
			EngineHost.Step(2);
		}

		// The active object named NAME, or the one at the path A/B (its last names).
		static GameObject Find(string name)
		{
			return EngineHost.AllObjects.FirstOrDefault(go => go && go.activeInHierarchy && PathEndsWith(go.transform, name));
		}

		static bool PathEndsWith(Transform t, string path)
		{
			string[] names = path.Split('/');
			for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
				if (t == null || t.name != names[i]) return false;
			return true;
		}

		static void Click(string name)
		{
			GameObject go = Find(name);
			if (go == null) { Console.WriteLine("no active object named " + name); return; }
			if (!InputFeed.Click(go)) Console.WriteLine(name + " takes no click");
		}

		static void Type(string name, string text)
		{
			GameObject go = Find(name);
			if (go == null || !InputFeed.Type(go, text)) Console.WriteLine("no active input field named " + name);
		}

		// What the screen would show: the active objects as a tree, with their texts, sprites and toggles,
		// and what plays (~clip volume).
		public static string Screen()
		{
			var sb = new System.Text.StringBuilder();
			foreach (GameObject root in EngineHost.AllObjects.Where(go => go && go.transform.parent == null && go.activeInHierarchy))
				Describe(root.transform, 0, sb);
			return sb.ToString();
		}

		static void Describe(Transform t, int depth, System.Text.StringBuilder sb)
		{
			if (!t.gameObject.activeSelf) return;
			sb.Append(new string(' ', depth * 2)).Append(t.name);
			Text text = t.GetComponent<Text>();
			if (text != null && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text).Append('"');
			Image image = t.GetComponent<Image>();
			if (image != null && image.sprite != null) sb.Append(" [").Append(image.sprite.name).Append(']');
			Toggle toggle = t.GetComponent<Toggle>();
			if (toggle != null) sb.Append(toggle.isOn ? " (on)" : " (off)");
			if (t.GetComponent<Button>() != null) sb.Append(" <button>");
			foreach (AudioSource audio in t.GetComponents<AudioSource>())
				if (audio.isPlaying) sb.Append(" ~").Append(audio.clip.name).Append(' ').Append(audio.volume.ToString("0.00", CultureInfo.InvariantCulture));
			sb.AppendLine();
			for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), depth + 1, sb);
		}
	}
}
