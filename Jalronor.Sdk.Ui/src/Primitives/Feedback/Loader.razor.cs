using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>The sign of a load whose end is not known: a turning glyph, with a text that tells a screen reader what it is.</summary>
public sealed class Loader : ComponentBase
{
   /// <summary>The large kind of it, drawn with a glyph of its own.</summary>
   [Parameter] public bool Large { get; set; }

   /// <summary>
   /// Looked up on every render, so the text follows the current culture when the loader is drawn
   /// again.
   /// </summary>
   [Inject] private IStringLocalizer<Loader> Text { get; set; } = null!;


   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "span");
      builder.AddAttribute(1, "class", "loader " + (Large ? "loader-large" : null));
      // A status role lets a screen reader announce the hidden text while the glyph itself stays
      // hidden from it.
      builder.AddAttribute(2, "role", "status");

      builder.OpenElement(3, "span");
      builder.AddAttribute(4, "class", "loader-glyph");
      builder.OpenComponent<Icon>(5);
      builder.AddComponentParameter(6, nameof(Icon.Name), Large ? "loader@34x34" : "loader");
      // Fill lets the loader's own classes set the size; the large kind differs by its glyph, not
      // by the icon's size.
      builder.AddComponentParameter(7, nameof(Icon.Size), IconSize.Fill);
      builder.CloseComponent();
      builder.CloseElement();

      builder.OpenElement(8, "span");
      builder.AddAttribute(9, "class", "visually-hidden");
      builder.AddContent(10, Text["Loader_Text"].Value);
      builder.CloseElement();

      builder.CloseElement();
   }
}
