/*
 * Base for one-off reward tasks. Subclasses supply an ID, a crystal reward and an Achieved test.
 * Completed reads the saved flag for that ID and is false when no entry exists.
 * GetRevardAndComplete pays the reward, marks the task done, saves and asks tasks to be rechecked.
 */
using UnityEngine;

public abstract class TaskBase
{
    protected TaskBase()
    {
        // Init runs from the base constructor, before any derived constructor body.
        Init();
    }

    protected virtual void Init(){}

    public GameObject ScrolItem { get; set; }
    public TaskBase NextTask { get; set; }
    protected Storage.Data SaveData
    {
        get { return Game.Storage.SaveData; }
    }

    protected CommonInfo Defaults
    {
        get { return Game.Storage.Defaults; }
    }

    public abstract bool Achieved{ get; }

    public abstract uint Revard { get; }

    public bool Completed
    {
        get
        {
            bool completed;

            if (SaveData.Tasks.TryGetValue(ID, out completed))
            {
                return completed;
            }
            return false;
        }
    }

    public abstract string ID { get; }

    /// <summary>
    /// Checks neither Achieved nor Completed, so callers must check them first to avoid paying
    /// twice.
    /// </summary>
    public void GetRevardAndComplete()
    {
        Game.Storage.Crystals += Revard;
        SaveData.Tasks[ID] = true;
        Game.Storage.Save();
        EventManager.OnCheckTasks();
    }

}
