/*
 * Draws a connection-editing dialog by hand-built render tree and keeps no copy of the values it
 * edits. Each edit goes back to the host through a changed callback and is then followed by
 * FieldChanged with the field's key. The host passes the new values and its Errors back in, and
 * the dialog draws whatever it is given. A test awaits OnTest while _testing blocks a second test
 * and any save. A save calls OnSave and sets _focusTheError, so that OnAfterRenderAsync can move
 * the keyboard to the first field the host then reports in error.
 */
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>
/// The dialog a connection is added or changed in: its name, the host's own fields, optionally how its TLS is checked
/// and answered, a test of the connection and the buttons. The host checks the fields and reports their errors by key;
/// a save refused for an error moves the keyboard to the first field in error.
/// </summary>
public sealed class ConnectionDialog : ComponentBase
{
    /// <summary>
    /// One prefix per instance keeps element ids unique when two dialogs are drawn at once; it is
    /// "connection-" and 32 hex digits, and each id below appends its own suffix, such as "-name".
    /// </summary>
    private readonly string _ids = $"connection-{Guid.NewGuid():N}";

    /// <summary>
    /// Filled by the reference capture in BuildContent; null until the first drawing.
    /// </summary>
    private TextField? _nameField;
    /// <summary>
    /// True while OnTest is awaited; it shows the Test button as busy, disables Test and Save, and
    /// makes TestAsync and SaveAsync return at once.
    /// </summary>
    private bool _testing;
    /// <summary>
    /// Set by each SaveAsync and consumed by the next OnAfterRenderAsync, so focus moves once per
    /// save.
    /// </summary>
    private bool _focusTheError;
    /// <summary>
    /// The last test's result, drawn as a banner; null before any test, during a test and after a
    /// TLS edit or ForgetTest.
    /// </summary>
    private ConnectionTestOutcome? _outcome;

