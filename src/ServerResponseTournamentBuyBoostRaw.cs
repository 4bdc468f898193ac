/*
 * JSON shape of a tournament boost purchase reply: a success flag, error data and a list of boost
 * strings.
 */
#pragma warning disable 0649

using JetBrains.Annotations;

public class ServerResponseTournamentBuyBoostRaw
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
        public string[] boosts;
    }
}
