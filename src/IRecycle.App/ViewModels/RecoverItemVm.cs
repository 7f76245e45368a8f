using IRecycle.Core;

namespace IRecycle.App.ViewModels;

public sealed class RecoverItemVm
{
    public int Id { get; set; }
    public string FileName { get; set; } = "";
    public long Size { get; set; }
    public DateTime? Modified { get; set; }
    public string Category { get; set; } = "";
    public string Source { get; set; } = "";
    public string? Hint { get; set; }

    /// <summary>
    /// A Segoe MDL2 Assets glyph for the category; the plain page glyph for the rest.
    /// </summary>
    public string Glyph => Category switch
    {
        "Image" => "\uE91B",
        "Video" => "\uE714",
        "Document" => "\uE8A5",
        "Audio" => "\uE8D6",
        "Archive" => "\uF012",
        _ => "\uE7C3",
    };
    public string SizeText => Format.Size(Size);
    public string ModifiedText => Modified?.ToString("g") ?? "date unknown";
}
