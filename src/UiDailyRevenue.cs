/*
 * Runs a daily crystal reward popup over a 20-day cycle. OpenIfNeed works out the current reward
 * day from the saved day and the last visit date, and keeps it in a static field. When the day has
 * changed, it shows the popup, whose OnEnable loads the amounts and builds one cell per day.
 * Taking the reward, here or through a cell, adds the crystals and calls SaveRevenue. Only
 * SaveRevenue stores the new day, so a popup closed without taking a reward is offered again on
 * the next check.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Text;
using Debug = UnityEngine.Debug;
using JetBrains.Annotations;

public class UiDailyRevenue : MonoBehaviour
{
    public enum State
    {
        Taken,
        Current,
        NotTaken
    }

    [SerializeField] private UiDailyRevenueItem _template;

    [SerializeField] private Text _day;
    [SerializeField] private Text _cry;

    [SerializeField] private Button _button;

    private int[] _dailyAmount;
    
    /// <summary>
    /// Shared by the static entry points and the popup instance; it is 1-based and set by
    /// OpenIfNeed before the popup is shown.
    /// </summary>
    private static int _currentRevenueDay;

    public static void OpenIfNeed()
    {
        if (!CoreExtensions.IsTimeSync)
        {
            Logger.Info("[Daily] Time is not sync with server");
            return;
        }

        if (Game.Storage.SaveData.Statistics.TutorialStep < 7)
        {
            Logger.Info("[Daily] No first building bought");
            return;
        }

        _currentRevenueDay = Game.Storage.SaveData.CurrentRevenueDay;
        var lastValue = _currentRevenueDay;

        // Calendar days between today and the last visit, with time of day ignored. A visit
        // yesterday gives 1 and a visit today gives 0.
        var diff = CoreExtensions.Now.Date - Game.Storage.SaveData.LastVisitDay.Date;

        // A gap of more than one day restarts the cycle, and a visit on the next day moves it
        // forward. For example, saved day 5 becomes 6 when the last visit was yesterday, and 1
        // when it was three days ago.
        if (diff.Days > 1)
            _currentRevenueDay = 1;
        else if (diff.Days == 1)
            _currentRevenueDay++;

        // Wraps after the last day: day 20 visited on the next day becomes 21, which is reset to
        // 1.
        if (_currentRevenueDay > 20)
            _currentRevenueDay = 1;

        // A gap of more than one day still opens the popup when the saved day was already 1 and
        // the reset leaves the value unchanged.
        if ((lastValue != _currentRevenueDay || diff.Days > 1) && _currentRevenueDay > 0)
        {
            Logger.Info("[Daily] lastValue: {0} != CurrentRevenueDay: {1}", Color.green, lastValue, _currentRevenueDay);
            var popup = ReferencesHolder.Instance.GetComponentInChildren<UiDailyRevenue>(true);
            popup.gameObject.SetActive(true);
        }
        else
        {
            Logger.Info("[Daily] lastValue: {0} != CurrentRevenueDay: {1}", Color.red, lastValue, _currentRevenueDay);
            Game.Storage.SaveData.LastVisitDay = CoreExtensions.Now;
            Game.Storage.Save(false);
        }
    }

    public static void SaveRevenue()
    {
        Game.Storage.SaveData.CurrentRevenueDay = _currentRevenueDay;
        Game.Storage.SaveData.LastVisitDay = CoreExtensions.Now;
        Game.Storage.Save(false);
    }

    private void OnEnable()
    {
        Load();

        _day.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslationOrNot("Daily/Day"), _currentRevenueDay);
        _cry.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslationOrNot("Daily/Crystalls"), _dailyAmount[_currentRevenueDay - 1]);
        
        // Active children are cells left from an earlier opening. The inactive template is
        // skipped, so it survives and can be cloned again.
        var grid = _template.transform.parent;
        // Iterates from the end so that destroying a child does not shift the indexes still to be
        // visited.
        for (int i = grid.childCount - 1; i >=0; i--)
        {
            var child = grid.GetChild(i);
            if (!child.gameObject.activeSelf)
                continue;
            
            Destroy(child.gameObject);
        }
            
        // The grid shows one cell per day of the amounts. Days are 1-based, so day i + 1 is
        // compared with the current day and indexes the amounts array at i.
        for (var i = 0; i < _dailyAmount.Length; i++)
        {
            var go = Instantiate(_template.gameObject);
            var cellTransform = go.transform;
            cellTransform.SetParent(grid);
            cellTransform.localScale = Vector3.one;
            cellTransform.SetAsLastSibling();
            var state = State.NotTaken;
            if (i + 1 == _currentRevenueDay)
                state = State.Current;
            else if (i + 1 < _currentRevenueDay)
                state = State.Taken;
            
            go.GetComponent<UiDailyRevenueItem>().Init(_dailyAmount[i], i + 1, state);
            go.SetActive(true);
        }

        // Turns clicks on the take button back on, because OnTake disabled them the last time a
        // reward was taken.
        _button.targetGraphic.raycastTarget = true;
    }

    /// <summary>
    /// Reads the comma-separated day amounts. A remote override file under persistentDataPath is
    /// used when it exists and is not empty; otherwise the built-in resource is loaded. Errors are
    /// logged and not rethrown.
    /// </summary>
    private void Load()
    {
        const string localPath = "json/Daily";
        try
        {
            if (RemoteParametersOverride.Active)
            {
                if (RemoteParametersOverride.Instance.ResourceOverride.ContainsKey(localPath))
                {
                    var remotePath = RemoteParametersOverride.Instance.ResourceOverride[localPath];
                    remotePath = Path.Combine(Application.persistentDataPath, remotePath);
                    
                    if (File.Exists(remotePath))
                    {
                        var text = File.ReadAllText(remotePath, Encoding.UTF8);
                        if (!string.IsNullOrEmpty(text))
                        {
                            Load(text);
                            return;
                        }
                    }
                            
                }
            }
            
            
            var asset = Resources.Load<TextAsset>(localPath);
            if (asset == null)
                throw new FileNotFoundException("Файл настроек способности не найден: " + localPath, localPath);

            Load(asset.text);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            Debug.LogErrorFormat("Error while loading file '{0}'", localPath);
        }
    }
        
    private void Load(string data)
    {
        // Space, comma and semicolon are all separators, and empty entries are dropped. For
        // example, "10, 20;30" gives [10, 20, 30]. A token that is not a number makes int.Parse
        // throw, and the caller's catch handles it.
        var tokens = data.Split(new [] { ' ', ',', ';'},
            StringSplitOptions.RemoveEmptyEntries);
            
        _dailyAmount = new int[tokens.Length];

        for (int i = 0; i < tokens.Length; i++)
            _dailyAmount[i] = int.Parse(tokens[i]);
    }

    [UsedImplicitly]
    public void OnTake()
    {
        // The current day is 1-based, so day 3 reads index 2.
        var amount = _dailyAmount[_currentRevenueDay - 1];
        
        // The popup hides itself only when the crystal animation finishes. The balance, save and
        // day commit below run at once.
        ReferencesHolder.Instance.Crystalls.Animate(amount, 
            _button.transform.position, 
            AnimateCrystalls.Type.Crystalls,
            () => { gameObject.SetActive(false); });

        Game.Storage.Crystals += (uint) amount;
        EventManager.OnCrystalsChanged();
        Game.Storage.Save(false);
        AchievementsManager.Instance.CheckAvailability();

        SaveRevenue();

        // Blocks a second click while the animation plays, so the reward cannot be granted twice.
        _button.targetGraphic.raycastTarget = false;
    }
}
