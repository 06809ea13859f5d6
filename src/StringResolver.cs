using System.Globalization;

/// <summary>
/// Hidden strings: each id resolves to a token made from the number alone.
/// </summary>
internal static class StringResolver
{
    public static string LookupString(int id)
    {
        return "#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
