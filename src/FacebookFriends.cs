/*
 * Fetches the player's Facebook friends and sends them to the game server for profile summaries.
 * LoginAndGetFriends optionally shows the wait panel, then either fetches the friends at once when
 * Facebook is already logged in, or subscribes to SocialLink.LoginSuccess and starts a login whose
 * result leads to GetFriends. The Graph API reply is deserialized into GraphResult, and its friend
 * list goes to ServerApi.GetProfileSummary, whose callback hides the wait panel and raises the
 * profile-updated event on success.
 */
using System;
using Facebook.Unity;
using JetBrains.Annotations;
using Newtonsoft.Json;

#pragma warning disable 0618,0219,0414,0168

public static class FacebookFriends
{

    public static void LoginAndGetFriends(bool silent = false) {

        if(!silent)
            PanelManager.WaitPanel(true);

        // SocialLink clears _fbButton once a Facebook login completes, so false here means a
        // session already exists.
        if(!SocialLink._fbButton) {
            GetFriends();
            return;
        }
        SocialLink.LoginSuccess += SocialLinkOnLoginSuccess;
        UnityEngine.Object.FindObjectOfType<SocialLink>().Login();
    }

    private static void SocialLinkOnLoginSuccess(bool success) {
        // The handler unsubscribes first, so it reacts to a single login outcome per subscription.
        SocialLink.LoginSuccess -= SocialLinkOnLoginSuccess;
        if(success)
            GetFriends();
        else {
            // No request follows a failed login, so the wait panel is hidden here.
            PanelManager.WaitPanel(false);
            Logger.Warn("[Social] FB Login FAILED");
        }
    }

    public static void GetFriends() {
        // SocialLink clears _fbButton before it raises LoginSuccess(true), so the call coming from
        // SocialLinkOnLoginSuccess gets past this check.
        if(SocialLink._fbButton) return;

        // A single Graph API call asks for the player's id and name, plus each friend's name, id
        // and installed flag.
        FB.API("me?fields=id,name,friends.fields(name,id,installed)", HttpMethod.GET, FbOnFriendsReceived);
    }

    private static void FbOnFriendsReceived(IGraphResult result)
    {
        Logger.Info("[Social] FB result {0}", !result.Cancelled);
        Logger.Info("[Social] FB error '{0}'", result.Error);
        if(result.ResultDictionary != null)
            Logger.Info("[Social] FB dict '{0}'", result.ResultDictionary.Count);
        if(result.ResultList != null)
            Logger.Info("[Social] FB list '{0}'", result.ResultList.Count);

        // The logs above run for every outcome; a cancelled or empty reply then hides the wait
        // panel and stops.
        if(result.Cancelled || string.IsNullOrEmpty(result.RawResult)) {
            Logger.Info("[Social] FB Empty response");
            PanelManager.WaitPanel(false);
            return;
        }
        // The raw JSON is deserialized into GraphResult; a reply without a friends object leaves
        // data.friends null.
        var data = JsonConvert.DeserializeObject<GraphResult>(result.RawResult);

        ServerApi.GetProfileSummary(data.friends.data, OnFriendsSummaryReceived);
    }

    private static void OnFriendsSummaryReceived(bool success)
    {
        PanelManager.WaitPanel(false);

        if(!success)
        {
            Logger.Info("[Social] No friends summary received!");
            return;
        }

        EventManager.OnProfileUpdated();
    }

    /// <summary>
    /// Mirrors the Graph reply: a top-level id and name, and friends.data as the friend entries.
    /// </summary>
    [UsedImplicitly]
    public class GraphResult
    {
        public string id;

        public string name;

        public Friends friends;

        [UsedImplicitly]
        public class Friends
        {
            public FacebookFriend[] data;
        }

        [UsedImplicitly]
        public class FacebookFriend : SocialFriend
        {
            public string name;

            public string id;

            public bool installed;

            public override string Id
            {
                get
                {
                    return id;
                }
            }

            public override string FirstName
            {
                get
                {
                    return name;
                }
            }

            public override ServerResponseProfileSummaryRaw.Network Network
            {
                get
                {
                    return ServerResponseProfileSummaryRaw.Network.fb;
                }
            }


            public bool Installed
            {
                get
                {
                    return installed;
                }
            }
        }
    }
}
