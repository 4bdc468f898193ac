using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's calls to its server. Each one sends a form through ServerConnection (values escaped,
/// so "&amp;" and "=" may appear in them) and hands the reply on to the game.
/// </summary>
public static class ServerApi
{
    /// <summary>
    /// Salt of the save signature (Storage.GetSaltHash).
    /// </summary>
    public const string Salt = "tap-tycoon-save-salt";

    public static string BaseUrl { get { return ServerConnection.Url; } }

    public static string Endpoint { get { return ServerConnection.UrlHost; } }

    public enum SocialNetwork
    {
        vk,
        fb
    }

    public enum PurchaseStatus
    {
        success,
        local_error,
        remote_error
    }

    public static List<ServerResponseOffers.Offer> Offers;
    public static int PurchasingOfferIndex;
    public static int PurchasingSetIndex;
    public static ServerResponseProfileSummaryRaw SelfProfileSummary;
    public static ServerResponsePvpInfoRaw.Data PvpInfoLast;
    public static ServerResponseMoonInfoRaw.Data MoonInfo;

    private static Coroutine _offerDelay;

    /// <summary>
    /// Pairs of name and value; a null value is left out.
    /// </summary>
    private static Dictionary<string, string> Form(params object[] pairs)
    {
        var data = new Dictionary<string, string>(pairs.Length / 2);
        for (int i = 0; i + 1 < pairs.Length; i += 2)
        {
            if (pairs[i + 1] != null)
            {
                data[(string) pairs[i]] = Uri.EscapeDataString(Convert.ToString(pairs[i + 1], CultureInfo.InvariantCulture));
            }
        }
        return data;
    }

    #region Device and progress

    /// <summary>
    /// Sign-up without a name: the server gives back the tokens, and the progress it keeps for them,
    /// which is offered to the player. The callback gets success and whether progress came.
    /// </summary>
    public static void CheckProfile(Action<bool, bool> callback)
    {
        ServerConnection.SendSignPOST("/device/sign-up", Form(), callback);
    }

    public static void SignUp(string nick, string countryCode, Action<bool> callback)
    {
        ServerConnection.SendSignPOST("/device/sign-up", Form("name", nick, "country", countryCode), (success, progressReceived) =>
        {
            if (success)
            {
                GetProfileSummary();
            }
            if (callback != null)
            {
                callback(success);
            }
        });
    }

    /// <summary>
    /// Progress text as the server sends it (URL-escaped): it is read and offered in ProgressAlert.
    /// </summary>
    public static void ProcessRemoteProgress(string progress, bool isManualLoad)
    {
        OfferProgress(CustomSerialization.Writer.Read(WWW.UnEscapeURL(progress)));
    }

    private static void OfferProgress(Storage.Data remote)
    {
        if (remote != null && Game.Instance != null && Game.Instance.ProgressAlert != null)
        {
            Game.Instance.ProgressAlert.Show(remote);
        }
    }

    /// <summary>
    /// Uploads the save (signed with the profile token) with the figures the tops are made of. The
    /// server answers with the council power; a save it keeps with more resurrections comes back
    /// to merge and is offered to the player. power &gt;= 0 is sent in place of the saved power.
    /// </summary>
    public static void Progress(bool force, Action<bool> callback = null, bool resurrection = false, int power = -1)
    {
        var save = Game.Storage.SaveData;
        var data = Form("progress", Game.Storage.GetSavedJson(true), "force", force ? 1 : 0, "resurrection", resurrection ? 1 : 0,
            "name", save.PlayerName, "country", save.CountryCode, "gender", save.PlayerType,
            "power", power >= 0 ? (uint) power : save.Power, "level", save.Statistics.GameRestartCount,
            "capital", save.Capital != null ? save.Capital.ToString() : null);
        ServerConnection.SendPOST("/profile/progress", data, response =>
        {
            var success = response.Success && response.Progress != null && response.Progress.data != null;
            if (success)
            {
                Game.Storage.SaveData.CouncilPrevPower = (uint) response.Progress.data.vote_law_power;
                GetProfileSummary(null, ok => { if (ok) EventManager.OnProfileUpdated(); });
                if (response.Progress.data.merge && response.Progress.data.progress != null)
                {
                    OfferProgress(response.Progress.data.progress);
                }
            }
            if (callback != null)
            {
                callback(success);
            }
        });
    }

