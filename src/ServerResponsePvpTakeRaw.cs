/*
 * JSON shape of the PvP take reply: a success flag, error data and a power value.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

#pragma warning disable 0649

public class ServerResponsePvpTakeRaw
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
        public int power;
    }
}
