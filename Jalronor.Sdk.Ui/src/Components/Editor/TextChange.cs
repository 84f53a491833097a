/*
 * Internal immutable record holding one text change: the positions From and To plus an Insert
 * string.
 */
namespace Jalronor.Sdk.Ui.Components.Editor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

internal sealed record TextChange {
    /// <summary>
    /// Because all three members are required init properties, every instance must set them when it
    /// is created.
    /// </summary>
    public required int From { get; init; }
    public required int To { get; init; }
    public required string Insert { get; init; }
}
