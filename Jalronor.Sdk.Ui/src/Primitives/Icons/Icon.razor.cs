using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Primitives.Icons;

/// <summary>An icon of the set: the glyph that goes by the given <see cref="Name"/>, drawn at one of the sizes of <see cref="IconSize"/>, in its light and dark look or painted in the colour of the text around it. A glyph the set does not carry draws nothing.</summary>
public sealed class Icon : ComponentBase
{
   [Parameter, EditorRequired] public required string Name { get; set; }

   [Parameter] public IconSize Size { get; set; }

   /// <summary>The name a reader hears instead of the glyph: the icon is not decoration when this is given.</summary>
   [Parameter] public string? Label { get; set; }

   /// <summary>Paints the glyph in the colour of the text around it even when the glyph itself does not ask for it.</summary>
   [Parameter] public bool Tinted { get; set; }

   [Inject] private IIconSet Glyphs { get; set; } = null!;

   private IconGlyph? _glyph;
   private string? _drawn;

   /// <summary>Whether the glyph is painted in the colour of the text around it: when it asks for it, or when it is tinted.</summary>
   private bool Painted => _glyph is { } glyph && (glyph.Painted || Tinted);

   private string SizeClass => Size switch
   {
      IconSize.Medium => "icon-medium",
      IconSize.Large => "icon-large",
      IconSize.Fill => "icon-fill",
      _ => "icon-small"
   };


   protected override void OnParametersSet()
   {
      // The set is asked only when the name changes; a change of size, label or tint reuses the
      // glyph already found.
      if (string.Equals(_drawn, Name, StringComparison.Ordinal))
      {
         return;
      }

      _glyph = Glyphs.Glyph(Name);
      _drawn = Name;
   }


   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "span");
      // Untinted, the class ends in a trailing space, which the browser ignores.
      builder.AddAttribute(1, "class", "icon " + SizeClass + " " + (Painted ? "icon-painted" : null));
      builder.AddAttribute(2, "data-icon", Name);
      // With no label the icon is decoration and hidden from readers; with one it is an image by
      // that name, and the two never apply at once.
      builder.AddAttribute(3, "role", Label is null ? null : "img");
      builder.AddAttribute(4, "aria-label", Label);
      builder.AddAttribute(5, "aria-hidden", Label is null ? "true" : null);

      // Painted takes the single markup even when a dark look exists, since one colour from the
      // text serves both themes.
      if (Painted || _glyph is { DarkMarkup: null })
      {
         builder.AddContent(6, new MarkupString(_glyph!.Markup));
      }
      else if (_glyph is { DarkMarkup: { } dark } glyph)
      {
         builder.OpenElement(7, "span");
         builder.AddAttribute(8, "class", "icon-light");
         builder.AddContent(9, new MarkupString(glyph.Markup));
         builder.CloseElement();

         builder.OpenElement(10, "span");
         builder.AddAttribute(11, "class", "icon-dark");
         builder.AddContent(12, new MarkupString(dark));
         builder.CloseElement();
      }

      builder.CloseElement();
   }
}
