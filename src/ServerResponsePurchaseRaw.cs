/*
 * JSON shape of a purchase reply: a success flag, the purchase id and error data.
 */
using JetBrains.Annotations;

#pragma warning disable 0649

public class ServerResponsePurchaseRaw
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
        public int purchase_id;
    }
}
