/*
 * A plain bin entry for display, with IpcItem's fields (Size in place of OriginalSize); it raises
 * no change notifications.
 */
namespace IRecycle.App.ViewModels;

public sealed class BinItemVm
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string OriginalPath { get; set; } = "";
    public long Size { get; set; }
    public DateTime DeletedAt { get; set; }
    public bool HasThumbnail { get; set; }
    public bool HasText { get; set; }
}
