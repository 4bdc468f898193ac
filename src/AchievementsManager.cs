/*
 * Holds the scene-wide list of twelve achievements and keeps the "achievement available"
 * indicators in step with it. Awake registers the instance and builds seven achievements from
 * types and five from the integers 0 to 4. It then subscribes to EventManager so that every
 * achievement update, super-ability use and building upgrade is passed to each achievement's
 * Process. CheckAvailability lights all three indicators when any achievement has a claimable next
 * step, and otherwise leaves the main one tied to the task manager's notification flag. OnDestroy
 * removes the same three handlers.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class AchievementsManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; AchievementsView reads Instance in its own Awake, so this object must
    /// have awakened first.
    /// </summary>
    private static AchievementsManager _instance;
    [SerializeField]
    private Sprite[] _sprites = new Sprite[2 * 6];
    [SerializeField] private GameObject _achievementAvailable;
    [SerializeField] private GameObject _achievementAvailableP1;
    [SerializeField] private GameObject _achievementAvailableP2;
    private Achievement[] _achievements;
    private TasksManager _tasksManager;
    private AnimateCrystalls _animateCrystalls;

    public static AchievementsManager Instance
    {
        get { return _instance; }
    }

    private TasksManager Manager
    {
        // Resolved lazily and cached: it takes Game.Instance's manager if a Game exists, and
        // otherwise searches the scene. A null result is not cached, so the lookup repeats on the
        // next access.
        get
        {
            if (_tasksManager == null)
            {
                if (Game.Instance != null)
                {
                    _tasksManager = Game.Instance.TasksManager;
                }
                else
                {
                    _tasksManager = FindObjectOfType<TasksManager>();
                }
            }
            return _tasksManager;
        }
    }

    private void Awake()
    {
        _instance = this;
        // Hides the main indicator up front; CheckAvailability at the end of Awake sets its real
        // state once the achievements exist.
        AvailableAchievement(false);
        _achievements = new Achievement[12];
        _achievements[0] = new Achievement(Achievement.Type.TapCount);
        _achievements[1] = new Achievement(Achievement.Type.Capital);
        _achievements[2] = new Achievement(Achievement.Type.BuildingRPS);
        _achievements[3] = new Achievement(Achievement.Type.InvestorBonus);
        _achievements[4] = new Achievement(Achievement.Type.TechCards);
        _achievements[5] = new Achievement(Achievement.Type.GameRestart);
        _achievements[6] = new Achievement(Achievement.Type.AttacksCount);
        _achievements[7] = new Achievement(0);
        _achievements[8] = new Achievement(1);
        _achievements[9] = new Achievement(2);
        _achievements[10] = new Achievement(3);
        _achievements[11] = new Achievement(4);

        EventManager.AchievementUpdate += EventManagerOnAchievementUpdate;
        EventManager.SuperAbilityUsed += EventManagerOnSuperAbilityUsed;
        EventManager.BuildingUpgraded += EventManagerOnBuildingUpgraded;

        CheckAvailability();
    }

    private void OnDestroy()
    {
        EventManager.AchievementUpdate -= EventManagerOnAchievementUpdate;
        EventManager.SuperAbilityUsed -= EventManagerOnSuperAbilityUsed;
        EventManager.BuildingUpgraded -= EventManagerOnBuildingUpgraded;
    }

    private void EventManagerOnBuildingUpgraded(BuildingInfo buildingInfo, bool upgradedNow)
    {
        // Any upgrade, whatever its arguments, is passed on as a BuildingRPS update.
        EventManagerOnAchievementUpdate(Achievement.Type.BuildingRPS);
    }

    private void EventManagerOnSuperAbilityUsed(int id)
    {
        for (int i = 0; i < _achievements.Length; ++i)
        {
            _achievements[i].Process(id);
        }
    }

    private void EventManagerOnAchievementUpdate(Achievement.Type type)
    {
        for (int i = 0; i < _achievements.Length; ++i)
        {
            _achievements[i].Process(type);
        }
    }

    public void AvailableAchievement(bool available)
    {
        _achievementAvailable.SetActive(available);
    }

    public Sprite[] Sprites { get { return _sprites; } }

    public Achievement[] Achievements{get { return _achievements; }}

    public void CheckAvailability()
    {
        // Returns at the first achievement with a claimable next step, lighting all three
        // indicators; null slots are skipped. With none, P1 and P2 go dark, but the main indicator
        // stays on while the task manager has a notification, since that indicator is shared with
        // tasks.
        for (int i = 0; i < _achievements.Length; ++i)
        {
            if (_achievements[i] != null && _achievements[i].IsNextAvailable())
            {
                _achievementAvailable.SetActive(true);
                _achievementAvailableP1.SetActive(true);
                _achievementAvailableP2.SetActive(true);
                return;
            }
        }

        _achievementAvailableP1.SetActive(false);
        _achievementAvailableP2.SetActive(false);
        _achievementAvailable.SetActive(Manager.HasNotif);
    }
}
