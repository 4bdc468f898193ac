// Stand-in for the Facebook SDK (Facebook.Unity), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using StandIns;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface IGraphResult : IResult { IList<object> ResultList { get; } }
	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IShareResult : IResult { }

	public class AccessToken
	{
		internal AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; }
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; }
		public string UserId { get; }
	}

	internal sealed class Result : IGraphResult, ILoginResult, IShareResult
	{
		public Result(string raw, string error = null)
		{
			RawResult = raw;
			Error = error;
			var parsed = raw == null ? null : MiniJson.Deserialize(raw);
			ResultDictionary = parsed as Dictionary<string, object>;
			ResultList = parsed as List<object>;
		}
		public string Error { get; }
		/// <summary>
		/// Cancelled is always false here. In the Facebook SDK it is true when the user cancels a
		/// dialog.
		/// </summary>
		public bool Cancelled => false;
		public string RawResult { get; }
		public IDictionary<string, object> ResultDictionary { get; }
		public IList<object> ResultList { get; }
		public AccessToken AccessToken => AccessToken.CurrentAccessToken;
	}

	/// <summary>
	/// Signs in the one local account (GAME_USER_NAME / GAME_USER_ID), which has no friends. Callbacks come on the next
	/// frame. Graph requests about "me" answer the fields asked (id, name, first_name, last_name, friends); shares
	/// are answered with a post id. Every call is recorded in <see cref="Calls"/>.
	/// </summary>
	public static class FB
	{
		public static readonly List<string> Calls = new List<string>();
		static int _posts;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
		public static string GraphApiVersion => "v2.12";

		/// <summary>
		/// onHideUnity is never called and authResponse is ignored here.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			Calls.Add("Init");
			LocalAccount.Later(() => { IsInitialized = true; onInitComplete?.Invoke(); });
		}

		public static void ActivateApp() => Calls.Add("ActivateApp");

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			Calls.Add("LogInWithReadPermissions:" + string.Join(",", permissions ?? new string[0]));
			LocalAccount.Later(() =>
			{
				AccessToken.CurrentAccessToken = new AccessToken(LocalAccount.Token, LocalAccount.Id);
				var raw = JsonConvert.SerializeObject(new Dictionary<string, object>
				{
					{ "access_token", LocalAccount.Token }, { "user_id", LocalAccount.Id },
					{ "granted_permissions", permissions ?? new string[0] }
				});
				callback?.Invoke(new Result(raw));
			});
		}

		public static void LogOut()
		{
			Calls.Add("LogOut");
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>
		/// formData is ignored in this stub.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Calls.Add("API:" + method + ":" + query);
			var result = IsLoggedIn ? Graph(query, method) : new Result(null, "An active access token must be used to query information about the current user.");
			LocalAccount.Later(() => callback?.Invoke(result));
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			Calls.Add("ShareLink:" + contentURL);
			var raw = JsonConvert.SerializeObject(new Dictionary<string, object> { { "postId", LocalAccount.Id + "_" + ++_posts } });
			LocalAccount.Later(() => callback?.Invoke(new Result(raw)));
		}

		/// <summary>Answers a Graph query about the local account: the path "me" (fields) or "me/friends".</summary>
		static Result Graph(string query, HttpMethod method)
		{
			int q = query.IndexOf('?');
			string path = (q < 0 ? query : query.Substring(0, q)).Trim('/');
			var args = new Dictionary<string, string>();
			if (q >= 0)
				foreach (var kv in query.Substring(q + 1).Split('&'))
				{
					int e = kv.IndexOf('=');
					if (e > 0) args[kv.Substring(0, e)] = Uri.UnescapeDataString(kv.Substring(e + 1));
				}
			var noFriends = new Dictionary<string, object> { { "data", new object[0] }, { "summary", new Dictionary<string, object> { { "total_count", 0 } } } };
			if (method == HttpMethod.GET && path == "me/friends") return new Result(JsonConvert.SerializeObject(noFriends));
			if (method != HttpMethod.GET || path != "me")
				return new Result(null, "Unsupported " + method.ToString().ToLowerInvariant() + " request.");
			var answer = new Dictionary<string, object>();
			args.TryGetValue("fields", out var fields);
			foreach (var field in TopLevel(fields ?? "id,name"))
			{
				// Modifiers such as .limit(...) or {...} are dropped, so only the base name
				// counts. Unknown fields are left out of the answer rather than giving an error as
				// the Graph API does.
				string name = field.Split('.', '(', '{')[0].Trim();
				switch (name)
				{
					case "id": answer["id"] = LocalAccount.Id; break;
					case "name": answer["name"] = LocalAccount.Name; break;
					case "first_name": answer["first_name"] = LocalAccount.FirstName; break;
					case "last_name": answer["last_name"] = LocalAccount.LastName; break;
					case "friends": answer["friends"] = noFriends; break;
				}
			}
			if (!answer.ContainsKey("id")) answer["id"] = LocalAccount.Id;
			return new Result(JsonConvert.SerializeObject(answer));
		}

		/// <summary>The comma-separated fields, not splitting inside brackets.</summary>
		static List<string> TopLevel(string fields)
		{
			var list = new List<string>();
			var cur = new StringBuilder();
			int depth = 0;
			foreach (char c in fields)
			{
				if (c == '(' || c == '{') depth++;
				if (c == ')' || c == '}') depth--;
				if (c == ',' && depth == 0) { list.Add(cur.ToString()); cur.Clear(); }
				else cur.Append(c);
			}
			if (cur.Length > 0) list.Add(cur.ToString());
			return list;
		}
	}
}
