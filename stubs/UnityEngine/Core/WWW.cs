// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// A real HTTP request, started at construction (GET, or POST when there is post data). Hosts are mapped by the
	/// GAME_HOSTS setting (<c>host=http://127.0.0.1:PORT;...</c>); a host it doesn't name (other than loopback) fails at
	/// once as unreachable, so the internet is never contacted. A request becomes done at a frame start (the frame loop
	/// waits for requests in flight, up to 10 real seconds each), so runs repeat.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<WWW> _pending = new List<WWW>();

		readonly Task _task;
		readonly DateTime _deadline = DateTime.UtcNow.AddSeconds(10);
		readonly CancellationTokenSource _cts = new CancellationTokenSource();
		volatile bool _done;
		string _error;
		byte[] _bytes = new byte[0];
		string _text;
		Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string url { get; }

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var target = MapUrl(url, out var err);
			if (target == null) { _error = err; _done = true; return; }
			var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
				req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
				foreach (var h in headers)
				{
					if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						if (req.Content == null) continue;
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			_task = Send(req);
			lock (_pending) _pending.Add(this);
		}

		async Task Send(HttpRequestMessage req)
		{
			try
			{
				using (var resp = await _client.SendAsync(req, _cts.Token).ConfigureAwait(false))
				{
					_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					var hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					hs["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (var h in resp.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					_headers = hs;
					if ((int)resp.StatusCode >= 400) _error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (OperationCanceledException) { _error = _cts.IsCancellationRequested ? "Request aborted" : "Request timeout"; }
			catch (HttpRequestException e) when (e.InnerException is SocketException se)
			{
				_error = se.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host" : "Cannot connect to destination host";
			}
			catch (Exception e) { _error = e.Message; }
		}

		/// <summary>The URL with its scheme, host and port replaced as GAME_HOSTS maps the host; null when unreachable.</summary>
		static string MapUrl(string url, out string error)
		{
			error = null;
			if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || (u.Scheme != "http" && u.Scheme != "https"))
			{
				error = "Malformed URL";
				return null;
			}
			var map = Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "";
			foreach (var pair in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
			{
				var i = pair.IndexOf('=');
				if (i <= 0 || !string.Equals(pair.Substring(0, i).Trim(), u.Host, StringComparison.OrdinalIgnoreCase)) continue;
				return pair.Substring(i + 1).Trim().TrimEnd('/') + u.PathAndQuery;
			}
			if (u.IsLoopback) return url;
			error = "Cannot resolve destination host";
			return null;
		}

		public bool isDone
		{
			get
			{
				if (!_done && !EngineLoop._inFrame && _task != null && _task.IsCompleted) Complete();
				return _done;
			}
		}
		public override bool keepWaiting => !isDone;
		public string error => isDone ? _error : null;
		public byte[] bytes => isDone ? _bytes : new byte[0];
		public string text => !isDone ? "" : _text ??= new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF');
		[Obsolete("Please use WWW.text instead")]
		public string data => text;
		/// <summary>
		/// Gives 0 until the request is done, while Unity counts bytes as they arrive. The progress
		/// below likewise jumps from 0 to 1, where Unity's value rises during the download.
		/// </summary>
		public int bytesDownloaded => isDone ? _bytes.Length : 0;
		public float progress => isDone ? 1f : 0f;
		public Dictionary<string, string> responseHeaders => isDone ? _headers : new Dictionary<string, string>();

		public void Dispose()
		{
			if (!_done) { _cts.Cancel(); _error = "Request aborted"; }
			lock (_pending) _pending.Remove(this);
			_done = true;
		}

		void Complete()
		{
			lock (_pending) _pending.Remove(this);
			_done = true;
		}

		/// <summary>Called by the frame loop at each frame start: waits for requests in flight and marks them done.</summary>
		internal static void WaitPending()
		{
			WWW[] all;
			lock (_pending) all = _pending.ToArray();
			foreach (var w in all)
			{
				var left = w._deadline - DateTime.UtcNow;
				if (left > TimeSpan.Zero) { try { w._task.Wait(left); } catch { } }
				if (w._task.IsCompleted) w.Complete();
			}
		}

		internal static void ResetState()
		{
			lock (_pending) { foreach (var w in _pending) w._cts.Cancel(); _pending.Clear(); }
		}

		public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
		/// <summary>
		/// This stub ignores the encoding argument and always escapes as UTF-8, unlike Unity, which
		/// escapes with the given encoding. UnEscapeURL below does the same.
		/// </summary>
		public static string EscapeURL(string s, Encoding e) => s == null ? null : WebUtility.UrlEncode(s);
		public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
		public static string UnEscapeURL(string s, Encoding e) => s == null ? null : WebUtility.UrlDecode(s);
	}

	/// <summary>Form fields sent url-encoded, as Unity does for a form without files.</summary>
	public class WWWForm
	{
		readonly StringBuilder _body = new StringBuilder();
		public void AddField(string fieldName, string value)
		{
			if (_body.Length > 0) _body.Append('&');
			_body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? ""));
		}
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public byte[] data => Encoding.UTF8.GetBytes(_body.ToString());
	}
}
