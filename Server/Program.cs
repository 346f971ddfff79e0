// Stand-in for the game's content server (CDN) and backend: a local HTTP server on 127.0.0.1 that serves the files of a folder and answers the backend's /prod/* endpoints; every answer carries a Date header.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			// The arguments are a port, a folder that must exist and an optional secret; anything
			// else prints usage and exits with code 2.
			if (args.Length < 2 || !int.TryParse(args[0], out port) || !Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: Server PORT CDN_FOLDER [SHARED_SECRET]");
				return 2;
			}
			var cdn = new Cdn(args[1]);
			var backend = new Backend(args.Length > 2 ? args[2] : Backend.DefaultSecret);
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Serving " + Path.GetFullPath(args[1]) + " on http://127.0.0.1:" + port + "/");
			while (true)
			{
				// GetContext blocks until a request arrives, and that request is answered before
				// the next one is taken, so Backend never sees two requests at once. An exception
				// is logged and the loop goes on.
				HttpListenerContext context = listener.GetContext();
				try { Answer(context, cdn, backend); }
				catch (Exception e) { Console.Error.WriteLine(e); }
			}
		}

		static void Answer(HttpListenerContext context, Cdn cdn, Backend backend)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			Reply reply;
			// A POST to any other path is neither GET nor HEAD, so it gets 404.
			if (request.HttpMethod == "POST" && Backend.Handles(path))
			{
				string body;
				// The body is decoded as UTF-8 whatever charset the request declares.
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				reply = backend.Answer(path, body);
			}
			else if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
			{
				reply = cdn.Answer(path);
			}
			else
			{
				reply = Reply.NotFound();
			}

			HttpListenerResponse response = context.Response;
			response.StatusCode = reply.Status;
			response.ContentType = reply.ContentType;
			// "r" formats the time in RFC 1123 form, always in GMT.
			response.Headers.Set("Date", DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture));
			response.ContentLength64 = reply.Body.Length;
			// HEAD gets the same status, headers and Content-Length as GET, but no body.
			if (request.HttpMethod != "HEAD") response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
			response.Close();
			Console.WriteLine(request.HttpMethod + " " + path + " " + reply.Status + " (" + reply.Body.Length + " bytes)");
		}
	}

	/// <summary>
	/// Reply holds a status, a content type and the body bytes; Json encodes its text as UTF-8.
	/// </summary>
	public sealed class Reply
	{
		public int Status;
		public string ContentType;
		public byte[] Body;

		public Reply(int status, string contentType, byte[] body)
		{
			Status = status;
			ContentType = contentType;
			Body = body;
		}

		public static Reply Json(int status, string json) { return new Reply(status, "application/json", Encoding.UTF8.GetBytes(json)); }

		public static Reply NotFound() { return new Reply(404, "text/plain", Encoding.UTF8.GetBytes("Not Found")); }
	}
}