    /// <summary>The dialog's title. Required.</summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    /// <summary>
    /// Bound two-way with NameChanged: a typed name shows only once the host passes it back here.
    /// </summary>
    [Parameter]
    public string Name { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> NameChanged { get; set; }

    /// <summary>The host's own fields, drawn under the name.</summary>
    [Parameter]
    public RenderFragment? General { get; set; }

    /// <summary>The host's own fields, in the order the keyboard goes to them when in error.</summary>
    [Parameter]
    public IReadOnlyList<ConnectionDialogField> GeneralFields { get; set; } = [];

    /// <summary>The fields' errors, by the key of each field in error.</summary>
    [Parameter]
    public IReadOnlyDictionary<string, string> Errors { get; set; } = new Dictionary<string, string>();

    /// <summary>Fired with a field's key when it is typed at.</summary>
    [Parameter]
    public EventCallback<string> FieldChanged { get; set; }

    /// <summary>True to offer the TLS part.</summary>
    [Parameter]
    public bool Tls { get; set; }

    /// <summary>
    /// Replaced whole with a `with` copy on each TLS edit and handed back through
    /// TlsSettingsChanged; the dialog draws the host's value, not its own copy.
    /// </summary>
    [Parameter]
    public ConnectionTls TlsSettings { get; set; } = ConnectionTls.OfTheSystem;

    [Parameter]
    public EventCallback<ConnectionTls> TlsSettingsChanged { get; set; }

    /// <summary>The kinds of client identity offered besides none.</summary>
    [Parameter]
    public IReadOnlyList<ClientIdentityKind> TlsIdentities { get; set; } = [];

    /// <summary>The password of the client identity's key.</summary>
    [Parameter]
    public string TlsPassword { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> TlsPasswordChanged { get; set; }

    /// <summary>What of the TLS part is refused.</summary>
    [Parameter]
    public IReadOnlyCollection<TlsRefusal> TlsRefused { get; set; } = [];

    /// <summary>The words of a refusal the host named by its own code.</summary>
    [Parameter]
    public Func<string, string>? RefusalText { get; set; }

    /// <summary>Why testing and saving are unavailable here, or null where they are.</summary>
    [Parameter]
    public string? Unavailable { get; set; }

    /// <summary>
    /// Passed to Dialog unchanged, as is MinimumHeight.
    /// </summary>
    [Parameter]
    public string? SizeKey { get; set; }

    [Parameter]
    public int MinimumHeight { get; set; }

    /// <summary>Tests the connection as the fields now give it; null when there is nothing to tell.</summary>
    [Parameter]
    public Func<Task<ConnectionTestOutcome?>>? OnTest { get; set; }

    /// <summary>
    /// Invoked only through SaveAsync, which skips it while testing or when Unavailable is set.
    /// </summary>
    [Parameter]
    public EventCallback OnSave { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Every label, placeholder and outcome text is looked up here by a "ConnectionDialog_" key.
    /// </summary>
    [Inject]
    private IStringLocalizer<ConnectionDialog> Text { get; set; } = default!;

    private string NameId => _ids + "-name";
    private string AuthorityId => _ids + "-authority";
    private string IdentityId => _ids + "-identity";
    private string CertificateId => _ids + "-certificate";
    private string KeyId => _ids + "-key";
    private string PasswordId => _ids + "-password";

    /// <summary>Drops the last test's outcome: what was typed since no longer matches it.</summary>
    public void ForgetTest()
    {
        // A name edit does not clear the outcome by itself, so the host calls this when its own
        // fields change.
        _outcome = null;
        // Needed because a call from the host is not an event of this component and brings no
        // redrawing of its own.
        StateHasChanged();
    }

    /// <summary>
    /// A key absent from Errors means the field is not in error.
    /// </summary>
    private string? ErrorOf(string key) => Errors.TryGetValue(key, out var error) ? error : null;

    /// <summary>
    /// The host's error under the field's key comes first; failing that, any TlsRefused entry for
    /// the field shows the generic required text, so Authority with no host error but a refusal
    /// reads "ConnectionDialog_Required".
    /// </summary>
    private string? ErrorOf(TlsField field) =>
        ErrorOf(ConnectionDialogFields.Of(field))
        ?? (TlsRefused.Any(refused => refused.Field == field) ? Text["ConnectionDialog_Required"].Value : null);

    private async Task TypeTheNameAsync(string name)
    {
        // The value goes first so that, when FieldChanged arrives, the host already holds the text
        // it checks.
        await NameChanged.InvokeAsync(name);
        await FieldChanged.InvokeAsync(ConnectionDialogFields.Name);
    }

    private async Task ChangeTheTlsAsync(ConnectionTls tls, TlsField field)
    {
        // Any TLS edit makes the shown test result stale, so it is dropped before the host hears
        // of it.
        _outcome = null;
        await TlsSettingsChanged.InvokeAsync(tls);
        await FieldChanged.InvokeAsync(ConnectionDialogFields.Of(field));
    }

    // One file a line; empty lines are none.
    private Task TypeTheAuthoritiesAsync(string files) => ChangeTheTlsAsync(TlsSettings with
    {
        CaFiles = [.. files.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => line.Length > 0)],
    }, TlsField.Authority);

    /// <summary>
    /// The dropdown's value is a kind's name, as built in BuildTls, so Enum.Parse gets a known
    /// name. Choosing None replaces the whole identity and drops its files; any other kind keeps
    /// the files and changes only the kind.
    /// </summary>
    private Task ChooseTheIdentityAsync(string kind) => ChangeTheTlsAsync(TlsSettings with
    {
        ClientIdentity = Enum.Parse<ClientIdentityKind>(kind) is var chosen && chosen == ClientIdentityKind.None
            ? ClientIdentity.None
            : TlsSettings.ClientIdentity with { Kind = chosen },
    }, TlsField.ClientCertificate);

    private Task TypeTheCertificateAsync(string file) => ChangeTheTlsAsync(TlsSettings with
    {
        ClientIdentity = TlsSettings.ClientIdentity with { CertificateFile = file },
    }, TlsField.ClientCertificate);

    /// <summary>
    /// An emptied key field is stored as null rather than an empty path.
    /// </summary>
    private Task TypeTheKeyAsync(string file) => ChangeTheTlsAsync(TlsSettings with
    {
        ClientIdentity = TlsSettings.ClientIdentity with { KeyFile = file.Length == 0 ? null : file },
    }, TlsField.ClientCertificate);

    /// <summary>
    /// All identity edits, this one included, are reported under the client-certificate key.
    /// </summary>
    private Task ChooseWhetherEncryptedAsync(bool encrypted) =>
        ChangeTheTlsAsync(TlsSettings with { NeedsPassword = encrypted }, TlsField.ClientCertificate);

    private async Task TypeThePasswordAsync(string password)
    {
        // The password lives outside TlsSettings, so it clears the outcome here and goes back
        // through its own callback.
        _outcome = null;
        await TlsPasswordChanged.InvokeAsync(password);
        await FieldChanged.InvokeAsync(ConnectionDialogFields.Of(TlsField.ClientCertificate));
    }

    private async Task TestAsync()
    {
        // The buttons are disabled in the same cases, but this guard also holds for a call that
        // reaches here anyway, such as a second click before the redraw.
        if (_testing || OnTest is null || Unavailable is not null) return;

        _testing = true;
        // Cleared before the await, so the old banner is gone while the Test button shows as busy.
        _outcome = null;
        try
        {
            _outcome = await OnTest();
        }
        finally
        {
            // Reset even when OnTest throws; the exception still propagates and no outcome is
            // shown.
            _testing = false;
        }
    }

    /// <summary>Saves through the host; when an error then stands, the keyboard goes to the first field in error.</summary>
    private async Task SaveAsync()
    {
        // The same conditions that disable the Save button also stop a submit from the dialog
        // itself.
        if (_testing || Unavailable is not null) return;

        await OnSave.InvokeAsync();
        // The host's errors reach this dialog with its next drawing; the keyboard follows them there.
        _focusTheError = true;
        // Asks for a drawing even when the host changed no parameter, so OnAfterRenderAsync always
        // runs after a save; when no error stands, nothing is focused.
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focusTheError) return;
        // Cleared before any await, so a drawing that happens during the focus call does not focus
        // again.
        _focusTheError = false;

        // The name comes first, then the general fields in GeneralFields order; the TLS fields are
        // never focused here.
        if (ErrorOf(ConnectionDialogFields.Name) is not null)
        {
            if (_nameField is not null) await _nameField.FocusAsync();
            return;
        }

        // Only the first field in error is tried; if it has no Focus, nothing moves, even when a
        // later field in error has one.
        if (GeneralFields.FirstOrDefault(field => ErrorOf(field.Key) is not null)?.Focus is { } focus)
            await focus();
    }

    /// <summary>
    /// With no refusal, the reached text gets the version, or an empty string. A refusal with a
    /// host code uses RefusalText when given; otherwise the key is "ConnectionDialog_Refused_"
    /// followed by the reason's name.
    /// </summary>
    private string OutcomeText(ConnectionTestOutcome outcome) =>
        outcome.Refusal switch
        {
            null => Text["ConnectionDialog_Reached", outcome.Version ?? string.Empty].Value,
            { Code: { } code } when RefusalText is not null => RefusalText(code),
            { } refusal => Text["ConnectionDialog_Refused_" + refusal.Reason].Value,
        };

    /// <summary>
    /// Sequence numbers are fixed per call site, so the renderer can match each frame between
    /// drawings.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, nameof(Dialog.Title), Title);
        builder.AddComponentParameter(2, nameof(Dialog.SizeKey), SizeKey);
        builder.AddComponentParameter(3, nameof(Dialog.MinimumHeight), MinimumHeight);
        // Both the dialog's submit and the Save button go through SaveAsync, so they share its
        // guard.
        builder.AddComponentParameter(4, nameof(Dialog.OnSubmit), EventCallback.Factory.Create(this, SaveAsync));
        builder.AddComponentParameter(5, nameof(Dialog.OnCancel), OnCancel);
        // Passed as method groups, so content and buttons are rebuilt from the current state on
        // each drawing.
        builder.AddComponentParameter(6, nameof(Dialog.ChildContent), (RenderFragment)BuildContent);
        builder.AddComponentParameter(7, nameof(Dialog.Buttons), (RenderFragment)BuildButtons);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "connection-dialog");

