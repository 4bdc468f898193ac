/*
 * Holds the error block of server replies and turns its string codes into ServerErrors values,
 * checks an array for one value, or joins the codes into a single string for logs.
 */
using System.Text;

public class Error
{
    public string[] codes;

    public string[] tap_attack;

    public string cheating;
}

public static class ServerExtensions
{
    public static ServerErrors[] ParseErrors(this Error error)
    {
        if(error.codes == null || error.codes.Length == 0)
            return new ServerErrors[0];

        var ret = new ServerErrors[error.codes.Length];
        for(var i = 0; i < error.codes.Length; i++)
        {
            var code = error.codes[i];
            // Drops the first character and parses the rest as an integer, so "x12" becomes
            // (ServerErrors)12; an empty code or a non-numeric rest makes Substring or int.Parse
            // throw.
            code = code.Substring(1);
            ret[i] = (ServerErrors) int.Parse(code);
        }
        return ret;
    }

    public static bool HasPvpError(this ServerErrors[] errors, ServerErrors error)
    {
        for(var i = 0; i < errors.Length; i++)
        {
            if(errors[i] == error)
                return true;
        }

        return false;
    }

    public static string AgregateErrors(this Error error)
    {
        if(error.codes == null || error.codes.Length == 0)
            return "none";

        var sb = new StringBuilder(error.codes.Length * 6);

        // Each code is followed by ", ", so the result keeps a trailing separator, as in "a, b, ".
        for(var i = 0; i < error.codes.Length; i++)
            sb.AppendFormat("{0}, ", error.codes[i]);

        return sb.ToString();
    }
}
