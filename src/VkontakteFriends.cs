/*
 * Starts a VK friends request, logging in through LoginController first when SocialLink._vkButton
 * shows that VK is not yet logged in. The request's reply is only written to the log.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

#pragma warning disable 0618

public static class VkontakteFriends
{
    public static void LoginAndGetFriends(bool silent = false)
    {
        if(!silent)
            PanelManager.WaitPanel(true);

        // A false _vkButton means a VK session exists, so the friends request goes out at once.
        if(!SocialLink._vkButton) {
            GetFriends();
            return;
        }
        LoginController.OnVkLogin += VkOnLoginSuccess;
        UnityEngine.Object.FindObjectOfType<LoginController>().LoginToVK();
    }

    private static void VkOnLoginSuccess()
    {
        // Assigning null, rather than unsubscribing, removes every OnVkLogin subscriber, including
        // any added outside this class.
        LoginController.OnVkLogin = null;
        GetFriends();
    }

    public static void GetFriends()
    {
        if(SocialLink._vkButton) return;

        // Asks apps.getFriendsList for extended results of type request; when the call finishes,
        // the plugin passes the completed request to VkFriendsReceived.
        var vkRequest = new com.playGenesis.VkUnityPlugin.VKRequest
        {
            url = "apps.getFriendsList?fields=id,first_name&extended=true&type=request",
            CallBackFunction = VkFriendsReceived
        };
        com.playGenesis.VkUnityPlugin.VkApi.VkApiInstance.Call(vkRequest);
    }

    private static void VkFriendsReceived(com.playGenesis.VkUnityPlugin.VKRequest vkRequest)
    {
        Logger.Info("[VK] response {0}", vkRequest.response);
        Logger.Info("[VK] attempt {0}", vkRequest.attempt);
        Logger.Info("[VK] fullurl {0}", vkRequest.fullurl);
        Logger.Info("[VK] error {0}", vkRequest.error);
    }
}
