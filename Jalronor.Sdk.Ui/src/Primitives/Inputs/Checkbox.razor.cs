using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

//
// Checkbox
// -------------------------------------------------------------------------------------
// A binary toggle: the small capped square, with its caption beside it.
//
// Checked is two-way - hold a field, toggle this, write it back.
//
// The row is one click target - caption or square, turning works the same.
// The square itself carries the checkbox role and takes the keyboard: Space
// turns it. The caption labels it, or the label is read out directly when the
// caption is hidden, and the hint, if any, describes it. The mark is drawn only
// while it is on.
//
// Cell renders the write-mode cell state; it only adds a style.
//
public sealed class Checkbox : ComponentBase, IAsyncDisposable {

	private const string TheModule = "./_content/Jalronor.Sdk.Ui/Primitives/Inputs/Checkbox.razor.js";

	[Parameter] public bool Checked { get; set; }
	[Parameter] public EventCallback<bool> CheckedChanged { get; set; }
	[Parameter, EditorRequired] public required string Label { get; set; }
	/// <summary>Attributes written onto the root element, such as a <c>data-field</c> a test finds it by.</summary>
	[Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
	[Parameter] public bool LabelHidden { get; set; }
	[Parameter] public string? Hint { get; set; }
	[Parameter] public string? Id { get; set; }
	[Parameter] public bool Disabled { get; set; }
	[Parameter] public bool Cell { get; set; }

	[Inject] IJSRuntime Script { get; set; } = null!;

	/// <summary>
	/// Fallback id so the label and hint ids can be derived when no Id is given; the Guid makes it
	/// unique per instance.
	/// </summary>
	private readonly string _ownId = $"checkbox-{Guid.NewGuid():N}";
	private ElementReference _box;
	private IJSObjectReference? _module;

	private string States =>
		string.Join(' ', new string?[] {
			Disabled ? "checkbox-disabled" : null,
			Cell ? "checkbox-cell" : null,
		}.OfType<string>());

	/// <summary>
	/// Label and hint ids hang off the box id, e.g. Id "terms" gives "terms-label" and
	/// "terms-hint".
	/// </summary>
	private string BoxId => Id ?? _ownId;
	private string LabelId => BoxId + "-label";
	private string HintId => BoxId + "-hint";

	/// <summary>
	/// The module exists only after the first render. A JSDisconnectedException is swallowed
	/// because the circuit may already be gone while the component is disposed.
	/// </summary>
	public async ValueTask DisposeAsync() {
		if (_module is not { } module) return;
		try {
			await module.InvokeVoidAsync("release", _box);
			await module.DisposeAsync();
		} catch (JSDisconnectedException) { }
	}

	/// <summary>
	/// Element references are only valid after rendering, so the module is imported here, once.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender) {
		if (!firstRender) return;
		_module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);
		await _module.InvokeVoidAsync("keep", _box);
	}

	// A disabled box does not toggle.
	private Task TurnAsync() => Disabled ? Task.CompletedTask : CheckedChanged.InvokeAsync(!Checked);

	/// <summary>
	/// Only Space toggles; Enter and every other key do nothing here.
	/// </summary>
	private Task PressAsync(KeyboardEventArgs key) =>
		key.Key == " " ? TurnAsync() : Task.CompletedTask;

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddMultipleAttributes(1, AdditionalAttributes);
		builder.AddAttribute(1, "class", "checkbox " + States);

		builder.OpenElement(2, "span");
		builder.AddAttribute(3, "class", "checkbox-row");
		// The handler sits on the row, so clicking the caption or the square both toggle.
		builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TurnAsync));

		builder.OpenElement(5, "span");
		builder.AddAttribute(6, "id", BoxId);
		builder.AddAttribute(7, "class", "checkbox-box " + (Checked ? "checkbox-checked" : null));
		builder.AddAttribute(8, "role", "checkbox");
		// A disabled box leaves the tab order.
		builder.AddAttribute(9, "tabindex", Disabled ? -1 : 0);
		builder.AddAttribute(10, "aria-checked", Checked ? "true" : "false");
		builder.AddAttribute(11, "aria-disabled", Disabled ? "true" : null);
		// Exactly one of aria-label and aria-labelledby is set, depending on LabelHidden.
		builder.AddAttribute(12, "aria-label", LabelHidden ? Label : null);
		builder.AddAttribute(13, "aria-labelledby", LabelHidden ? null : LabelId);
		builder.AddAttribute(14, "aria-describedby", Hint is null ? null : HintId);
		builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
		builder.AddElementReferenceCapture(16, box => _box = box);
		if (Checked) {
			builder.OpenElement(17, "span");
			builder.AddAttribute(18, "class", "checkbox-mark");
			builder.OpenComponent<Icon>(19);
			builder.AddComponentParameter(20, "Name", "checkbox/checked");
			builder.CloseComponent();
			builder.CloseElement();
		}
		builder.CloseElement();

		// With a hidden caption no label element exists, matching the null aria-labelledby above.
		if (!LabelHidden) {
			builder.OpenElement(21, "span");
			builder.AddAttribute(22, "id", LabelId);
			builder.AddAttribute(23, "class", "checkbox-label");
			builder.AddContent(24, Label);
			builder.CloseElement();
		}
		builder.CloseElement();

		// Rendered only when a hint exists, in step with aria-describedby.
		if (Hint is not null) {
			builder.OpenElement(25, "div");
			builder.AddAttribute(26, "class", "checkbox-hint");
			builder.OpenComponent<Feedback.Hint>(27);
			builder.AddComponentParameter(28, "Text", Hint);
			builder.AddComponentParameter(29, "id", HintId);
			builder.CloseComponent();
			builder.CloseElement();
		}
		builder.CloseElement();
	}
}
