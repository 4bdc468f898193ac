/// <summary>
/// Achieved once completed, or once any saved building state has auto-collect on. Rewards
/// TaskRevenueAutocollect crystals.
/// </summary>
public class TaskFirstAutocollect : TaskBase
{
    public override bool Achieved
    {
        get
        {
            if (Completed)
                return true;

            foreach (var buildingState in SaveData.BuildingStates)
            {
                if (buildingState.Value.AutoCollect)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public override uint Revard
    {
        get { return Defaults.TaskRevenueAutocollect; }
    }

    public override string ID
    {
        get { return "Autocollect"; }
    }
}
