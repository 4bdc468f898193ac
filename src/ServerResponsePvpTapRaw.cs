/*
 * JSON shape of a PvP tap reply; its data carries one battle in the same Battle form as the PvP
 * info reply.
 */
using JetBrains.Annotations;

#pragma warning disable 0649

public class ServerResponsePvpTapRaw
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
        public ServerResponsePvpInfoRaw.Battle battle;
    }
}
