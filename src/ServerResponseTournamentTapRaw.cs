/*
 * JSON shape of a tournament tap reply: a win flag, the standings as tournament-info Player rows,
 * and a Response holding damage, delay and boosts.
 */
#pragma warning disable 0649

using JetBrains.Annotations;
using Newtonsoft.Json;

public class ServerResponseTournamentTapRaw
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
        public bool win;

        public ServerResponseTournamentInfoRaw.Player[] table;

        public Response response;
    }

    public class Response
    {
        public int damage;

        public int delay;

        public string[] boosts;
    }
}
