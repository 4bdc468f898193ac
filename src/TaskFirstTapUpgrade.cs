/// <summary>
/// Achieved once completed or once the tap level reaches 2.
/// </summary>
public class TaskFirstTapUpgrade : TaskBase
{
    public override bool Achieved
    {
        get
        {
            if (Completed)
                return true;

            return SaveData.TapLevel >= 2;
        }
    }

    public override uint Revard
    {
        get { return Defaults.TaskRevenueTap; }
    }

    public override string ID
    {
        get { return "Tap"; }
    }
}
