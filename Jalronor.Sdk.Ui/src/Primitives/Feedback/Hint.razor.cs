using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>A note under a field: a success glyph when it says that all is well, an error glyph when it says that something is wrong, and no glyph at all when it says neither. The text may be cut to <see cref="Lines"/> lines.</summary>
public sealed class Hint : ComponentBase
{
   [Parameter, EditorRequired] public required string Text { get; set; }

   [Parameter] public HintStatus Status { get; set; }

   /// <summary>How many lines the text is cut to; the whole of it when left out.</summary>
   [Parameter] public int? Lines { get; set; }

   /// <summary>What the hint says on hover, in place of the whole of a cut text.</summary>
   [Parameter] public string? Tooltip { get; set; }

   [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }


   protected override void OnParametersSet()
   {
      // Zero or a negative count is refused at once; null means the text is not cut.
      if (Lines is <= 0)
      {
         throw new ArgumentOutOfRangeException(nameof(Lines), Lines, "A hint is cut in one line or more.");
      }
   }


   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "span");
      // Added before the class, so a "class" given by the caller is replaced and the hint always
      // keeps its own classes.
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "class", "hint " + StatusClass);

      // A hint with no status shows no icon at all, not an empty one.
      if (Glyph is not null)
      {
         builder.OpenComponent<Icon>(3);
         builder.AddComponentParameter(4, nameof(Icon.Name), Glyph);
         builder.CloseComponent();
      }

      builder.OpenElement(5, "span");
      builder.AddAttribute(6, "class", "hint-text " + CutClass);
      builder.AddAttribute(7, "style", CutStyle);
      builder.AddAttribute(8, "title", Tooltip ?? CutTitle);
      builder.AddContent(9, Text);
      builder.CloseElement();

      builder.CloseElement();
   }


   private string? Glyph => Status switch
   {
      HintStatus.Success => "status/success",
      HintStatus.Error => "status/error",
      HintStatus.Warning => "status/warning",
      HintStatus.Info => "status/info",
      _ => null
   };


   /// <summary>
   /// One line and several lines take different classes, because the stylesheet cuts a single line
   /// in its own way.
   /// </summary>
   private string? CutClass => Lines switch
   {
      null => null,
      1 => "hint-text-line",
      _ => "hint-text-lines"
   };


   /// <remarks>Only when there are more than one, because the stylesheet already cuts a single line and needs nothing else.</remarks>
   private string? CutStyle => Lines is > 1 ? $"--hint-lines: {Lines}" : null;


   /// <remarks>Only when the text is cut, so that the whole of it can still be read.</remarks>
   private string? CutTitle => Lines is not null ? Text : null;


   private string? StatusClass => Status switch
   {
      HintStatus.Success => "hint-success",
      HintStatus.Error => "hint-error",
      HintStatus.Warning => "hint-warning",
      HintStatus.Info => "hint-info",
      _ => null
   };
}
