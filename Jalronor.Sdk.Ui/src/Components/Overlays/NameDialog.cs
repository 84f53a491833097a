using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>
/// A dialog that asks for one name: the field starts at the value or the suggestion, what is typed
/// is checked as it is typed, and the name is handed back once it is refused by nothing.
/// </summary>
public sealed class NameDialog : ComponentBase, IDisposable
{
    private string? _name;
    private string? _refused;
    private CancellationTokenSource? _checking;

    [Parameter, EditorRequired]
    public required string Title { get; set; }

    /// <summary>What the field is called.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>The name as it is, which the field starts at.</summary>
    [Parameter]
    public string? Value { get; set; }

    /// <summary>A name the field starts at when there is no <see cref="Value"/>.</summary>
    [Parameter]
    public string? Suggestion { get; set; }

    [Parameter, EditorRequired]
    public required string SubmitLabel { get; set; }

    /// <summary>Whether the name handed back is being applied.</summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>Why the name handed back was refused, said under the field.</summary>
    [Parameter]
    public string? Refusal { get; set; }

    /// <summary>Why a typed name is refused, or null for a name that may be submitted.</summary>
    [Parameter]
    public Func<string, CancellationToken, Task<string>>? Validate { get; set; }

    /// <summary>Attributes written onto the field, such as a <c>data-field</c> a test finds it by.</summary>
    [Parameter]
    public IReadOnlyDictionary<string, object>? FieldAttributes { get; set; }

    [Parameter]
    public EventCallback<string> OnSubmit { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private IStringLocalizer<NameDialog> Text { get; set; } = null!;

    private string Name => _name ?? Value ?? Suggestion ?? string.Empty;

    private bool Submittable => !Busy && _refused is null && !string.IsNullOrWhiteSpace(Name);

    public void Dispose() => _checking?.Cancel();

    protected override Task OnInitializedAsync() => CheckAsync(Name);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, nameof(Dialog.Title), Title);
        builder.AddComponentParameter(2, nameof(Dialog.Busy), Busy);
        builder.AddComponentParameter(3, nameof(Dialog.OnSubmit), EventCallback.Factory.Create(this, SubmitAsync));
        builder.AddComponentParameter(4, nameof(Dialog.OnCancel), OnCancel);
        builder.AddComponentParameter(5, nameof(Dialog.ChildContent), (RenderFragment)(field =>
        {
            field.OpenComponent<TextField>(0);
            field.AddMultipleAttributes(1, FieldAttributes!);
            field.AddComponentParameter(2, nameof(TextField.Label), Label);
            field.AddComponentParameter(3, nameof(TextField.Value), Name);
            field.AddComponentParameter(4, nameof(TextField.ValueChanged), EventCallback.Factory.Create<string>(this, TypeAsync));
            field.AddComponentParameter(5, nameof(TextField.Error), _refused ?? Refusal);
            field.AddComponentParameter(6, nameof(TextField.Disabled), Busy);
            field.AddComponentParameter(7, nameof(TextField.Autofocus), true);
            field.AddComponentParameter(8, nameof(TextField.SelectsOnFocus), true);
            field.CloseComponent();
        }));
        builder.AddComponentParameter(6, nameof(Dialog.Buttons), (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<Button>(0);
            buttons.AddComponentParameter(1, nameof(Button.Label), Text["NameDialog_Cancel"].Value);
            buttons.AddComponentParameter(2, nameof(Button.OnClick), OnCancel);
            buttons.CloseComponent();
            buttons.OpenComponent<Button>(3);
            buttons.AddComponentParameter(4, nameof(Button.Label), SubmitLabel);
            buttons.AddComponentParameter(5, nameof(Button.Variant), ButtonVariant.Primary);
            buttons.AddComponentParameter(6, nameof(Button.Disabled), !Submittable);
            buttons.AddComponentParameter(7, nameof(Button.Busy), Busy);
            buttons.AddComponentParameter(8, nameof(Button.OnClick), EventCallback.Factory.Create(this, SubmitAsync));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private Task TypeAsync(string name)
    {
        _name = name;
        return CheckAsync(name);
    }

    /// <summary>Asks whether the name is refused; an answer for a name typed over since is dropped.</summary>
    private async Task CheckAsync(string name)
    {
        _checking?.Cancel();
        _refused = null;
        if (Validate is null)
        {
            return;
        }

        var checking = _checking = new CancellationTokenSource();
        try
        {
            var refused = await Validate(name, checking.Token);
            if (!checking.IsCancellationRequested)
            {
                _refused = string.IsNullOrEmpty(refused) ? null : refused;
            }
        }
        catch (OperationCanceledException) when (checking.IsCancellationRequested)
        {
        }
    }

    private Task SubmitAsync() => Submittable ? OnSubmit.InvokeAsync(Name.Trim()) : Task.CompletedTask;
}