    /// <summary>
    /// confirm false asks for the server's save (the callback gets it, or null); true tells the
    /// server it was taken.
    /// </summary>
    public static void Restore(bool confirm, Action<bool, Storage.Data> callback = null)
    {
        ServerConnection.SendPOST("/profile/restore", Form("confirm", confirm ? 1 : 0), response =>
        {
            if (callback != null)
            {
                var restore = response.Restore;
                callback(response.Success, restore != null && restore.data != null ? restore.data.progress : null);
            }
        });
    }

    public static void UpdatePushToken()
    {
        ServerConnection.SendPOST("/device/update", Form("push_token", Game.Storage.ServerData.PushToken));
    }

    public static void DebugDelProfile(Action<bool> callback)
    {
        ServerConnection.SendPOST("/profile/delete", Form("confirm", 1), response => callback(response.Success));
    }

    public static void DebugLog(string logs, Action<bool> callback = null)
    {
        ServerConnection.SendPOST("/device/log", Form("data", logs), response =>
        {
            if (callback != null)
            {
                callback(response.Success);
            }
        });
    }

    /// <summary>
    /// BugPostRender sends the report with a screenshot after the next rendered frame, and closes the
    /// wait panel opened here.
    /// </summary>
    public static void DebugLogBug(string message, string logs, bool silent)
    {
        BugPostRender._msg = message;
        BugPostRender._log = logs;
        BugPostRender._silent = silent;
        BugPostRender.grab = true;
        if (!silent)
        {
            PanelManager.WaitPanel(true);
        }
    }

    #endregion

    #region Offers and purchases

    /// <summary>
    /// Loads the offers: the store learns the paid ones, the offers button shows, and the first
    /// offer opens by itself after its popup delay unless StopShowOfferDelay comes first.
    /// </summary>
    public static void GetOffers()
    {
        ServerConnection.SendPOST("/offers/list", null, response =>
        {
            if (response.Offers == null || response.Offers.data == null)
            {
                return;
            }
            Offers = response.Offers.data.SelectMany(o => o.Value).ToList();
            if (Offers.Count == 0)
            {
                return;
            }
            if (IapManager.Instance != null && IapManager.Instance.Controller != null)
            {
                IapManager.Instance.AddOffers();
            }
            var button = Game.Instance != null ? Game.Instance.OffersButton : PvpManager.Instance != null ? PvpManager.Instance.OffersButton : null;
            if (button != null)
            {
                button.SetActive(true);
            }
            StopShowOfferDelay();
            if (Game.Instance != null && Offers[0].PopupDelay > 0)
            {
                _offerDelay = Game.Instance.StartCoroutine(ShowOfferDelayed(Offers[0].PopupDelay));
            }
        });
    }

