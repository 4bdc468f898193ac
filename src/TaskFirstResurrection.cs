/// <summary>
/// Achieved once completed or once the game has been restarted at least once.
/// </summary>
public class TaskFirstResurrection : TaskBase
{
    public override bool Achieved
    {
        get
        {
            if (Completed)
                return true;

            return SaveData.Statistics.GameRestartCount > 0;
        }
    }

    public override uint Revard
    {
        get { return Defaults.TaskRevenueResurrection; }
    }

    public override string ID
    {
        get { return "Resurrection"; }
    }
}
