/*
 * Every call goes through Write, which builds one message string, hands it to the matching Unity
 * Debug method and then raises LogEvent with the same text so listeners can mirror the log. A
 * sender adds a bracketed prefix: a string sender is used as it is, and any other object is shown
 * by its type name. The channel methods log at info level with their channel name put in front of
 * the message.
 */
using System;
using UnityEngine;

public static class LogIt
{
	public static event Action<string> LogEvent;

	public static void Log(string text)
	{
		Write(Debug.Log, null, null, text);
	}

	public static void Log(object sender, string text)
	{
		Write(Debug.Log, null, sender, text);
	}

	public static void Log(string text, Color color)
	{
		// Example: Color(1, 0.5, 0) gives "FF" + "80" + "00", since 0.5 * 255 = 127.5 rounds to
		// 128; the text is wrapped in rich-text colour tags.
		string hex = ToHex(color.r) + ToHex(color.g) + ToHex(color.b);
		Write(Debug.Log, null, null, "<color=#" + hex + ">" + text + "</color>");
	}

	public static void Warn(string text)
	{
		Write(Debug.LogWarning, null, null, text);
	}

	public static void Warn(object sender, string text)
	{
		Write(Debug.LogWarning, null, sender, text);
	}

	public static void Error(string text)
	{
		Write(Debug.LogError, null, null, text);
	}

	public static void Error(object sender, string text)
	{
		Write(Debug.LogError, null, sender, text);
	}

	public static void Garth(string text)
	{
		Write(Debug.Log, "Garth", null, text);
	}

	public static void Garth(object sender, string text)
	{
		Write(Debug.Log, "Garth", sender, text);
	}

	public static void Tom(string text)
	{
		Write(Debug.Log, "Tom", null, text);
	}

	public static void Tom(object sender, string text)
	{
		Write(Debug.Log, "Tom", sender, text);
	}

	public static void Jones(string text)
	{
		Write(Debug.Log, "Jones", null, text);
	}

	public static void Jones(object sender, string text)
	{
		Write(Debug.Log, "Jones", sender, text);
	}

	public static void Mukul(string text)
	{
		Write(Debug.Log, "Mukul", null, text);
	}

	public static void Mukul(object sender, string text)
	{
		Write(Debug.Log, "Mukul", sender, text);
	}

	private static string ToHex(float channel)
	{
		// Clamping keeps out-of-range channels within two hex digits; for example, 1.2 still
		// yields "FF".
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
	}

	// A call like Jones("message", null) binds the message to sender, so a lone sender is the text.
	private static void Write(Action<object> write, string channel, object sender, string text)
	{
		string message;
		if (text == null)
		{
			message = sender == null ? string.Empty : sender.ToString();
		}
		else if (sender == null)
		{
			message = text;
		}
		else
		{
			// Example: sender "Shop" and text "ok" give "[Shop] ok"; a Board instance as sender
			// gives "[Board] ok".
			message = "[" + (sender is string ? (string)sender : sender.GetType().Name) + "] " + text;
		}
		if (channel != null)
		{
			// The channel goes in front of the sender prefix, giving "<channel>: [Shop] ok".
			message = channel + ": " + message;
		}

		write(message);

		// Listeners receive the final text, after the Unity log call has been made.
		if (LogEvent != null)
		{
			LogEvent(message);
		}
	}
}