    private static IEnumerator ShowOfferDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        while (PanelManager.IsAnyVisible || MessageBox.AnyMessageActive)
        {
            yield return new WaitForSeconds(1f);
        }
        _offerDelay = null;
        var panel = Game.Instance.OffersView.GetComponentInParent<Panel>(true);
        if (panel != null)
        {
            panel.Show();
        }
    }

    public static void StopShowOfferDelay()
    {
        if (_offerDelay != null && Game.Instance != null)
        {
            Game.Instance.StopCoroutine(_offerDelay);
        }
        _offerDelay = null;
    }

    public static void OffersBuy(int offerId, int setId, string transactionId = null)
    {
        ServerConnection.SendPOST("/offers/buy", Form("offer_id", offerId, "set_id", setId, "transaction_id", transactionId));
    }

    public static void Purchase(string transactionId, string productId, ProductMetadata metadata, string receipt,
        PurchaseStatus status, PurchaseFailureReason reason)
    {
        ServerConnection.SendPOST("/profile/purchase", Form("transaction_id", transactionId, "product_id", productId,
            "price", metadata != null ? metadata.localizedPriceString : null, "receipt", receipt, "status", status, "reason", reason));
    }

    #endregion

    #region Profile and social

    public static void GetProfileSummary()
    {
        GetProfileSummary(null, null);
    }

    /// <summary>
    /// The player's own profile, with those of the given friends who play; kept in SelfProfileSummary.
    /// </summary>
    public static void GetProfileSummary(SocialFriend[] friends, Action<bool> callback)
    {
        Dictionary<string, string> data = null;
        if (friends != null)
        {
            var query = friends.GroupBy(f => f.Network).Select(g => new ServerResponseProfileSummaryRaw.FriendsQuery
            {
                social_network = g.Key.ToString(),
                social_ids = g.Select(f => f.Id).ToArray()
            }).ToArray();
            data = Form("friends", JsonConvert.SerializeObject(query));
        }
        ServerConnection.SendPOST("/profile/summary", data, response =>
        {
            var summary = response.ProfileSummary;
            var success = summary != null && summary.success && summary.data != null && summary.data.profile != null;
            if (success)
            {
                SelfProfileSummary = summary;
            }
            if (callback != null)
            {
                callback(success);
            }
        });
    }

    /// <summary>
    /// Another player's profile, or null when it can't be had.
    /// </summary>
    public static void GetProfileSummaryByHash(string hash, Action<ServerResponseProfileSummaryRaw.Profile> callback)
    {
        ServerConnection.SendPOST("/profile/summary", Form("hash", hash), response =>
        {
            var summary = response.ProfileSummary;
            callback(summary != null && summary.success && summary.data != null ? summary.data.profile : null);
        });
    }

    public static void LoginSocial(string firstName, SocialNetwork network, string socialId, string accessToken)
    {
        ServerConnection.SendPOST("/profile/social-login", Form("name", firstName, "social_network", network, "social_id", socialId, "access_token", accessToken), response =>
        {
            if (response.Success)
            {
                GetProfileSummary();
            }
        });
    }

    public static void LogOutSocial()
    {
        ServerConnection.SendPOST("/profile/social-logout");
    }

    #endregion

    #region Council and tops

    /// <summary>
    /// Council state, kept in ConcilRating.ConcilInfo (null to the callback on failure). A council
    /// newer than the last one seen announces its ruler; the current law is kept as the save's law
    /// bonus (the friends' or the others' factor). The first answer also loads the player's
    /// profile, moon base and offers when they are not loaded yet.
    /// </summary>
    public static void ConcilInfo(Action<ServerResponseConcilInfoRawData> callback)
    {
        ServerConnection.SendPOST("/council/info", null, response =>
        {
            var info = response.Success ? response.ConcilInfo : null;
            if (info != null)
            {
                ConcilRating.ConcilInfo = info;
                var save = Game.Storage.SaveData;
                var newCouncil = save.CouncilPrevId != 0 && save.CouncilPrevId != info.prev_id && info.ruler != null;
                save.CouncilPrevId = info.prev_id;
                save.CouncilRuller = info.ruler != null ? info.ruler.iso : null;
                var law = info.laws != null ? info.laws.current : null;
                save.CurrentLaw = law == null ? null : new Storage.Data.LawBonus
                {
                    BonusType = law.bonus_id, id = law.id, EndTime = law.DateUTC.ToUniversalTime(),
                    Value = ConcilRating.IsFriend ? law.factor_friends : law.factor_enemies
                };
                Game.Storage.Save();
                if (SelfProfileSummary == null)
                {
                    GetProfileSummary();
                }
                // Each load of the city hides the moon and offers buttons; they show again once their info is there.
                if (MoonInfo == null)
                {
                    MoonGetInfo();
                }
                else if (Game.Instance != null)
                {
                    Game.Instance.MoonButton.SetActive(true);
                }
                if (Offers == null)
                {
                    GetOffers();
                }
                else if (Offers.Count > 0 && Game.Instance != null)
                {
                    Game.Instance.OffersButton.SetActive(true);
                }
                if (newCouncil && Game.Instance != null)
                {
                    // The player's law power in the new council comes with the progress upload's reply: the box's cards
                    // and the law's vote wait for it.
                    Progress(false, ok =>
                    {
                        if (Game.Instance != null)
                        {
                            NewRullerMessageBoxView.SetPopup(info.ruler);
                            Game.Instance.StartCoroutine(NewRullerMessageBoxView.WaitPassivePopuopForShow(
                                LocalizationManager.GetTermTranslation("Concil/NewRuller/Info"), CountryInfoProvider.GetInfo(info.ruler.iso)));
                        }
                        if (callback != null)
                        {
                            callback(info);
                        }
                    });
                    return;
                }
            }
            if (callback != null)
            {
                callback(info);
            }
        });
    }

    /// <summary>
    /// A vote taken is kept in the save with the council it was given in.
    /// </summary>
    public static void ConcilVote(string isoCode, Action<bool> callback)
    {
        ServerConnection.SendPOST("/council/vote", Form("iso", isoCode), response =>
        {
            if (response.Success)
            {
                Game.Storage.SaveData.CouncilVoteFor = isoCode;
                Game.Storage.SaveData.CouncilId = ConcilRating.ConcilInfo != null ? ConcilRating.ConcilInfo.id : 0;
                Game.Storage.Save();
            }
            callback(response.Success);
        });
    }

    public static void ConcilLawVote(ServerResponseConcilLaw.Mode mode, Action<bool> callback)
    {
        ServerConnection.SendPOST("/council/law-vote", Form("mode", (int) mode), response => callback(response.Success));
    }

    /// <summary>
    /// The last vote's winner and its bonus, read from the raw reply (no typed reply exists for it);
    /// nothing is handed on when the request fails.
    /// </summary>
    public static void ConcilGetWin(Action<ServerResponseOffers.ServerResponseConcilWin> callback)
    {
        ServerConnection.SendPOST("/council/win", null, response =>
        {
            object data;
            if (!response.Success || !response.Data.TryGetValue("data", out data))
            {
                return;
            }
            var dic = (Dictionary<string, object>) data;
            var winner = (Dictionary<string, object>) dic["winner"];
            callback(new ServerResponseOffers.ServerResponseConcilWin
            {
                Winner = new ServerResponseOffers.ServerResponseConcilWin.Item { IsoCode = (string) winner["iso"], Power = Convert.ToInt32(winner["power"]) },
                Bonus = (string) dic["bonus"]
            });
        });
    }

    /// <summary>
    /// A country's top players; an empty list on failure.
    /// </summary>
    public static void GetTopFor(string isoCode, Action<ServerResponseConcilTop> callback)
    {
        ServerConnection.SendPOST("/council/country/" + isoCode, null, response =>
        {
            callback(response.Top != null && response.Top.data != null && response.Top.data.top != null
                ? response.Top.data
                : new ServerResponseConcilTop { top = new ServerResponseProfilePower[0] });
        });
    }

    public static void CouncilTop50(Action<ServerResponseTop> callback)
    {
        ServerConnection.SendPOST("/stat/top-level", null, response => callback(response.CouncilTop50));
    }

    /// <summary>
    /// Fills DailyReport.DailyTop, with an unsuccessful reply when the request fails.
    /// </summary>
    public static void TopDailyRevenue()
    {
        ServerConnection.SendPOST("/stat/top-power", null, response =>
        {
            DailyReport.DailyTop = response.DailyTop ?? new ServerResponseDailyTopRaw();
        });
    }

    #endregion

    #region PvP and tournament

    /// <summary>
    /// Battles, shield and limits, kept in PvpInfoLast; the map button shows once they come.
    /// </summary>
    public static void PvpGetInfo(Action<ServerResponsePvpInfoRaw> callback = null)
    {
        ServerConnection.SendPOST("/pvp/info", null, response =>
        {
            var info = response.PvpInfo;
            if (info != null && info.success && info.data != null)
            {
                PvpInfoLast = info.data;
                if (Game.Instance != null)
                {
                    Game.Instance.PvpButton.SetActive(true);
                }
            }
            if (callback != null)
            {
                callback(info);
            }
        });
    }

    /// <summary>
    /// Rivals, or null on failure. Their hash and shield time are not bound from JSON, so they are
    /// read from the raw reply.
    /// </summary>
    public static void PvpGetRivals(Action<ServerResponsePvpRivalsRaw> callback)
    {
        ServerConnection.SendPOST("/pvp/rivals", null, response =>
        {
            var rivals = response.PvpRivals;
            if (rivals != null && rivals.data != null && rivals.data.rivals != null)
            {
                var raw = (List<object>) ((Dictionary<string, object>) response.Data["data"])["rivals"];
                for (int i = 0; i < rivals.data.rivals.Length; i++)
                {
                    var item = (Dictionary<string, object>) raw[i];
                    object value;
                    rivals.data.rivals[i].Hash = item.TryGetValue("hash", out value) ? (string) value : null;
                    rivals.data.rivals[i].ShieldUntil = item.TryGetValue("shield_until", out value) && !string.IsNullOrEmpty((string) value)
                        ? DateTime.ParseExact((string) value, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal)
                        : DateTime.Now - TimeSpan.FromDays(1);
                }
            }
            callback(rivals);
        });
    }

    public static void PvpAttack(string opponentId, Action<ServerResponsePvpAttackRaw> callback)
    {
        ServerConnection.SendPOST("/pvp/attack", Form("rival", opponentId), response => callback(response.PvpAttack));
    }

    public static void TournamentAttack(string hash, Action<ServerResponsePvpAttackRaw> callback)
    {
        ServerConnection.SendPOST("/pvp/duel", Form("hash", hash), response => callback(response.PvpAttack));
    }

    public static void PvpDefense(int battleId, Action<ServerResponsePvpDefenseRaw> callback)
    {
        ServerConnection.SendPOST("/pvp/defense", Form("battle_id", battleId), response =>
        {
            callback(response.PvpDefense ?? new ServerResponsePvpDefenseRaw());
        });
    }

    /// <summary>
    /// Periodic sends carry the taps since the last one, the final send the total. A failed
    /// request hands on a reply with empty errors.
    /// </summary>
    public static void PvpTap(int battleId, int taps, bool final, Action<ServerResponsePvpTapRaw> callback)
    {
        ServerConnection.SendPOST("/pvp/tap", Form("battle_id", battleId, "taps", taps, "final", final ? 1 : 0), response =>
        {
            callback(response.PvpTap ?? new ServerResponsePvpTapRaw { errors = new Error() });
        });
    }

    public static void TournamentTap(int battleId, int taps, bool final, string[] boosts, Action<ServerResponseTournamentTapRaw> callback)
    {
        ServerConnection.SendPOST("/pvp/damage", Form("battle_id", battleId, "taps", taps, "final", final ? 1 : 0, "boosts", string.Join(",", boosts)), response =>
        {
            callback(response.TournamentTap ?? new ServerResponseTournamentTapRaw { errors = new Error() });
        });
    }

    public static void PvpTake(int battleId, Action<ServerResponsePvpTakeRaw> callback)
    {
        ServerConnection.SendPOST("/pvp/take", Form("battle_id", battleId), response =>
        {
            callback(response.PvpTake ?? new ServerResponsePvpTakeRaw());
        });
    }

    public static void TournamentBuyBoost(string boost, Action<ServerResponseTournamentBuyBoostRaw> callback)
    {
        ServerConnection.SendPOST("/pvp/buy-boost", Form("boost", boost), response =>
        {
            callback(response.TournamentBuyBoost ?? new ServerResponseTournamentBuyBoostRaw());
        });
    }

    #endregion

    #region Moon base

    /// <summary>
    /// The moon base and what building it takes, kept in MoonInfo; the moon button shows once it comes.
    /// </summary>
    public static void MoonGetInfo()
    {
        ServerConnection.SendPOST("/base/info", null, response =>
        {
            if (response.MoonInfo != null && response.MoonInfo.success && response.MoonInfo.data != null)
            {
                MoonInfo = response.MoonInfo.data;
                if (Game.Instance != null)
                {
                    Game.Instance.MoonButton.SetActive(true);
                }
            }
        });
    }

    public static void MoonCreate(Action<bool> callback)
    {
        ServerConnection.SendPOST("/base/create", Form("create", 1), response =>
        {
            var moon = response.MoonInfo;
            var success = moon != null && moon.success && moon.data != null && moon.data.@base != null;
            if (success)
            {
                MoonInfo = moon.data;
            }
            callback(success);
        });
    }

    #endregion
}
