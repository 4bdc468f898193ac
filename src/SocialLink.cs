/*
 * Drives Facebook login for the game and reports the outcome through the static LoginSuccess
 * event. Start, and each resume from pause, either initializes the SDK or logs an app activation.
 * When init finds an existing session, or when a login succeeds, LoginComplete clears the static
 * _fbButton flag and raises LoginSuccess(true). After an interactive login, the profile id and
 * first name are fetched and passed, with the access token, to the server's social login.
 * LogOutAll ends the Facebook and VK sessions, resets both flags to true and, unless onlyLocal is
 * set, tells the server.
 */
using System;
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class SocialLink : MonoBehaviour
{

    /// <summary>
    /// _fbButton is true until a Facebook login completes and returns to true in LogOutAll; both
    /// flags are static so that the friends helpers can read them without an instance.
    /// </summary>
    public static bool _fbButton = true;
    public static bool _vkButton = true;
    private bool _vkLoggedIn;

    /// <summary>
    /// Raised with true once a login completes, and with false when the login dialog ends without a
    /// session or returns no result.
    /// </summary>
    public static event Action<bool> LoginSuccess;

    private void Start()
    {
        print(FB.GraphApiVersion);
        if(FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            // Init runs asynchronously; OnInitComplete continues the flow, and OnHideUnity only
            // writes a log line.
            FB.Init(OnInitComplete, OnHideUnity);
        }
    }

    private void OnApplicationPause(bool isPausedNow)
    {
        if(!isPausedNow)
        {
            if(FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                // On resume, init is called without a hide callback.
                FB.Init(OnInitComplete, null);
            }
        }
    }

    void OnHideUnity(bool isUnityShown)
    {
        Logger.Info(string.Format("mFB: UnityHidden {0}", !isUnityShown));
    }

    void OnInitComplete()
    {
        FB.ActivateApp();
        Logger.Info(string.Format("OnInitCompleteCalled IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized));
        // An existing session found at init counts as a completed login, so LoginSuccess can fire
        // at startup without any dialog.
        if(FB.IsInitialized && FB.IsLoggedIn)
        {
            LoginComplete();
        }
    }

    private void LoginComplete()
    {
        _fbButton = false;
        string id = AccessToken.CurrentAccessToken.UserId;
        OnLoginSuccess(true);
    }

    private void FbOnProfileReceived(IGraphResult result)
    {
        if(result == null)
        {
            Logger.Info("mFB: Null Response");
            return;
        }

        if(!string.IsNullOrEmpty(result.Error))
        {
            Logger.Error("mFB: Error Response: " + result.Error);
        }
        else if(result.Cancelled)
        {
            Logger.Info("mFB: Cancelled Response: " + result.RawResult);
        }
        else if(!string.IsNullOrEmpty(result.RawResult))
        {
            Logger.Info("mFB: Success Response: " + result.RawResult);
        }
        else
        {
            Logger.Info("mFB: Empty Response");
        }

        // These reads follow the logging for every outcome and expect both keys to be present in
        // ResultDictionary.
        string id = (string)result.ResultDictionary["id"];
        string firstName = (string)result.ResultDictionary["first_name"];
        string accessToken = AccessToken.CurrentAccessToken.TokenString;

        var serverData = Game.Storage.ServerData;
        // The token is stored in the game's server data before the social login request is sent.
        serverData.SocialToken = accessToken;

        ServerApi.LoginSocial(firstName, ServerApi.SocialNetwork.fb, id, accessToken);
    }

    [UsedImplicitly]
    public void Login()
    {
        // Asks for public_profile and user_friends read permissions; the friends query in
        // FacebookFriends relies on the second one.
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" },OnLogin);
    }

    private void OnLogin(ILoginResult result)
    {
        if(result == null)
        {
            Logger.Info("mFB: Null Response");
            // A null result is reported to listeners as a failed login.
            OnLoginSuccess(false);
            return;
        }

        if(!string.IsNullOrEmpty(result.Error))
        {
            Logger.Error("mFB: Error Response: " + result.Error);
        }
        else if(result.Cancelled)
        {
            Logger.Info("mFB: Cancelled Response: " + result.RawResult);
        }
        else if(!string.IsNullOrEmpty(result.RawResult))
        {
            Logger.Info("mFB: Success Response: " + result.RawResult);
        }
        else
        {
            Logger.Info("mFB: Empty Response");
        }

        // Success is judged by the SDK's login state, not by the logged result, so a cancel or
        // error while a prior session exists still counts as logged in.
        if(FB.IsInitialized && FB.IsLoggedIn)
        {
            // LoginComplete raises LoginSuccess(true) before the profile request is sent, so
            // listeners run ahead of the server social login.
            LoginComplete();
            FB.API("me?fields=id,first_name&redirect=false", HttpMethod.GET, FbOnProfileReceived);
        }
        else
        {
            OnLoginSuccess(false);
        }
    }

    [UsedImplicitly]
    public void LogOutAll()
    {
        // UsedImplicitly marks calls the code analyzer can't see; this overload also logs out on
        // the server.
        LogOutAll(false);
    }

    public void LogOutAll(bool onlyLocal)
    {
        if(FB.IsInitialized && FB.IsLoggedIn)
        {
            FB.LogOut();
        }
        if(VkApi.VkApiInstance.IsUserLoggedIn)
        {
            VkApi.VkApiInstance.Logout();
        }
        // Both flags go back to true even when that network was not logged in.
        _fbButton = true;
        _vkButton = true;
        if(!onlyLocal)
            ServerApi.LogOutSocial();
    }

    private static void OnLoginSuccess(bool success) {
        // The delegate is copied before the null check, so an unsubscribe between the check and
        // the call can't leave it null.
        var handler = LoginSuccess;
        if (handler != null) handler(success);
    }
}
