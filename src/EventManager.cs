/*
 * A static event hub: game code calls an On... method, and every handler subscribed to the
 * matching static event runs. Each raiser copies the event's delegate into a local and invokes it
 * only when it is non-null, so raising an event with no subscribers does nothing. Money changes
 * take two routes: OnMoneyChanged only calls DelayMoneyChangedEvent.Instance.Trigger(), while
 * OnMoneyChangedINTERNAL invokes the MoneyChanged handlers directly.
 */
using System;

public static class EventManager
{
	public static event Action LogicTick;

	/// <summary>
	/// The bool receives the upgradedNow argument; the one-argument OnBuildingUpgraded overload
	/// always passes false.
	/// </summary>
	public static event Action<BuildingInfo, bool> BuildingUpgraded;

	public static event Action BuildingChanged;

	public static event Action MoneyChanged;

	public static event Action CrystalsChanged;

	public static event Action AbilityTurboBuilding;

	public static event Action AbilityMidas;

	public static event Action AbilityUpgraded;

	public static event Action PlayerUpgradeCountChanged;

	public static event Action<Achievement.Type> AchievementUpdate;

	/// <summary>
	/// Both this event and SuperAbilityEndUsage hand their handlers the int abilityId given to
	/// their raiser.
	/// </summary>
	public static event Action<int> SuperAbilityUsed;

	public static event Action<int> SuperAbilityEndUsage;

	public static event Action Fireman;

	public static event Action CheckTasks;

	public static event Action CardBought;

    public static event Action ProfileUpdated;

    public static void OnLogicTick()
	{
		// Reading the event once into a local means the null check and the call see the same
		// delegate, even if another thread removes the last handler in between; every raiser below
		// uses the same pattern.
		Action logicTick = EventManager.LogicTick;
		if (logicTick != null)
		{
			logicTick();
		}
	}

	/// <summary>
	/// Convenience overload: handlers receive false as the bool.
	/// </summary>
	public static void OnBuildingUpgraded(BuildingInfo buildingInfo)
	{
		Action<BuildingInfo, bool> buildingUpgraded = EventManager.BuildingUpgraded;
		if (buildingUpgraded != null)
		{
			buildingUpgraded(buildingInfo, false);
		}
	}

	public static void OnBuildingUpgraded(BuildingInfo buildingInfo, bool upgradedNow)
	{
		Action<BuildingInfo, bool> buildingUpgraded = EventManager.BuildingUpgraded;
		if (buildingUpgraded != null)
		{
			buildingUpgraded(buildingInfo, upgradedNow);
		}
	}

	public static void OnBuildingChanged()
	{
		Action buildingChanged = EventManager.BuildingChanged;
		if (buildingChanged != null)
		{
			buildingChanged();
		}
	}

	/// <summary>
	/// Invokes the MoneyChanged handlers synchronously, before returning to the caller.
	/// </summary>
	public static void OnMoneyChangedINTERNAL()
	{
		Action moneyChanged = EventManager.MoneyChanged;
		if (moneyChanged != null)
		{
			moneyChanged();
		}
	}

	/// <summary>
	/// Does not invoke MoneyChanged here; when and whether handlers run is decided by
	/// DelayMoneyChangedEvent.
	/// </summary>
	public static void OnMoneyChanged()
	{
		DelayMoneyChangedEvent.Instance.Trigger();
	}

	public static void OnAbilityTurboBuilding()
	{
		Action abilityTurboBuilding = EventManager.AbilityTurboBuilding;
		if (abilityTurboBuilding != null)
		{
			abilityTurboBuilding();
		}
	}

	public static void OnAbilityMidas()
	{
		Action abilityMidas = EventManager.AbilityMidas;
		if (abilityMidas != null)
		{
			abilityMidas();
		}
	}

	public static void OnAbilityUpgraded()
	{
		Action abilityUpgraded = EventManager.AbilityUpgraded;
		if (abilityUpgraded != null)
		{
			abilityUpgraded();
		}
	}

	public static void OnPlayerUpgradeCountChanged()
	{
		Action playerUpgradeCountChanged = EventManager.PlayerUpgradeCountChanged;
		if (playerUpgradeCountChanged != null)
		{
			playerUpgradeCountChanged();
		}
	}

	public static void OnCrystalsChanged()
	{
		Action crystalsChanged = EventManager.CrystalsChanged;
		if (crystalsChanged != null)
		{
			crystalsChanged();
		}
	}

	public static void OnAchievementUpdate(Achievement.Type type)
	{
		Action<Achievement.Type> achievementUpdate = EventManager.AchievementUpdate;
		if (achievementUpdate != null)
		{
			achievementUpdate(type);
		}
	}

	public static void OnSuperAbilityUsed(int abilityId)
	{
		Action<int> superAbilityUsed = EventManager.SuperAbilityUsed;
		if (superAbilityUsed != null)
		{
			superAbilityUsed(abilityId);
		}
	}

	public static void OnSuperAbilityEndUsage(int abilityId)
	{
		Action<int> superAbilityEndUsage = EventManager.SuperAbilityEndUsage;
		if (superAbilityEndUsage != null)
		{
			superAbilityEndUsage(abilityId);
		}
	}

	public static void OnFireman()
	{
		Action fireman = EventManager.Fireman;
		if (fireman != null)
		{
			fireman();
		}
	}

	public static void OnCheckTasks()
	{
		Action checkTasks = EventManager.CheckTasks;
		if (checkTasks != null)
		{
			checkTasks();
		}
	}

	public static void OnCardBought()
	{
		Action cardBought = EventManager.CardBought;
		if (cardBought != null)
		{
			cardBought();
		}
	}

    public static void OnProfileUpdated()
    {
        var profileUpdated = EventManager.ProfileUpdated;
        if (profileUpdated != null)
        {
            profileUpdated();
        }
    }
}
