// Stand-in for the game's backend endpoints (POST /prod/iap, /prod/getmessages, /prod/sendplayermessage, /prod/deletemessage, /prod/sendpush): player messages and pushes kept in memory per recipient; every receipt is refused.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
	/// <summary>
	/// Each handler reads fields from the parsed request and keeps its state in three dictionaries
	/// keyed by player id. That state lives only in memory for as long as the process runs. Nothing
	/// locks the dictionaries, so callers must hand in one request at a time, as the single loop in
	/// Program does.
	/// </summary>
	public sealed class Backend
	{
		// The shared secret the game signs with (Sony.Keys.LAMBDA_SEC_SIG as shipped).
		public const string DefaultSecret = "YOUR_LAMBDA_SECRET";

		/// <summary>
		/// A sent message is one object placed in both the recipient's inbox and the sender's
		/// outbox, so either copy can be found and removed by reference.
		/// </summary>
		sealed class Message
		{
			public string Id, From, To, Text;
		}

		static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly string m_secret;
		readonly Dictionary<string, List<Message>> m_inbox = new Dictionary<string, List<Message>>();
		readonly Dictionary<string, List<Message>> m_outbox = new Dictionary<string, List<Message>>();
		readonly Dictionary<string, List<string>> m_pushes = new Dictionary<string, List<string>>();

		public Backend(string secret)
		{
			m_secret = secret;
		}

		public static bool Handles(string path)
		{
			return path == "/prod/iap" || path == "/prod/getmessages" || path == "/prod/sendplayermessage" || path == "/prod/deletemessage" || path == "/prod/sendpush";
		}

		public Reply Answer(string path, string body)
		{
			JsonObject request;
			// Valid JSON that is not an object (an array, a number, or the literal null) becomes
			// null here too, and gets the same 400 as unparsable text.
			try { request = JsonNode.Parse(body) as JsonObject; }
			catch (JsonException) { request = null; }
			if (request == null)
			{
				return Error(400, "request body is not a JSON object");
			}

			switch (path)
			{
				case "/prod/iap": return Reply.Json(200, "{\"result\":0}");
				case "/prod/getmessages": return GetMessages(request);
				case "/prod/sendplayermessage": return SendMessage(request);
				case "/prod/deletemessage": return DeleteMessage(request);
				// Answer does not check the path itself: any path not matched above, including one
				// that Handles rejects, reaches SendPush.
				default: return SendPush(request);
			}
		}

		Reply GetMessages(JsonObject request)
		{
			string playerId = Text(request, "playerId");
			if (string.IsNullOrEmpty(playerId))
			{
				return Error(400, "missing playerId");
			}
			// A missing or unparsable isInbox flag means false, so the sender's outbox is read.
			bool isInbox = Flag(request, "isInbox");
			var messages = new JsonArray();
			foreach (Message m in Box(isInbox ? m_inbox : m_outbox, playerId))
			{
				// Each message is added as a JSON string rather than a nested object, so
				// "messages" is an array of strings the client must parse again.
				messages.Add(new JsonObject { ["idMessage"] = m.Id, ["idFrom"] = m.From, ["idTo"] = m.To, ["message"] = m.Text }.ToJsonString(s_json));
			}
			string time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
			// The signature covers the same time string returned beside it, so the client can
			// recompute it from playerId, its copy of the secret and that time.
			var response = new JsonObject { ["signature"] = Sign(playerId, time), ["time"] = time, ["playerId"] = playerId, ["messages"] = messages };
			return Reply.Json(200, response.ToJsonString(s_json));
		}

		Reply SendMessage(JsonObject request)
		{
			string from = Text(request, "fromPlayerId");
			if (string.IsNullOrEmpty(from))
			{
				return Error(400, "missing fromPlayerId");
			}
			string text = Text(request, "message") ?? string.Empty;
			var completed = new JsonArray();
			JsonArray to = request["toPlayerIds"] as JsonArray;
			if (to != null)
			{
				foreach (JsonNode node in to)
				{
					// ToString gives a number's digits, so numeric ids are accepted as text; null
					// and empty entries are skipped and add nothing to completedRequests.
					string recipient = node == null ? null : node.ToString();
					if (string.IsNullOrEmpty(recipient))
					{
						continue;
					}
					// Each entry gets its own id, so a recipient listed twice receives two
					// separate messages.
					var m = new Message { Id = Guid.NewGuid().ToString("N"), From = from, To = recipient, Text = text };
					Box(m_inbox, recipient).Add(m);
					Box(m_outbox, from).Add(m);
					completed.Add(m.Id);
				}
			}
			return Reply.Json(200, new JsonObject { ["completedRequests"] = completed }.ToJsonString(s_json));
		}

		Reply DeleteMessage(JsonObject request)
		{
			string playerId = Text(request, "playerId");
			string messageId = Text(request, "messageId");
			bool isInbox = Flag(request, "isInbox");
			// A missing playerId looks under the empty key; Box then adds an empty list there and
			// the lookup below ends in 404.
			List<Message> box = Box(isInbox ? m_inbox : m_outbox, playerId ?? string.Empty);
			Message m = box.Find(x => x.Id == messageId);
			if (m == null)
			{
				return Error(404, "message " + messageId + " not found");
			}
			box.Remove(m);
			if (Flag(request, "doDeleteOtherCopy"))
			{
				// The other copy is in the sender's outbox after an inbox delete, and in the
				// recipient's inbox after an outbox delete; Remove matches by reference and does
				// nothing if that copy is already gone.
				Box(isInbox ? m_outbox : m_inbox, isInbox ? m.From : m.To).Remove(m);
			}
			return Reply.Json(200, new JsonObject { ["deleted"] = messageId }.ToJsonString(s_json));
		}

		Reply SendPush(JsonObject request)
		{
			string to = Text(request, "toSwrveId");
			if (string.IsNullOrEmpty(to))
			{
				return Error(400, "missing toSwrveId");
			}
			if (!m_pushes.ContainsKey(to))
			{
				m_pushes[to] = new List<string>();
			}
			// A missing type or message is null, which concatenates as empty: only message "hi"
			// stores ": hi".
			m_pushes[to].Add(Text(request, "type") + ": " + Text(request, "message"));
			Console.WriteLine("push to " + to + " (" + m_pushes[to].Count + "): " + m_pushes[to][m_pushes[to].Count - 1]);
			return Reply.Json(200, "{\"result\":1}");
		}

		static List<Message> Box(Dictionary<string, List<Message>> boxes, string playerId)
		{
			List<Message> box;
			// Unknown players get an empty list stored under their id, so plain reads also add
			// keys.
			if (!boxes.TryGetValue(playerId, out box))
			{
				box = new List<Message>();
				boxes[playerId] = box;
			}
			return box;
		}

		static string Text(JsonObject request, string key)
		{
			JsonNode node = request[key];
			// A JSON string gives its text without quotes, while a nested object or array gives
			// its JSON text.
			return node == null ? null : node.ToString();
		}

		// The game sends its flags as the text of a C# bool ("True"/"False").
		static bool Flag(JsonObject request, string key)
		{
			bool value;
			// TryParse ignores case and surrounding spaces, so a JSON true (text "true") also
			// counts; anything else is false.
			return bool.TryParse(Text(request, key), out value) && value;
		}

		string Sign(string id, string time)
		{
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(id + m_secret + time));
			// The MD5 digest becomes 32 lowercase hexadecimal characters.
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		static Reply Error(int status, string message)
		{
			return Reply.Json(status, new JsonObject { ["errorMessage"] = message }.ToJsonString(s_json));
		}
	}
}
