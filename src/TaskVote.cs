/// <summary>
/// Achieved once completed or once at least one vote has been counted.
/// </summary>
public class TaskVote : TaskBase
{
    public override bool Achieved
    {
        get
        {
            if (Completed)
                return true;

            return SaveData.Statistics.AchievementVotesCount > 0;
        }
    }

    public override uint Revard
    {
        get { return Defaults.TaskRevenueVote; }
    }

    public override string ID
    {
        get { return "Vote"; }
    }
}
