/*
 * Sends the game's HTTP requests to the backend one at a time and turns each JSON reply into a
 * ServerResponse for the caller. SendPOST and SendSignPOST either start a request at once or add
 * it to a static queue, and the Start coroutine drains that queue one entry per frame while no
 * request is in flight. The _busy flag is set at the start of WaitRespond and cleared before its
 * callback runs, so only one request is active at a time. WaitRespond waits for the request to
 * finish or time out, picks a typed result by matching parts of the URL, and applies side effects:
 * server time, ban status, cheating notices and forced-update prompts. The device and profile
 * tokens live in Game.Storage and go out as headers. The classes after ServerConnection hold the
 * parsed results, most of them filled by Newtonsoft.Json from the reply text.
 */
#define USE_LOGS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Facebook.MiniJSON;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class ServerConnection : MonoBehaviour
{
    private const string Version = "1";

    public const string UrlHost = "https://api.game-server.example/";
    public const string Url = "https://api.game-server.example/v1";

    /// <summary>
    /// Cached scene component that owns every coroutine started here; the Instance getter finds or
    /// creates it on first use.
    /// </summary>
    private static ServerConnection _instance;
    /// <summary>
    /// True from the first line of WaitRespond until a reply, failure or timeout is handled. Both
    /// send methods and the Start loop check it, so a second request waits in Queue instead of
    /// running in parallel.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Static FIFO of requests that arrived while another was in flight; 5 is only the starting
    /// capacity and the queue grows as needed.
    /// </summary>
    private static readonly Queue<Request> Queue = new Queue<Request>(5);

    /// <summary>
    /// Set the first time a cheating error is shown; the shown code never resets it, so the notice
    /// appears at most once per run.
    /// </summary>
    private static bool _anticheatMessageShown = false;

    /// <summary>
    /// Looks for an existing ServerConnection in the loaded scenes first and only builds a new
    /// "Server" GameObject when none is found, so callers never get null.
    /// </summary>
    private static ServerConnection Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ServerConnection>();
            }

            if (_instance == null)
            {
                var go = new GameObject("Server");
                go.transform.SetAsLastSibling();
                _instance = go.AddComponent<ServerConnection>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Each assignment saves Game.Storage at once, so a token received at sign-up is kept even if
    /// the app closes right after.
    /// </summary>
    public static string DeviceToken
    {
        get { return Game.Storage.ServerData.DeviceToken; }
        set
        {
            Game.Storage.ServerData.DeviceToken = value;
            Game.Storage.Save();
        }
    }

    public static string ProfileToken
    {
        get { return Game.Storage.ServerData.ProfileToken; }
        set
        {
            Game.Storage.ServerData.ProfileToken = value;
            Game.Storage.Save();
        }
    }

    /// <summary>
    /// Returns true when the installed bundle version is below minVersion and then replaces all
    /// panels with a blocking message whose close action opens the store page and quits. Example:
    /// installed version 5 with minVersion 6 gives true; with minVersion 5 it gives false.
    /// </summary>
    private static bool CheckVersion(int minVersion)
    {
        const string url = "https://play.google.com/store/apps/details?id=com.lorlato.tapinc";

        bool outdated = CurrentBundleVersion.Version < minVersion;
        if (outdated)
        {
            PanelManager.CloseAll();
            MessageBox.Show(MessageBox.ViewType.Boss, "Msg/Version/Title", "Msg/Version/Info", closeTitleTerm: "Msg/Version/Close", action: i =>
                {
                    Application.OpenURL(url);
                    Application.Quit();
                });
        }
        return outdated;
    }

    /// <summary>
    /// Shows the cheating notice with the server's text placed into the translated message's {0}
    /// slot; closing it sends the player to the game only when the active scene is "Map".
    /// </summary>
    private static void CheatingProtection(string value)
    {
        if (_anticheatMessageShown)
        {
            return;
        }

        _anticheatMessageShown = true;

        PanelManager.CloseAll();
        MessageBox.Show(MessageBox.ViewType.Boss, "Msg/Cheating/Title", string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Msg/Cheating/Info"), value), closeTitleTerm: "Msg/Cheating/Close",
            action: i =>
            {
                if (SceneManager.GetActiveScene().name == "Map")
                {
                    PvpManager.Instance.GoToGame();
                }
            });
    }

    /// <summary>
    /// Queues a sign-up request, or sends it at once when nothing is waiting and nothing is in
    /// flight. signUpComplete receives whether a device token now exists and whether remote
    /// progress was loaded.
    /// </summary>
    public static void SendSignPOST(string path, Dictionary<string, string> data,
        Action<bool, bool> signUpComplete)
    {
        var request = new Request
        {
            Path = path,
            data = data,
            signUpComplete = signUpComplete,
            IsSingUp = true
        };

        // Checking the queue as well as _busy keeps FIFO order: a new request never overtakes
        // older queued ones, even in a frame where _busy is already false.
        if (Queue.Count == 0 && !Instance._busy)
        {
            SendSignPOST(request);
        }
        else
        {
            Queue.Enqueue(request);
        }
    }

    /// <summary>
    /// Runs one sign-up request. The auth headers are sent only when both tokens are stored;
    /// otherwise the body goes out without headers, as a first registration.
    /// </summary>
    private static void SendSignPOST(Request request)
    {
        var path = request.Path;
        var data = request.data;
        var signUpComplete = request.signUpComplete;

        WWW www;

        if (string.IsNullOrEmpty(DeviceToken) || string.IsNullOrEmpty(Game.Storage.ServerData.ProfileToken))
        {
            www = new WWW(Url + path, GetBody(data));
        }
        else
        {
            var headers = new Dictionary<string, string>(2);
            headers.Add("X-Auth-Key", DeviceToken);
            headers.Add("X-Profile-Key", Game.Storage.ServerData.ProfileToken);
            www = new WWW(Url + path, GetBody(data), headers);
        }

        // The lambda adapts WaitRespond's ServerResponse callback into the sign-up callback. On
        // timeout or a web error, Data is an empty dictionary, so no tokens change and
        // signUpComplete reports whatever token was already stored.
        Instance.StartCoroutine(Instance.WaitRespond(www, response =>
        {
            bool progressReceived = false;

            try
            {
                // Expected shape: data.device_token, data.profile_token,
                // data.settings.version_android as a numeric string, and an optional data.progress
                // string. A missing key or wrong type throws and lands in the catch below.
                if (response.Data.ContainsKey("data"))
                {
                    var dic = (Dictionary<string, object>) response.Data["data"];
                    // Both setters save storage, so each token is persisted separately.
                    DeviceToken = (string) dic["device_token"];
                    ProfileToken = (string) dic["profile_token"];
                    Logger.Info("<color=blue>Server:</color><color=green>DeviceToken received</color>");
                    Logger.Info("<color=blue>Server:</color><color=green>ProfileToken received</color>");

                    Dictionary<string, object> dicSettings = (Dictionary<string, object>) dic["settings"];
                    int versionAndroid = Int32.Parse((string) dicSettings["version_android"]);
                    // When the app is too old, the return skips signUpComplete entirely; the
                    // finally block still clears SkipProfileAlert.
                    if (CheckVersion(versionAndroid))
                    {
                        return;
                    }

                    if (dic.ContainsKey("progress"))
                    {
                        var progress = dic["progress"] as string;
                        // When SkipProfileAlert is set, received progress is ignored and
                        // progressReceived stays false.
                        if (progress != null && !TutorialManager.Instance.SkipProfileAlert)
                        {
                            progressReceived = true;
                            ServerApi.ProcessRemoteProgress(progress, isManualLoad: true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                Logger.Info("<color=blue>Server:</color><color=red>Token NOT received</color>");
            }
            finally
            {
                // Cleared on every path through this handler, including exceptions, so the skip
                // applies to one sign-up reply only.
                TutorialManager.Instance.SkipProfileAlert = false;
            }

            if (signUpComplete != null)
            {
                signUpComplete(!string.IsNullOrEmpty(DeviceToken), progressReceived);
            }
        }));
    }

    /// <summary>
    /// Queues an ordinary request or sends it at once, with the same ordering rule as SendSignPOST.
    /// The callback may be null; data may be null or empty, which turns the call into a body-less
    /// request.
    /// </summary>
    public static void SendPOST(string path, Dictionary<string, string> data = null, Action<ServerResponse> callback = null)
    {
        Request request = new Request();
        request.Path = path;
        request.data = data;
        request.callback = callback;
        request.IsSingUp = false;
        
        if (Queue.Count == 0 && !Instance._busy)
        {
            SendPOST(request);
        }
        else
        {
            Queue.Enqueue(request);
        }
    }

    /// <summary>
    /// One queued call. IsSingUp decides which private send method the Start loop uses, and only
    /// the matching callback field is set.
    /// </summary>
    private class Request
    {
        public string Path;
        public Dictionary<string, string> data;

        public Action<bool, bool> signUpComplete;
        public Action<ServerResponse> callback;


        public bool IsSingUp;
    }


    /// <summary>
    /// Checked when the request is actually sent, not when it was queued, so a queued request still
    /// fails if the token is missing at that moment.
    /// </summary>
    private static void SendPOST(Request request)
    {
        var path = request.Path;
        var data = request.data;
        var callback = request.callback;

        if (string.IsNullOrEmpty(DeviceToken))
        {
            if (callback != null)
            {
                // An abort is reported synchronously; WaitRespond is never started, so _busy is
                // left unchanged.
                callback(new ServerResponse() { Aborted = true, Success = false });
            }
            Logger.Warn("<color=blue>Server:</color><color=red>No token found</color>");
            return;
        }

        var headers = new Dictionary<string, string>(2);
        headers.Add("X-Auth-Key", DeviceToken);
        headers.Add("X-Profile-Key", ProfileToken);

        // Path "/" goes to UrlHost, the root without the "/v1" prefix. A null body makes Unity's
        // WWW issue a GET, and a non-empty data dictionary makes it a form POST. Example: path
        // "/pvp/info" with no data becomes a GET to Url + "/pvp/info".
        var www = path == "/"
            ? new WWW(UrlHost, null, headers)
            : (data == null || data.Count == 0 ? new WWW(Url + path, null, headers) : new WWW(Url + path, GetBody(data), headers));
        Instance.StartCoroutine(Instance.WaitRespond(www, callback));
    }

    /// <summary>
    /// Waits for one request, builds a ServerResponse, and invokes the callback at most once;
    /// callbackSend tracks whether it already ran. Every exit clears _busy so the Start loop can
    /// send the next queued request.
    /// </summary>
    private IEnumerator WaitRespond(WWW www, Action<ServerResponse> callback)
    {
        // StartCoroutine runs this coroutine up to its first yield before returning, so _busy is
        // already true when the send method returns.
        _busy = true;

        // The limit uses real time, so it is not affected by Time.timeScale. URLs containing
        // "council/" or "pvp/" get 3 + 4 = 7 seconds; all others get 3.
        var timeout = Time.realtimeSinceStartup + 3.0f;
        if (www.url.Contains("council/") || www.url.Contains("pvp/"))
        {
            timeout += 4.0f;
        }
        // Yields at least one frame even if the request is already done, then stops when it
        // finishes or the deadline passes.
        do { yield return null; }
        while (!www.isDone && timeout > Time.realtimeSinceStartup);

		bool callbackSend = false;
        if (www.isDone)
        {
            try
            {

                string result = www.text;
				// Turns the marker text back into an escaped slash before JSON parsing. The
				// replaced text is what the Newtonsoft calls below also read.
				result = result.Replace ("TWSLAHES", "\\/");
                var dic = Json.Deserialize(result) as Dictionary<string, object>;
                var response = new ServerResponse();
                response.Data = dic;

                if (dic != null)
                {
                    // The URL checks form an ordered chain and only the first match fills a typed
                    // field. "base/info" must stay before the broader "base/", and several
                    // branches also require a "data" key.
                    if (www.url.Contains("profile/progress") && dic.ContainsKey("data"))
                    {
                        var dataDict = (Dictionary<string, object>)dic["data"];
                        int voteLawPower = 0;
                        object voteLawPowerObj;
                        // MiniJSON returns JSON integers as long, hence the long check and double
                        // casts. A missing or non-integer vote_law_power stays 0, while merge and
                        // power are required and throw when absent.
                        if (dataDict.TryGetValue("vote_law_power", out voteLawPowerObj) && voteLawPowerObj is long)
                        {
                            voteLawPower = (int) (long) voteLawPowerObj;
                        }

                        if (dataDict.ContainsKey("progress"))
                        {
                            result = (string)dataDict["progress"];
                            // The progress text is URL-unescaped before CustomSerialization reads
                            // it into a Storage.Data.
                            Storage.Data respondData = CustomSerialization.Writer.Read(WWW.UnEscapeURL(result));

                            var force = false;
                            if (dataDict.ContainsKey("force"))
                            {
                                // force is optional and defaults to false; merge has no such
                                // default.
                                force = (bool) dataDict["force"];
                            }

                            response.Progress = new ServerResponseProgress
                            {
                                data = new ServerResponseProgress.Data {progress = respondData, merge = (bool)dataDict["merge"], force = force, power = (int) (long) dataDict["power"], vote_law_power = voteLawPower},
                                success = (bool)dic["success"]
                            };
                        }
                        else
                        {
                            response.Progress = new ServerResponseProgress
                            {
                                data = new ServerResponseProgress.Data {power = (int) (long) dataDict["power"], vote_law_power = voteLawPower},
                                success = (bool)dic["success"]
                            };
                        }
                    }
                    else if (www.url.Contains("profile/restore"))
                    {
                        // A restore reply always gets a Restore object when the URL matches; data
                        // is null unless the reply carries data.progress.
                        if (dic.ContainsKey("data"))
                        {
                            var dataDict = (Dictionary<string, object>)dic["data"];
                            if (dataDict.ContainsKey("progress"))
                            {
                                result = (string)dataDict["progress"];
                                Storage.Data respondData = CustomSerialization.Writer.Read(WWW.UnEscapeURL(result));
                                
                                response.Restore = new ServerResponseRestore
                                    {
                                        data = new ServerResponseRestore.Data {progress = respondData},
                                        success = (bool) dic["success"]
                                    };
                            }
                            else
                            {
                                response.Restore = new ServerResponseRestore
                                {
                                    data = null,
                                    success = (bool)dic["success"]
                                };
                            }
                        }
                        else
                        {
                            response.Restore = new ServerResponseRestore
                                {
                                    data = null,
                                    success = (bool) dic["success"]
                                };
                        }
                    }
                    else if (www.url.Contains("offers/list") && dic.ContainsKey("data"))
                    {
                        // Deserializes the full reply text again with Newtonsoft into the typed
                        // shape; the same applies to each branch below.
                        response.Offers = JsonConvert.DeserializeObject<ServerResponseOffers>(result);
                    }
                    else if (www.url.Contains("council/country/") && dic.ContainsKey("data"))
                    {
                        response.Top = JsonConvert.DeserializeObject<ServerResponseConcilTopRaw>(result);
                    }
                    else if (www.url.Contains("stat/top-power") && dic.ContainsKey("data"))
                    {
                        response.DailyTop = JsonConvert.DeserializeObject<ServerResponseDailyTopRaw>(result);
                    }
                    else if (www.url.Contains("pvp/info"))
                    {
                        response.PvpInfo = JsonConvert.DeserializeObject<ServerResponsePvpInfoRaw>(result);
                    }
                    else if (www.url.Contains("profile/purchase"))
                    {
                        response.Purchase = JsonConvert.DeserializeObject<ServerResponsePurchaseRaw>(result);
                    }
                    else if (www.url.Contains("base/info"))
                    {
                        response.MoonInfo = JsonConvert.DeserializeObject<ServerResponseMoonInfoRaw>(result);
                    }
                    else if (www.url.Contains("base/"))
                    {
                        // Any other "base/" URL is mapped to the same moon-info shape as
                        // "base/info".
                        response.MoonInfo = JsonConvert.DeserializeObject<ServerResponseMoonInfoRaw>(result);
                    }
                    else if (www.url.Contains("pvp/rivals"))
                    {
                        response.PvpRivals = JsonConvert.DeserializeObject<ServerResponsePvpRivalsRaw>(result);
                    }
                    else if (www.url.Contains("tournament/info"))
                    {
                        response.TournamentInfo = JsonConvert.DeserializeObject<ServerResponseTournamentInfoRaw>(result);
                    }
            else if (www.url.Contains("pvp/attack") || www.url.Contains("pvp/duel"))
                    {
                        response.PvpAttack = JsonConvert.DeserializeObject<ServerResponsePvpAttackRaw>(result);
                    }
                    else if (www.url.Contains("pvp/take"))
                    {
                        response.PvpTake = JsonConvert.DeserializeObject<ServerResponsePvpTakeRaw>(result);
                    }
                    else if (www.url.Contains("pvp/defense") && dic.ContainsKey("data"))
                    {
                        response.PvpDefense = JsonConvert.DeserializeObject<ServerResponsePvpDefenseRaw>(result);
                    }
                    else if (www.url.Contains("profile/summary") && dic.ContainsKey("data"))
                    {
                        response.ProfileSummary = JsonConvert.DeserializeObject<ServerResponseProfileSummaryRaw>(result);
                    }
                    else if (www.url.Contains("stat/top-level") && dic.ContainsKey("data"))
                    {
                        response.CouncilTop50 = JsonConvert.DeserializeObject<ServerResponseTop>(result);
                    }
					else if (www.url.Contains("pvp/tap"))
					{
						response.PvpTap = JsonConvert.DeserializeObject<ServerResponsePvpTapRaw>(result);
					}
					else if (www.url.Contains("pvp/damage"))
					{
						response.TournamentTap = JsonConvert.DeserializeObject<ServerResponseTournamentTapRaw>(result);
					}
					else if (www.url.Contains("pvp/buy-boost") || www.url.Contains("pvp/win-boosts"))
					{
						response.TournamentBuyBoost = JsonConvert.DeserializeObject<ServerResponseTournamentBuyBoostRaw>(result);
					}
                    else if (www.url.Contains("device/update") && dic.ContainsKey("data"))
                    {
                        // For a device update, only the version gate runs; no typed field is set
                        // on the response.
                        var update = JsonConvert.DeserializeObject<ServerResponseUpdateRaw>(result);
                        if (update != null && update.data.settings != null)
                        {
                            CheckVersion(update.data.settings.version_android);
                        }
                    }
                    else if (www.url.Contains("council/info") && dic.ContainsKey("data"))
                    {
                        // Unlike the other branches, the whole text is URL-unescaped before
                        // deserialization, and only the inner data object is stored.
                        var councilInfo = JsonConvert.DeserializeObject<ServerResponseConcilInfoRaw>(WWW.UnEscapeURL(result));
                        response.ConcilInfo = councilInfo.data;
                    }
                }

                // Success comes from the reply's "success" flag. Without it, a parsed Progress
                // counts as success and anything else as failure.
                if (dic != null && dic.ContainsKey("success"))
                    response.Success = (bool) dic["success"];
                else if (response.Progress != null)
                    response.Success = true;
                else
                    response.Success = false;

                // Updates the shared remote clock from "dt"; a dt that does not match the expected
                // format throws in ServerTime and goes to the catch.
                if (dic != null && dic.ContainsKey("dt"))
                {
                    response.dt = (string) dic["dt"];
                    CoreExtensions.SetRemoteTime(response.ServerTime);
                }

                if (dic != null && dic.ContainsKey("status"))
                {
                    // Enum.Parse throws if the status is not a BanType name, and the catch below
                    // hands the caller a failure.
                    var banStatus = (ServerResponse.BanType) Enum.Parse(typeof(ServerResponse.BanType), (string) dic["status"]);
                    // Taken together, the two checks below store the received status whenever it
                    // differs from the saved one. Example: saved active with received ban_pvp
                    // takes branch B; saved ban_full with received active takes branch A.
                    Logger.Info("[SERVER] [STATUS] Received: {0}; Current: {1}", banStatus, Game.Storage.SaveData.BanType);
                    if (Game.Storage.SaveData.BanType != ServerResponse.BanType.active && Game.Storage.SaveData.BanType != banStatus)
                    {
                        Logger.Info("[SERVER] [STATUS] A {1} => {0}", banStatus, Game.Storage.SaveData.BanType);
                        Game.Storage.SaveData.BanType = banStatus;
                        Game.Storage.Save();
                    }
                    
                    if (Game.Storage.SaveData.BanType == ServerResponse.BanType.active && banStatus != ServerResponse.BanType.active)
                    {
                        Logger.Info("[SERVER] [STATUS] B {1} => {0}", banStatus, Game.Storage.SaveData.BanType);
                        Game.Storage.SaveData.BanType = banStatus;
                        Game.Storage.Save();
                    }
                }

                // Each error entry is logged. The value may be a list of messages, joined with
                // newlines, or a single value; a "cheating" entry also shows the cheating notice,
                // whose value must be a string.
                if (dic != null && dic.ContainsKey("errors"))
                {
                    var errors = dic["errors"] as Dictionary<string, object>;
                    if (errors != null)
                    {
                        foreach (var error in errors)
                        {
                            if (error.Key == "cheating")
                            {
                                CheatingProtection((string)error.Value);
                            }
                            
                            var msg = string.Empty;
                            var subErrors = error.Value as List<object>;
                            if (subErrors != null)
                            {
                                foreach (var subError in subErrors)
                                {
                                    msg += subError.ToString() + "\n";
                                }
                            }
                            else
                            {
                                msg = error.Value.ToString();
                            }
                            Logger.Warn("<color=blue>Server:</color><color=yellow>Web Error</color>: {0} : {1}", error.Key, msg);
                        }
                    }
                }

                // Cleared before the callback so the callback can send a follow-up request that
                // starts right away instead of waiting in the queue.
                _busy = false;

                if (callback != null)
                {
					callbackSend = true;
                    callback(response);
                }
            }
            catch (Exception e)
            {
				// A request whose reply throws while parsing gets a failure callback here, unless
				// its callback already ran.
				if (!callbackSend)
				{
					var response = new ServerResponse();
					response.Success = false;
					response.Data = new Dictionary<string, object>();
					
					_busy = false;
					
					if (callback != null && !callbackSend)
					{
						callback(response);
						callbackSend = true;
					}
				}

                // Wraps the original exception with the URL for the log, keeping it as the inner
                // exception.
                var ex = new Exception(string.Format("{0} ::: ({1})", e.Message, www.url), e);
                Debug.LogException(ex);
            }
        }

        // A finished request with an error lands here too; the callback only runs if the parse
        // path above did not already deliver a response.
        if (!string.IsNullOrEmpty(www.error))
        {
            Logger.Warn("<color=blue>Server: </color><color=red>Web Error</color>: {0}; {1}", www.error, www.url);
            var response = new ServerResponse();
            response.Success = false;
            response.Data = new Dictionary<string, object>();

            _busy = false;

            if (callback != null && !callbackSend)
            {
                callback(response);
            }
        }
        else if (!www.isDone)
        {
            // Reached when the deadline passed; the response is not cancelled, only ignored.
            Logger.Warn("<color=blue>Server: </color><color=red>Web Error</color>: {0}; {1}", "Timeout", www.url);
            var response = new ServerResponse();
            response.Success = false;
            response.Data = new Dictionary<string, object>();

            _busy = false;

            if (callback != null && !callbackSend)
            {
                callback(response);
            }
        }
        
		// Final clear that covers any path above that did not reset the flag.
		_busy = false;
    }

    /// <summary>
    /// Joins fields as key=value pairs separated by '&amp;', writing keys and values as given, then
    /// encodes the result as UTF-8. Example: {a:"1", b:"2"} gives "a=1&amp;b=2"; an empty
    /// dictionary gives "-", so the body is never empty.
    /// </summary>
    private static byte[] GetBody(Dictionary<string, string> fields)
    {
        var sb = new StringBuilder(200);

        var first = true;
        foreach (var field in fields)
        {
            if (!first)
            {
                sb.Append('&');
            }
            else
            {
                first = false;
            }
            sb.AppendFormat("{0}={1}", field.Key, field.Value);
        }

        if (sb.Length == 0)
        {
            sb.Append("-");
        }

        return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// Queue pump that lives as long as the component. Each frame it sends at most one queued
    /// request, and only while none is in flight.
    /// </summary>
    private IEnumerator Start()
    {
        // Skips the first frame before the loop starts checking the queue.
        yield return null;
        
        while (true)
        {
            yield return null;

            if (_busy)
            {
                continue;
            }

            if (Queue.Count == 0)
            {
                continue;
            }

            // Once dequeued, the request has left the queue; SendPOST may still abort it at once
            // if no device token is stored.
            var request = Queue.Dequeue();

            if (request.IsSingUp)
            {
                SendSignPOST(request);
            }
            else
            {
                SendPOST(request);
            }
        }
    }
}


/// <summary>
/// Result passed to request callbacks. Data holds the raw MiniJSON dictionary, which is empty on
/// timeout, web error or parse failure; only the typed field for the matched URL is filled.
/// </summary>
public class ServerResponse
{
    /// <summary>
    /// Set only when a request is dropped before sending because no device token is stored.
    /// </summary>
    public bool Aborted;
    public bool Success;
    public BanType status;
    public string dt;
    public Dictionary<string, object> Data;
    public ServerResponseProgress Progress;
    public ServerResponseRestore Restore;
    public ServerResponseOffers Offers; 
    public ServerResponseConcilTopRaw Top; 
    public ServerResponseDailyTopRaw DailyTop;
    public ServerResponseConcilInfoRawData ConcilInfo;
    public ServerResponsePvpInfoRaw PvpInfo;
    public ServerResponseMoonInfoRaw MoonInfo;
    public ServerResponsePvpRivalsRaw PvpRivals;
    public ServerResponsePvpAttackRaw PvpAttack;
    public ServerResponsePvpDefenseRaw PvpDefense;
    public ServerResponseTop CouncilTop50;
    public ServerResponsePvpTapRaw PvpTap;
	public ServerResponseTournamentTapRaw TournamentTap;
	public ServerResponseTournamentBuyBoostRaw TournamentBuyBoost;
    public ServerResponsePvpTakeRaw PvpTake;
    public ServerResponsePurchaseRaw Purchase;
    public ServerResponseProfileSummaryRaw ProfileSummary;
    public ServerResponseTournamentInfoRaw TournamentInfo;
    
    /// <summary>
    /// Parses dt in "yyyy-MM-dd HH:mm:ss" form as UTC; with AssumeUniversal and no
    /// AdjustToUniversal, .NET returns it converted to local time. A null or malformed dt throws.
    /// </summary>
    public DateTime ServerTime
    {
        get
        {
            return DateTime.ParseExact(dt, "yyyy-MM-dd HH:mm:ss",
                new DateTimeFormatInfo(),
                DateTimeStyles.AssumeUniversal);
        }
    }

    /// <summary>
    /// Names must match the server's "status" strings exactly, because Enum.Parse maps them by
    /// name; values start at 1, so ban_full is 2 and ban_pvp is 3.
    /// </summary>
    public enum BanType
    {
        active = 1,
        ban_full,
        ban_pvp
    }
}

/// <summary>
/// Built by hand in WaitRespond from a profile/progress reply rather than by Newtonsoft.
/// </summary>
public class ServerResponseProgress
{
    public bool success;
    public Data data;

    public class Data
    {
        public bool merge;
        public bool force;
        public int power;
        public int vote_law_power;
        public Storage.Data progress;
    }
}

/// <summary>
/// Built by hand in WaitRespond; data is null when the reply has no progress.
/// </summary>
public class ServerResponseRestore
{
    public bool success;
    public Data data;
    public Error errors;

    public class Data
    {
        public Storage.Data progress;
    }
}

public class ServerResponseTop
{
    public bool success;
    public Data data;
    public Error errors;

    public class Data
    {
        public Player[] players;
    }

    public class Player
    {
        public string name;
        public string country;
        public string hash;
        public int power;
        public int level;
        public int moon_level;

        /// <summary>
        /// Excluded from JSON mapping, so deserialization leaves it null.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        public ServerResponseProfileSummaryRaw.Profile Profile;
    }
}

/// <summary>
/// When a payment_type key is absent from the JSON, Newtonsoft keeps the money default set in the
/// field initializer.
/// </summary>
public class ServerResponseOffers
{
    public bool success;
    public Dictionary<string, List<Offer>> data;
    public enum PaymentType
    {
        crystals = 0,
        card = 1,
        money = 2
    }

    public class Offer
    {
        public int id;
        public int crystals;
        public int product_id;
        public int popup_delay;
        public string title;
        public string description;
        public List<Set> sets;
        public string date_end;
        public int discount;
        public PaymentType payment_type = PaymentType.money;

        public int PopupDelay
        {
            get { return popup_delay; }
        }

        public DateTime DateUTC
        {
            get
            {
                return DateTime.ParseExact(date_end, "yyyy-MM-dd",
                    new DateTimeFormatInfo(),
                    DateTimeStyles.AssumeUniversal);
            }
        }

        /// <summary>
        /// Example: product_id 12 gives "offer12".
        /// </summary>
        public string StoreIndependentId
        {
            get { return "offer" + product_id; }
        }
    }


    public class Set
    {
        public int id;
        public int weight;
        public List<Good> goods;
    }


    public class Good
    {
        public int card_id;
        public int amount;
        public PaymentType type;
    }
    
    public class ServerResponseConcilVoting
    {
        public Item[] Rating;
        public class Item
        {
            public string IsoCode;
            public int Power;
            public float Coef;
        }
    }
    
    public class ServerResponseConcilWin
    {
        public Item Winner;
        public string Bonus;
        public class Item
        {
            public string IsoCode;
            public int Power;
        }
    }
}

public class ServerResponseConcilLawRaw
{
    public bool success;
    public ServerResponseConcilLaw data;
}

public class ServerResponseConcilLaw
{
    public Version light;
    public Version hard;
    public Version current;
    public Version[] history;

    public class Version
    {
        public float factor_friends;
        public float factor_enemies;
        public int power;
        public bool user_vote;
        public Mode mode;
        public int id;
        public LawBonusType bonus_id;
        public string date;
        
        /// <summary>
        /// Parses date as a UTC midnight, adds one day, and returns local time. A null or malformed
        /// date throws.
        /// </summary>
        public DateTime DateUTC
        {
            get
            {
                return DateTime.ParseExact(date, "yyyy-MM-dd",
                    new DateTimeFormatInfo(),
                    DateTimeStyles.AssumeUniversal).AddDays(1);
            }
        }
    }

    public enum Mode
    {
        common = 0,
        greedy = 1
    }
}

public class ServerResponseConcilRatings
{
    public Item[] countries;
    public Item leader;

    public class Item
    {
        public string iso;
        public int power;
    }
}

public class ServerResponseConcilRatingsRaw
{
    public bool success;
    public ServerResponseConcilRatings data;
}

public class ServerResponseConcilInfoRawData
{
    public int id;
    public int prev_id;
    
    public CountryPower ruler;
    public State state;
    public CountryPower[] rating;
    public CountryVote[] voting;
    public string vote_date;
    public LawsData laws;

    /// <summary>
    /// Falls back to the current local time when vote_date is missing; otherwise parses it as a UTC
    /// date and returns local time.
    /// </summary>
    public DateTime DateUTC
    {
        get
        {
            if (string.IsNullOrEmpty(vote_date))
            {
                return DateTime.Now;
            }

            return DateTime.ParseExact(vote_date, "yyyy-MM-dd",
                new DateTimeFormatInfo(),
                DateTimeStyles.AssumeUniversal);
        }
    }


    public class CountryVote
    {
        public string iso;
        public int power;
        public int percent;
        public float reduction_factor;
    }

    public class CountryPower
    {
        public string iso;
        public int power;

        /// <summary>
        /// Lets a council rating entry be used where a ratings item is expected by copying iso and
        /// power into a new object.
        /// </summary>
        public static implicit operator ServerResponseConcilRatings.Item(CountryPower p)
        {
            return new ServerResponseConcilRatings.Item()
            {
                power = p.power,
                iso = p.iso
            };
        }
    }
    
    public class ModeData
    {
        public ServerResponseConcilLaw.Version common;
        public ServerResponseConcilLaw.Version greedy;
    }
    
    public class NextData
    {
        public LawBonusType bonus_id;
        public ModeData modes;
        public int id;
        public int law_id;
    }
    
    public class LawsData
    {
        public ServerResponseConcilLaw.Version[] history;
        public ServerResponseConcilLaw.Version current;
        public NextData next;
    }
    
    public enum State
    {
        reign,
        voting
    }
}

public class ServerResponseConcilInfoRaw
{
    public bool success;
    public ServerResponseConcilInfoRawData data;
}

public class ServerResponseConcilTopRaw
{
    public bool success;
    public ServerResponseConcilTop data;
}

public class ServerResponseDailyTopRaw
{
    public bool success;
    public Data data;

    public class Data
    {
        public Player[] players;
    }

    public class Player
    {
        public string name;
        public string country;
        public string power;

        /// <summary>
        /// Builds a new FastBigNumber from the power string on every read; the string form is used
        /// for the value as sent by the server.
        /// </summary>
        public BigNumber.FastBigNumber Power
        {
            get { return new BigNumber.FastBigNumber(power); }
        }
    }
}

public class ServerResponseMoonInfoRaw
{
    public bool success;
    public Data data;
	public Error errors;

    public class Data
    {
        public Base @base;
        public Settings settings;
        /// <summary>
        /// Nullable, so a missing or null JSON value stays null instead of 0; upgrade_lamps below
        /// works the same way.
        /// </summary>
        public int? crystals;
        public int took;
        public int power;
    }

    public class Base
    {
        public int level;
        public int power;
        public int prod_percent;
        public int prod_rate;
        public int prod_period;
        public int storage_power;
        public int storage_size;
        public string upgrading_until;
        public int? upgrade_lamps;
        public int upgrade_time;
        public int upgrade_speedup_crystals;

        /// <summary>
        /// With no upgrading_until, returns one hour from now; otherwise parses "yyyy-MM-dd
        /// HH:mm:ss" as UTC and returns local time.
        /// </summary>
        public DateTime UpgradingUntil
        {
            get
            {
                if (string.IsNullOrEmpty(upgrading_until))
                {
                    return DateTime.Now.AddHours(1f);
                }
                return DateTime.ParseExact(upgrading_until, "yyyy-MM-dd HH:mm:ss",
                    new DateTimeFormatInfo(),
                    DateTimeStyles.AssumeUniversal);
            }
        }
    }

    public class Settings
    {
        public int min_level;
        public int lamps;
    }
}
