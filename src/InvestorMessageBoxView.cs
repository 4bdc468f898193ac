using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message box of the investor. The static setters prepare the next box only: the video mark on
/// the first button, and the level, crystals and tech points it names; Init shows and clears them.
/// </summary>
public class InvestorMessageBoxView : MessageBoxView
{
    [SerializeField] private GameObject _video;
    [SerializeField] private GameObject _level;
    [SerializeField] private Text _levelText;
    [SerializeField] private GameObject _crystals;
    [SerializeField] private Text _crystalsText;
    [SerializeField] private GameObject _techPoints;
    [SerializeField] private Text _techPointsText;

    private static bool _isRewardedVideo;
    private static int _bonusLevel;
    private static int _bonusCrystals;
    private static int _bonusTechPoints;

    public static bool IsRewardedVideo
    {
        set { _isRewardedVideo = value; }
    }

    public static void SetBonusLevelAndCrystals(int level, int crystals)
    {
        _bonusLevel = level;
        _bonusCrystals = crystals;
    }

    public static void SetBonusLevel(int level)
    {
        _bonusLevel = level;
    }

    public static void SetBonusTechPoints(int techPoints)
    {
        _bonusTechPoints = techPoints;
    }

    public override void Init(string title, string message, string button1, string button2, string button3,
        Action<int> onClose)
    {
        base.Init(title, message, button1, button2, button3, onClose);
        _video.SetActive(_isRewardedVideo);
        SetBonus(_level, _levelText, _bonusLevel);
        SetBonus(_crystals, _crystalsText, _bonusCrystals);
        SetBonus(_techPoints, _techPointsText, _bonusTechPoints);
        _isRewardedVideo = false;
        _bonusLevel = _bonusCrystals = _bonusTechPoints = 0;
    }

    private static void SetBonus(GameObject bonus, Text text, int value)
    {
        bonus.SetActive(value > 0);
        text.text = value.ToString();
    }
}
