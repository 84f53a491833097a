using System.Collections.ObjectModel;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

//
// Combobox
// -------------------------------------------------------------------------------------
// A field the customer both types into and picks from: filtering happens as they
// type, and whatever is typed is itself a valid value, so no catalogue is needed
// to be right.
//
// The field is committed rather than the option: Value is two-way bound, so the
// field always reads what the customer means, picked from the list or not.
// Choosing writes the option's stored value back.
//
public sealed class Combobox : ComponentBase, IAsyncDisposable {
	[Parameter, EditorRequired] public required IReadOnlyList<DropdownOption> Options { get; set; }
	[Parameter] public string? Value { get; set; }
	[Parameter] public EventCallback<string> ValueChanged { get; set; }
	[Parameter, EditorRequired] public required string Label { get; set; }
	[Parameter] public string? Id { get; set; }
	[Parameter] public string? Error { get; set; }
	[Parameter] public bool Disabled { get; set; }
	[Parameter] public ValidationPlacement? ValidationPlacement { get; set; }

	[Inject] IJSRuntime Script { get; set; } = null!;

	private readonly string _ownId = $"combobox-{Guid.NewGuid():N}";
	private ElementReference _box;
	private ElementReference _input;
	/// <summary>
	/// -1 means no active option; otherwise it indexes Visible, not Options.
	/// </summary>
	private int _active = -1;
	private bool _open;
	private IJSObjectReference? _module;

	// The validation tooltip; its follower is created on first use.
	private ElementReference _tooltip;
	private ValidationTooltip? _validation;

	/// <summary>
	/// null means unfiltered; only typing sets it, and Close and OpenEvery clear it.
	/// </summary>
	private string? _filter;

	public ValueTask FocusAsync() => _input.FocusAsync();

	private string InputId => Id ?? _ownId;
	private string ListId => InputId + "-list";
	private string ErrorId => InputId + "-error";
	private ValidationTooltip Validation => _validation ??= new ValidationTooltip(Script);
	private bool IsInvalid => !string.IsNullOrEmpty(Error);

	/// <summary>
	/// Recomputed on every read, so _active is only meaningful against the current result. The
	/// filter matches label or value, ignoring case under the current culture.
	/// </summary>
	private IReadOnlyList<DropdownOption> Visible =>
		_filter is null
			? Options
			: new ReadOnlyCollection<DropdownOption>([.. Options.Where(option =>
				option.Label.Contains(_filter, StringComparison.CurrentCultureIgnoreCase) ||
				option.Value.Contains(_filter, StringComparison.CurrentCultureIgnoreCase))]);

	private string States =>
		string.Join(' ', new string?[] {
			_open ? "combobox-open" : null,
			IsInvalid ? "combobox-invalid" : null,
			Disabled ? "combobox-disabled" : null,
		}.OfType<string>());

	public async ValueTask DisposeAsync() {
		// The tooltip is disposed even when the module was never loaded.
		if (_validation is not null) await _validation.DisposeAsync();
		if (_module is not { } module) return;
		try {
			await module.InvokeVoidAsync("release", _input);
			await module.DisposeAsync();
		} catch (JSDisconnectedException) { }
	}

	protected override void OnParametersSet() {
		if (Disabled) Close();
		// Options or the filter may have shrunk, so an active index past the end resets to -1 and
		// Enter cannot read outside Visible.
		if (_active >= Visible.Count) _active = -1;
	}

	protected override async Task OnAfterRenderAsync(bool firstRender) {
		if (firstRender) {
			_module = await Script.InvokeAsync<IJSObjectReference>("import", OptionList.TheModule);
			await _module.InvokeVoidAsync("keep", _input);
		}
		// Following continues after the error clears once the tooltip exists, so it receives
		// IsInvalid false and can be hidden.
		if (IsInvalid || _validation is not null)
			await Validation.FollowAsync(IsInvalid, _box, _tooltip, ValidationPlacement == Primitives.Inputs.ValidationPlacement.Below);
	}

	private Task TypeAsync(ChangeEventArgs change) {
		// Value is updated locally before the callback, so the field keeps the typed text even
		// when the parent does not bind it back.
		Value = change.Value as string ?? string.Empty;
		_filter = Value;
		_active = -1;
		// Opens only on non-empty text with at least one match; clearing the text to empty closes
		// the list.
		_open = !Disabled && Value.Length > 0 && Visible.Count > 0;
		return ValueChanged.InvokeAsync(Value);
	}

	private async Task ToggleAsync() {
		if (_open) { Close(); return; }
		// The arrow keeps the keyboard: opening hands reading and choosing
		// back to the keys. An enabled box with nothing to show still takes the
		// focus; a disabled one neither opens nor takes it.
		if (OpenEvery() || (!Disabled && Options.Count == 0))
			await _input.FocusAsync();
	}

	// Every option, starting on the current value, whether they were typing or
	// not. A disabled box opens nothing, and changes no state - nobody typed
	// into it, so the filter it holds stays whatever it was.
	private bool OpenEvery() {
		if (Disabled || Options.Count == 0) return false;
		_filter = null;
		// The active option starts on the current value, as decided by OptionSteps.Opening.
		_active = OptionSteps.Opening(Options, Value);
		_open = true;
		return true;
	}

