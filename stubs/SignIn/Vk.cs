// Stand-in for the VK plugin (com.playGenesis.VkUnityPlugin), written from the game's calls.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using StandIns;

namespace com.playGenesis.VkUnityPlugin
{
	public class VKToken
	{
		public string user_id;
		public string access_token;
	}

	public class VkSettings
	{
		public bool forceOAuth;
	}

	public class VKError
	{
		public int error_code;
		public string error_msg;
		public string fullJson;
		public override string ToString() => "(" + error_code + ") " + error_msg;
	}

	public class VKRequest
	{
		public string url;
		public Action<VKRequest> CallBackFunction;
		public string response;
		public VKError error;
		public int attempt;
		public string fullurl;
	}

	/// <summary>
	/// Signs in the one local account (GAME_USER_NAME / GAME_USER_ID; VK ids are numbers, so a non-numeric id gives its
	/// digits). Requests are answered on the next frame: users.get about that account, apps.getFriendsList and
	/// friends.get with no one; other methods fail as unknown.
	/// </summary>
	public class VkApi
	{
		public static VkApi VkApiInstance { get; } = new VkApi();
		public static VKToken CurrentToken { get; } = new VKToken();
		public static VkSettings VkSetts { get; } = new VkSettings();

		public event Action LoggedIn, LoggedOut;

		public bool IsUserLoggedIn => !string.IsNullOrEmpty(CurrentToken.access_token);

		/// <summary>
		/// No dialog or OAuth is shown here, whatever forceOAuth holds. Sign-in always succeeds on
		/// the next frame.
		/// </summary>
		public void Login()
		{
			LocalAccount.Later(() =>
			{
				CurrentToken.user_id = LocalAccount.NumericId.ToString();
				CurrentToken.access_token = LocalAccount.Token;
				LoggedIn?.Invoke();
			});
		}

		public void Logout()
		{
			LocalAccount.Later(() =>
			{
				CurrentToken.user_id = null;
				CurrentToken.access_token = null;
				LoggedOut?.Invoke();
			});
		}

		public void Call(VKRequest request)
		{
			request.attempt++;
			request.fullurl = "https://api.vk.com/method/" + request.url;
			// Only the method name before '?' is used. Its parameters, such as user ids or fields,
			// are ignored here.
			int q = request.url.IndexOf('?');
			string method = q < 0 ? request.url : request.url.Substring(0, q);
			object answer = null;
			if (!IsUserLoggedIn) Fail(request, 5, "User authorization failed: no access_token passed.");
			else if (method == "users.get")
				answer = new[] { new Dictionary<string, object> { { "id", LocalAccount.NumericId }, { "first_name", LocalAccount.FirstName }, { "last_name", LocalAccount.LastName } } };
			else if (method == "apps.getFriendsList" || method == "friends.get")
				answer = new Dictionary<string, object> { { "count", 0 }, { "items", new object[0] } };
			else Fail(request, 3, "Unknown method passed");
			if (answer != null)
			{
				request.error = null;
				request.response = JsonConvert.SerializeObject(new Dictionary<string, object> { { "response", answer } });
			}
			LocalAccount.Later(() => request.CallBackFunction?.Invoke(request));
		}

		static void Fail(VKRequest request, int code, string message)
		{
			request.response = null;
			request.error = new VKError
			{
				error_code = code, error_msg = message,
				fullJson = JsonConvert.SerializeObject(new { error = new { error_code = code, error_msg = message } })
			};
		}
	}
}
