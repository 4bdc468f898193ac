/// <summary>
/// Common view of a friend on a social network: an id, a first name and the network.
/// SocialFriendImpl fills these from constructor arguments and returns them unchanged, while
/// FacebookFriends supplies another implementation built from Graph API data.
/// </summary>
public abstract class SocialFriend
{
    public abstract string Id { get; }

    public abstract string FirstName { get; }

    public abstract ServerResponseProfileSummaryRaw.Network Network { get; }
}

public class SocialFriendImpl : SocialFriend
{
    private readonly string _id;

    private readonly string _firstName;

    private readonly ServerResponseProfileSummaryRaw.Network _network;

    /// <summary>
    /// Values are stored as given, without checks, so a null id or name passes through to the
    /// getters.
    /// </summary>
    public SocialFriendImpl(string id, string firstName, ServerResponseProfileSummaryRaw.Network network)
    {
        _id = id;
        _firstName = firstName;
        _network = network;
    }

    public override string Id
    {
        get
        {
            return _id;
        }
    }

    public override string FirstName
    {
        get
        {
            return _firstName;
        }
    }

    public override ServerResponseProfileSummaryRaw.Network Network
    {
        get
        {
            return _network;
        }
    }
}
