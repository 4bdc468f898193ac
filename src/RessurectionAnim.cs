/*
 * Plays the resurrection sequence as one timed coroutine on a single scene instance. Input is
 * switched off and the character moves under the dark flash while the character animations run. A
 * white flash then calls Game.Instance.Resurrection. Afterwards both flashes fade, the building
 * view resets and input returns. The raised restart count is stored, two tech cards gain a level
 * and the chest shows them with the stored power and tech values. After the chest closes, the
 * first restart starts the moon tutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RessurectionAnim : MonoBehaviour
{
    public static RessurectionAnim Instance { get; private set; }
    /// <summary>
    /// Each Awake overwrites Instance, so the static entry point drives whichever instance woke
    /// last and needs one to have woken.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    public Image Flash;
    public Image Flash2;
    public RectTransform Char;
    public CanvasGroup Header;
    public CanvasGroup SaveBuildingsPopup;

    private uint _tech;
    private uint _power;
    public static void ResurrectionAnim(uint power, uint tech)
    {
        Instance._power = power;
        Instance._tech = tech;
        // Stopping first makes a second call restart the sequence instead of running two at once.
        Instance.StopAllCoroutines();
        Instance.StartCoroutine(Instance.ResurrectionRoutine());
    }

    IEnumerator ResurrectionRoutine()
    {
        yield return new WaitForSeconds(0.5f);
        Game.Instance.EventSystem.enabled = false;

        // The original parent is kept so the character can be put back once the flashes are
        // hidden.
        var root = Char.parent;
        Char.SetParent(Flash.transform);

        Instance.Flash.color = new Color(0,0,0,0);
        Instance.Flash.enabled = true;

        Header.DOFade(0f, 1f);

        MainCharacterAnimationController.CleanBuks(true);

        yield return new WaitForSeconds(0.5f);
        MainCharacterAnimationController.MoveOutsideScreen(false);
        yield return new WaitForSeconds(1.1f);

        MainCharacterAnimationController.ResurrectionAnim();
        Game.Instance.DoWorkaholicAnimation(true);
        DOTween.ToAlpha(() => Flash.color, c => Flash.color = c, 0.7f, 1.5f).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(2f);

        Flash2.color = new Color(1f, 1f, 1f, 0f);
        Flash2.enabled = true;

        // Shared by the tween callback and the fallback after the two-second wait, so only the
        // first of the two calls Resurrection.
        bool[] ressurected = { false };

        bool saveBuildings = Game.Storage.SaveData.SaveBuildings;
        // Read before Resurrection runs, but written to the statistics only near the end.
        int newrestartCount = Game.Storage.SaveData.Statistics.GameRestartCount + 1;
        // The popup is shown only when the save asks to keep buildings; otherwise it is hidden.
        if (saveBuildings)
        {
            SaveBuildingsPopup.alpha = 0f;
            SaveBuildingsPopup.gameObject.SetActive(true);
            SaveBuildingsPopup.DOFade(1f, 0.5f);
            SaveBuildingsPopup.transform.DOShakeScale(0.5f, 1f, 10, 90f);
        } else
        {
            SaveBuildingsPopup.alpha = 0f;
            SaveBuildingsPopup.gameObject.SetActive(false);
        }

        DOTween.ToAlpha(() => Flash2.color, c => Flash2.color = c, 1f, 0.6f).SetEase(Ease.InCirc).OnComplete(() =>
        {
            if (!ressurected[0])
            {
                Header.alpha = 1f;
                ressurected[0] = true;
                Game.Instance.Resurrection();
            }
        });
        yield return new WaitForSeconds(2f);
        if (!ressurected[0])
        {
            Header.alpha = 1f;
            ressurected[0] = true;
            Game.Instance.Resurrection();
        }
        EventManager.OnMoneyChanged();
        DOTween.ToAlpha(() => Flash.color, c => Flash.color = c, 0f, 1f).SetEase(Ease.InCirc);

        var buildingSelector = FindObjectOfType<BuildingSelector>();
        buildingSelector.DoWork();
        yield return new WaitForSeconds(1f);
        Flash.enabled = false;
        Flash2.enabled = false;

        Char.SetParent(root);

        EventManager.OnMoneyChanged();
        EventManager.OnCheckTasks();
        EventManager.OnAbilityUpgraded();

        // When the index is already 0, ForceChangeBuilding refreshes the view directly.
        if (Game.Instance.CurrentBuildingIndex != 0)
            Game.Instance.CurrentBuildingIndex = 0;
        else
            Game.Instance.BuildingView.ForceChangeBuilding();

        SaveBuildingsPopup.alpha = 0f;
        SaveBuildingsPopup.gameObject.SetActive(false);

        yield return new WaitForSeconds(1f);

        Game.Instance.EventSystem.enabled = true;

        AchievementsManager.Instance.CheckAvailability();
        // присвоение рестарту прямо в конце анимации, чтобы босс увеличивался сразу, а выбор карт уже после анимации
        Game.Storage.SaveData.Statistics.GameRestartCount = newrestartCount;

        GoogleAchievementsController.ReportInfluential();

        var cards = new TechCard[2];
        // Restarts 1 to 3 pair a fixed card, tech1 to tech3, with a random resurrection card.
        // Later restarts draw one card from all active cards and one from the active simple cards.
        switch (Game.Storage.SaveData.Statistics.GameRestartCount)
        {
            case 1:
                cards[0] = Game.Instance.TechCardManager["tech1"];
                cards[1] = TechCardManager.TechCards.GetRandomCards(1, CardsExtensions.CardsForResurrection)[0];
                break;
            case 2:
                cards[0] = Game.Instance.TechCardManager["tech2"];
                cards[1] = TechCardManager.TechCards.GetRandomCards(1, CardsExtensions.CardsForResurrection)[0];
                break;
            case 3:
                cards[0] = Game.Instance.TechCardManager["tech3"];
                cards[1] = TechCardManager.TechCards.GetRandomCards(1, CardsExtensions.CardsForResurrection)[0];
                break;
            default:
                cards[0] = TechCardManager.TechCards.GetRandomCards(1, CardsExtensions.AllActiveCards)[0];
                cards[1] = TechCardManager.TechCards.GetRandomCards(1, CardsExtensions.AllActiveSimpleCards)[0];
                break;
        }
        // Each pick gains one level before bonuses are recomputed; if both picks share an ID, that
        // card gains two.
        for (var i = 0; i < cards.Length; i++)
        {
            Game.Instance.TechCardManager[cards[i].ID].Level++;
        }

        TechCardManager.RefrashBonuses();

        ChestController.Instance.Show(cards, _power, _tech);

        EventManager.OnMoneyChanged();
        Game.Storage.Save(false);

        // Polls every two seconds until the chest is no longer active and enabled.
        while (ChestController.Instance.isActiveAndEnabled)
            yield return new WaitForSeconds(2.0f);

        if(Game.Storage.SaveData.Statistics.GameRestartCount == 1)
        {
            TutorialManager.Instance.DoMoonRoutine();
        }
    }
}
