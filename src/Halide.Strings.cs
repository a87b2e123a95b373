namespace Halide;

/// <summary>
/// String helpers used by Storage.
/// </summary>
public static class Strings
{
    /// <summary>
    /// True when the value is null, empty or white space only.
    /// </summary>
    /// <param name="value">Text to check</param>
    /// <returns></returns>
    public static bool IsEmpty(string? value)
    {
        return string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// True when the value has text other than white space.
    /// </summary>
    /// <param name="value">Text to check</param>
    /// <returns></returns>
    public static bool HasValue(string? value)
    {
        return !IsEmpty(value);
    }

    /// <summary>
    /// Removes a query string, so "site.css?v=1" gives "site.css".
    /// </summary>
    /// <param name="value">Web path that may carry a query string</param>
    /// <returns></returns>
    public static string RemoveQueryString(string value)
    {
        var index = value.IndexOf('?');
        return index < 0 ? value : value[..index];
    }

    /// <summary>
    /// Removes every trailing repeat of trim, so "a//" with "/" gives "a".
    /// </summary>
    /// <param name="value">Text to trim</param>
    /// <param name="trim">Text to remove from the end</param>
    /// <returns></returns>
    public static string TrimEnd(string value, string trim)
    {
        while (trim.Length > 0 && value.EndsWith(trim, StringComparison.Ordinal))
            value = value[..^trim.Length];
        return value;
    }
}
