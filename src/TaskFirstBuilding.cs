/// <summary>
/// Achieved once completed, or once any saved building has a level above 0. Rewards
/// TaskRevenueBuilding crystals.
/// </summary>
public class TaskFirstBuilding : TaskBase
{
    public override bool Achieved
    {
        get
        {
            if (Completed)
                return true;

            foreach (var buildingState in SaveData.BuildingStates)
            {
                if (buildingState.Value.BuildingLevel > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public override uint Revard
    {
        get { return Defaults.TaskRevenueBuilding; }
    }

    public override string ID
    {
        get { return "Building"; }
    }
}
