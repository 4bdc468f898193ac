/*
 * Manages which revenue-upgrade-all levels the player holds, stored as one bool per level in
 * Game.Storage.SaveData.Player. Costs and coefficients come from the table loaded from
 * "Buildings/building.all.revenue". The combined multiplier is the product of the coefficients of
 * the levels that are set.
 */
using BigNumber;
using static Storage.Data;

public class PlayerInfo
{
    /// <summary>
    /// A field initializer, so it runs before the constructor calls Reset, which sizes the flags
    /// from this table's level count.
    /// </summary>
    private readonly UpgradeInfoProvider _allBuildingsRevenueUpgradeInfoProvider = new FileUpgradeInfoProvider("Buildings/building.all.revenue");

	public PlayerInfo()
    {
        Reset();
    }

    public PlayerState State
    {
        get
        {
            return Game.Storage.SaveData.Player;
        }
        set
        {
            Game.Storage.SaveData.Player = value;
        }
    }

	public void Reset()
	{
        State = new PlayerState();

        State.RevenueUpgradeAllLevel = new bool[_allBuildingsRevenueUpgradeInfoProvider.LevelsCount()];
	}

	public FastBigNumber GetRevenueUpgradeAllCost(int level)
	{
        return _allBuildingsRevenueUpgradeInfoProvider.GetPrice(level);
	}

    public float GetRevenueUpgradeAllCoef(int level)
    {
        return _allBuildingsRevenueUpgradeInfoProvider.GetCoef(level);
    }

    public float GetRevenueUpgradeAllCoef()
    {
        float coef = 1.0f;
        // A saved array shorter than the current table is grown by copying the old flags and
        // leaving new levels false: 3 saved flags and 5 levels give a 5-element array with the
        // first 3 kept. A longer saved array is kept as is, and the loop below reads only the
        // table's levels.
        if (State.RevenueUpgradeAllLevel.Length < _allBuildingsRevenueUpgradeInfoProvider.LevelsCount())
        {
            bool[] oldLevels = State.RevenueUpgradeAllLevel;

            State.RevenueUpgradeAllLevel = new bool[_allBuildingsRevenueUpgradeInfoProvider.LevelsCount()];
            for (int i = 0; i < oldLevels.Length; i++)
            {
                State.RevenueUpgradeAllLevel[i] = oldLevels[i];
            }
        }
        // The coefficients of set levels multiply: with levels 0 and 2 set at coefficients 2 and
        // 1.5, the result is 3.0; with none set, it stays 1.
        for (int i = 0; i < _allBuildingsRevenueUpgradeInfoProvider.LevelsCount(); ++i)
        {
            if (!State.RevenueUpgradeAllLevel[i])
            {
                continue;
            }
            coef *= _allBuildingsRevenueUpgradeInfoProvider.GetCoef(i);
        }
        return coef;
    }

    public int RevenueUpgradeAllLevelFirstAvailable()
    {
        // Starts at 1, so level 0 is never reported; returns -1 when every level from 1 up is set
        // or there are fewer than two levels.
        for (int i = 1; i < State.RevenueUpgradeAllLevel.Length; i++)
        {
            if (State.RevenueUpgradeAllLevel[i])
            {
                continue;
            }
            return i;
        }
        return -1;
    }

    public void SetRevenueUpgradeAllLevel(int level, bool val = true)
    {
        State.RevenueUpgradeAllLevel[level] = val;
    }

    public bool GetRevenueUpgradeAllLevel(int level)
    {
        return State.RevenueUpgradeAllLevel[level];
    }

    public int RevenueUpgradesAllCount()
    {
        return _allBuildingsRevenueUpgradeInfoProvider.LevelsCount();
    }
}
