/*
 * Recognizes MakerWorld creator profile links and the points page, accepting only absolute https
 * URLs on makerworld.com with the default port and no user info. Both paths allow an optional
 * two-letter locale prefix such as /en/ or /en-us/.
 */
using System.Text.RegularExpressions;

namespace MakerWorldMonitor;

internal static class MakerWorldIdentity
{
    private static bool IsMakerWorld(Uri? uri) =>
        uri is not null && uri.Scheme == Uri.UriSchemeHttps &&
        uri.Host.Equals("makerworld.com", StringComparison.OrdinalIgnoreCase) &&
        uri.IsDefaultPort && string.IsNullOrEmpty(uri.UserInfo);

    internal static bool TryParseCreatorUrl(string url, out string name)
    {
        name = "";
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !IsMakerWorld(uri) ||
            !string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
            return false;
        var match = Regex.Match(uri.AbsolutePath,
            @"^/(?:[a-z]{2}(?:-[a-z]{2})?/)?@([^/]+)/?$",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        if (!match.Success) return false;
        // Unescaping comes after the regex, so the decoded name is checked again: an encoded slash
        // becomes '/' and is rejected below, and a leftover '%' from double encoding is rejected
        // too.
        var candidate = Uri.UnescapeDataString(match.Groups[1].Value);
        if (candidate.Length < 1 || candidate.Length > 80 || candidate.Contains('/') ||
            candidate.Contains('\\') || candidate.Contains('%') || Array.Exists(candidate.ToCharArray(), char.IsControl))
            return false;
        name = candidate;
        return true;
    }

    internal static bool IsPrivatePointsPage(Uri? uri) =>
        IsMakerWorld(uri) &&
        Regex.IsMatch(uri!.AbsolutePath, @"^/(?:[a-z]{2}(?:-[a-z]{2})?/)?points/?$",
                      RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
}
