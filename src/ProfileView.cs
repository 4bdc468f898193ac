/*
 * Shows a player profile card: either the local player's own summary with a friends list, or
 * another player's profile fetched by hash, with an attack button. The self variant is subscribed
 * to profile updates while enabled and redraws on each one, rebuilding the friend rows. The other
 * variant only re-checks on enable whether an attack is allowed. While another profile is being
 * fetched, a spinner covers the content, and a null reply closes the enclosing panel. Attack
 * passes the shown profile to the PvP code and leaves through whichever scene manager exists.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class ProfileView : MonoBehaviour
{
    /// <summary>
    /// Chooses the variant; OnEnable and OnDisable branch on it, so the other variant never
    /// subscribes to profile updates.
    /// </summary>
    [SerializeField] private bool _isOther;
    [SerializeField] private Text _nick;
    [SerializeField] private Text _id;
    [SerializeField] private Text _country;
    [SerializeField] private Text _powerTransferred;
    [SerializeField] private Text _lvl;
    [SerializeField] private Text _moonLvl;
    [SerializeField] private Text _battlesWon;
    [SerializeField] private Text _league;
    [SerializeField] private Image _avatar;
    [SerializeField] private Image _flag;
    [SerializeField] private Sprite _avatarMan;
    [SerializeField] private Sprite _avatarWoman;
    [SerializeField] private ConcilTopViewItem _template;
    [SerializeField] private GameObject _fbLoginButton;
    [SerializeField] private Button _attackButton;
    [SerializeField] private RectTransform _wait;
    [SerializeField] private CanvasGroup _contentCanvasGroup;

    private List<GameObject> _list;
    private ServerResponseProfileSummaryRaw.Profile _otherProfile;
    /// <summary>
    /// Set once OnEnable has started a friends fetch. Fill sets it only when the Facebook button is
    /// hidden, so a fetch from Fill can repeat on later redraws.
    /// </summary>
    private bool _friendsUpdated;
    private bool _isWaiting;

    public bool IsOther {get { return _isOther; }}

    /// <summary>
    /// While waiting, the spinner is shown and the content is invisible and can't be clicked.
    /// Tweens already on the spinner are killed first so spins don't pile up.
    /// </summary>
    private bool IsWaiting
    {
        get { return _isWaiting; }
        set
        {
            _isWaiting = value;
            _wait.gameObject.SetActive(_isWaiting);
            if (_isWaiting)
            {
                _wait.DOKill();
                _wait.Spin(1, 2);
            }
            _contentCanvasGroup.blocksRaycasts = !_isWaiting;
            _contentCanvasGroup.alpha = _isWaiting ? 0 : 1;
        }
    }

    private void OnEnable()
    {
        if (_isOther)
        {
            CheckCanAttack();
            return;
        }
        // Self variant: the summary is drawn at once, even if still null, and a friends fetch
        // starts once, outside the editor, when the summary already lists friends.
        _fbLoginButton.SetActive(SocialLink._fbButton);
        EventManager.ProfileUpdated += EventManagerOnProfileUpdated;
        ShowProfileSelf(ServerApi.SelfProfileSummary);
        if (ServerApi.SelfProfileSummary != null && ServerApi.SelfProfileSummary.data != null && ServerApi.SelfProfileSummary.data.friends != null && ServerApi.SelfProfileSummary.data.friends.Length != 0 && !_friendsUpdated)
        {
            _friendsUpdated = true;
            if (!Application.isEditor) 
                FacebookFriends.GetFriends();
        }
    }

    private void OnDisable()
    {
        if(_isOther)
            return;
        // Removes the subscription OnEnable added, so the handler isn't called after the view is
        // disabled.
        EventManager.ProfileUpdated -= EventManagerOnProfileUpdated;
    }

    private void EventManagerOnProfileUpdated()
    {
        ShowProfileSelf(ServerApi.SelfProfileSummary);
    }

    private void ShowProfileSelf(ServerResponseProfileSummaryRaw profile)
    {
        _nick.text = Game.Storage.SaveData.PlayerName;
        // Until the summary has come from the server, only the name is shown.
        if (profile == null) return;
        // A non-null summary is read through data.profile without further checks.
        _id.text = "#" + profile.data.profile.hash;
        var countryInfo = CountryInfoProvider.GetInfo(profile.data.profile.country);
        _country.text = countryInfo.LocalizedName;
        
        _powerTransferred.text = string.Format(LocalizationManager.GetTermTranslationOrNot("Statistics/Main/Power"), profile.data.profile.total_power);
        _lvl.text = string.Format(LocalizationManager.GetTermTranslationOrNot("Statistics/Main/Level"), profile.data.profile.level);
        _moonLvl.text = string.Format(LocalizationManager.GetTermTranslationOrNot("Statistics/Main/MoonLevel"), profile.data.profile.base_level);
        _battlesWon.text = string.Format(LocalizationManager.GetTermTranslationOrNot("Statistics/Main/BattlesWon"), profile.data.profile.wins_count);

        _flag.sprite = Resources.Load<Sprite>("FlagsISO/" + profile.data.profile.country);
        // The own avatar follows the locally saved gender, not the server profile: Man gets the
        // man sprite and any other value the woman sprite.
        _avatar.sprite = Game.Storage.SaveData.PlayerType == Storage.Data.PlayerGenderAndRace.Man ? _avatarMan : _avatarWoman;
        Fill(profile);
    }

    public void ShowProfileOther(ServerResponseProfileSummaryRaw.Profile profile)
    {
        IsWaiting = false;
        // Kept for Attack, which hands it to the PvP manager.
        _otherProfile = profile;
        _nick.text = profile.name;
        _id.text = "#" + profile.hash;
        var countryInfo = CountryInfoProvider.GetInfo(profile.country);
        _country.text = countryInfo.LocalizedName;
        
        _powerTransferred.text = string.Format(LocalizationManager.GetTermTranslationOrNot("Statistics/Main/Power"), profile.total_power);
        _lvl.text = string.Format(LocalizationManager.GetTermTranslationOrNot("Statistics/Main/Level"), profile.level);
        _moonLvl.text = string.Format(LocalizationManager.GetTermTranslationOrNot("Statistics/Main/MoonLevel"), profile.base_level);
        _battlesWon.text = string.Format(LocalizationManager.GetTermTranslationOrNot("Statistics/Main/BattlesWon"), profile.wins_count);

        _flag.sprite = Resources.Load<Sprite>("FlagsISO/" + profile.country);
        // Only gender m gives the man avatar; any other value shows the woman avatar.
        _avatar.sprite = profile.gender == ServerResponseProfileSummaryRaw.Gender.m ? _avatarMan : _avatarWoman;
    }

    public void ShowProfileOther(string playerHash)
    {
        IsWaiting = true;
        // The spinner stays up until OnProfileReceived either draws the reply, which clears
        // IsWaiting, or hides the panel on null.
        ServerApi.GetProfileSummaryByHash(playerHash, OnProfileReceived);
    }

    private void OnProfileReceived(ServerResponseProfileSummaryRaw.Profile profile)
    {
        if (profile == null)
        {
            GetComponentInParent<Panel>().Hide();
            return;
        }
        ShowProfileOther(profile);
    }

    /// <summary>
    /// Does nothing before the first Fill has created the list.
    /// </summary>
    private void Clear()
    {
        if(_list == null)
            return;
        for (int i = 0; i < _list.Count; i++)
        {
            Destroy(_list[i]);
        }
        _list.Clear();
    }

    private void Fill(ServerResponseProfileSummaryRaw profile)
    {
        _fbLoginButton.SetActive(SocialLink._fbButton);

        if (_list != null && _list.Count > 0)
            Clear();

        // With no friends listed, a fetch is started (once for this view, when signed in) and the
        // list stays empty until a later profile update fills it.
        if (profile.data == null || profile.data.friends == null || profile.data.friends.Length == 0)
        {
            if(!Application.isEditor && !_friendsUpdated)
            {
                _friendsUpdated = !SocialLink._fbButton;
                FacebookFriends.GetFriends();
            }
            return;
        }

        // Rows are clones of the template, placed under the template's parent in friend order and
        // ranked from 1. Friend data is copied into the top-list player shape that the row's Init
        // takes.
        _list = new List<GameObject>(profile.data.friends.Length);
        var parent = _template.transform.parent;
        for (var i = 0; i < profile.data.friends.Length; i++)
        {
            var friend = profile.data.friends[i];
            var item = new ServerResponseTop.Player
            {
                country = friend.country,
                level = friend.level,
                name = friend.name,
                moon_level =friend.base_level,
                power = friend.total_power,
                Profile = friend
            };
            var go = Instantiate(_template.gameObject);
            go.GetComponent<ConcilTopViewItem>().Init(item, i + 1);
            var itemTransform = go.transform;
            itemTransform.SetParent(parent);
            itemTransform.localScale = Vector3.one;
            itemTransform.SetAsLastSibling();
            // Instantiate copies the template's active state, so each clone is switched on
            // explicitly.
            go.SetActive(true);
            _list.Add(go);
        }
    }

    [UsedImplicitly]
    public void ShowEditNick()
    {
        PanelManager.ShowPanel("[P] Edit Player");
    }
    
    [UsedImplicitly]
    public void ShowEditGender()
    {
        PanelManager.ShowPanel("[P] Edit Gender");
    }

    [UsedImplicitly]
    public void GetFacebookFriends()
    {
        FacebookFriends.LoginAndGetFriends(false);
    }

    [UsedImplicitly]
    public void GetVkontakteFriends()
    {
        VkontakteFriends.LoginAndGetFriends(true);
    }
    
    [UsedImplicitly]
    public void Attack()
    {
        // Checks again at click time and refreshes the button, since the conditions can change
        // after OnEnable.
        if(!CheckCanAttack())
            return;
        PvpManager.OtherProfile = this._otherProfile;
        // Leaves through whichever scene manager exists, checked in this order; if none exists,
        // InvalidOperationException is thrown.
        if (Game.Instance != null)
        {
            Game.Instance.GoToMap();
        }
        else if (PvpManager.Instance != null)
        {
            PanelManager.CloseAll();
            PvpManager.Instance.StartStart();
        }
        else if (MoonBaseManager.Instance != null)
        {
            PanelManager.CloseAll();
            MoonBaseManager.Instance.GoToMap();
        }
        else
        {
            throw new InvalidOperationException();
        }
    }

    private bool CheckCanAttack()
    {
        var canAttack = CanAttack();
        _attackButton.interactable = canAttack;
        return canAttack;
    }

    /// <summary>
    /// Returns false until PvP info has arrived. After that it needs at least one game restart,
    /// council info outside voting, an active ban type, enough crystals for the attack price, and
    /// fewer in-progress attacks than max attacks plus the tech card bonus: with 3 allowed plus 1
    /// bonus, four active attacks block a fifth.
    /// </summary>
    private bool CanAttack()
    {
        if (ServerApi.PvpInfoLast == null)
            return false;
        var activeBattles = 0;
        for (int i = 0; i < ServerApi.PvpInfoLast.battles.Length; i++)
        {
            var battle = ServerApi.PvpInfoLast.battles[i];
            if(battle.type != ServerResponsePvpInfoRaw.BattleType.attack)
                continue;
            if(battle.status != ServerResponsePvpInfoRaw.BattleStatus.in_progress)
                continue;
            activeBattles++;
        }
        return
            Game.Storage.SaveData.Statistics.GameRestartCount >= 1
            &&  ConcilRating.ConcilInfo != null
            &&  ConcilRating.ConcilInfo.state != ServerResponseConcilInfoRawData.State.voting
            &&  Game.Storage.SaveData.BanType == ServerResponse.BanType.active
            &&  activeBattles < ServerApi.PvpInfoLast.max_attacks + TechCardManager.PvpAttacksBonus
            &&  Game.Storage.Crystals >= ServerApi.PvpInfoLast.attack_price
        ;
    }
}
