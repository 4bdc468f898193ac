/// <summary>
/// Server reply listing top players, each with name, country and power.
/// </summary>
public class ServerResponseConcilTop
{
    public ServerResponseProfilePower[] top;
}

public class ServerResponseProfilePower
{
    public string name;

    public string country;

    public int power;
}
