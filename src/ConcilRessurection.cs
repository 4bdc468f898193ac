/*
 * Runs the resurrection panel. On enable it compares capital with the threshold
 * ConcilRating.CalcPower last computed. It then either offers the power and tech ConcilRating
 * holds, or shows how much capital is missing; a bar is filled from StatsView's percentage. Taking
 * the offer credits power and tech, saves, stores the threshold for the next CalcPower and plays
 * the animation. The paid path buys the "save" product first and resurrects when the purchase
 * event fires.
 */
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ConcilRessurection : MonoBehaviour
{
    /// <summary>
    /// Power granted by the latest resurrection, set before the animation starts.
    /// </summary>
    public static uint LastPower { get; private set; }

    [SerializeField] private Text _main, _availablePower, _availableLamps, _moneyNeed;
    [SerializeField] private GameObject _available, _notAvailable;
    [SerializeField] private Button _buttonBuy;
    [SerializeField] private ConcilRating _concilRating;
    [SerializeField] private RectTransform _powerFill;
    [SerializeField] private Text _powerCur;
    [SerializeField] private Text _buttonText;
    [SerializeField] private Text _buyCostText;
    [SerializeField] private Image _saveBuildings;
    private BigNumber.FastBigNumber _threshold;

    private uint _power, _tech;

    private void OnEnable()
    {
        BigNumber.FastBigNumber capital = Game.Storage.Capital;
        _threshold = _concilRating.Threshold;
        if (capital >= _threshold)
        {
            _main.text = LocalizationManager.GetTermTranslation("Concil/Ressurection/InfoCan");
            _power = _concilRating.Power;
            _tech = _concilRating.Tech;
            _availablePower.text = _power.ToString();
            _availableLamps.text = _tech.ToString();
            _available.SetActive(true);
            _notAvailable.SetActive(false);
            // The buy button shows only while buildings are not already saved; otherwise the
            // saved-buildings icon shows.
            _buttonBuy.gameObject.SetActive(!Game.Storage.SaveData.SaveBuildings);
            _saveBuildings.gameObject.SetActive(Game.Storage.SaveData.SaveBuildings);
            _buttonText.text = LocalizationManager.GetTermTranslationOrNot("Concil/Ressurection/ButtonPower");
            // The price text comes from the store metadata of the "save" product.
            Product product = IapManager.Instance.Controller.products.WithID("save");
            _buyCostText.text = product.metadata.localizedPriceString;
        }
        else
        {
            _main.text = LocalizationManager.GetTermTranslation("Concil/Ressurection/InfoCanNot");
            // The shortfall is threshold minus capital.
            _moneyNeed.text = (_threshold - capital).MoneyFormat(false);
            _available.SetActive(false);
            _notAvailable.SetActive(true);
        }

        _powerCur.text = string.Format("{0} / {1}", capital.MoneyFormat(true), _threshold.MoneyFormat(true));
        int powerFill = Game.Instance.StatsView.CalcPowerFill();
        float maxWidth = (_powerFill.parent as RectTransform).rect.width;
        float width = 0;
        // powerFill is a percentage clamped to the range 0 to 100. Example: 40 with a parent 300
        // wide gives a width of 120.
        if (powerFill >= 100)
        {
            width = maxWidth;
        }
        else if (powerFill < 0)
        {
            width = 0;
        }
        else
        {
            width = BigNumber.FastBigNumber.ToInt32(powerFill) / 100f * maxWidth;
        }

        Vector2 size = _powerFill.sizeDelta;
        size.x = width;
        _powerFill.sizeDelta = size;
    }

    [UsedImplicitly]
    public void OnPowerPressed()
    {
        // Nothing is credited without a connection.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MessageBox.Show(MessageBox.ViewType.Secretary, "Map/ConnectionError/Title", "Map/ConnectionError/Info", null, null, "Map/Generic/Ok");
            return;
        }

        LastPower = _power;
        Game.Storage.SaveData.Power += _power;
        Game.Storage.SaveData.PowerLast = _power;
        Game.Storage.Crystals += _tech;
        Game.Storage.Save();
        MainCharacterAnimationController.CleanBuks();
        // Stores the threshold used here, which CalcPower multiplies by the factor and restart
        // count next time.
        Game.Storage.SaveData.LastResurrectionThreshold = _threshold;
        PanelManager.CloseAll();

        RessurectionAnim.ResurrectionAnim(_power, _tech);
    }

    [UsedImplicitly]
    public void BuySaveAndResurrection()
    {
        // Reports the purchase request to AppMetrica before the store flow starts.
        var modedDic = new Dictionary<string, object>() {{"requestedProduct", "save"}};
        AppMetrica.Instance.ReportEvent("Purchase", modedDic);
        PanelManager.WaitPanel(true, () =>
        {
            // A handler left by an earlier purchase (one whose receipt failed keeps it) is not added twice.
            IapManager.Instance.SaveBought -= IapOnSaveBought;
            IapManager.Instance.SaveBought += IapOnSaveBought;
            IapManager.Instance.Controller.InitiatePurchase("save", IapManager.GenerateNewPayload());
        });
    }

    /// <summary>
    /// A completed "save" purchase runs the same resurrection path, including its connection check.
    /// </summary>
    private void IapOnSaveBought()
    {
        OnPowerPressed();
    }
}
