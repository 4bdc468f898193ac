/*
 * JSON shape of a PvP attack reply: a success flag, error data, battle and duel ids, and the tap
 * interval and tap period.
 */
using JetBrains.Annotations;

#pragma warning disable 0649

public class ServerResponsePvpAttackRaw
{
    [UsedImplicitly]
    public bool success;

    [UsedImplicitly]
    public Data data;

    [UsedImplicitly]
    public Error errors;

    [UsedImplicitly]
    public class Data
    {
        public int battle_id;

        public int tap_interval;

        public int tap_period;

        public int duel_id;
    }
}
