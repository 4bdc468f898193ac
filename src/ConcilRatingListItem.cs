/*
 * Renders one country row in the council rating or voting list. Init fills rank, name, flag and
 * power, marks the row as the player's own, and sizes a power bar against the largest power. The
 * two short overloads pass coef float.MinValue, so they never show a multiplier. Every overload
 * reads the static ConcilRating.ConcilInfo, which must be set first. Clicking a row outside the
 * voting state opens that country's top-players list on the game's ConcilRating.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConcilRatingListItem : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private Text _num, _name, _power, _coef;
    [SerializeField] private Image _flag;
    [SerializeField] private Image _self;
    [SerializeField] private Button _selfBtn;
    [SerializeField] private Sprite _norm, _selected;
    [SerializeField] private RectTransform _fill;
    [SerializeField] private bool _isVoting;

    /// <summary>
    /// Set only in Init, and only when _self is assigned. It is true when the row is not the
    /// player's own, no voting entry matches the player's country or current vote, and saved Power
    /// is not zero.
    /// </summary>
    public bool CanVote { get; set; }
    public string IsoCode { get; set; }

    /// <summary>
    /// Full bar width, read from the layout on the first Init; -1 means it has not been read yet.
    /// Pooled rows keep the value across reuse.
    /// </summary>
    private float _initSliderWidth = -1;

    public void Init(ServerResponseConcilRatings.Item item)
    {
        // Used for the leader row, which has no rank and no bar.
        Init(item, -1, 0);
    }

    public void Init(ServerResponseConcilRatings.Item item, int rank, int maxPower)
    {
        Init(item.iso, item.power, rank, maxPower, float.MinValue);
    }

    /// <summary>
    /// A negative rank hides the rank; coef at float.MinValue hides the multiplier; maxPower 0 skips
    /// the bar.
    /// </summary>
    public void Init(string isoCode, int power, int rank, int maxPower, float coef)
    {
        int concilId = ConcilRating.ConcilInfo.id;
        Storage.Data saveData = Game.Storage.SaveData;
        // The row is the player's own when it is their country, or the country they voted for in
        // the current council.
        bool isSelf = (isoCode == saveData.CouncilVoteFor && saveData.CouncilId == concilId) || isoCode == saveData.CountryCode;
        if (_self != null)
        {
            _self.sprite = isSelf ? _selected : _norm;

            bool alreadyVotedFor = false;
            // One matching voting entry sets alreadyVotedFor, which blocks voting on this row.
            for (int i = 0; i < ConcilRating.ConcilInfo.voting.Length; i++)
            {
                if (ConcilRating.ConcilInfo.voting[i].iso == saveData.CountryCode ||
                    (ConcilRating.ConcilInfo.voting[i].iso == saveData.CouncilVoteFor && saveData.CouncilId == concilId))
                {
                    alreadyVotedFor = true;
                    break;
                }
            }

            CanVote = !isSelf && !alreadyVotedFor && Game.Storage.SaveData.Power != 0;
        }

        // The width is captured before the bar is resized below, so later Inits keep using the
        // original full width.
        if (_initSliderWidth < 0 && _fill != null)
        {
            _initSliderWidth = _fill.rect.width;
        }

        IsoCode = isoCode;
        if (rank > 0 && _num != null)
        {
            _num.text = rank.ToString();
        }

        CountryInfo info = CountryInfoProvider.GetInfo(isoCode);
        _name.text = info.LocalizedName;
        _flag.sprite = info.Flag;
        _power.text = (new BigNumber.FastBigNumber(power)).MoneyFormat(false);

        // Example: coef 1.25 shows "x1.25". A coef within 0.0001 of 1, or a non-positive coef,
        // hides the label.
        if (coef > 0 && _coef != null && Math.Abs(coef - 1f) > 0.0001)
        {
            _coef.text = "x" + coef.ToString("F2");
            _coef.enabled = true;
        }
        else if (_coef != null)
        {
            _coef.enabled = false;
        }

        if (maxPower > 0)
        {            
            if (!_isVoting)
            {
                // Rating mode shrinks the bar: full width 600, maxPower 200 and power 50 give 3
                // per power and an offset of -450. sizeDelta x becomes -450 and the bar is shifted
                // by -225.
                float widthPerPower = _initSliderWidth / maxPower;
                float anchorOffset = -(maxPower - power) * widthPerPower;
                _fill.sizeDelta = Vector2.right * anchorOffset;
                _fill.anchoredPosition = Vector2.right * (anchorOffset / 2f);
            }
            else
            {
                // Voting mode sets an absolute width with a fixed height of 106. Example: power 50
                // of 200 at full width 600 gives 150.
                float fullWidth = _initSliderWidth;
                float widthPerPower = fullWidth / maxPower;
                float curColored = power * widthPerPower;
                _fill.sizeDelta = new Vector2(curColored, 106f);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks are ignored while the council is voting.
        if (ConcilRating.ConcilInfo.state == ServerResponseConcilInfoRawData.State.voting)
        {
            return;
        }
        Game.Instance.ConcilRating.ShowTopPlayersForCountry(IsoCode, false);
    }
}
