/*
 * Logs the player into VK, fetches their VK profile and hands the first name, VK id and access
 * token to the game server through ServerApi.LoginSocial. Start reuses an existing session,
 * LoginToVK runs a normal login, and LoginVKOauth forces OAuth by logging out first and then
 * logging in again. Login handlers detach themselves when they run, so each attempt fires its
 * chain once. Every path that reaches a login clears SocialLink._vkButton.
 */
#define USE_LOGS

using System;
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin;
using com.playGenesis.VkUnityPlugin.MiniJSON;
using UnityEngine;

public class LoginController : MonoBehaviour
{
    /// <summary>
    /// Set in Start; the public login methods assume Start has already run.
    /// </summary>
    private VkApi vkapi;
    public GameObject Button;
    public GameObject FbButton;

    /// <summary>
    /// Raised by onVKLogin after the profile request is sent; the saved-session path in Start never
    /// raises it.
    /// </summary>
    public static Action OnVkLogin;

    #region engine methods

    public void Start()
    {
        vkapi = VkApi.VkApiInstance;
        print("VkApi Start");
        if (vkapi.IsUserLoggedIn)
        {
            print("vkapi.IsUserLoggedIn");
            SocialLink._vkButton = false;
            var vkRequest = new VKRequest
            {
                url = string.Format("users.get?user_id={0}&fields=photo_400_orig", VkApi.CurrentToken.user_id),
                CallBackFunction = VkOnProvileReceived,
            };
            vkapi.Call(vkRequest);
        }
    }

    #endregion

    #region public methods

    public void LoginToVK()
    {
        print("LoginToVK");
        VkApi.VkSetts.forceOAuth = false;
        vkapi.LoggedIn += onVKLogin;
        vkapi.Login();
    }


    public void LoginVKOauth()
    {
        // onLogout starts a fresh Login once logout completes. onLogin detaches itself and goes on
        // as onVKLogin does.
        vkapi.LoggedIn += onLogin;
        vkapi.LoggedOut += onLogout;
        VkApi.VkSetts.forceOAuth = true;
        vkapi.Logout();
    }


    #endregion

    #region callback methods

    public void onLogin()
    {
            vkapi.LoggedIn -= onLogin;
            onVKLogin();
    }


    public void onVKLogin()
    {
        // Detaching first stops repeated logins from stacking duplicate handlers.
        vkapi.LoggedIn -= onVKLogin;
        print("onVKLogin");
        SocialLink._vkButton = false;
        var vkRequest = new VKRequest
        {
            url = string.Format("users.get?user_id={0}", VkApi.CurrentToken.user_id),
            CallBackFunction = VkOnProvileReceived,
        };
        vkapi.Call(vkRequest);
        if (OnVkLogin != null) OnVkLogin();
    }

    void VkOnProvileReceived(VKRequest vkRequest)
    {
        // On an API error the server login is skipped entirely.
        if (vkRequest.error != null)
        {
            Logger.Error("<color=blue>vKontacte: </color><color=blue>Error: ({0}) {1}</color>",
                vkRequest.error.error_code, vkRequest.error.error_msg);
        }
        else
        {
            try
            {
                Logger.Info("<color=blue>vKontacte:</color> Received: {0}", vkRequest.response);

                var root = Json.Deserialize(vkRequest.response) as Dictionary<string, object>;
                // Expects {"response":[{...}]}; an empty list or a missing key throws, and the
                // catch below handles it.
                var users = (List<object>) root["response"];
                var profile = users[0] as Dictionary<string, object>;

                // The token is stored in the shared server data before the server call.
                var serverData = Game.Storage.ServerData;
                serverData.SocialToken = VkApi.CurrentToken.access_token;

                ServerApi.LoginSocial(
                    (string)profile["first_name"],
                    ServerApi.SocialNetwork.vk,
                    ((long)profile["id"]).ToString(),
                    VkApi.CurrentToken.access_token);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.Log("<color=blue>vKontacte:</color><color=red>VK profile NOT received</color>");
            }
        }
    }
    #endregion

    #region protected and private methods


    public void onLogout()
    {
        // Detaching before Login keeps later logouts from starting another login.
        vkapi.LoggedOut -= onLogout;
        vkapi.Login();
    }

    public void LogOut()
    {
        vkapi.Logout();
    }
    #endregion
}
