/*
 * JSON shape of a PvP defense reply: a success flag with tap interval and period, and no error
 * field.
 */
using JetBrains.Annotations;

#pragma warning disable 0649

public class ServerResponsePvpDefenseRaw
{
    [UsedImplicitly]
    public bool success;

    [UsedImplicitly]
    public Data data;

    [UsedImplicitly]
    public class Data
    {
        public int tap_interval;

        public int tap_period;
    }
}