        // The name, the host's fields and the TLS part share one field group.
        builder.OpenComponent<FieldGroup>(2);
        builder.AddComponentParameter(3, nameof(FieldGroup.ChildContent), (RenderFragment)(fields =>
        {
            fields.OpenComponent<LabelledInput>(0);
            fields.AddComponentParameter(1, nameof(LabelledInput.Label), Text["ConnectionDialog_Name"].Value);
            fields.AddComponentParameter(2, nameof(LabelledInput.For), NameId);
            fields.AddComponentParameter(3, nameof(LabelledInput.ChildContent), (RenderFragment)(input =>
            {
                input.OpenComponent<TextField>(0);
                input.AddComponentParameter(1, nameof(TextField.Id), NameId);
                input.AddComponentParameter(2, nameof(TextField.Label), Text["ConnectionDialog_Name"].Value);
                input.AddComponentParameter(3, nameof(TextField.Value), Name);
                input.AddComponentParameter(4, nameof(TextField.ValueChanged), EventCallback.Factory.Create<string>(this, TypeTheNameAsync));
                input.AddComponentParameter(5, nameof(TextField.Error), ErrorOf(ConnectionDialogFields.Name));
                input.AddComponentParameter(6, nameof(TextField.Autofocus), true);
                // The captured reference lets OnAfterRenderAsync focus the name when it is in
                // error.
                input.AddComponentReferenceCapture(7, field => _nameField = (TextField)field);
                input.CloseComponent();
            }));
            fields.CloseComponent();

            // The host's fragment; a null one draws nothing.
            fields.AddContent(4, General);

            if (Tls) BuildTls(fields);
        }));
        builder.CloseComponent();

