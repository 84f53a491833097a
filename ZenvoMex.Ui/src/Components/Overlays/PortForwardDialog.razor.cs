using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Contracts.Forwarding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;

namespace ZenvoMex.Ui.Components.Overlays;

/// <summary>
/// Name the remote port of a forward and the local port you will reach it at.
/// </summary>
public sealed partial class PortForwardDialog
{
    /// <summary>
    /// A fresh id per instance keeps label-for links apart when more than one dialog is open.
    /// </summary>
    private readonly string _remoteId = $"remote-port-{Guid.NewGuid():N}";
    private readonly string _localId = $"local-port-{Guid.NewGuid():N}";

    private string _remote = string.Empty;
    private string? _local;
    private bool _remoteInvalid;
    private bool _localInvalid;

    // The refusal is in force until the field it is about is typed into, or the form is sent again.
    private bool _typedSinceTheRefusal;
    private PortForwardRefusal? _refusal;

    // The port the refusal was about, because the field may have been edited since.
    private int _refusedPort;
    private int _asked;

    [Inject]
    private IStringLocalizer<PortForwardDialog> Text { get; set; } = default!;

    [Parameter, EditorRequired] public required string Target { get; set; }
    [Parameter] public bool Sending { get; set; }
    [Parameter] public PortForwardRefusal? Refusal { get; set; }
    [Parameter] public EventCallback<PortForwardChoice> OnForward { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// The ports it is worth asking for, each with what it serves - so the one being asked about
    /// says what it is, because a port can be the database or whatever else happens to be listening,
    /// and a bare number does not say which.
    /// </summary>
    [Parameter] public IReadOnlyList<DropdownOption> Options { get; set; } = [];

    /// <summary>Translates ports into the options the combobox reads, making the answer "the database" rather than only "5432".</summary>
    public static IReadOnlyList<DropdownOption> OptionsOf(IReadOnlyList<ForwardablePortView> ports, IStringLocalizer<PortForwardDialog> text)
    {
        ArgumentNullException.ThrowIfNull(ports);
        ArgumentNullException.ThrowIfNull(text);

        DropdownOption[] options = new DropdownOption[ports.Count];

        for (var i = 0; i < options.Length; i++)
        {
            int port = ports[i].Number;
            // Invariant culture keeps the option value a plain number whatever the UI culture, so
            // it parses back as a port.
            string value = port.ToString(CultureInfo.InvariantCulture);
            string? name = ports[i].Name;

            options[i] = new DropdownOption
            {
                Value = value,
                Label = name is null ? value : text["PortForwardDialog_Named", value, name]
            };
        }

        return options;
    }

    // The input the answer comes from, which falls back to the remote port until it is typed into,
    // because the field is almost always left alone - the same port used on both machines.
    private string Local => _local ?? _remote;

    // What the last attempt was refused with, until the field it was about is typed into.
    private PortForwardRefusal? Standing =>
        _typedSinceTheRefusal ? null : _refusal;

    // The remote field's own fault first, else any standing refusal that is not about the local port.
    private string? RemoteError =>
        RemoteFault?.Value ?? (Standing is { Kind: not PortForwardRefusalKind.LocalPortInUse } standing ? standing.Message : null);

    // The remote field's own words, resolved per access so a culture change is picked up.
    private LocalizedString? RemoteFault => _remoteInvalid ? Text["PortForwardDialog_RemoteInvalid"] : null;
    private string? LocalError => LocalFault?.Value;

    // The local field's own fault first, else an in-use refusal naming the port it was about.
    private LocalizedString? LocalFault => _localInvalid
        ? Text["PortForwardDialog_LocalInvalid"]
        : Standing is { Kind: PortForwardRefusalKind.LocalPortInUse }
            ? Text["PortForwardDialog_InUse", _refusedPort.ToString(CultureInfo.InvariantCulture)]
            : null;

    protected override void OnInitialized()
    {
        // The first offered port is the default remote, and through Local also the default local
        // port; with no options both start empty.
        _remote = Options.Count > 0 ? Options[0].Value : string.Empty;
    }

    protected override void OnParametersSet()
    {
        // Once per answer rather than once per render of it: re-renders would otherwise restore
        // the refusal over a form the user had already filled again.
        if (_refusal != Refusal)
        {
            _refusal = Refusal;
            // The refusal answers the last send, so it concerns the local port recorded then
            // rather than whatever the field holds now.
            _refusedPort = _asked;
            _typedSinceTheRefusal = false;
        }
    }

    private void TypeTheRemote(string text)
    {
        _remote = text;
        _remoteInvalid = false;
        // Only a refusal shown on the remote field is dismissed here; an in-use refusal stays on
        // the local field while the remote is edited.
        if (_refusal is not null and not { Kind: PortForwardRefusalKind.LocalPortInUse }) _typedSinceTheRefusal = true;
    }

    private void TypeTheLocal(string text)
    {
        _local = text;
        _localInvalid = false;
        // Typing the local port dismisses only an in-use refusal, the one shown on this field.
        if (_refusal is { Kind: PortForwardRefusalKind.LocalPortInUse }) _typedSinceTheRefusal = true;
    }

    private Task KeyAsync(KeyboardEventArgs key)
    {
        // Enter anywhere in the fields sends, through the same Sending guard as the confirm
        // button.
        return key.Key == "Enter" ? ForwardAsync() : Task.CompletedTask;
    }

    private async Task ForwardAsync()
    {
        // No second forward while one is being sent.
        if (Sending) return;

        int? remote = PortForwardViews.RemotePortOf(_remote);
        // An emptied local field asks for any free port, as its hint says.
        int? local = string.IsNullOrWhiteSpace(Local) ? PortForwardViews.AnyFreePort : PortForwardViews.LocalPortOf(Local);

        // Both flags are set before either is checked, so one Enter marks every bad field at once
        // rather than only the first.
        _remoteInvalid = remote is null;
        _localInvalid = local is null;

        if (remote is null || local is null)
        {
            return;
        }

        // Recorded before the send so that OnParametersSet can name this port if the answer is an
        // in-use refusal.
        _asked = local.Value;

        // The new attempt clears the old refusal; the answer to it comes back through OnParametersSet.
        _refusal = null;
        // Cleared along with the refusal, so a refusal arriving for this send is shown even if the
        // user typed into a field earlier.
        _typedSinceTheRefusal = false;

        await OnForward.InvokeAsync(new PortForwardChoice { RemotePort = remote.Value, LocalPort = local.Value });
    }
}
