/*
 * Shows the message box that announces a new council ruler together with that ruler's rating row,
 * and then grants tech cards. The ruler is passed in through static state, so SetPopup must run
 * before Init, which reads the ruler's iso and power. WaitPassivePopuopForShow waits until the
 * passive revenue popup has closed and then opens the box. The box's close callback awards the
 * cards.
 */
using System;
using System.Collections;
using ArabicSupport;
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NewRullerMessageBoxView : MessageBoxView
{
    [SerializeField] private ConcilRatingListItem _item;
    private static ServerResponseConcilInfoRawData.CountryPower _ruler;

    public static void SetPopup(ServerResponseConcilInfoRawData.CountryPower ruler)
    {
        _ruler = ruler;
    }

    public override void Init(string title, string message, string button1, string button2, string button3,
        Action<int> onClose)
    {
        base.Init(title, message, button1, button2, button3, onClose);
        _item.Init(_ruler.iso, _ruler.power, 0, 0, 0f);
    }

    public static IEnumerator WaitPassivePopuopForShow(string term, CountryInfo countryInfo)
    {
        do
        {
            // Waits at least half a second, then checks again every half second for as long as the
            // passive revenue popup is visible.
            yield return new WaitForSeconds(0.5f);

        } while (PassiveRevenuePopup.Visible);

        MessageBox.Show(MessageBox.ViewType.NewRuller, string.Empty,
                string.Format(term, countryInfo.LocalizedName),
                "-", "-", "-", a =>
                {
                    ShowCardsPopupForCouncil();
                }
            );
    }

    static bool ShowCardsPopupForCouncil()
    {
        TechCard[] cards = null;
        // If the player's country is the ruler and had power in the previous council, the player
        // gets two random active simple cards.
        if (Game.Storage.SaveData.CountryCode == ConcilRating.ConcilInfo.ruler.iso
            && Game.Storage.SaveData.CouncilPrevPower > 0)
        {
            cards = TechCardManager.TechCards.GetRandomCards(2, CardsExtensions.AllActiveSimpleCards);
        }
        // если проголосовали за сш 
        else if (Game.Storage.SaveData.CouncilId == ConcilRating.ConcilInfo.prev_id
                 && Game.Storage.SaveData.CouncilVoteFor == ConcilRating.ConcilInfo.ruler.iso)
        {
            cards = TechCardManager.TechCards.GetRandomCards(1, CardsExtensions.AllActiveSimpleCards);
        }
        // A player who matches neither case gets nothing, and nothing is saved.
        if(cards == null)
            return false;
        for (int i = 0; i < cards.Length; i++)
        {
            // Each awarded card goes up one level; then bonuses are recalculated, the chest shows
            // the cards and the save is written.
            Game.Instance.TechCardManager[cards[i].ID].Level++;
        }
        TechCardManager.RefrashBonuses();
        ChestController.Instance.Show(cards, 0, 0);
        SoundManager.PlayAward();
        EventManager.OnMoneyChanged();
        Game.Storage.Save(false);
        return true;
    }
}
