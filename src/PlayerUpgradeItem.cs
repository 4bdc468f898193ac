/*
 * Shows one row of the player upgrade list and carries out its purchase. A row can be a building
 * price or revenue upgrade, autocollect, the revenue upgrade for all buildings, the tap upgrade,
 * or a super ability paid in crystals. Init is the one refresh path. The parent view, OnEnable,
 * money and upgrade-count events (optionally delayed through InvokeInit) and language changes all
 * call it. For the tap row, Init starts a coroutine that works out how many levels one press buys
 * and their summed price, and caches both for OnBuy. OnBuy checks the currency, applies the
 * upgrade, deducts the cost, saves and asks the parent view to rebuild its list.
 */
using System;
using System.Collections;
using BigNumber;
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using WaitForEndOfFrame = UnityEngine.WaitForEndOfFrame;

public class PlayerUpgradeItem : MonoBehaviour, IGetPrice
{
    [SerializeField] private Image _icon; 
    [SerializeField] private Image _overlay;
    [SerializeField] private Image _overlayEdit;
    [SerializeField] private Text _title;
    [SerializeField] private Text _info;
    [SerializeField] private Text _buyLabel;
    [SerializeField] private Text _costLabel;
    [SerializeField] private Text _level;
    [SerializeField] private Button _buyButton;
    [SerializeField] private GameObject _lvlBkg;
    [SerializeField] private Dropdown _dropdown;
    [SerializeField] private GameObject _fbButton;
    [SerializeField] private GameObject _vkButton;
    [SerializeField] private Sprite _tapUpgradeIconMen;
    [SerializeField] private Sprite _tapUpgradeIconWomen;
    [SerializeField] private Sprite _allBuildingUpgradeIcon;
    [SerializeField] private Sprite _overlayUpgrade;
    [SerializeField] private Sprite _overlayAutocollect;
    [SerializeField] private Sprite _overlayUpgradeRevenue;
    [SerializeField] private Sprite _overlayUpgradeCost;
    [SerializeField] private Sprite _buyButtonImage;
    [SerializeField] private Sprite _upgradeButtonImage;
    [SerializeField] private Sprite[] _abilitiesIcons;
    [SerializeField] private GameObject _popupText;
    [SerializeField] private GameObject _popupButton;
    [SerializeField] private GameObject _crystallsIcon;
    /// <summary>
    /// Found lazily in Init among the children of _popupText, searching inactive objects too,
    /// because the popup object is normally hidden.
    /// </summary>
    private Text _popupTextComponent;

    /// <summary>
    /// Invoked at the very end of OnBuy, after the purchase is saved and the parent list refreshed.
    /// </summary>
    public Action OnBuyAction;
    /// <summary>
    /// The item last passed to Init. Init compares the incoming item against it to decide whether
    /// texts and sprites need rebuilding, and OnBuy, EditPlayer and GetPrice read it.
    /// </summary>
    private PlayerUpgradesView.MetaItem _metaItem;
    private PlayerUpgradesView _playerUpgradesView;
    /// <summary>
    /// Summed price of the tap levels found by the last level-count callback. Null means no result
    /// yet, or that a tap purchase consumed it. Null keeps the buy button disabled and lets Init
    /// show Cost in the label instead.
    /// </summary>
    private FastBigNumber _cachedTapPrice;
    /// <summary>
    /// Number of tap levels bought by one press, as found together with _cachedTapPrice. OnBuy adds
    /// it to TapLevel.
    /// </summary>
    private uint _cachedTapUpgradeCount;
    /// <summary>
    /// Timer that hides the popup text again. It is kept so a repeated ShowPopup can kill the
    /// running timer before starting a new one.
    /// </summary>
    private Sequence _sequence;


    public Button BuyButton
    {
        get { return _buyButton; }
    }

    public Dropdown Dropdown
    {
        get { return _dropdown; }
    }

    public PlayerUpgradesView.MetaItem MetaItem
    {
        get { return _metaItem; }
    }

    /// <summary>
    /// Seconds StorageOnMoneyChanged waits before refreshing. Any value at or below zero, including
    /// this default, refreshes at once.
    /// </summary>
    private float _delay = -1.0f;

    /// <summary>
    /// True while an InvokeInit coroutine is waiting, so a burst of money events schedules only one
    /// delayed Init.
    /// </summary>
    private bool _invokeInitRunning;

    /// <summary>
    /// Staggers refreshes by row position, for example idx 11 gives 11 * 1.35 / 11 = 1.35 seconds
    /// and idx 0 gives zero, which makes refreshes immediate.
    /// </summary>
    public void SetDelay(int idx)
    {
        _delay = idx * 1.35f / 11.0f;
    }
    
