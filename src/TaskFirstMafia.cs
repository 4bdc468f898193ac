/// <summary>
/// Achieved once completed or once the saved boss-passed flag is set.
/// </summary>
public class TaskFirstMafia : TaskBase
{
    public override bool Achieved
    {
        get
        {
            if (Completed)
                return true;

            return SaveData.BossPassed;
        }
    }

    public override uint Revard
    {
        get { return Defaults.TaskRevenueMafia; }
    }

    public override string ID
    {
        get { return "Mafia"; }
    }
}
