/*
 * Grants in-game crystals for offerwall credits reported by the IronSource SDK. A coroutine asks
 * the SDK for credits one second after Start and then every 300 seconds, and closing the offerwall
 * asks again. The SDK answers through the handlers subscribed in OnEnable. A credit event parses
 * its "credits" entry and passes it to Revenue, which adds to Game.Storage.Crystals, saves, plays
 * a sound and animates the gain. While the initial tutorial dialog is visible, the credit first
 * waits in a coroutine; the remaining handlers only log.
 */
using System.Collections;
using UnityEngine;

#pragma warning disable CS0618 // Type or member is obsolete
public class OfferWallController : MonoBehaviour
{
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);

        var worked = true;
        
        // Nothing sets worked to false, so this repeats every 300 seconds for as long as the
        // coroutine runs.
        while (worked)
        {
#pragma warning disable 618
            IronSource.Agent.getOfferwallCredits();
#pragma warning restore 618
            yield return new WaitForSeconds(300f);
        }
    }

    /// <summary>
    /// Handlers are added on every enable and removed on disable, so credits are granted once.
    /// </summary>
    private void OnEnable()
    {
        IronSourceEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
        IronSourceEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
        IronSourceEvents.onOfferwallShowFailedEvent += OfferwallShowFailedEvent;
        IronSourceEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
        IronSourceEvents.onGetOfferwallCreditsFailedEvent += GetOfferwallCreditsFailedEvent;
        IronSourceEvents.onOfferwallAvailableEvent += OfferwallAvailableEvent;
    }

    private void OnDisable()
    {
        IronSourceEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
        IronSourceEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;
        IronSourceEvents.onOfferwallShowFailedEvent -= OfferwallShowFailedEvent;
        IronSourceEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
        IronSourceEvents.onGetOfferwallCreditsFailedEvent -= GetOfferwallCreditsFailedEvent;
        IronSourceEvents.onOfferwallAvailableEvent -= OfferwallAvailableEvent;
    }

    private void OfferwallAvailableEvent(bool available)
    {
        Debug.LogFormat("<color=yellow>OfferwallAvailableEvent: {0}</color>", available);
    }
    
    private void GetOfferwallCreditsFailedEvent(IronSourceError error)
    {
        Debug.LogErrorFormat("<color=red>GetOfferwallCreditsFailedEvent: {0}</color>", error.ToString());
    }

    private void OfferwallAdCreditedEvent(System.Collections.Generic.Dictionary<string, object> dict)
    {
        // Credits that arrive while the initial tutorial dialog is showing are granted once it
        // closes.
        if (TutorialManager.Instance.InitialDialogVisible)
        {
            // The coroutine holds the dictionary and replays it through this same method, which
            // checks the dialog again before granting.
            StartCoroutine(CreditAfterInitialDialog(dict));
            return;
        }

        Debug.LogFormat("<color=green>OfferwallAdCreditedEvent: {0}</color>", dict.Count);
        
        foreach (var kv in dict)
        {
            Debug.LogFormat("<color=green>OfferwallAdCreditedEvent: {0} : {1} ({2})</color>", kv.Key, kv.Value, kv.Value.GetType().FullName);
        }

        // The value must be a string holding an integer. A missing key throws
        // KeyNotFoundException, a non-string value throws InvalidCastException and bad text throws
        // FormatException, and in each case nothing is granted.
        var credits = int.Parse((string)dict["credits"]);
        Revenue(credits);
    }

    private IEnumerator CreditAfterInitialDialog(System.Collections.Generic.Dictionary<string, object> dict)
    {
        while (TutorialManager.Instance.InitialDialogVisible)
            yield return null;
        OfferwallAdCreditedEvent(dict);
    }

    public static void Revenue(int crystals)
    {
        // Zero credits skip the save, the sound and the animation.
        if (crystals == 0)
        {
            return;
        }
            
        Game.Storage.Crystals += (uint) crystals;
        Game.Storage.Save(true);
            
        SoundManager.PlayAward();

        // Storage is already updated before the animation starts; it starts at the screen centre
        // and is handed EventManager.OnCrystalsChanged.
        ReferencesHolder.Instance.Crystalls.Animate(
            crystals, 
            ReferencesHolder.Instance.ScreenCenter,
            AnimateCrystalls.Type.Crystalls,
            EventManager.OnCrystalsChanged);
    }

    private void OfferwallShowFailedEvent(IronSourceError error)
    {
        Debug.LogErrorFormat("<color=red>OfferwallShowFailedEvent: {0}</color>", error.ToString());
    }

    private void OfferwallOpenedEvent()
    {
        Debug.LogFormat("<color=yellow>OfferwallOpenedEvent</color>");
    }

    private void OfferwallClosedEvent()
    {
        Debug.LogFormat("<color=yellow>OfferwallClosedEvent</color>");
        // Asking again as soon as the wall closes grants offers finished there without waiting for
        // the 300-second poll. The answer arrives through OfferwallAdCreditedEvent or
        // GetOfferwallCreditsFailedEvent.
        IronSource.Agent.getOfferwallCredits();
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
