/*
 * Shows two texts side by side through a JavaScript module imported on first render, handing the
 * script a .NET reference so it can report a change count through Compared to OnCompared.
 * NextAsync and PreviousAsync move between changes and do nothing until the module has loaded.
 * Disposal removes the comparison and releases both references.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Editor;

public sealed partial class CodeComparison : ComponentBase, IAsyncDisposable {
	ElementReference _host;
	[Parameter, EditorRequired] public required string Before { get; set; }
	[Parameter, EditorRequired] public required string After { get; set; }
	[Parameter, EditorRequired] public required string BeforeLabel { get; set; }
	[Parameter, EditorRequired] public required string AfterLabel { get; set; }
	[Parameter] public CodeLanguage Language { get; set; }
	[Parameter] public EventCallback<int> OnCompared { get; set; }
	[Inject] IJSRuntime Scripts { get; set; } = default!;
	IJSObjectReference? _module;
	DotNetObjectReference<CodeComparison>? _self;
	bool _disposed;

	[JSInvokable] public Task Compared(int changes) => OnCompared.InvokeAsync(changes);
	public Task NextAsync() => StepAsync("nextChange");
	public Task PreviousAsync() => StepAsync("previousChange");

	async Task StepAsync(string step) {
		if(_module is not null) {
			await _module.InvokeVoidAsync(step, _host);
		}
	}

	public async ValueTask DisposeAsync() {
		_disposed = true;
		if(_module is not null) {
			try {
				await _module.InvokeVoidAsync("uncompare", _host);
				await _module.DisposeAsync();
			}
			catch(JSDisconnectedException) {
			}
			// Cleared even after a lost connection, so a second disposal skips the script calls.
			_module = null;
		}
		_self?.Dispose();
		_self = null;
	}

	protected override async Task OnAfterRenderAsync(bool firstRender) {
		// Later parameter changes are not sent to the script.
		if(!firstRender) return;
		IJSObjectReference module = await Scripts.InvokeAsync<IJSObjectReference>(
			"import",
			CodeEditor.TheModule);
		// Disposal can finish while the import is awaited, so the late module is released instead
		// of stored.
		if(_disposed) {
			await module.DisposeAsync();
			return;
		}
		_module = module;
		_self = DotNetObjectReference.Create(this);
		await _module.InvokeVoidAsync(
			"compare",
			_host,
			Before,
			After,
			Language.ToString(),
			BeforeLabel,
			AfterLabel,
			_self);
	}
}
