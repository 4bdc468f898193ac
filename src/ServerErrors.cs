/// <summary>The server's error codes: "E206" in a reply's errors is 206.</summary>
public enum ServerErrors
{
}