        // The banner follows the field group: success when the test reached the other side, error
        // with the refusal's detail otherwise.
        if (_outcome is { } outcome)
        {
            builder.OpenComponent<Banner>(4);
            builder.AddComponentParameter(5, nameof(Banner.Kind), outcome.Refusal is null ? BannerKind.Success : BannerKind.Error);
            builder.AddComponentParameter(6, nameof(Banner.Inline), true);
            builder.AddComponentParameter(7, nameof(Banner.Text), OutcomeText(outcome));
            builder.AddComponentParameter(8, nameof(Banner.Detail), outcome.Refusal?.Detail);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    // The authorities trusted beyond the system's, the client identity and its key's password.
    private void BuildTls(RenderTreeBuilder builder)
    {
        // The region gives the TLS part its own sequence space, so its numbers 0 to 8 cannot clash
        // with those around it.
        builder.OpenRegion(5);
        Labelled(builder, 0, Text["ConnectionDialog_Authority"].Value, AuthorityId, input =>
        {
            input.OpenComponent<TextField>(0);
            input.AddComponentParameter(1, nameof(TextField.Id), AuthorityId);
            input.AddComponentParameter(2, nameof(TextField.Label), Text["ConnectionDialog_Authority"].Value);
            // Joined one file a line; TypeTheAuthoritiesAsync splits it back and drops empty
            // lines, so a blank line typed here is gone once the host passes the value back.
            input.AddComponentParameter(3, nameof(TextField.Value), string.Join('\n', TlsSettings.CaFiles));
            input.AddComponentParameter(4, nameof(TextField.ValueChanged), EventCallback.Factory.Create<string>(this, TypeTheAuthoritiesAsync));
            input.AddComponentParameter(5, nameof(TextField.Rows), 2);
            input.AddComponentParameter(6, nameof(TextField.Placeholder), Text["ConnectionDialog_Authority_System"].Value);
            input.AddComponentParameter(7, nameof(TextField.Error), ErrorOf(TlsField.Authority));
            input.CloseComponent();
        });

        Labelled(builder, 1, Text["ConnectionDialog_Identity"].Value, IdentityId, input =>
        {
            input.OpenComponent<Dropdown>(0);
            input.AddComponentParameter(1, nameof(Dropdown.Id), IdentityId);
            input.AddComponentParameter(2, nameof(Dropdown.Label), Text["ConnectionDialog_Identity"].Value);
            // None is always offered first, followed by the offered kinds minus any None, so it
            // never appears twice.
            input.AddComponentParameter(3, nameof(Dropdown.Options), (IReadOnlyList<DropdownOption>)
                [.. new[] { ClientIdentityKind.None }.Concat(TlsIdentities.Where(kind => kind != ClientIdentityKind.None))
                    .Select(kind => new DropdownOption { Value = kind.ToString(), Label = Text["ConnectionDialog_Identity_" + kind].Value })]);
            input.AddComponentParameter(4, nameof(Dropdown.Value), TlsSettings.ClientIdentity.Kind.ToString());
            input.AddComponentParameter(5, nameof(Dropdown.ValueChanged), EventCallback.Factory.Create<string>(this, ChooseTheIdentityAsync));
            input.CloseComponent();
        });

        // The certificate, key and password fields appear only once an identity kind other than
        // None is chosen.
        if (TlsSettings.ClientIdentity.Kind != ClientIdentityKind.None)
        {
            Labelled(builder, 2, Text["ConnectionDialog_Certificate"].Value, CertificateId, input =>
            {
                input.OpenComponent<TextField>(0);
                input.AddComponentParameter(1, nameof(TextField.Id), CertificateId);
                input.AddComponentParameter(2, nameof(TextField.Label), Text["ConnectionDialog_Certificate"].Value);
                input.AddComponentParameter(3, nameof(TextField.Value), TlsSettings.ClientIdentity.CertificateFile);
                input.AddComponentParameter(4, nameof(TextField.ValueChanged), EventCallback.Factory.Create<string>(this, TypeTheCertificateAsync));
                input.AddComponentParameter(5, nameof(TextField.Error), ErrorOf(TlsField.ClientCertificate));
                input.CloseComponent();
            });

            // A PEM file holds the key after the certificate; a certificate may name its key's file.
            if (TlsSettings.ClientIdentity.Kind == ClientIdentityKind.Certificate)
            {
                Labelled(builder, 3, Text["ConnectionDialog_Key"].Value, KeyId, input =>
                {
                    input.OpenComponent<TextField>(0);
                    input.AddComponentParameter(1, nameof(TextField.Id), KeyId);
                    input.AddComponentParameter(2, nameof(TextField.Label), Text["ConnectionDialog_Key"].Value);
                    input.AddComponentParameter(3, nameof(TextField.Value), TlsSettings.ClientIdentity.KeyFile);
                    input.AddComponentParameter(4, nameof(TextField.ValueChanged), EventCallback.Factory.Create<string>(this, TypeTheKeyAsync));
                    input.CloseComponent();
                });
            }

            // The checkbox carries its own label, so it is not wrapped by Labelled; it takes
            // sequences 4 to 7, and the password takes 8.
            builder.OpenComponent<Checkbox>(4);
            builder.AddComponentParameter(5, nameof(Checkbox.Label), Text["ConnectionDialog_Encrypted"].Value);
            builder.AddComponentParameter(6, nameof(Checkbox.Checked), TlsSettings.NeedsPassword);
            builder.AddComponentParameter(7, nameof(Checkbox.CheckedChanged), EventCallback.Factory.Create<bool>(this, ChooseWhetherEncryptedAsync));
            builder.CloseComponent();

            // The password field appears only while the key is marked as encrypted; its value is
            // TlsPassword, not a member of TlsSettings.
            if (TlsSettings.NeedsPassword)
            {
                Labelled(builder, 8, Text["ConnectionDialog_Password"].Value, PasswordId, input =>
                {
                    input.OpenComponent<TextField>(0);
                    input.AddComponentParameter(1, nameof(TextField.Id), PasswordId);
                    input.AddComponentParameter(2, nameof(TextField.Label), Text["ConnectionDialog_Password"].Value);
                    input.AddComponentParameter(3, nameof(TextField.Value), TlsPassword);
                    input.AddComponentParameter(4, nameof(TextField.ValueChanged), EventCallback.Factory.Create<string>(this, TypeThePasswordAsync));
                    input.AddComponentParameter(5, nameof(TextField.Type), TextFieldType.Password);
                    input.CloseComponent();
                });
            }
        }

        builder.CloseRegion();
    }

    /// <summary>
    /// Each call opens a region at its own sequence, so the fixed inner numbers 0 to 3 repeat
    /// across calls without clashing.
    /// </summary>
    private static void Labelled(RenderTreeBuilder builder, int sequence, string label, string id, RenderFragment input)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<LabelledInput>(0);
        builder.AddComponentParameter(1, nameof(LabelledInput.Label), label);
        builder.AddComponentParameter(2, nameof(LabelledInput.For), id);
        builder.AddComponentParameter(3, nameof(LabelledInput.ChildContent), input);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // Test on the left of Cancel and Save; the test stays while it runs.
    private void BuildButtons(RenderTreeBuilder builder)
    {
        // Test appears only when the host supplies OnTest.
        if (OnTest is not null)
        {
            builder.OpenComponent<Button>(0);
            builder.AddComponentParameter(1, nameof(Button.Label), Text["ConnectionDialog_Test"].Value);
            builder.AddComponentParameter(2, nameof(Button.Busy), _testing);
            builder.AddComponentParameter(3, nameof(Button.Disabled), _testing || Unavailable is not null);
            builder.AddComponentParameter(4, nameof(Button.OnClick), EventCallback.Factory.Create(this, TestAsync));
            builder.CloseComponent();
        }

        // Cancel is never disabled, even during a test, and goes straight to the host's callback.
        builder.OpenComponent<Button>(5);
        builder.AddComponentParameter(6, nameof(Button.Label), Text["ConnectionDialog_Cancel"].Value);
        builder.AddComponentParameter(7, nameof(Button.OnClick), OnCancel);
        builder.CloseComponent();

        builder.OpenComponent<Button>(8);
        builder.AddComponentParameter(9, nameof(Button.Label), Text["ConnectionDialog_Save"].Value);
        builder.AddComponentParameter(10, nameof(Button.Variant), ButtonVariant.Primary);
        builder.AddComponentParameter(11, nameof(Button.Disabled), _testing || Unavailable is not null);
        builder.AddComponentParameter(12, nameof(Button.OnClick), EventCallback.Factory.Create(this, SaveAsync));
        builder.CloseComponent();

        // The reason shows beside the disabled buttons.
        if (Unavailable is not null)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "connection-dialog-unavailable");
            builder.AddContent(15, Unavailable);
            builder.CloseElement();
        }
    }
}
