/// <summary>
/// Achieved once completed or once any ability has a saved level above 0, meaning at least one has
/// been bought.
/// </summary>
public class TaskFirstSuperability : TaskBase
{
    public override bool Achieved
    {
        get
        {
            if (Completed)
                return true;

            foreach (var abilityLevel in SaveData.SuperAbilityLevel)
            {
                if (abilityLevel.Value > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public override uint Revard
    {
        get { return Defaults.TaskRevenueSuperAbility; }
    }

    public override string ID
    {
        get { return "SuperAbility"; }
    }
}
