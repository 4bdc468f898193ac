/*
 * Drives the council panel. On enable it hides both content groups behind a spinner, waits two
 * frames and asks the server for council info. The reply selects one of two views. In the reign
 * state the ratings list is rebuilt from pooled rows and _content is faded in. In the voting state
 * the data goes to the ConcilVoting on _content2. CalcPower runs before either view and fills
 * Power, Tech and Threshold, which ConcilRessurection reads, so those values are current only
 * after a reply. Update refreshes the countdown from the static ConcilInfo, and
 * ShowTopPlayersForCountry, called from list rows, fills a separate top-players list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EZ_Pooling;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ConcilRating : MonoBehaviour
{
    /// <summary>
    /// Read by ConcilRatingListItem for its id, voting entries and state. While it is null,
    /// TimeToVoting returns zero.
    /// </summary>
    public static ServerResponseConcilInfoRawData ConcilInfo;

    /// <summary>
    /// Holds the pooled rating rows. Every child is despawned before a new list is built.
    /// </summary>
    [SerializeField] private Transform _parent;
    [SerializeField] private RectTransform _selfRectTransform;
    [SerializeField] private ConcilRatingListItem _currentLider;
    [SerializeField] private ConcilRatingListItem _listTemplate;
    [SerializeField] private Text _timeToVoting;
    [SerializeField] private Text _curPower;
    [SerializeField] private Text _curPower2;
    [SerializeField] private Text _topPlayersInfo;
    /// <summary>
    /// _content shows the ratings and _content2 shows the voting view. Both stay at alpha 0 with no
    /// interaction or raycasts until their data arrives.
    /// </summary>
    [SerializeField] private CanvasGroup _content;
    [SerializeField] private CanvasGroup _content2;
    [SerializeField] private RectTransform _wait;
    [SerializeField] private GameObject _timeToVotingGO;
    [SerializeField] private GameObject _topPlayersContainer;
    /// <summary>
    /// The template sits under the top list's parent and stays inactive, so only its active
    /// siblings are treated as old rows and destroyed.
    /// </summary>
    [SerializeField] private GameObject _topPlayersTemplate;
    [SerializeField] private AdvancedToggle _concilToggle;

    /// <summary>
    /// True when the player's vote in the previous council went to the current ruler and the
    /// council id is unchanged, or when the player's own country rules. &amp;&amp; binds tighter
    /// than ||, so the ruler-country test alone is enough.
    /// </summary>
    public static bool IsFriend
    {
        get
        {
            Storage.Data save = Game.Storage.SaveData;
            return save.CouncilId == save.CouncilPrevId && save.CouncilVoteFor == save.CouncilRuller || save.CouncilRuller == save.CountryCode;
        }
    }

    /// <summary>
    /// Set only by CalcPower.
    /// </summary>
    private uint _power = 0, _tech = 0;
    public BigNumber.FastBigNumber Threshold => _threshold;

    public uint Power => _power;
    public uint Tech => _tech;

    /// <summary>
    /// Time left until ConcilInfo.DateUTC by server time. It is negative once that date has passed
    /// and zero when there is no info.
    /// </summary>
    public static TimeSpan TimeToVoting
    {
        get
        {
            if (ConcilInfo != null)
            {
                return ConcilInfo.DateUTC - CoreExtensions.UnbiasedNowServer;
            }

            return TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Each enable resets the panel to the waiting look and starts a new request.
    /// </summary>
    private void OnEnable()
    {
        _wait.gameObject.SetActive(true);
        _wait.Spin(1, 2);
        _content.alpha = 0;
        _content.interactable = false;
        _content.blocksRaycasts = false;
        _content2.alpha = 0;
        _content2.interactable = false;
        _content2.blocksRaycasts = false;
        Init();
    }

    private void OnDisable()
    {
        // Stops the spin tween started in OnEnable. The spinner object stays active, which matches
        // the state OnEnable sets up again.
        _wait.DOKill(false);
        _wait.gameObject.SetActive(true);
        _content.alpha = 0;
        _content.interactable = false;
        _content.blocksRaycasts = false;
        _content2.alpha = 0;
        _content2.interactable = false;
        _content2.blocksRaycasts = false;
    }

    private void Init()
    {
        StartCoroutine(Delay());
    }

    /// <summary>
    /// Waits two frames before any check or request. For a fully banned player a message box is
    /// shown, the council toggle is switched off a frame later, and no request is sent.
    /// </summary>
    private IEnumerator Delay()
    {
        yield return null;
        yield return null;

        if (Game.Storage.SaveData.BanType == ServerResponse.BanType.ban_full)
        {                     
            MessageBox.Show(MessageBox.ViewType.Boss, "Msg/Cheating/Title", "Msg/Cheating/InfoCouncil", null, null, "Msg/Cheating/Close");
            yield return null;
            _concilToggle.isOn = false;
            yield break;
        }
        
        // The reply arrives in OnConcilInforecieved, where null means the request failed.
        ServerApi.ConcilInfo(OnConcilInforecieved);
    }

    private BigNumber.FastBigNumber _threshold;
   
    /// <summary>
    /// The base threshold comes from defaults. After an earlier resurrection it becomes the last
    /// threshold times the factor times (restarts + 1). Power and tech both equal coef*(restarts+1)
    /// + additionalCoef*ratio, where ratio = capital/threshold capped at 8. Example: coef 10,
    /// additional 5, 2 restarts and a ratio converting to 3 give 10*3 + 5*3 = 45.
    /// </summary>
    public void CalcPower()
    {
        BigNumber.FastBigNumber capital = Game.Storage.Capital;
        _threshold = Game.Storage.Defaults.ResurrectionCapitalThreshold;

        int restarts = Game.Storage.SaveData.Statistics.GameRestartCount;

        var resurrectionThresholdFactor = Game.Storage.Defaults.ResurrectionThresholdFactor;
        if (Game.Storage.SaveData.LastResurrectionThreshold != null)
        {
            _threshold = Game.Storage.SaveData.LastResurrectionThreshold;                        
            // Example: last threshold T, factor f and 2 restarts give T*f*3, so the bar rises with
            // every restart.
            _threshold = _threshold.Multiply(resurrectionThresholdFactor) * (restarts + 1);
        }

        BigNumber.FastBigNumber ratio = capital / _threshold;
        if (ratio > 8)
            ratio = 8;

        uint coef = Game.Storage.Defaults.ResurrectionPowerCoef;
        uint additionalCoef = Game.Storage.Defaults.ResurrectionPowerCoefAdditional;
        _power = (uint) (coef * (restarts + 1) + additionalCoef * BigNumber.FastBigNumber.ToInt32(ratio));

        coef = Game.Storage.Defaults.ResurrectionTechPointsCoef;
        additionalCoef = Game.Storage.Defaults.ResurrectionTechPointsCoefAdditional;
        _tech = (uint) (coef * (restarts + 1) + additionalCoef * BigNumber.FastBigNumber.ToInt32(ratio));

        // Below the threshold the label shows 0, but _power is not zeroed. ConcilRessurection
        // therefore compares capital with Threshold itself.
        if (capital >= _threshold)
        {
            _curPower.text = new BigNumber.FastBigNumber(_power).MoneyFormat();
        }
        else
        {
            _curPower.text = "0";
        }

        _curPower2.text = _curPower.text;
    }

    /// <summary>
    /// After half a second it collects the console controller's logs and sends them as a bug
    /// report.
    /// </summary>
    private IEnumerator WaitForSendLog()
    {
        yield return new WaitForSeconds(0.5f);
        var logs = FindObjectOfType<DraggableConsoleController>().GetAllLogs();
        ServerApi.DebugLogBug("!!! [Server] error", logs, true);
    }

    private void OnConcilInforecieved(ServerResponseConcilInfoRawData response)
    {
        if (response == null)
        {
            // Run on ReferencesHolder, so the coroutine keeps going even if this panel is disabled
            // in the meantime.
            ReferencesHolder.Instance.StartCoroutine(WaitForSendLog());
            _concilToggle.isOn = false;
            ConcilPopupQueue.Add(LocalizationManager.GetTermTranslation("StatsView/NoInternet"));
            return;
        }
        // A null reply never reaches this point. CalcPower runs before the switch so the power
        // labels are set whichever view is shown. Any state other than reign or voting throws.
        CalcPower();
        switch (response.state)
        {
            case ServerResponseConcilInfoRawData.State.reign:
                // Panel height depends on the state: 1510 for ratings and 1216 for voting.
                _selfRectTransform.sizeDelta = new Vector2(919f, 1510f);
                // Wraps the reply's ruler and rating array in a ratings object so that
                // OnReceiveRatings can build the list from it.
                ServerResponseConcilRatings concilRatings = new ServerResponseConcilRatings();
                concilRatings.leader = response.ruler;
                concilRatings.countries = new ServerResponseConcilRatings.Item[response.rating.Length];
                for (int i = 0; i < response.rating.Length; i++)
                {
                    concilRatings.countries[i] = response.rating[i];
                }

                OnReceiveRatings(concilRatings);
                break;
            case ServerResponseConcilInfoRawData.State.voting:
                GetComponent<RectTransform>().sizeDelta = new Vector2(919f, 1216f);
                ShowVoting(response);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Hands the voting entries to the ConcilVoting component on _content2, then stops the spinner
    /// and makes _content2 visible and clickable.
    /// </summary>
    private void ShowVoting(ServerResponseConcilInfoRawData data)
    {
        _content2.GetComponent<ConcilVoting>().OnVotingReceived(data.voting);
        _wait.DOKill(false);
        _wait.gameObject.SetActive(false);
        _content2.alpha = 1;
        _content2.interactable = true;
        _content2.blocksRaycasts = true;
    }

    /// <summary>
    /// Fills the leader row, then the countdown, then the list. Rows are ranked from 1 and their
    /// bars are scaled against countries[0].power.
    /// </summary>
    private void OnReceiveRatings(ServerResponseConcilRatings response)
    {
        _currentLider.Init(response.leader);
        TimeSpan delta = TimeToVoting;
        if (delta.TotalSeconds > 0)
        {
            _timeToVotingGO.SetActive(true);
            // The format receives days, hours and minutes. Example: 1 day 3 h 20 min uses the full
            // term with 1, 3 and 20. The less-than-a-day term is used only when Days is 0.
            string timeString = LocalizationManager.GetTermTranslation(delta.Days > 0 ? "Concil/Rating/TimeReminingFormat" : "Concil/Rating/TimeReminingFormatLessDay");
            _timeToVoting.text = string.Format(timeString, delta.Days, delta.Hours, delta.Minutes);
        }
        else
        {
            _timeToVotingGO.SetActive(false);
        }

        // Walks from the last child down so indices stay valid while rows leave _parent.
        for (int i = _parent.childCount - 1; i >= 0; i--)
        {
            EZ_PoolManager.Despawn(_parent.GetChild(i));
        }

        // An empty countries array leaves the list empty, and countries[0] is then never read.
        for (int i = 0; i < response.countries.Length; i++)
        {
            GameObject go = EZ_PoolManager.Spawn(_listTemplate.transform, Vector3.zero, Quaternion.identity).gameObject;
            Transform tr = go.transform;
            // SetParent keeps the world position by default, so the scale is reset to one
            // afterwards.
            tr.SetParent(_parent);
            tr.localScale = Vector3.one;
            go.GetComponent<ConcilRatingListItem>().Init(response.countries[i], i + 1, response.countries[0].power);
            go.SetActive(true);
        }

        _wait.DOKill(false);
        _wait.gameObject.SetActive(false);
        _content.alpha = 1;
        _content.interactable = true;
        _content.blocksRaycasts = true;
    }

    /// <summary>
    /// Starts at 2, so the first Update with time remaining already passes the one-second check.
    /// </summary>
    private float _redrawTimer = 2f;
    /// <summary>
    /// Runs every frame while the panel is enabled. With no info, or once the date has passed, the
    /// countdown object is hidden.
    /// </summary>
    private void Update()
    {
        TimeSpan delta = TimeToVoting;
        if (delta.TotalSeconds > 0)
        {
            // _redrawTimer is never reset here, so after the first second the text is rebuilt every frame.
            _redrawTimer += Time.deltaTime;
            if (_redrawTimer < 1f)
            {
                return;
            }
            _timeToVotingGO.SetActive(true);
            string timeString = LocalizationManager.GetTermTranslation(delta.Days > 0 ? "Concil/Rating/TimeReminingFormat" : "Concil/Rating/TimeReminingFormatLessDay");
            _timeToVoting.text = string.Format(timeString, delta.Days, delta.Hours, delta.Minutes);
        }
        else
        {
            _timeToVotingGO.SetActive(false);
        }
    }

    /// <summary>
    /// Stored for Callback. When it is false, rows get no country and hide their flag.
    /// </summary>
    private bool _topShowFlag = false;

    /// <summary>
    /// Destroys only the active children under the template's parent, so the inactive template
    /// survives. It then shows the wait panel and requests the country's top list. Callback runs
    /// and the wait panel closes when the reply arrives.
    /// </summary>
    public void ShowTopPlayersForCountry(string isoCode, bool showFlag)
    {
        _topShowFlag = showFlag;
        Transform templateParent = _topPlayersTemplate.transform.parent;
        for (int i = templateParent.childCount - 1; i >= 0; i--)
        {
            var child = templateParent.GetChild(i).gameObject;
            if (!child.activeSelf)
            {
                continue;
            }

            Destroy(child);
        }

        PanelManager.WaitPanel(true);
        ServerApi.GetTopFor(isoCode, top =>
        {
            Callback(top, isoCode);
            PanelManager.WaitPanel(false);
        });
    }

    /// <summary>
    /// Sets a title with the country's localized name and scrolls back to the top by zeroing the
    /// parent's anchored position. It then instantiates one row per entry, ranked from 1, with bars
    /// scaled to the first entry's power.
    /// </summary>
    private void Callback(ServerResponseConcilTop top, string isoCode)
    {
        CountryInfo info = CountryInfoProvider.GetInfo(isoCode);
        _topPlayersInfo.text = string.Format(LocalizationManager.GetTermTranslation("Concil/Top/Info"), info.LocalizedName);
        _topPlayersContainer.SetActive(true);
        Transform templateParent = _topPlayersTemplate.transform.parent;
        (templateParent as RectTransform).anchoredPosition = Vector2.zero;
        for (int i = 0; i < top.top.Length; i++)
        {
            var row = Instantiate(_topPlayersTemplate);
            // Names look like "FR #0/10": the zero-based index, then the total count.
            row.name = string.Format("{0} #{1}/{2}", isoCode, i, top.top.Length);
            RectTransform rect = row.GetComponent<RectTransform>();
            rect.SetParent(templateParent);
            rect.localScale = Vector3.one;
            rect.SetAsLastSibling();
            ConcilRatingTopItem item = row.GetComponent<ConcilRatingTopItem>();
            item.Init(top.top[i].name, top.top[i].power, i+1, top.top[0].power, _topShowFlag ? top.top[i].country : null);
            row.SetActive(true);
        }
    }
}