    /// <summary>
    /// True gives the disabled buy button a semi-transparent grey. False leaves it white, which
    /// ability rows use, so an unaffordable ability button keeps its colours.
    /// </summary>
    private bool ButtonCanGray
    {
        set
        {
            ColorBlock colors = _buyButton.colors;
            colors.disabledColor = value ? new Color(0.79f, 0.79f, 0.79f, 0.5f) : Color.white;
            _buyButton.colors = colors;
        }
    }

   

    /// <summary>
    /// Currency checks, popup state and button state run on every call. Titles, icons and
    /// descriptions are only rebuilt when the item differs from the previous one or forceUpdateText
    /// is set, which keeps frequent money-change refreshes cheap.
    /// </summary>
    public void Init(PlayerUpgradesView.MetaItem metaItem, bool forceUpdateText = false)
    {
        if (_popupTextComponent == null && _popupText != null)
        {
            _popupTextComponent = _popupText.GetComponentInChildren<Text>(true);
        }
        
        _invokeInitRunning = false;
        if (_playerUpgradesView == null)
        {
            _playerUpgradesView = GetComponentInParent<PlayerUpgradesView>();
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // Must be computed before _metaItem is overwritten below, because it compares the incoming
        // item with the previous one.
        bool sameItem = _metaItem.Type == metaItem.Type &&
                          _metaItem.UpgradeLevel == metaItem.UpgradeLevel &&
                          _metaItem.Ability == metaItem.Ability &&
                          _metaItem.BuildingInfo == metaItem.BuildingInfo && !forceUpdateText;
        _metaItem = metaItem;
        // Only the tap row's icon receives clicks, which presumably lets EditPlayer be reached
        // from it.
        _icon.raycastTarget = _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgrateTap;
        if (_overlayEdit != null)
            _overlayEdit.enabled = _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgrateTap;
        
        // The same five ability types are tested again in OnBuy. Both lists must be kept in step
        // or the price shown and the currency charged would differ.
        bool buyWithCrystalls = _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityFastMoney
                                || _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityTurboBuilding
                                || _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityAutoclick
                                || _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityBundleChance
                                || _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityHandOfMidas;
        
        if (buyWithCrystalls)
        {
            _popupTextComponent.text = LocalizationManager.GetTermTranslationOrNot("PlayerUpgrades/CompleteTutorBefore");
        }
        else
        {
            _popupTextComponent.text = LocalizationManager.GetTermTranslationOrNot("PlayerUpgrades/BuyBuildingBefore");
        }

        // The crystal price multiplies a shared factor by a per-ability factor. For example, 0.9 *
        // 0.8 = 0.72 turns a cost of 100 into 72 crystals, the same formula OnBuy charges.
        float bonus = TechCardManager.PriceAbilitiesAllBonus;
        if (buyWithCrystalls)
        {
            switch (_metaItem.Type)
            {
                case PlayerUpgradesView.MetaItemType.UpgradeAbilityFastMoney:
                    bonus *= TechCardManager.PriceFastMoney;
                    break;
                case PlayerUpgradesView.MetaItemType.UpgradeAbilityTurboBuilding:
                    bonus *= TechCardManager.PriceTurboBuildings;
                    break;
                case PlayerUpgradesView.MetaItemType.UpgradeAbilityAutoclick:
                    bonus *= TechCardManager.PriceAutoClick;
                    break;
                case PlayerUpgradesView.MetaItemType.UpgradeAbilityBundleChance:
                    bonus *= TechCardManager.PriceBundleChance;
                    break;
                case PlayerUpgradesView.MetaItemType.UpgradeAbilityHandOfMidas:
                    bonus *= TechCardManager.PriceGoldenRain;
                    break;
            }

            _costLabel.text = _metaItem.Cost.Multiply(bonus).MoneyFormat(false);
        }
        else if (_metaItem.Type != PlayerUpgradesView.MetaItemType.UpgrateTap ||
                 _cachedTapPrice == null)
        {
            // Once a tap price is cached, the label keeps the summed price written by the
            // level-count callback instead of the single-level Cost.
            _costLabel.text = _metaItem.Cost.MoneyFormat();
        }

        // Both popups start hidden on every refresh, and the checks below re-show the button only
        // in the cases that need it.
        _popupButton.SetActive(false);
        _popupText.SetActive(false);
        if (_metaItem.Type != PlayerUpgradesView.MetaItemType.UpgrateTap)
        {
            bool availableBuy;
            if (buyWithCrystalls)
            {
                // Compares crystals against the same scaled cost as the label, converted to uint,
                // so the button enables exactly when OnBuy's crystal check would pass.
                availableBuy = Game.Storage.Crystals >= _metaItem.Cost.Multiply(bonus).ToUInt32();
                // The hint button is shown while the stored tutorial step is below 6, whether or
                // not the ability is affordable.
                _popupButton.SetActive(Game.Storage.SaveData.Statistics.TutorialStep < 6);
            }
            else
            {
                availableBuy = Game.Storage.Balance >= _metaItem.Cost;
                // An affordable building upgrade is still blocked while the building's level is
                // zero or less, and only in that case does the hint button appear. An unaffordable
                // one shows no hint.
                if (_metaItem.BuildingInfo != null && availableBuy)
                {
                    availableBuy = _metaItem.BuildingInfo.Level > 0;
                    _popupButton.SetActive(_metaItem.BuildingInfo.Level <= 0);
                }
            }

            _buyButton.interactable = availableBuy;

            // Only the VK button's state is checked, but both social buttons are hidden together
            // for non-tap rows.
            if (_vkButton.activeSelf)
            {
                _vkButton.SetActive(false);
                _fbButton.SetActive(false);
            }
        }
        else
        {
            // A level-count coroutine already running will set the tap price, button and label
            // through its callback, so the rest of the refresh is skipped until it finishes.
            if (_routineIsRunning)
            {
                
                return;
            }
        }

        string nameWithoutPrefix = string.Empty;

        // The building name is only looked up when texts will be rebuilt. If the term has no
        // translation, the raw BuildingName is shown.
        if (_metaItem.BuildingInfo != null && !sameItem)
        {
            nameWithoutPrefix = LocalizationManager.GetTermTranslation(_metaItem.BuildingInfo.BuildingName);
            if (string.IsNullOrEmpty(nameWithoutPrefix))
            {
                nameWithoutPrefix = _metaItem.BuildingInfo.BuildingName;
            }
        }

        // Each row kind moves the info text to its own vertical offset, and only the ability
        // layout also changes its height. The level badge and dropdown appear only on the tap row.
        if (metaItem.Type == PlayerUpgradesView.MetaItemType.UpgrateTap)
        {
            _lvlBkg.SetActive(true);
            _dropdown.gameObject.SetActive(true);
            Vector2 ap = _info.rectTransform.anchoredPosition;
            ap.y = 5;
            _info.rectTransform.anchoredPosition = ap;
        }
        else if (buyWithCrystalls)
        {
            _lvlBkg.SetActive(false);
            _dropdown.gameObject.SetActive(false);
            Vector2 ap = _info.rectTransform.anchoredPosition;
            ap.y = -15.5f;
            _info.rectTransform.anchoredPosition = ap;
            ap = _info.rectTransform.sizeDelta;
            ap.y = 68.2f;
            _info.rectTransform.sizeDelta = ap;
        }
        else
        {
            _lvlBkg.SetActive(false);
            _dropdown.gameObject.SetActive(false);
            Vector2 ap = _info.rectTransform.anchoredPosition;
            ap.y = -25;
            _info.rectTransform.anchoredPosition = ap;
        }

        switch (metaItem.Type)
        {
            case PlayerUpgradesView.MetaItemType.UpgradePrice:
            {
                // When the item is unchanged, the sprites and texts set last time are kept. Only
                // the grey mode is re-applied.
                if (!sameItem)
                {
                    (_buyButton.targetGraphic as Image).sprite = _buyButtonImage;
                    _overlay.sprite = _overlayUpgradeCost;
                    _title.SetTextIfChanged(nameWithoutPrefix);
                    _info.SetTextIfChanged(
                        String.Format(LocalizationManager.GetTermTranslation("UpgradePrice"),
                            _metaItem.BuildingInfo.GetPriceUpgradeCoef(_metaItem.UpgradeLevel)));
                    _buyLabel.SetTextIfChanged(LocalizationManager.GetTermTranslation("BuildingUpgradeView/Buy"));
                    _icon.sprite = _metaItem.BuildingInfo.UpgradeImage;
                    _level.SetTextIfChanged(string.Empty);
                }

                ButtonCanGray = true;
                break;
            }
            case PlayerUpgradesView.MetaItemType.UpgradeRevenue:
            {
                if (!sameItem)
                {
                    (_buyButton.targetGraphic as Image).sprite = _buyButtonImage;
                    _overlay.sprite = _overlayUpgradeRevenue;
                    _title.SetTextIfChanged(nameWithoutPrefix);
                    _info.SetTextIfChanged(String.Format(LocalizationManager.GetTermTranslation("UpgradeRevenueSting"),
                        _metaItem.BuildingInfo.GetRevenueUpgradeCoef(_metaItem.UpgradeLevel)));
                    _buyLabel.SetTextIfChanged(LocalizationManager.GetTermTranslation("BuildingUpgradeView/Buy"));
                    _icon.sprite = _metaItem.BuildingInfo.UpgradeImage;
                    _level.SetTextIfChanged(string.Empty);
                }

                ButtonCanGray = true;
                break;
            }
            case PlayerUpgradesView.MetaItemType.UpgrateTap:
            {
                // The player name is not part of the sameItem comparison, so a rename is caught
                // here by comparing the title with the saved name.
                if (!sameItem || _title.text != Game.Storage.SaveData.PlayerName)
                {
                    if (_vkButton.activeSelf != SocialLink._vkButton)
                    {
                        _vkButton.SetActive(SocialLink._vkButton);
                    }

                    if (_fbButton.activeSelf != SocialLink._fbButton)
                    {
                        _fbButton.SetActive(SocialLink._fbButton);
                    }

                    (_buyButton.targetGraphic as Image).sprite = _upgradeButtonImage;
                    _overlay.sprite = _overlayUpgrade;
                    _title.SetTextIfChanged(Game.Storage.SaveData.PlayerName);
                    switch (Game.Storage.SaveData.PlayerType)
                    {
                        case Storage.Data.PlayerGenderAndRace.Man:
                            _icon.sprite = _tapUpgradeIconMen;
                            break;
                        case Storage.Data.PlayerGenderAndRace.Woman:
                            _icon.sprite = _tapUpgradeIconWomen;
                            break;
                        default:
                            // Any PlayerType other than Man or Woman throws, so new values need a
                            // matching icon case.
                            throw new ArgumentOutOfRangeException();
                    }

                    _level.SetTextIfChanged(String.Format(LocalizationManager.GetTermTranslation("UpgradeAbilityLevel"),
                        Game.Storage.TapLevel));
                }

                ButtonCanGray = true;
                // Rewritten on every call because the per-click revenue changes with each tap
                // purchase.
                _info.SetTextIfChanged(String.Format(LocalizationManager.GetTermTranslation("UpgradeTapDescription"),
                    Game.Storage.RevenuePerClick.MoneyFormat(), "green"));

                // The button stays disabled until the first level-count result arrives. After
                // that, each callback decides interactability from the balance.
                if (_cachedTapPrice == null)
                {
                    _buyButton.interactable = false;
                }

                // The callback can run before this call returns, when there is no parent view or
                // the multiplier is 1, or it can run frames later after the coroutine yields.
                GetUpgradeLevelsCount((count, price) =>
                {
                    _cachedTapUpgradeCount = count;
                    _cachedTapPrice = price;
                    _buyButton.interactable = Game.Storage.Balance >= price;
                    _costLabel.SetTextIfChanged(price.MoneyFormat());
                    _buyButton.interactable = Game.Storage.Balance >= price;
                    // A multi-level press is labelled with its count through the UpgradeXn term. A
                    // single level uses the plain upgrade term.
                    if (count > 1)
                    {
                        _buyLabel.SetTextIfChanged(String.Format(
                            LocalizationManager.GetTermTranslation("BuildingUpgradeView/UpgradeXn"), count));
                    }
                    else
                    {
                        _buyLabel.SetTextIfChanged(
                            LocalizationManager.GetTermTranslation("BuildingUpgradeView/Upgrade"));
                    }
                });
                break;
            }
            case PlayerUpgradesView.MetaItemType.UpgradeRevenueAll:
            {
                if (!sameItem)
                {
                    (_buyButton.targetGraphic as Image).sprite = _buyButtonImage;
                    // Clearing the overlay sprite makes the check at the end of Init disable the
                    // overlay image for this row.
                    _overlay.sprite = null;
                    _title.SetTextIfChanged(LocalizationManager.GetTermTranslation("UpgradeAllBuildings"));
                    _info.SetTextIfChanged(
                        String.Format(LocalizationManager.GetTermTranslation("UpgradeRevenueSting"),
                            Game.Instance.PlayerInfo.GetRevenueUpgradeAllCoef(_metaItem.UpgradeLevel)));
                    _buyLabel.SetTextIfChanged(LocalizationManager.GetTermTranslation("BuildingUpgradeView/Buy"));
                    _icon.sprite = _allBuildingUpgradeIcon;
                    _level.SetTextIfChanged(string.Empty);
                }

                ButtonCanGray = true;
                break;
            }
            case PlayerUpgradesView.MetaItemType.AutoCollect:
            {
                if (!sameItem)
                {
                    _overlay.sprite = _overlayAutocollect;
                    (_buyButton.targetGraphic as Image).sprite = _buyButtonImage;
                    _title.SetTextIfChanged(nameWithoutPrefix);
                    _info.SetTextIfChanged(LocalizationManager.GetTermTranslation("UpgradeAutocollect"));
                    _buyLabel.SetTextIfChanged(LocalizationManager.GetTermTranslation("BuildingUpgradeView/Buy"));
                    _icon.sprite = _metaItem.BuildingInfo.UpgradeImage;
                    _level.SetTextIfChanged(string.Empty);
                }

                ButtonCanGray = true;
                break;
            }
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityFastMoney:
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityTurboBuilding:
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityAutoclick:
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityBundleChance:
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityHandOfMidas:
            {
                if (!sameItem)
                {
                    _crystallsIcon.SetActive(true);
                    // Level 1 is the first purchase, shown with the buy styling and no overlay.
                    // Higher levels use the upgrade button and overlay.
                    if (_metaItem.UpgradeLevel == 1)
                    {
                        _overlay.sprite = null;
                        (_buyButton.targetGraphic as Image).sprite = _buyButtonImage;
                    }
                    else
                    {
                        _overlay.sprite = _overlayUpgrade;
                        (_buyButton.targetGraphic as Image).sprite = _upgradeButtonImage;
                    }

                    _title.SetTextIfChanged(LocalizationManager.GetTermTranslation(_metaItem.Type.ToString()));
                    // Subtracting 5 from the enum value gives the index into SuperAbilityLevel and
                    // _abilitiesIcons. A type whose numeric value is 7 maps to index 2.
                    var idx = (int) _metaItem.Type - 5;
                    // The ability counts as owned when its stored level is above zero, which picks
                    // the Upgrade wording over Buy.
                    var upgrade = Game.Storage.SuperAbilityLevel[idx] > 0;
                    _buyLabel.SetTextIfChanged(!upgrade
                        ? LocalizationManager.GetTermTranslation("BuildingUpgradeView/Buy")
                        : LocalizationManager.GetTermTranslation("BuildingUpgradeView/Upgrade"));
                    var str = String.Format(LocalizationManager.GetTermTranslation("UpgradeAbilityGeneral"),
                        _metaItem.Ability.Profit(_metaItem.UpgradeLevel),
                        upgrade ? LocalizationManager.GetTermTranslation("BuildingUpgradeView/Upgrade") : LocalizationManager.GetTermTranslation("BuildingUpgradeView/Buy"));
                    // Substring(14) drops the 14-character UpgradeAbility prefix of the type name,
                    // so UpgradeAbilityFastMoney looks up the term AbilityInfoFastMoney. That
                    // description line is placed above the general profit text.
                    str = string.Format("{0}{1}{2}", LocalizationManager.GetTermTranslation(string.Format("AbilityInfo{0}", _metaItem.Type.ToString().Substring(14))), Environment.NewLine, str);
                    _info.SetTextIfChanged(str);
                    _icon.sprite = _abilitiesIcons[idx];
                    _level.SetTextIfChanged(String.Format(LocalizationManager.GetTermTranslation("UpgradeAbilityLevel"),
                        _metaItem.UpgradeLevel));
                }

                ButtonCanGray = false;
                break;
            }
            default:
                // A type not handled above throws, so a new MetaItemType needs its own case here
                // and in OnBuy.
                throw new ArgumentOutOfRangeException("metaItem");
        }

        // The overlay image is enabled only when the chosen case left a sprite on it. It is
        // written only when the state actually changes.
        bool hasOverlay = _overlay.sprite != null;
        if (_overlay.enabled != hasOverlay)
        {
            _overlay.enabled = hasOverlay;
        }
    }

    /// <summary>
    /// Button handler that applies the current row's upgrade. Every path that returns early charges
    /// nothing and saves nothing.
    /// </summary>
    [UsedImplicitly]
    public void OnBuy()
    {
        bool buyWithCrystalls = _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityFastMoney
                                || _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityTurboBuilding
                                || _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityAutoclick
                                || _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityBundleChance
                                || _metaItem.Type == PlayerUpgradesView.MetaItemType.UpgradeAbilityHandOfMidas;
        
        // Rows paid in coins are checked first against Cost. The tap row is checked again below
        // against its cached multi-level price.
        if (!buyWithCrystalls && Game.Storage.Balance < _metaItem.Cost)
        {
            return;
        }

        uint crystalsPrice = 0;

        switch (_metaItem.Type)
        {
            case PlayerUpgradesView.MetaItemType.UpgrateTap:
            {
                // Buys the cached number of levels at the cached summed price, so the purchase
                // matches what the label showed.
                if (Game.Storage.Balance < _cachedTapPrice)
                {
                    return;
                }

                if (TutorialManager.BuyTutorSequence != null)
                    TutorialManager.BuyTutorSequence.Kill(true);

                var oldLevel = Game.Storage.TapLevel;
                Game.Storage.TapLevel += _cachedTapUpgradeCount;
                // The tutorial advances only when this purchase crosses level 32 from below, so it
                // fires once even when several levels are bought together.
                if (oldLevel < 32 && Game.Storage.TapLevel >= 32)
                {
                    TutorialManager.Instance.SetTutorialStep(false);
                }

                // Overwrites Cost with the summed price, so the deduction after the switch charges
                // the whole batch and LastTapCostUpgrade records it.
                _metaItem.Cost = _cachedTapPrice;

                _buyButton.interactable = false;
                // Clearing the cache keeps the button disabled until the next level-count callback
                // computes a price for the new level.
                _cachedTapPrice = null;
                Game.Storage.CalcRPC();
                Game.Storage.SaveData.LastTapCostUpgrade = _metaItem.Cost;
                AppMetrica.Instance.ReportEvent("Game", new System.Collections.Generic.Dictionary<string, object>
                {
                    { "TapLevel", Game.Storage.TapLevel }
                });

                EventManager.OnCheckTasks();
                break;
            }
            case PlayerUpgradesView.MetaItemType.UpgradePrice:
            {
                // Building upgrades store the new level on the building and raise the upgraded
                // event with that building.
                _metaItem.BuildingInfo.SetPriceUpgradeLevel(_metaItem.UpgradeLevel);
                EventManager.OnBuildingUpgraded(_metaItem.BuildingInfo);
                break;
            }
            case PlayerUpgradesView.MetaItemType.UpgradeRevenue:
            {
                _metaItem.BuildingInfo.SetRevenueUpgradeLevel(_metaItem.UpgradeLevel);
                EventManager.OnBuildingUpgraded(_metaItem.BuildingInfo);
                break;
            }
            case PlayerUpgradesView.MetaItemType.UpgradeRevenueAll:
            {
                Game.Instance.PlayerInfo.SetRevenueUpgradeAllLevel(_metaItem.UpgradeLevel);
                // The all-buildings upgrade raises the event with null instead of a single
                // building.
                EventManager.OnBuildingUpgraded(null);
                break;
            }
            case PlayerUpgradesView.MetaItemType.AutoCollect:
            {
                _metaItem.BuildingInfo.Autocollect = true;
                // Buying autocollect for the building with Idx 1 while the stored tutorial step is
                // 5 advances the tutorial.
                if (Game.Storage.SaveData.Statistics.TutorialStep == 5 && _metaItem.BuildingInfo.Idx == 1)
                {
                    TutorialManager.Instance.SetTutorialStep(false);
                }

                if (TutorialManager.BuyTutorSequence != null)
                    TutorialManager.BuyTutorSequence.Kill(true);

                EventManager.OnBuildingUpgraded(_metaItem.BuildingInfo);
                EventManager.OnCheckTasks();
                GoogleAchievementsController.ReportAutocollector();
                break;
            }
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityFastMoney:
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityTurboBuilding:
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityAutoclick:
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityBundleChance:
            case PlayerUpgradesView.MetaItemType.UpgradeAbilityHandOfMidas:
            {
                float bonus = TechCardManager.PriceAbilitiesAllBonus;
                switch (_metaItem.Type)
                {
                    case PlayerUpgradesView.MetaItemType.UpgradeAbilityFastMoney:
                        bonus *= TechCardManager.PriceFastMoney;
                        break;
                    case PlayerUpgradesView.MetaItemType.UpgradeAbilityTurboBuilding:
                        bonus *= TechCardManager.PriceTurboBuildings;
                        break;
                    case PlayerUpgradesView.MetaItemType.UpgradeAbilityAutoclick:
                        bonus *= TechCardManager.PriceAutoClick;
                        break;
                    case PlayerUpgradesView.MetaItemType.UpgradeAbilityBundleChance:
                        bonus *= TechCardManager.PriceBundleChance;
                        break;
                    case PlayerUpgradesView.MetaItemType.UpgradeAbilityHandOfMidas:
                        bonus *= TechCardManager.PriceGoldenRain;
                        break;
                }

                // Uses the same price formula as Init. The crystals are deducted only after the
                // upgrade has been applied, in the currency block below.
                crystalsPrice = _metaItem.Cost.Multiply(bonus).ToUInt32();
                if (Game.Storage.Crystals < crystalsPrice)
                {
                    return;
                }

                var idx = (int) _metaItem.Type - 5;
                var ability = Game.Instance.SuperAbilities[idx];
                // On an ability's first purchase, its last use is set 50 hours back. The timing
                // checks below then treat it as idle unless its old usage plus cooldown time
                // exceeds that.
                if (Game.Storage.SuperAbilityLevel[ability.AbilityId] == 0)
                {
                    Game.Storage.SuperAbilityLastUsage[ability.AbilityId] = CoreExtensions.Now - TimeSpan.FromHours(50);
                }

                // These are the per-level gains in seconds. For example, cooldown 600 to 540 gives
                // -60, which Max turns into 0, and usage 30 to 40 gives 10, so a cooldown in
                // progress shifts back by 10 seconds.
                int cooldownDuration = ability.Provider.GetCooldownTime(_metaItem.UpgradeLevel) -
                                       ability.Provider.GetCooldownTime(_metaItem.UpgradeLevel - 1);
                int usageDuration = ability.Provider.GetUsageTime(_metaItem.UpgradeLevel) -
                                    ability.Provider.GetUsageTime(_metaItem.UpgradeLevel - 1);
                // Upgrading extends usage and cooldown times. While the ability is active its
                // timing is left alone; during cooldown the last use is shifted back by the gain
                // in usage time and any gain in cooldown time so the cooldown end does not move
                // later.
                var time = Game.Storage.SuperAbilityLastUsage[idx];
                // The end of the last activation, measured with the previous level's usage time.
                // If it is still in the future, the ability is active.
                time += TimeSpan.FromSeconds(ability.Provider.GetUsageTime(_metaItem.UpgradeLevel - 1));
                if (time > CoreExtensions.Now)
                {
                }
                else if (time + TimeSpan.FromSeconds(ability.Provider.GetCooldownTime(_metaItem.UpgradeLevel - 1)) >
                         CoreExtensions.Now)
                {
                    Game.Storage.SuperAbilityLastUsage[idx] -= TimeSpan.FromSeconds(usageDuration + Mathf.Max(cooldownDuration, 0));
                }

                // The level is stored only after the timing adjustment, because that adjustment
                // reads the previous level's times.
                Game.Storage.SuperAbilityLevel[idx] = _metaItem.UpgradeLevel;

                EventManager.OnAbilityUpgraded();
                EventManager.OnCheckTasks();
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }


        // The currency is deducted after the switch, so no early return above leaves the player
        // charged without an upgrade.
        if (buyWithCrystalls)
        {
            Game.Storage.Crystals -= crystalsPrice;
            if (TutorialManager.BuyTutorSequence != null)
                TutorialManager.BuyTutorSequence.Kill(true);
        }
        else
        {
            Game.Storage.Balance -= _metaItem.Cost;
        }

        // The save happens before the list rebuild and OnBuyAction, so anything they trigger sees
        // the persisted state.
        Game.Storage.Save(false);

        if (_playerUpgradesView != null) _playerUpgradesView.UpdateList();
        if (OnBuyAction != null)
            OnBuyAction();
    }

    /// <summary>
    /// Opens the statistics panel, but only from the tap row. Other rows ignore the click.
    /// </summary>
    [UsedImplicitly]
    public void EditPlayer()
    {
        if (_metaItem.Type != PlayerUpgradesView.MetaItemType.UpgrateTap)
        {
            return;
        }

        
        PanelManager.ShowPanel("[P] Statistics");
    }

    /// <summary>
    /// Shows the hint text for five seconds. A repeated tap kills the pending hide and restarts the
    /// timer.
    /// </summary>
    [UsedImplicitly]
    public void ShowPopup()
    {
        _popupText.SetActive(true);
        
        if (_sequence != null) _sequence.Kill();
        _sequence = DOTween.Sequence();
        _sequence.AppendInterval(5);
        _sequence.OnComplete(() =>
        {
            _popupText.SetActive(false);
        });
        
    }

    /// <summary>
    /// Both flags are cleared because deactivating the object stops its coroutines. A flag left set
    /// would block later delayed refreshes or level counts.
    /// </summary>
    private void OnEnable()
    {
        _routineIsRunning = false;
        _invokeInitRunning = false;
        // Only a tap row that has already been initialised, with a non-null Cost, refreshes here
        // so its level count and price are recomputed.
        if (_metaItem.Type == PlayerUpgradesView.MetaItemType.UpgrateTap && _metaItem.Cost != null)
        {
            Init(_metaItem);
        }
        // Each subscription here is removed in OnDisable, so inactive rows do not react to events.
        EventManager.MoneyChanged += StorageOnMoneyChanged;
        EventManager.PlayerUpgradeCountChanged += StorageOnMoneyChanged;
        LocalizationManager.OnLocalizeEvent += LocalizationManagerOnOnLocalizeEvent;
        if (TutorialManager.BuyTutorSequence != null) TutorialManager.BuyTutorSequence.Kill(true);
    }

    /// <summary>
    /// A language change forces a full rebuild, since unchanged items would otherwise keep their
    /// old texts.
    /// </summary>
    private void LocalizationManagerOnOnLocalizeEvent()
    {
        Init(_metaItem, true);
    }

    private void OnDisable()
    {
        EventManager.MoneyChanged -= StorageOnMoneyChanged;
        EventManager.PlayerUpgradeCountChanged -= StorageOnMoneyChanged;
        LocalizationManager.OnLocalizeEvent -= LocalizationManagerOnOnLocalizeEvent;
    }

    /// <summary>
    /// The tap row polls the SocialLink flags every frame, so the login buttons follow a state
    /// change without waiting for the next Init.
    /// </summary>
    private void Update()
    {
        if (_metaItem.Type == PlayerUpgradesView.MetaItemType.UpgrateTap)
        {
            if (_vkButton.activeSelf != SocialLink._vkButton)
            {
                _vkButton.SetActive(SocialLink._vkButton);
            }

            if (_fbButton.activeSelf != SocialLink._fbButton)
            {
                _fbButton.SetActive(SocialLink._fbButton);
            }
        }
    }

    /// <summary>
    /// Ignored while the row is inactive. Rows with no delay refresh at once, and the others defer
    /// through InvokeInit.
    /// </summary>
    private void StorageOnMoneyChanged()
    {
        if (!isActiveAndEnabled)
            return;
        if (_delay <= 0)
        {
            Init(_metaItem);
            return;
        }

        // Extra events during the wait are folded into the one pending refresh, which reads the
        // latest _metaItem when it runs.
        if (!_invokeInitRunning)
        {
            StartCoroutine(InvokeInit());
        }
    }

    private IEnumerator InvokeInit()
    {
        _invokeInitRunning = true;
        yield return new WaitForSeconds(_delay);
        _invokeInitRunning = false;
        Init(_metaItem);
    }

    /// <summary>
    /// Set for the whole of a level-count coroutine. While it is set, Init returns early for the
    /// tap row and GetUpgradeLevelsCount starts nothing.
    /// </summary>
    private bool _routineIsRunning;

    /// <summary>
    /// If a count is already running, this request's callback is never called. The running
    /// coroutine will still deliver its own result.
    /// </summary>
    private void GetUpgradeLevelsCount(Action<uint, FastBigNumber> ready)
    {
        if (!_routineIsRunning)
        {
            StartCoroutine(GetUpgradeLevelsCountRoutine(ready));
        }
    }

    /// <summary>
    /// Counts how many tap levels one press buys and their summed price, reading the parent view's
    /// UpgradeCountMultiplier.
    /// </summary>
    private IEnumerator GetUpgradeLevelsCountRoutine(Action<uint, FastBigNumber> ready)
    {
        _routineIsRunning = true;
        uint count = 1;
        // Starts with one level priced at RevenuePerClickCost. Without a parent view, or with a
        // multiplier of 1, that single level is returned.
        FastBigNumber price = Game.Storage.RevenuePerClickCost;
        if (_playerUpgradesView == null)
        {
            Debug.Log("NULL");
            _routineIsRunning = false;
            ready(count, price);
            yield break;
        }

        if (_playerUpgradesView.UpgradeCountMultiplier == 1)
        {
            _routineIsRunning = false;
            ready(count, price);
            yield break;
        }

        yield return new WaitForEndOfFrame();
        uint lvl = Game.Storage.TapLevel + 1;
        FastBigNumber nexPrice = Game.Storage.GetRevenuePerClickCost(lvl);
        yield return new WaitForEndOfFrame();
        var watchdog = Time.realtimeSinceStartup;
        // Below a multiplier of 200 the loop always reaches the multiplier, for example 10 levels
        // priced at the current cost plus levels TapLevel+1 to TapLevel+9. At 200 or more it stops
        // before the next level would exceed the balance.
        while (count < _playerUpgradesView.UpgradeCountMultiplier &&
               (_playerUpgradesView.UpgradeCountMultiplier < 200 || price + nexPrice <= Game.Storage.Balance))
        {
            count++;
            price += nexPrice;
            nexPrice = Game.Storage.GetRevenuePerClickCost(++lvl);
            // After more than 10 ms of real time spent summing, the loop waits for the end of the
            // frame, so large multipliers are spread over several frames.
            if (Time.realtimeSinceStartup - watchdog > 0.01f)
            {
                watchdog = Time.realtimeSinceStartup;
                yield return new WaitForEndOfFrame();
            }
        }

        // The flag is cleared before the callback runs, so an Init triggered from inside the
        // callback can start a new count.
        _routineIsRunning = false;
        ready(count, price);
    }

    /// <summary>
    /// Both social handlers find their controller by type in the scene each time they are pressed.
    /// </summary>
    [UsedImplicitly]
    public void FB()
    {
        FindObjectOfType<SocialLink>().Login();
    }

    [UsedImplicitly]
    public void VK()
    {
        FindObjectOfType<LoginController>().LoginToVK();
    }

    /// <summary>
    /// Returns the row's raw Cost converted to uint. It does not include the crystal bonus factors
    /// or the cached multi-level tap price.
    /// </summary>
    public uint GetPrice()
    {
        return _metaItem.Cost.ToUInt32();
    }
}
