/*
 * Pairs a display label with the RetentionMode it selects.
 */
using IRecycle.Core;

namespace IRecycle.App.ViewModels;

public sealed class RetentionOptionVm
{
    public string Label { get; set; } = "";
    public RetentionMode Mode { get; set; }
}