	private void Close() {
		_open = false;
		_filter = null;
		_active = -1;
	}

	private void Activate(int index) => _active = index;

	private Task PressAsync(KeyboardEventArgs key) {
		if (!_open) {
			// A closed field opens its list on the arrows; nothing closed
			// acts on them otherwise, since they belong to the caret.
			if (key.Key is "ArrowDown" or "ArrowUp") OpenEvery();
			return Task.CompletedTask;
		}
		switch (key.Key) {
			case "ArrowDown": _active = OptionSteps.Step(Visible, _active, 1); break;
			case "ArrowUp": _active = OptionSteps.Step(Visible, _active, -1); break;
			// Enter with an active option chooses it; without one it only closes, leaving the
			// typed text as the value.
			case "Enter" when _active >= 0: return ChooseAsync(Visible[_active]);
			case "Enter":
			case "Escape":
			case "Tab": Close(); break;
		}
		return Task.CompletedTask;
	}

	private Task ChooseAsync(DropdownOption option) {
		// Closing first clears the filter and the active index before the chosen value is written.
		Close();
		Value = option.Value;
		return ValueChanged.InvokeAsync(option.Value);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "combobox " + States);
		// While open, key presses stop here so arrows, Enter and Escape do not reach outer
		// handlers; closed, they bubble.
		builder.AddEventStopPropagationAttribute(2, "onkeydown", _open);

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "combobox-box");
		builder.AddElementReferenceCapture(5, box => _box = box);

		builder.OpenElement(6, "input");
		builder.AddAttribute(7, "id", InputId);
		builder.AddAttribute(8, "class", "combobox-input");
		builder.AddAttribute(9, "type", "text");
		builder.AddAttribute(10, "role", "combobox");
		builder.AddAttribute(11, "value", Value);
		builder.AddAttribute(12, "disabled", Disabled);
		builder.AddAttribute(13, "autocomplete", "off");
		builder.AddAttribute(14, "aria-label", Label);
		builder.AddAttribute(15, "aria-autocomplete", "list");
		builder.AddAttribute(16, "aria-expanded", _open ? "true" : "false");
		// The list element exists only while open, so aria-controls and aria-activedescendant
		// point at nothing otherwise.
		builder.AddAttribute(17, "aria-controls", _open ? ListId : null);
		builder.AddAttribute(18, "aria-activedescendant", _open && _active >= 0 ? OptionList.OptionId(ListId, _active) : null);
		builder.AddAttribute(19, "aria-invalid", IsInvalid ? "true" : null);
		builder.AddAttribute(20, "aria-describedby", IsInvalid ? ErrorId : null);
		builder.AddAttribute(21, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, TypeAsync));
		// As a bound value does: what the browser typed counts as drawn, so a render that lags
		// behind fast typing does not write an older text back into the field.
		builder.SetUpdatesAttributeName("value");
		builder.AddAttribute(22, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
		builder.AddElementReferenceCapture(23, input => _input = input);
		builder.CloseElement();

		builder.OpenElement(24, "span");
		builder.AddAttribute(25, "class", "combobox-arrow");
		builder.AddAttribute(26, "aria-hidden", "true");
		// Preventing mousedown on the arrow keeps the focus in the input instead of moving it away
		// before the click.
		builder.AddEventPreventDefaultAttribute(27, "onmousedown", true);
		builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
		builder.OpenComponent<Icon>(29);
		builder.AddComponentParameter(30, "Name", "general/chevronDown");
		builder.CloseComponent();
		builder.CloseElement();

		if (IsInvalid) {
			builder.OpenElement(31, "span");
			builder.AddAttribute(32, "id", ErrorId);
			builder.AddAttribute(33, "class", "combobox-validation");
			builder.AddAttribute(34, "role", "tooltip");
			builder.AddElementReferenceCapture(35, tooltip => _tooltip = tooltip);
			builder.AddContent(36, Error);
			builder.CloseElement();
		}
		builder.CloseElement();

		// The list is rendered only while open and is given Visible, the same list the keyboard
		// indexes into.
		if (_open) {
			builder.OpenComponent<OptionList>(37);
			builder.AddComponentParameter(38, "Id", ListId);
			builder.AddComponentParameter(39, "Label", Label);
			builder.AddComponentParameter(40, "Options", Visible);
			builder.AddComponentParameter(41, "Value", Value);
			builder.AddComponentParameter(42, "Active", _active);
			builder.AddComponentParameter(43, "Anchor", _box);
			builder.AddComponentParameter(44, "OnChoose", EventCallback.Factory.Create<DropdownOption>(this, ChooseAsync));
			builder.AddComponentParameter(45, "OnActivate", EventCallback.Factory.Create<int>(this, Activate));
			builder.AddComponentParameter(46, "OnDismiss", EventCallback.Factory.Create(this, Close));
			builder.CloseComponent();
		}
		builder.CloseElement();
	}
}
