/*
 * Declares the enumerations for account data messages, creator identity diagnostics and status,
 * operational state, and owner restore outcomes and reasons; none of them carries behaviour.
 */
namespace MakerWorldMonitor;

internal enum AccountDataMessage
{
    EmptyAccount,
    Unavailable,
    VerificationRequired,
    NoEntries,
}

internal enum CreatorIdentityDiagnostic
{
    /// <summary>
    /// Unspecified has value 0, so it is the default of any uninitialised field of this type.
    /// </summary>
    Unspecified,
    Available,
    NextDataAbsent,
    UserInfoAbsent,
    AcceptedIdAbsent,
    FieldsConflict,
    IdTypesIncomparable,
    DocumentNotReady,
    RouteMismatch,
    PayloadInvalid,
    SourceUnbound,
}

internal enum CreatorIdentityStatus
{
    Available,
    Missing,
    WaitingForHydration,
    UnverifiedSource,
    Stale,
    IncomparableType,
    Conflicting,
    Cancelled,
}

/// <summary>
/// The only public enumeration here, so it may appear in public signatures.
/// </summary>
public enum OperationalState
{
    Offline,
    Syncing,
    Live,
}

internal enum OwnerRestoreOutcome
{
    Restored,
    ManualRequired,
    Deferred,
    Conflict,
    Cancelled,
}

internal enum OwnerRestoreReason
{
    /// <summary>
    /// NotEvaluated has value 0 and is therefore the default.
    /// </summary>
    NotEvaluated,
    AttemptCancelled,
    OwnerMenuConflict,
    OwnerMenuIncomplete,
    PrivateUnverified,
    ProfileStateConflict,
    IdTypesIncomparable,
    AwaitingFreshProfile,
    StableIdMismatch,
    RenameNeedsStableProof,
    AuthoritativeIdentityRestored,
    StableNameCompatibilityRestored,
    NameCompatibilityRestored,
    ProfileHasNoCreator,
    MissingProfileNameCompatibilityRestored,
}
