using System;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small prompts shown beside what is being bought: "buy this ability for N crystals?" and "N
/// crystals are missing, get them in the shop?". The ability prompt stays up after a yes until
/// HideAbility is called. The component stays active (the map finds it by FindObjectOfType); only
/// the prompts are shown and hidden.
/// </summary>
public class BuyTutor : MonoBehaviour
{
    public enum Currency
    {
        Crystalls
    }

    [SerializeField] private GameObject _ability;
    [SerializeField] private Text _abilityText;
    [SerializeField] private GameObject _missing;
    [SerializeField] private Text _missingText;

    private Action<bool> _onAbilityAnswer;
    private Action<bool> _onMissingAnswer;

    private static BuyTutor Instance
    {
        get { return ReferencesHolder.Instance.BuyTutor; }
    }

    public static void ShowAbility(Transform anchor, int abilityId, int price, Action<bool> onAnswer)
    {
        var tutor = Instance;
        tutor._onAbilityAnswer = onAnswer;
        tutor._abilityText.text = string.Format(LocalizationManager.GetTermTranslationOrNot("BuyTutor/Ability"),
            LocalizationManager.GetTermTranslation(((PlayerUpgradesView.MetaItemType) (5 + abilityId)).ToString()), price);
        tutor.Open(tutor._ability, anchor);
    }

    /// <summary>
    /// With no next, a yes takes the player to the crystals in the shop.
    /// </summary>
    public static void ShowMissing(Transform anchor, Currency currency, Action<bool> next, uint missingAmount)
    {
        var tutor = Instance;
        tutor._onMissingAnswer = next;
        tutor._missingText.text = string.Format(LocalizationManager.GetTermTranslationOrNot("BuyTutor/Missing" + currency),
            missingAmount);
        tutor.Open(tutor._missing, anchor);
    }

    public void HideAbility()
    {
        _ability.SetActive(false);
        _onAbilityAnswer = null;
    }

    [UsedImplicitly]
    public void OnAbilityAnswer(bool buy)
    {
        var onAnswer = _onAbilityAnswer;
        if (!buy)
        {
            HideAbility();
        }
        if (onAnswer != null)
        {
            onAnswer(buy);
        }
    }

    [UsedImplicitly]
    public void OnMissingAnswer(bool go)
    {
        var next = _onMissingAnswer;
        _onMissingAnswer = null;
        _missing.SetActive(false);
        HideAbility();
        if (next != null)
        {
            next(go);
        }
        else if (go && TutorialManager.Instance != null)
        {
            TutorialManager.Instance.BuyTutorShop();
        }
    }

    private void Open(GameObject prompt, Transform anchor)
    {
        prompt.SetActive(true);
        if (anchor != null)
        {
            prompt.transform.position = anchor.position;
        }
    }
}
