// Stand-in for Unity's WWW: real HTTP through one shared HttpClient (file:// URLs read the local file), with Unity's error strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Frames run much faster than real time, so reading isDone (or waiting on it in a coroutine) blocks
	/// until the response has arrived, for at most 30 s of real time from the request: the game's own
	/// timeouts run on simulated time and must not fire just because frames outran the network.
	/// </summary>
	public class WWW : IDisposable, IEngineWait
	{
		static readonly HttpClient s_client = new HttpClient();
		static readonly TimeSpan s_maxWait = TimeSpan.FromSeconds(30);

		class Result
		{
			public byte[] Bytes = new byte[0];
			public string Error;
		}

		readonly Task<Result> m_task;
		readonly DateTime m_deadline;
		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();

		public WWW(string url) : this(url, null, null) { }

		/// <summary>GET when postData is null, else POST; an empty header value (e.g. Content-Type) sends no such header.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_deadline = DateTime.UtcNow + s_maxWait;
			m_task = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Task.FromResult(ReadFile(url)) : Send(url, postData, headers, m_cancel.Token);
		}

		public string url { get; private set; }
		public bool isDone { get { return m_task.IsCompleted || m_task.Wait(Remaining()); } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? m_task.Result.Error : null; } }
		public byte[] bytes { get { return isDone ? m_task.Result.Bytes : new byte[0]; } }
		public string text { get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); } }
		public Texture2D texture { get { return MakeTexture(); } }
		public Texture2D textureNonReadable { get { return MakeTexture(); } }
		bool IEngineWait.KeepWaiting { get { return !isDone; } }

		public void Dispose() { m_cancel.Cancel(); }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e) { return System.Web.HttpUtility.UrlEncode(s, e); }

		TimeSpan Remaining()
		{
			TimeSpan left = m_deadline - DateTime.UtcNow;
			return left > TimeSpan.Zero ? left : TimeSpan.Zero;
		}

		Texture2D MakeTexture()
		{
			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(bytes);
			return texture;
		}

		static Result ReadFile(string url)
		{
			string path = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.LocalPath : url.Substring(7);
			try
			{
				return new Result { Bytes = File.ReadAllBytes(path) };
			}
			catch (Exception e)
			{
				return new Result { Error = "Couldn't open file " + path + ": " + e.Message };
			}
		}

		static async Task<Result> Send(string url, byte[] postData, Dictionary<string, string> headers, CancellationToken cancel)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> header in headers)
					{
						if (!header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
						else if (request.Content != null)
						{
							request.Content.Headers.Remove(header.Key);
							if (!string.IsNullOrEmpty(header.Value))
							{
								request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
							}
						}
					}
				}
				using (HttpResponseMessage response = await s_client.SendAsync(request, cancel).ConfigureAwait(false))
				{
					Result result = new Result { Bytes = await response.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false) };
					if (!response.IsSuccessStatusCode)
					{
						result.Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
					return result;
				}
			}
			catch (Exception e)
			{
				return new Result { Error = e.Message };
			}
		}
	}
}
