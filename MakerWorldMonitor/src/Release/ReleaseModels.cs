namespace MakerWorldMonitor.Release;

/// <summary>One entry of a release's file inventory.</summary>
/// <param name="Name">Path of the file within the release.</param>
/// <param name="Size">Size in bytes.</param>
/// <param name="Sha256">SHA-256 hash of the file.</param>
internal sealed record PayloadFile(
    string Name,
    long   Size,
    string Sha256);

/// <summary>
/// Metadata describing a published release and its file inventory.
/// </summary>
/// <param name="Purpose">Kind of artefact the release carries.</param>
/// <param name="Edition">Edition the release was built for.</param>
/// <param name="Channel">Release channel.</param>
/// <param name="Id">Identity of the build.</param>
/// <param name="PublicVersion">Human-readable version.</param>
/// <param name="Revision">Revision of the publish.</param>
/// <param name="PublishedUtc">UTC timestamp of the publish.</param>
/// <param name="Platform">Target platform.</param>
/// <param name="HistorySchema">Schema of the history file this build writes.</param>
/// <param name="MinimumWindowsBuild">Lowest supported Windows build.</param>
/// <param name="MinimumClientVersion">Lowest supported client version.</param>
/// <param name="Files">The file inventory of the release.</param>
internal sealed record ReleaseInfo(
    string        Purpose,
    string        Edition,
    string        Channel,
    string        Id,
    string        PublicVersion,
    string        Revision,
    string        PublishedUtc,
    string        Platform,
    int           HistorySchema,
    int           MinimumWindowsBuild,
    string        MinimumClientVersion,
    PayloadFile[] Files);

/// <summary>
/// One release as listed in the update catalogue.
/// </summary>
internal sealed record CatalogEntry(
    string Purpose,
    string ReleaseId,
    string Revision,
    string PublicVersion,
    string Channel,
    string PublishedUtc,
    string Platform,
    int    HistorySchema,
    int    MinimumWindowsBuild,
    string MinimumClientVersion,
    string Installer,
    long   Size,
    string Sha256,
    string Url);
