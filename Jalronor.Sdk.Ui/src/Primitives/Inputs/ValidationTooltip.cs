using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>Keeps a field's validation tooltip in place through the kit's <c>Validation.js</c>, imported the first time a field asks for it.</summary>
internal sealed class ValidationTooltip(IJSRuntime js) : IAsyncDisposable
{
   private readonly IJSRuntime _js = js;
   private IJSObjectReference? _module;
   private ElementReference _box;
   private bool? _below;


   /// <summary>Holds the tooltip beside the box, below or above it, while the field is invalid, and lets it go once the field is valid again. Nothing is imported until a field is invalid.</summary>
   public async ValueTask FollowAsync(bool invalid, ElementReference box, ElementReference tooltip, bool below)
   {
      if (!invalid)
      {
         await LetGoAsync();

         return;
      }

      // Only a change of side is passed on: a field that stays invalid on the same side re-renders
      // without another call into script.
      if (_below == below)
      {
         return;
      }

      _below = below;
      _box = box;
      // Imported once and kept until the tooltip is let go, so the first invalid field pays for
      // the import and later changes of side reuse it.
      _module ??= await _js.InvokeAsync<IJSObjectReference>("import", "./_content/Jalronor.Sdk.Ui/Primitives/Inputs/Validation.js");

      if (_below is null)
      {
         await LetGoAsync();
      }
      else
      {
         await _module.InvokeVoidAsync("hold", box, tooltip, below);
      }
   }


   public ValueTask DisposeAsync() =>
      LetGoAsync();


   private async ValueTask LetGoAsync()
   {
      // Cleared first, so that the next invalid render holds the tooltip again even when the
      // module is already gone.
      _below = null;

      if (_module is not { } module)
      {
         return;
      }

      // Dropped before the awaits, so a second call while these run finds no module and returns at
      // once.
      _module = null;

      try
      {
         // Once the circuit is gone there is no browser left to hold the tooltip, so a lost
         // connection is not an error here.
         await module.InvokeVoidAsync("letGo", _box);
         await module.DisposeAsync();
      }
      catch (JSDisconnectedException)
      {
      }
   }
}
