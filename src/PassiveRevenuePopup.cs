/*
 * Slides a spinner panel in while passive revenue is pending, then slides it back out and shows a
 * panel announcing the revenue sum. If at least one hour has passed, or the game runs in the
 * editor, the panel stays up longer and shows an x2 button. That button opens a rewarded-ad
 * dialog, and an ad that plays adds the same sum again to balance and capital. The static Visible
 * flag stays true from the panel's appearance until the panel hides, the dialog is cancelled or
 * the ad flow ends.
 */
using BigNumber;
using DG.Tweening;
using DG.Tweening.Core;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class PassiveRevenuePopup : MonoBehaviour
{
    #region Fields

    [SerializeField] private RectTransform _rectSpinnerParent;
    [SerializeField] private RectTransform _rectSpinner;
    [SerializeField] private Text _text;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private GameObject _buttonX2;
    private Tweener _tween;
    private FastBigNumber _passiveRevenue;
    private bool _x2Pressed;
    private Sequence _seq;

    #endregion

    #region Public

    public static bool Visible { get; private set; }

    public void ShowSpinner()
    {
        // Places the spinner parent off-screen to the left, at 105% of its width so no edge shows,
        // and then slides it to x=0 over one second after a one-second delay.
        _rectSpinnerParent.anchoredPosition = Vector2.left * _rectSpinnerParent.sizeDelta.x*1.05f;
        _rectSpinnerParent.gameObject.SetActive(true);
        _tween = _rectSpinnerParent.DOAnchorPosX(0, 1).SetDelay(1);
    
        _rectSpinner.Spin(1, 2f);
    }

    #endregion

    #region Private

    public void Show(FastBigNumber passiveRevenue, float elapsedHours = 0)
    {
        // Stops a slide-in still pending from ShowSpinner before the spinner parent slides back
        // out over half a second.
        _rectSpinnerParent.DOKill();

        _rectSpinnerParent.DOAnchorPosX(-_rectSpinnerParent.sizeDelta.x * 1.05f, 0.5f).OnComplete(() =>
        {
            _rectSpinner.DOKill();

            // A zero sum stops here once the spinner has stopped, so the panel never shows and
            // Visible is left as it was.
            if (passiveRevenue.IsZero) return;

            Visible = true;
            _x2Pressed = false;

            // Example: 0.5 elapsed hours gives a 2-second hold and no button, while 1.0 gives a
            // 7-second hold with the button.
            bool needX2 = elapsedHours >= 1 || Application.isEditor;

            _text.text = string.Format(LocalizationManager.GetTermTranslation("PassiveRevenueSum"),
                passiveRevenue.MoneyFormat());
            _rect.anchoredPosition = Vector2.left * _rect.sizeDelta.x * 1.05f;
            _rect.gameObject.SetActive(true);

            _seq = DOTween.Sequence();
            _seq.Append(DOTween.To(
                () => { return _rect.anchoredPosition; },
                value => { _rect.anchoredPosition = value; },
                Vector2.zero,
                1));
            _seq.AppendInterval(needX2 ? 7 : 2);
            _seq.Append(DOTween.To(
                () => { return _rect.anchoredPosition; },
                value => { _rect.anchoredPosition = value; },
                Vector2.left * _rect.sizeDelta.x * 1.05f,
                1));
            _seq.OnComplete(() =>
            {
                _rect.gameObject.SetActive(false);
                // When x2 was pressed, Visible stays true here, because the dialog and ad
                // callbacks reset it.
                if (!needX2 || !_x2Pressed)
                {
                    Visible = false;
                }
            });

            if (needX2)
            {
                _passiveRevenue = passiveRevenue;
                _buttonX2.SetActive(true);
            }
            else
            {
                _buttonX2.SetActive(false);
            }
        });
    }

    [UsedImplicitly]
    public void ShowX2Dialog()
    {
        // Opens only one dialog per showing, however many taps arrive; Show clears the flag for
        // the next showing.
        if (_x2Pressed) return;

        _x2Pressed = true;
        InvestorMessageBoxView.IsRewardedVideo = true;
        MessageBox.Show(MessageBox.ViewType.Investor, "Msg/PassiveX2/Title",
            string.Format(LocalizationManager.GetTermTranslation(
                "Msg/PassiveX2/Info"), _passiveRevenue.MoneyFormat()), "Msg/Investor/SeeAdv",
            "Msg/EarlyCollect/Cancel",
            null, OnClose);
    }

    private void OnClose(int btn)
    {
        // Buttons 2 and 5 end the flow without an ad, and any other value requests a rewarded ad.
        if (btn == 2 || btn == 5)
        {
            Visible = false;
        }
        else
        {
            AdcAdManager.ShowRewardedAds(AfterAds);
        }
    }

    private void AfterAds(bool shown)
    {
        if (shown)
        {
            // Adds the stored sum a second time, which doubles this showing's revenue, then saves.
            Game.Storage.Balance += _passiveRevenue;
            Game.Storage.Capital += _passiveRevenue;
            Game.Storage.Save(false);
            SoundManager.PlayAward();
           Game.Instance.StatsView.BalanceTransform.DOShakeScale(1.5f, 1).SetDelay(0.5f);
                Visible = false;
                // Kill(true) completes the sequence, so its OnComplete hides the panel at once.
                _seq.Kill(true);
        }
        else
        {
            MessageBox.Show(MessageBox.ViewType.Investor, "Msg/Investor/Title",
                "Msg/Investor/AdvError", null, null, null, i => Visible = false);
        }
    }

    #endregion
}
