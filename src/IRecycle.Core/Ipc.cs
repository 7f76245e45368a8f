/*
 * IpcClient serializes these types with System.Text.Json, one JSON line each way. A single request
 * type and a single reply type serve every IpcOp, so any field an op does not use is left at its
 * default (null, false or zero). On the wire, enums travel as their numbers, so the member order
 * of IpcOp and RetentionMode is part of the contract.
 */
namespace IRecycle.Core;

// The contract between the app and the nullbin service: one JSON line each way.

public enum IpcOp { ListBin, Restore, Shred, Empty, DeepClean, DeepCleanStop, DeepCleanStatus, GetConfig, SetConfig, RecoverStart, RecoverStop, RecoverPoll, RecoverThumbnail, RecoverFile, RepairFile }

/// <summary>
/// Like IpcOp, this is sent as its number, so reordering or inserting members makes the app and the
/// service read different modes; new members belong at the end.
/// </summary>
public enum RetentionMode { Manual, Days7, Days14, Days30, Custom }

public sealed class RetentionConfig
{
    public RetentionMode Mode { get; set; }
    public int CustomDays { get; set; }
}

/// <summary>
/// AppSettings.ToWipeOptions fills this from the saved settings.
/// </summary>
public sealed class WipeOptions
{
    public int OverwritePasses { get; set; }
    public int KeyOverwritePasses { get; set; }
}

public sealed class IpcRequest
{
    public IpcOp Op { get; set; }
    public string? Id { get; set; }
    public WipeOptions? Options { get; set; }
    public string? Drive { get; set; }
    public bool PurgeShadow { get; set; }
    public bool CleanTraces { get; set; }
    public List<string>? TraceDirs { get; set; }
    public RetentionConfig? Retention { get; set; }
    public bool RecoverDeep { get; set; }
    /// <summary>
    /// The Id of an IpcRecoverItem from an earlier RecoverPoll reply.
    /// </summary>
    public int RecoverId { get; set; }
    public string? RecoverDestDir { get; set; }
    public string? RepairPath { get; set; }
}

public sealed class IpcResponse
{
    /// <summary>
    /// When false, Error carries the reason.
    /// </summary>
    public bool Ok { get; set; }
    public string? Error { get; set; }
    public string? Message { get; set; }
    public List<IpcItem>? Items { get; set; }
    public RetentionConfig? Retention { get; set; }
    public bool DeepRunning { get; set; }
    public string? DeepPhase { get; set; }
    /// <summary>0 to 1.</summary>
    public double DeepFraction { get; set; }
    public bool RecoverRunning { get; set; }
    public string? RecoverPhase { get; set; }
    /// <summary>0 to 1.</summary>
    public double RecoverFraction { get; set; }
    public int RecoverFound { get; set; }
    public List<IpcRecoverItem>? RecoverItems { get; set; }
    /// <summary>A PNG, base64.</summary>
    public string? ThumbnailB64 { get; set; }
}

/// <summary>One bin item.</summary>
public sealed class IpcItem
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string OriginalPath { get; set; } = "";
    public long OriginalSize { get; set; }
    public DateTime DeletedAt { get; set; }
    public bool HasThumbnail { get; set; }
    public bool HasText { get; set; }
}

/// <summary>One file found by a recover scan.</summary>
public sealed class IpcRecoverItem
{
    public int Id { get; set; }
    public string FileName { get; set; } = "";
    public long Size { get; set; }
    /// <summary>A carved file has none.</summary>
    public DateTime? Modified { get; set; }
    /// <summary>"Image", "Video", "Document", "Audio", "Archive" or "Other".</summary>
    public string Category { get; set; } = "Other";
    /// <summary>How it was found.</summary>
    public string Source { get; set; } = "";
    public string? Hint { get; set; }
}
