/*
 * Renders one row of the top-50 list. Init copies the player's fields into labels, loads the flag
 * from Resources by country code, and shows a gold, silver or bronze badge for ranks 1 to 3 only.
 * OnTap opens the other-player profile view for this row, using the attached profile's hash when
 * there is one and the player hash otherwise.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ConcilTopViewItem : MonoBehaviour
{
    [SerializeField] private Text _num, _level, _nick, _cards, _power, _moon;
    [SerializeField] private Text _friendName;
    [SerializeField] private Image _flag;
    [SerializeField] private Image _badge;

    [SerializeField] private Sprite _gold;
    [SerializeField] private Sprite _silver;
    [SerializeField] private Sprite _bronze;
    /// <summary>
    /// Static, so the view found on the first tap is shared by every row afterwards.
    /// </summary>
    private static ProfileView _profileView;
    private ServerResponseProfileSummaryRaw.Profile _profile;

    private string _playerHash;

    public void Init(ServerResponseTop.Player player, int rank)
    {
        _profile = player.Profile;
        if (_profile != null && _friendName != null)
        {
            _friendName.text = _profile.Nick;
        }

        _playerHash = player.hash;
        // Format "0" prints whole numbers.
        _num.text = rank.ToString("0");
        _level.text = player.level.ToString("0");
        _nick.text = player.name;
        _power.text = ((uint) player.power).MoneyFormat();
        _moon.text = player.moon_level.ToString("0");
        _flag.sprite = Resources.Load<Sprite>("FlagsISO/" + player.country);
        switch (rank)
        {
            case 1:
                _badge.enabled = true;
                _badge.sprite = _gold;
                break;
            case 2:
                _badge.enabled = true;
                _badge.sprite = _silver;
                break;
            case 3:
                _badge.enabled = true;
                _badge.sprite = _bronze;
                break;
            default:
                _badge.enabled = false;
                break;
        }
    }

    [UsedImplicitly]
    public void OnTap()
    {
        if (_profileView == null)
        {
            // Searches inactive children too and takes the first view whose IsOther is set.
            ProfileView[] views = ReferencesHolder.Instance.GetComponentsInChildren<ProfileView>(true);
            for (int i = 0; i < views.Length; i++)
            {
                if (!views[i].IsOther)
                {
                    continue;
                }

                _profileView = views[i];
                break;
            }
        }

        // With neither a profile nor a hash, the tap does nothing.
        if (_profile != null || !string.IsNullOrEmpty(_playerHash))
        {
            // The profile panel is the view's parent and is shown before the profile is requested.
            _profileView.transform.parent.GetComponent<Panel>().Show();
            if (_profile != null)
            {
                _profileView.ShowProfileOther(_profile.hash);
            }
            else
            {
                _profileView.ShowProfileOther(_playerHash);
            }
        }
    }
}
