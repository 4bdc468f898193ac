/// <summary>
/// Achieved once the tap level reaches the tutorial's threshold. It shares the tap reward but is
/// saved under its own ID.
/// </summary>
public class TaskTutorTapUpgrade : TaskBase
{
    public override bool Achieved
    {
        get
        {
            if (Completed)
                return true;

            return SaveData.TapLevel >= TutorialManager.SmallTutorialTapLevel;
        }
    }

    public override uint Revard
    {
        get { return Defaults.TaskRevenueTap; }
    }

    public override string ID
    {
        get { return "TapTutor"; }
    }
}
