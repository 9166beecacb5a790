namespace TordeNia.Widget.Common;

/// <summary>
/// Status for an operation result.
/// </summary>
public enum OperationResultStatus
{
    /// <summary>
    /// Unknown status.
    /// </summary>
    Unknown,

    /// <summary>
    /// Success
    /// </summary>
    Success,

    /// <summary>
    /// Completed success but with a warning (e.g. partial download)
    /// </summary>
    Warning,

    /// <summary>
    /// Has an error and an operation did not complete.
    /// </summary>
    Error,

    /// <summary>
    /// The operation is still running.
    /// </summary>
    InProgress,
}
