// Stand-in for the game's own HTTP game server: an HttpListener on 127.0.0.1 serving the /api/v1 endpoints GameClient calls.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public static class Server
	{
		static readonly object s_lock = new object();
		static HttpListener s_listener;
		static int s_port;

		public static bool IsRunning
		{
			get { lock (s_lock) { return s_listener != null; } }
		}

		/// <summary>Starts serving http://127.0.0.1:port/; a running server on the same port is kept as it is.</summary>
		public static void Start(int port, string configJsonPath)
		{
			lock (s_lock)
			{
				if (s_listener != null && s_port == port)
				{
					return;
				}
				StopLocked();
				Backend.Config = Backend.LoadConfig(configJsonPath);
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				s_listener = listener;
				s_port = port;
				Thread thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "GameServer" };
				thread.Start();
			}
		}

		public static void Stop()
		{
			lock (s_lock)
			{
				StopLocked();
			}
		}

		static void StopLocked()
		{
			if (s_listener != null)
			{
				s_listener.Close();
				s_listener = null;
			}
		}

		static void Serve(HttpListener listener)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return; // closed by Stop
				}
				Handle(context);
			}
		}

		static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			if (path.StartsWith("/api/v1", StringComparison.Ordinal))
			{
				path = path.Substring("/api/v1".Length);
			}
			string body;
			// The game posts with an empty Content-Type, so the body is read whatever the type.
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}

			Reply reply;
			try
			{
				lock (Backend.Lock)
				{
					reply = Backend.Route(request.HttpMethod, path, request.QueryString["token"], body);
				}
			}
			catch (JsonException e)
			{
				reply = Reply.Error(400, "bad json: " + e.Message);
			}
			catch (Exception e)
			{
				reply = Reply.Error(500, e.GetType().Name + ": " + e.Message);
			}

			JsonObject envelope = new JsonObject { ["message"] = reply.Message, ["data"] = reply.Data };
			byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToJsonString());
			HttpListenerResponse response = context.Response;
			response.StatusCode = reply.Code;
			response.ContentType = "application/json; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			try
			{
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			}
			catch (Exception)
			{
				// The client went away; nothing to answer to.
			}
			Console.WriteLine("[server] " + request.HttpMethod + " " + path + " -> " + reply.Code);
		}
	}

	/// <summary>One answer: HTTP status, the envelope's message and its data.</summary>
	class Reply
	{
		public int Code;
		public string Message;
		public JsonNode Data;

		public static Reply Ok(JsonNode data)
		{
			return new Reply { Code = 200, Message = "OK", Data = data };
		}

		public static Reply Error(int code, string message)
		{
			return new Reply { Code = code, Message = message };
		}
	}
}
