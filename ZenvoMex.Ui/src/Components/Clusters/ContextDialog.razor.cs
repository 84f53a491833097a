/*
 * Renders a dialog that either builds a new context from existing or new cluster and user entries,
 * or edits the name, cluster, user and namespace of an existing context. Which mode it uses
 * depends on which parameter is set. Each input handler stores its value and calls Recheck, which
 * recomputes every field's refusal and the Errors map handed to the connection dialog. A field's
 * error shows only once that field is touched or named by a refusal, and a refusal passed in or
 * returned by a test stands until the user types again. Add and Test check the TLS form, read
 * certificate files through the dispatcher and validate the fields before building a draft, while
 * Save validates only the name.
 */
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Files;
using ZenvoMex.Contracts.Clusters;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Ui.Components.Connections;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Application.Dispatching;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace ZenvoMex.Ui.Components.Clusters;

/// <summary>
/// Adds a context, made of an existing or a new cluster and user, or changes one in place.
/// </summary>
public sealed class ContextDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Minimum height passed to the connection dialog, in new-context mode only.
    /// </summary>
    private const int TheHeightOfTheNew = 620;

    /// <summary>
    /// Field keys shared by the Errors map, the touched set, NewFields and the data-field
    /// attributes. A field shows its error only if the same string is used in all of these places.
    /// </summary>
    private const string TheName = "name";
    private const string TheClusterName = "cluster-name";
    private const string TheServer = "server";
    private const string TheAuthority = "authority";
    private const string TheUserName = "user-name";
    private const string TheToken = "token";
    private const string TheClientCertificate = "client-certificate";
    /// <summary>
    /// Codes for test refusals that belong to no field. RefusalText turns them back into localized
    /// text that includes the refused subject.
    /// </summary>
    private const string TheUnreadableFile = "UnreadableFile";
    private const string TheUnknownCluster = "UnknownCluster";
    private const string TheUnknownUser = "UnknownUser";

    /// <summary>
    /// Only PEM client identities are offered to the TLS form, and ReadTheTlsAsync reads a client
    /// certificate only for that kind.
    /// </summary>
    private static readonly IReadOnlyList<ClientIdentityKind> ThePemOnly = [ClientIdentityKind.Pem];

    /// <summary>
    /// Fields of the new-context form that the connection dialog is told about. The keys let it
    /// match Errors to fields, and the Focus delegates let it move focus to a text field. The
    /// authority and client certificate entries have no Focus.
    /// </summary>
    private readonly IReadOnlyList<ConnectionDialogField> NewFields;

    /// <summary>
    /// Each instance builds its own ids and radio group names from a fresh GUID in N format (32 hex
    /// digits, no dashes). Two dialogs open at once therefore never share label targets or radio
    /// groups.
    /// </summary>
    private readonly string _clusterId = $"context-cluster-{Guid.NewGuid():N}";
    private readonly string _userId = $"context-user-{Guid.NewGuid():N}";
    private readonly string _namespaceId = $"context-namespace-{Guid.NewGuid():N}";
    private readonly string _clusterGroup = $"context-cluster-group-{Guid.NewGuid():N}";
    private readonly string _clusterNameId = $"context-cluster-name-{Guid.NewGuid():N}";
    private readonly string _serverId = $"context-server-{Guid.NewGuid():N}";
    private readonly string _userGroup = $"context-user-group-{Guid.NewGuid():N}";
    private readonly string _userNameId = $"context-user-name-{Guid.NewGuid():N}";
    private readonly string _tokenId = $"context-token-{Guid.NewGuid():N}";
    private readonly string _fileId = $"context-file-{Guid.NewGuid():N}";
    /// <summary>
    /// Keys of fields whose errors may be shown. The set is filled by typing, by a refusal that
    /// names the field, by Check, and by opening an existing context. Nothing ever removes a key.
    /// </summary>
    private readonly HashSet<string> _touched = new(StringComparer.Ordinal);
    /// <summary>
    /// Cancelled in Dispose and passed to every dispatcher query, so pending queries end when the
    /// dialog goes away.
    /// </summary>
    private readonly CancellationTokenSource _closing = new();

    private ConnectionDialog? _dialog;
    private string _name = string.Empty;
    private string _cluster = string.Empty;
    private string _user = string.Empty;
    private string _namespace = string.Empty;
    /// <summary>
    /// Whether the new-cluster radio is on. It decides which refusals apply, whether an authority
    /// file is read, and what Draft sends.
    /// </summary>
    private bool _newCluster;
    private string _clusterName = string.Empty;
    private string _server = string.Empty;
    /// <summary>
    /// When true, TLS verification is skipped for a new cluster, and the authority is then neither
    /// read nor put in the draft.
    /// </summary>
    private bool _insecure;
    private bool _newUser;
    private string _userName = string.Empty;
    private string _token = string.Empty;
    /// <summary>
    /// Starts from the system TLS settings. ChangeTheTls replaces the whole value on each change
    /// from the form.
    /// </summary>
    private ConnectionTls _tls = ConnectionTls.OfTheSystem;
    private string? _keyPassword;
    /// <summary>
    /// Cached results of reading the authority file and the client certificate, where null means
    /// not read yet. ChangeTheTls and a new key password clear them, so the next Add or Test reads
    /// again.
    /// </summary>
    private CertificateFileReading? _authority;
    private ClientCertificateReading? _clientCertificate;
    /// <summary>
    /// Subject of the last test refusal that has no field. RefusalText uses it to fill the message.
    /// </summary>
    private string? _testSubject;
    private string _file = string.Empty;
    /// <summary>
    /// The Refusal parameter last taken in, or a refusal returned by a test. _typedSinceTheRefusal
    /// switches it off once any text field is typed at.
    /// </summary>
    private ContextRefusal? _refusal;
    private bool _typedSinceTheRefusal;
    private TextField? _clusterNameField;
    private TextField? _serverField;
    private TextField? _userNameField;
    private TextField? _tokenField;
    /// <summary>
    /// Choices or Context as last taken in, compared by reference. The offered lists are rebuilt
    /// only when a different object arrives.
    /// </summary>
    private object? _offered;
    /// <summary>
    /// TLS form refusals produced by CheckTheTls. They are passed to the dialog as TlsRefused and
    /// removed field by field in ChangeField.
    /// </summary>
    private IReadOnlyCollection<TlsRefusal> _tlsRefused = [];
    /// <summary>
    /// Names already in use, compared ordinally so names that differ only in case count as
    /// distinct. This covers other contexts, plus existing clusters and users in new mode.
    /// </summary>
    private HashSet<string> _taken = new(StringComparer.Ordinal);
    private HashSet<string> _clusterNames = new(StringComparer.Ordinal);
    private HashSet<string> _userNames = new(StringComparer.Ordinal);
    private IReadOnlyList<DropdownOption> Clusters { get; set; } = [];
    private IReadOnlyList<DropdownOption> Users { get; set; } = [];
    private IReadOnlyList<DropdownOption> FileOptions { get; set; } = [];
    private IReadOnlyDictionary<string, string> Errors { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public ContextDialog()
    {
        // The Focus lambdas read the captured text field references when they are called, not at
        // construction. They therefore work once the fields have rendered, and do nothing while a
        // field reference is still unset.
        NewFields =
        [
            new ConnectionDialogField
            {
                Key = TheClusterName,
                Focus = () => _clusterNameField?.FocusAsync() ?? ValueTask.CompletedTask,
            },
            new ConnectionDialogField
            {
                Key = TheServer,
                Focus = () => _serverField?.FocusAsync() ?? ValueTask.CompletedTask,
            },
            new ConnectionDialogField { Key = TheAuthority },
            new ConnectionDialogField
            {
                Key = TheUserName,
                Focus = () => _userNameField?.FocusAsync() ?? ValueTask.CompletedTask,
            },
            new ConnectionDialogField
            {
                Key = TheToken,
                Focus = () => _tokenField?.FocusAsync() ?? ValueTask.CompletedTask,
            },
            new ConnectionDialogField { Key = TheClientCertificate },
        ];
    }

    /// <summary>
    /// What is edited. Absent, there is nothing to edit.
    /// </summary>
    [Parameter]
    public EditableContext? Context { get; set; }

    /// <summary>
    /// What a new context can be made of. Absent, a context that already exists is edited.
    /// </summary>
    [Parameter]
    public NewContextChoices? Choices { get; set; }

    /// <summary>
    /// The refusal that opened the dialog, when it did. Its answer is offered until the
    /// client has been typed at.
    /// </summary>
    [Parameter]
    public ContextRefusal? Refusal { get; set; }

    [Parameter]
    public EventCallback<EditContext> OnSave { get; set; }

    [Parameter]
    public EventCallback<AddContext> OnAdd { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    [CascadingParameter]
    private DesktopHostKind Host { get; set; }

    [Inject]
    private IStringLocalizer<ContextDialog> Text { get; set; } = default!;

    [Inject]
    private ClusterRefusalTexts Refusals { get; set; } = default!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = default!;

    /// <summary>
    /// Non-null only on the demo host, where the dialog receives this text as its Unavailable
    /// parameter.
    /// </summary>
    private string? UnavailableInTheDemo =>
        Host == DesktopHostKind.Demo ? Text["ContextDialog_UnavailableInTheDemo"].Value : null;

    /// <summary>
    /// Recheck sets each of these refusals. The key of each goes out as a data-refusal or
    /// data-message attribute, and its text goes out as the error.
    /// </summary>
    private Said? NameRefusal { get; set; }

    private Said? ClusterNameRefusal { get; set; }

    private Said? ServerRefusal { get; set; }

    /// <summary>
    /// Gives the trimmed first CA file, or null when the list is empty or its first entry is blank.
    /// For example, [" ca.pem "] gives "ca.pem" and [""] gives null.
    /// </summary>
    private string? AuthorityFile =>
        _tls.CaFiles is [{ } first, ..] && !string.IsNullOrWhiteSpace(first) ? first.Trim() : null;

    private Said? AuthorityRefusal { get; set; }

    private Said? UserNameRefusal { get; set; }

    private Said? TokenRefusal { get; set; }

    private Said? ClientCertificateRefusal { get; set; }

    /// <summary>
    /// Recomputes every refusal from the current state and builds Errors as a new dictionary. Call
    /// it after changing any state that a refusal reads.
    /// </summary>
    private void Recheck()
    {
        NameRefusal = WhatIsWrongWithTheName();
        ClusterNameRefusal = WhatIsWrongWithTheClusterName();
        // The server is refused only for a new cluster, once touched. It is refused when it is not
        // an absolute HTTPS address with a host, or while a standing refusal says InvalidServer. A
        // value with the http scheme fails the first test.
        ServerRefusal = _newCluster && Says(TheServer) && (!IsAnAddressOfHttps(_server)
            || Refused() is { Kind: ContextRefusalKind.InvalidServer })
                ? Say("ContextDialog_Server_Invalid") : null;
        AuthorityRefusal = WhatIsWrongWithTheAuthority();
        UserNameRefusal = WhatIsWrongWithTheUserName();
        // && binds tighter than ||, so this reads as: an empty token with no client identity, or a
        // standing EmptyToken refusal. A blank token is therefore accepted once a client identity
        // is chosen.
        TokenRefusal = _newUser && Says(TheToken) && (_token.Trim().Length == 0
            && _tls.ClientIdentity.Kind == ClientIdentityKind.None
            || Refused() is { Kind: ContextRefusalKind.EmptyToken })
                ? Say("ContextDialog_Token_Empty") : null;
        ClientCertificateRefusal = WhatIsWrongWithTheClientCertificate();

        // Only fields that have a refusal get an entry, so a missing key means the field passes.
        // Check relies on this.
        var errors = new Dictionary<string, string>(StringComparer.Ordinal);
        Add(TheName, NameRefusal);
        Add(TheClusterName, ClusterNameRefusal);
        Add(TheServer, ServerRefusal);
        Add(TheAuthority, AuthorityRefusal);
        Add(TheUserName, UserNameRefusal);
        Add(TheToken, TokenRefusal);
        Add(TheClientCertificate, ClientCertificateRefusal);

        Errors = errors;

        void Add(string key, Said? refusal)
        {
            if (refusal is not null)
                errors[key] = refusal.Text;
        }
    }

    /// <summary>
    /// What is wrong with the name. Absent, fine.
    ///
    /// Shown once the name has been typed at.
    /// </summary>
    private Said? WhatIsWrongWithTheName()
    {
        // Untouched names show nothing, so a fresh new-context dialog opens without errors.
        if (!Says(TheName))
            return null;

        var name = _name.Trim();

        if (name.Length == 0)
            return Say("ContextDialog_Empty");

        // Checks on the typed name come before the standing refusal, so an empty or taken name is
        // reported from the input itself.
        if (_taken.Contains(name))
            return Say("ContextDialog_Duplicate", name);

        // When the typed name passes, a standing EmptyName or DuplicateName refusal still shows
        // until the next keystroke. The refusal's Subject, when set, replaces the typed name in
        // the text.
        return Refused() switch
        {
            { Kind: ContextRefusalKind.EmptyName } => Say("ContextDialog_Empty"),
            { Kind: ContextRefusalKind.DuplicateName } r => Say("ContextDialog_Duplicate", r.Subject ?? name),
            _ => null,
        };
    }

    /// <summary>
    /// What is wrong with the name a new cluster is to be known as. Absent for one already made.
    /// </summary>
    private Said? WhatIsWrongWithTheClusterName()
    {
        // Nothing is checked while an existing cluster is picked, so switching back to existing
        // clears errors from the disabled name field.
        if (!_newCluster || !Says(TheClusterName))
            return null;

        var name = _clusterName.Trim();

        if (name.Length == 0)
            return Say("ContextDialog_ClusterName_Empty");

        if (_clusterNames.Contains(name))
            return Say("ContextDialog_ClusterName_Duplicate", name);

        // Mirrors the context name: local checks run first, then a standing EmptyClusterName or
        // DuplicateCluster refusal.
        return Refused() switch
        {
            { Kind: ContextRefusalKind.EmptyClusterName } => Say("ContextDialog_ClusterName_Empty"),
            { Kind: ContextRefusalKind.DuplicateCluster } r =>
                Say("ContextDialog_ClusterName_Duplicate", r.Subject ?? name),
            _ => null,
        };
    }

    /// <summary>
    /// What is wrong with the authority certificate. Absent, fine.
    /// </summary>
    private Said? WhatIsWrongWithTheAuthority()
    {
        // With no authority file named, there is nothing to refuse, whatever the rest of the form
        // says.
        if (!Says(TheAuthority) || AuthorityFile is null)
            return null;

        // These two cases are refused before any reading result is looked at: a file named for an
        // existing cluster, and a file named with verification off. Draft would not use the file
        // in either case.
        if (!_newCluster)
            return Say("ContextDialog_Authority_ExistingCluster");

        if (_insecure)
            return Say("ContextDialog_Authority_Insecure");

        // A reading's own refusal takes precedence. With no reading yet, or a reading without a
        // refusal, a standing UnreadableAuthority refusal still shows the not-a-certificate text.
        return _authority?.Refusal switch
        {
            CertificateFileRefusal.Unreadable => Say("ContextDialog_Authority_Unreadable"),
            CertificateFileRefusal.NotCertificates => Say("ContextDialog_Authority_NotACertificate"),
            _ when Refused() is { Kind: ContextRefusalKind.UnreadableAuthority } =>
                Say("ContextDialog_Authority_NotACertificate"),
            _ => null,
        };
    }

    /// <summary>
    /// What is wrong with the name a new user is to be known as. Absent for one already made.
    /// </summary>
    private Said? WhatIsWrongWithTheUserName()
    {
        // Same pattern as the cluster name: nothing while an existing user is picked, then empty,
        // taken, and standing refusals in that order.
        if (!_newUser || !Says(TheUserName))
            return null;

        var name = _userName.Trim();

        if (name.Length == 0)
            return Say("ContextDialog_UserName_Empty");

        if (_userNames.Contains(name))
            return Say("ContextDialog_UserName_Duplicate", name);

        // A standing DuplicateUser refusal names its Subject when it has one, and otherwise the
        // typed name.
        return Refused() switch
        {
            { Kind: ContextRefusalKind.EmptyUserName } => Say("ContextDialog_UserName_Empty"),
            { Kind: ContextRefusalKind.DuplicateUser } r =>
                Say("ContextDialog_UserName_Duplicate", r.Subject ?? name),
            _ => null,
        };
    }

    /// <summary>
    /// What is wrong with the certificate it names. Absent, fine.
    ///
    /// A certificate needs a new user, whatever reached here: an existing one had none asked of it.
    /// </summary>
    private Said? WhatIsWrongWithTheClientCertificate()
    {
        // Only checked when the field is touched and a client identity kind other than None is
        // chosen.
        if (!Says(TheClientCertificate) || _tls.ClientIdentity.Kind == ClientIdentityKind.None)
            return null;

        // Draft attaches a client certificate only for a new user, so an identity chosen alongside
        // an existing user is refused.
        if (!_newUser)
            return Say("ContextDialog_ClientCertificate_ExistingUser");

        // The path read from fills the messages of the file-related refusals. It is empty when
        // nothing has been read.
        var file = _clientCertificate?.File ?? string.Empty;

        // Each reading refusal maps to its own text key. No reading yet, or a reading without a
        // refusal, gives null.
        return _clientCertificate?.Refusal switch
        {
            TlsMaterialRefusal.FileMissing => Say("ContextDialog_ClientCertificate_FileMissing", file),
            TlsMaterialRefusal.FileUnreadable => Say("ContextDialog_ClientCertificate_FileUnreadable", file),
            TlsMaterialRefusal.NoCertificate => Say("ContextDialog_ClientCertificate_NoCertificate", file),
            TlsMaterialRefusal.Unreadable => Say("ContextDialog_ClientCertificate_NoKey", file),
            TlsMaterialRefusal.IdentityPasswordRefused =>
                Say("ContextDialog_ClientCertificate_PasswordRefused"),
            TlsMaterialRefusal.IdentityKeyDoesNotMatch =>
                Say("ContextDialog_ClientCertificate_KeyDoesNotMatch"),
            TlsMaterialRefusal.IdentityKeyNotEncrypted =>
                Say("ContextDialog_ClientCertificate_KeyNotEncrypted"),
            _ => null,
        };
    }

    /// <summary>
    /// Keeps the resource key next to the localized text, with arguments filling the resource's
    /// format placeholders.
    /// </summary>
    private Said Say(string key, params object[] arguments)
    {
        return new Said(key, Text[key, arguments].Value);
    }

    private static string? Worded(Said? said)
    {
        return said?.Text;
    }

    /// <summary>
    /// Takes in what is offered, alike on the first rendering and on a change of what is shown.
    /// </summary>
    private void MakeWhatIsOffered()
    {
        // Choices take precedence over Context. In edit mode the cluster and user name sets stay
        // empty, because no cluster or user is created there.
        Clusters = Options(Choices?.Clusters ?? Context?.Clusters ?? []);
        Users = Options(Choices?.Users ?? Context?.Users ?? []);
        FileOptions = Options(Choices?.Files ?? []);
        _taken = new HashSet<string>(Choices?.Contexts ?? Context?.OtherContexts ?? [], StringComparer.Ordinal);
        _clusterNames = new HashSet<string>(Choices?.Clusters ?? [], StringComparer.Ordinal);
        _userNames = new HashSet<string>(Choices?.Users ?? [], StringComparer.Ordinal);
    }

    /// <summary>
    /// Cancels before disposing, so queries still pending in TestAsync or ReadTheTlsAsync see the
    /// cancellation.
    /// </summary>
    public void Dispose()
    {
        _closing.Cancel();
        _closing.Dispose();
    }

    protected override void OnInitialized()
    {
        // New mode preselects the first cluster, user and file. With no clusters or users it
        // selects the new option instead, since the existing radio is then disabled.
        if (Choices is { } choices)
        {
            _cluster = choices.Clusters.Count >= 1 ? choices.Clusters[0] : string.Empty;
            _newCluster = choices.Clusters.Count == 0;
            _user = choices.Users.Count >= 1 ? choices.Users[0] : string.Empty;
            _newUser = choices.Users.Count == 0;
            _file = choices.Files.Count >= 1 ? choices.Files[0] : string.Empty;
        }
        else if (Context is { } context)
        {
            // In edit mode the name counts as touched from the start, so an empty or taken name
            // shows at once.
            _touched.Add(TheName);
            _name = context.Name;
            _cluster = context.Cluster;
            _user = context.User;
            _namespace = context.Namespace ?? string.Empty;
        }
    }

    /// <summary>
    /// Parameters can be set again with the same objects on any parent render. Reference checks
    /// decide whether anything is rebuilt, and Recheck runs only after an actual change.
    /// </summary>
    protected override void OnParametersSet()
    {
        var fresh = false;

        if (!ReferenceEquals(_offered, Choices ?? (object?)Context))
        {
            _offered = Choices ?? (object?)Context;
            MakeWhatIsOffered();
            fresh = true;
        }

        // A different refusal switches the standing refusal back on and touches the field it
        // names. Its text then shows even on a field not yet typed at.
        if (!ReferenceEquals(_refusal, Refusal))
        {
            _refusal = Refusal;
            _typedSinceTheRefusal = false;

            if (Refusal is { } refused)
            {
                // A refusal that names no field only resets the flag; its message has no field to
                // land on.
                var field = FieldOf(refused.Kind);

                if (field is not null)
                    _touched.Add(field);
            }

            fresh = true;
        }

        if (fresh)
            Recheck();
    }

    /// <summary>
    /// With both Choices and Context set, the new-context form is drawn. With neither set, nothing
    /// is drawn.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Choices is not null)
        {
            // Sequence numbers are fixed literals used by Blazor's diffing. The edit branch
            // continues from 23, so the two branches never share numbers.
            builder.OpenComponent<ConnectionDialog>(0);
            builder.AddComponentParameter(1, "Title", Text["ContextDialog_New_Title"].Value);
            builder.AddComponentParameter(2, "General", TheNewGeneral);
            builder.AddComponentParameter(3, "GeneralFields", NewFields);
            builder.AddComponentParameter(4, "Name", _name);
            builder.AddComponentParameter(5, "NameChanged", EventCallback.Factory.Create<string>(this, TypeTheName));
            builder.AddComponentParameter(6, "Tls", true);
            builder.AddComponentParameter(7, "TlsSettings", _tls);
            builder.AddComponentParameter(8, "TlsSettingsChanged", EventCallback.Factory.Create<ConnectionTls>(this, ChangeTheTls));
            builder.AddComponentParameter(9, "TlsPassword", _keyPassword);
            builder.AddComponentParameter(10, "TlsPasswordChanged", EventCallback.Factory.Create<string>(this, TypeTheKeyPassword));
            builder.AddComponentParameter(11, "TlsIdentities", ThePemOnly);
            builder.AddComponentParameter(12, "TlsRefused", _tlsRefused);
            builder.AddComponentParameter(13, "Errors", Errors);
            builder.AddComponentParameter(14, "FieldChanged", EventCallback.Factory.Create<string>(this, ChangeField));
            builder.AddComponentParameter(15, "OnTest", new Func<Task<ConnectionTestOutcome?>>(TestAsync));
            builder.AddComponentParameter(16, "RefusalText", new Func<string, string>(RefusalText));
            builder.AddComponentParameter(17, "OnSave", EventCallback.Factory.Create(this, AddAsync));
            builder.AddComponentParameter(18, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
            builder.AddComponentParameter(19, "Unavailable", UnavailableInTheDemo);
            builder.AddComponentParameter(20, "SizeKey", "context-new");
            builder.AddComponentParameter(21, "MinimumHeight", TheHeightOfTheNew);
            // The captured dialog is used afterwards to make it forget its last test outcome.
            builder.AddComponentReferenceCapture(22, dialog => _dialog = (ConnectionDialog)dialog);
            builder.CloseComponent();
            return;
        }

        if (Context is not null)
        {
            builder.OpenComponent<ConnectionDialog>(23);
            builder.AddComponentParameter(24, "Title", Text["ContextDialog_Title"].Value);
            builder.AddComponentParameter(25, "General", TheEditGeneral);
            builder.AddComponentParameter(26, "Name", _name);
            builder.AddComponentParameter(27, "NameChanged", EventCallback.Factory.Create<string>(this, TypeTheName));
            builder.AddComponentParameter(28, "Errors", Errors);
            builder.AddComponentParameter(29, "FieldChanged", EventCallback.Factory.Create<string>(this, ChangeField));
            builder.AddComponentParameter(30, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
            builder.AddComponentParameter(31, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
            builder.AddComponentParameter(32, "SizeKey", "context-edit");
            builder.AddComponentReferenceCapture(33, dialog => _dialog = (ConnectionDialog)dialog);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Maps a refusal kind to the key of the field that shows it. Any other kind returns null, and
    /// TestAsync reports such kinds as a test outcome instead.
    /// </summary>
    private static string? FieldOf(ContextRefusalKind kind)
    {
        return kind switch
        {
            ContextRefusalKind.EmptyName or ContextRefusalKind.DuplicateName => TheName,
            ContextRefusalKind.EmptyClusterName or ContextRefusalKind.DuplicateCluster =>
                TheClusterName,
            ContextRefusalKind.InvalidServer => TheServer,
            ContextRefusalKind.UnreadableAuthority => TheAuthority,
            ContextRefusalKind.EmptyUserName or ContextRefusalKind.DuplicateUser =>
                TheUserName,
            ContextRefusalKind.EmptyToken => TheToken,
            _ => null,
        };
    }

    /// <summary>
    /// Uri.TryCreate with Absolute rejects a bare host that has no scheme. The host check rejects a
    /// parsed HTTPS value whose host is empty.
    /// </summary>
    private static bool IsAnAddressOfHttps(string server)
    {
        return Uri.TryCreate(server.Trim(), UriKind.Absolute, out var uri)
            && uri.Scheme == Uri.UriSchemeHttps
            && uri.Host.Length > 0;
    }

    /// <summary>
    /// Each option uses the same string as both value and label.
    /// </summary>
    private static DropdownOption[] Options(IEnumerable<string> values)
    {
        return values.Select(value => new DropdownOption { Value = value, Label = value }).ToArray();
    }

    /// <summary>
    /// The TLS field enum's default value maps to the authority key, and every other value maps to
    /// the client certificate key.
    /// </summary>
    private static string FieldOf(TlsField field)
    {
        return field == default ? TheAuthority : TheClientCertificate;
    }

    /// <summary>
    /// The refusal still standing: the one that opened the dialog, until the client is typed at.
    /// </summary>
    private ContextRefusal? Refused()
    {
        // After the first keystroke in any text field, no refusal applies, even on fields that
        // were not typed at.
        return _typedSinceTheRefusal ? null : _refusal;
    }

    /// <summary>
    /// Whether the field is among those typed at, or offered a refusal that will be answered.
    /// </summary>
    private bool Says(string field)
    {
        // A field is touched once typed at, named by a refusal, or passed to Check.
        return _touched.Contains(field);
    }

    /// <summary>
    /// Used by text fields. It marks the field touched, ends the standing refusal, rechecks, and
    /// makes the dialog forget its last test outcome.
    /// </summary>
    private void Typed(string field)
    {
        _touched.Add(field);
        _typedSinceTheRefusal = true;
        Recheck();
        _dialog?.ForgetTest();
    }

    /// <summary>
    /// Something else was typed at.
    /// </summary>
    private void Changed()
    {
        Recheck();
        _dialog?.ForgetTest();
    }

    private void TypeTheName(string name)
    {
        _name = name;
        Typed(TheName);
    }

    /// <summary>
    /// The dialog reports a field key on each change. The name is skipped because TypeTheName
    /// already handles it. Any other key that does not match a TLS form field does nothing.
    /// </summary>
    private void ChangeField(string key)
    {
        if (key == TheName)
            return;

        foreach (var field in Enum.GetValues<TlsField>())
        {
            if (key != ConnectionDialogFields.Of(field))
                continue;

            // A new list replaces the old one and keeps every TLS refusal that belongs to another
            // field.
            var left = new List<TlsRefusal>(_tlsRefused.Count);
            foreach (var refused in _tlsRefused)
            {
                if (refused.Field != field)
                    left.Add(refused);
            }
            _tlsRefused = left;

            // Typing in the authority or client certificate part of the TLS form touches the
            // matching key and ends the standing refusal.
            Typed(FieldOf(field));
        }
    }

    private void ChangeTheTls(ConnectionTls tls)
    {
        // Old and new settings are compared before the swap to decide which cached reading is
        // stale. A changed CA file list drops the authority reading. A changed identity or
        // password need drops the client certificate reading.
        if (!tls.CaFiles.SequenceEqual(_tls.CaFiles, StringComparer.Ordinal))
            _authority = null;

        if (tls.ClientIdentity != _tls.ClientIdentity || tls.NeedsPassword != _tls.NeedsPassword)
            _clientCertificate = null;

        _tls = tls;
        Recheck();
    }

    /// <summary>
    /// The key password is sent with the client certificate read, so the cached reading is dropped.
    /// </summary>
    private void TypeTheKeyPassword(string password)
    {
        _keyPassword = password;
        _clientCertificate = null;
        Recheck();
    }

    private void ChooseTheCluster(string cluster)
    {
        _cluster = cluster;
        Changed();
    }

    private void ChooseTheUser(string user)
    {
        _user = user;
        Changed();
    }

    /// <summary>
    /// The namespace feeds no refusal, so no recheck is needed; the same holds for the file choice.
    /// </summary>
    private void TypeTheNamespace(string value)
    {
        _namespace = value;
    }

    private void ChooseTheFile(string file)
    {
        _file = file;
    }

    /// <summary>
    /// Switching between existing and new changes which refusals apply, hence the recheck. The
    /// radio itself touches no field.
    /// </summary>
    private void ChooseAnExistingCluster()
    {
        _newCluster = false;
        Changed();
    }

    private void ChooseANewCluster()
    {
        _newCluster = true;
        Changed();
    }

    private void ChooseAnExistingUser()
    {
        _newUser = false;
        Changed();
    }

    private void ChooseANewUser()
    {
        _newUser = true;
        Changed();
    }

    private void TypeTheClusterName(string name)
    {
        _clusterName = name;
        Typed(TheClusterName);
    }

    private void TypeTheServer(string server)
    {
        _server = server;
        Typed(TheServer);
    }

    /// <summary>
    /// With verification turned off, a named authority file is refused and its PEM is kept out of
    /// the draft.
    /// </summary>
    private void TurnTheVerification(bool insecure)
    {
        _insecure = insecure;
        Changed();
    }

    private void TypeTheUserName(string name)
    {
        _userName = name;
        Typed(TheUserName);
    }

    private void TypeTheToken(string token)
    {
        _token = token;
        Typed(TheToken);
    }

    /// <summary>
    /// Whether the TLS form is filled in as it is.
    /// </summary>
    private bool CheckTheTls()
    {
        // The settings are used only to see whether a password is needed, alongside the refusals.
        // A needed but empty key password adds a Required refusal on the client certificate. The
        // method returns true only when no refusals are left.
        ConnectionTls.TryCreate(_tls, out var tls, out var refused);
        var left = refused.ToList();

        if (tls is not null && tls.NeedsPassword && string.IsNullOrEmpty(_keyPassword))
            left.Add(new TlsRefusal { Field = TlsField.ClientCertificate, Reason = TlsRefusalReason.Required });

        _tlsRefused = left;

        return left.Count == 0;
    }

    /// <summary>
    /// Reads what a file names, when it was chosen by path and is not known yet.
    ///
    /// A file that will not be read is answered at Add and Test, where it can be shown; one
    /// already read is kept, so nothing is read twice.
    /// </summary>
    private async Task ReadTheTlsAsync()
    {
        // Reads the authority only for a new, verified cluster that names a file and has no cached
        // reading. The result is cached even when it carries a refusal.
        if (_newCluster && !_insecure && AuthorityFile is { } path && _authority is null)
        {
            _authority = await Dispatcher.QueryAsync(
                new ReadCertificateFile { Path = path },
                _closing.Token);
        }

        // Reads a PEM client identity for a new user. The key password is passed only when the
        // settings need one.
        if (_newUser && _tls.ClientIdentity.Kind == ClientIdentityKind.Pem
            && _clientCertificate is null)
        {
            _clientCertificate = await Dispatcher.QueryAsync(
                new ReadClientCertificate
                {
                    Identity = _tls.ClientIdentity,
                    Password = _tls.NeedsPassword ? _keyPassword : null,
                },
                _closing.Token);
        }
    }

    /// <summary>
    /// Touches the given fields first, so their errors show even if never typed at. It then fails
    /// if any of them has an error.
    /// </summary>
    private bool Check(params string[] fields)
    {
        _touched.UnionWith(fields);
        Recheck();
        foreach (var field in fields)
        {
            if (Errors.ContainsKey(field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// TLS files are read only when the TLS form is filled in. Check still runs when it isn't, so
    /// field errors appear next to the TLS refusals, and the result is false either way.
    /// </summary>
    private async Task<bool> CheckAllAsync(params string[] fields)
    {
        var tlsFilled = CheckTheTls();
        if (tlsFilled)
            await ReadTheTlsAsync();

        // Listing every field is harmless, because fields that don't apply return no refusal. The
        // cluster name with an existing cluster is one example.
        return Check([.. fields, TheClusterName, TheServer, TheAuthority, TheUserName, TheToken, TheClientCertificate]) && tlsFilled;
    }

    private ContextDraft Draft()
    {
        // Built from trimmed input, with new cluster and user names replacing the picked ones. The
        // token may be an empty string, and a blank namespace becomes null.
        return new ContextDraft
        {
            Name = _name.Trim(),
            Cluster = _newCluster ? _clusterName.Trim() : _cluster,
            NewCluster = _newCluster
                ? new ClusterDraft
                {
                    Server = _server.Trim(),
                    CertificateAuthority = _insecure ? null : _authority?.Pem,
                    InsecureSkipTlsVerify = _insecure,
                }
                : null,
            User = _newUser ? _userName.Trim() : _user,
            Token = _newUser ? _token.Trim() : null,
            ClientCertificate = _newUser ? _clientCertificate?.Certificate : null,
            Namespace = string.IsNullOrWhiteSpace(_namespace) ? null : _namespace.Trim(),
            File = _file,
        };
    }

    /// <summary>
    /// Returns null when the test could not run or when nothing should show as a test result. The
    /// dialog receives a reached or refused outcome only from a reply.
    /// </summary>
    private async Task<ConnectionTestOutcome?> TestAsync()
    {
        // Test checks every field except the context name.
        if (!await CheckAllAsync())
        {
            // The test is the connection dialog's own event, so the errors are drawn from here.
            StateHasChanged();
            return null;
        }

        ContextTest? reply;
        try
        {
            // The draft is sent with the closing token. Cancellation caused by Dispose returns
            // null, and any other exception propagates.
            reply = await Dispatcher.QueryAsync(
                new TestNewContext { Context = Draft() },
                _closing.Token);
        }
        catch (OperationCanceledException) when (_closing.IsCancellationRequested)
        {
            return null;
        }

        // Cases are tried in order: a version means the cluster was reached, and a connection
        // refusal is passed on. A refusal with a field is shown on that field, and any other
        // refusal becomes a coded outcome.
        switch (reply)
        {
            case { Version: { } version }:
                return ConnectionTestOutcome.Reached(version);
            case { Connection: { } connection }:
                return ConnectionTestOutcome.Refused(connection);
            case { Refusal: { } refusal } when FieldOf(refusal.Kind) is { } field:
                // Makes the test's refusal the standing one, as OnParametersSet does for a
                // parameter. It then redraws, because this runs from the dialog's event.
                _refusal = refusal;
                _typedSinceTheRefusal = false;
                _touched.Add(field);
                Recheck();
                StateHasChanged();
                return null;
            case { Refusal: { } refusal }:
                // Kept for RefusalText, which the dialog calls with the code produced below.
                _testSubject = refusal.Subject;
                // Three kinds get their own codes. Any other kind passes its enum name, which
                // RefusalText hands to the shared refusal texts.
                var code = refusal.Kind switch
                {
                    ContextRefusalKind.UnreadableFile => TheUnreadableFile,
                    ContextRefusalKind.UnknownCluster => TheUnknownCluster,
                    ContextRefusalKind.UnknownUser => TheUnknownUser,
                    var other => other.ToString(),
                };
                return ConnectionTestOutcome.Refused(ConnectionRefusal.Other(code));
            default:
                return null;
        }
    }

    /// <summary>
    /// Turns codes from TestAsync back into text using the last test subject, or an empty string
    /// when there is none.
    /// </summary>
    private string RefusalText(string code)
    {
        return code switch
        {
            TheUnreadableFile => Text["ContextDialog_Test_Unreadable", _testSubject ?? string.Empty].Value,
            TheUnknownCluster => Text["ContextDialog_Test_UnknownCluster", _testSubject ?? string.Empty].Value,
            TheUnknownUser => Text["ContextDialog_Test_UnknownUser", _testSubject ?? string.Empty].Value,
            _ => Refusals.Other(code),
        };
    }

    /// <summary>
    /// Add checks the name along with every other field. Only a passing check invokes OnAdd, with a
    /// draft that includes any TLS reading just done.
    /// </summary>
    private async Task AddAsync()
    {
        if (!await CheckAllAsync(TheName))
            return;

        await OnAdd.InvokeAsync(new AddContext { Context = Draft() });
    }

    /// <summary>
    /// Edit mode checks only the name, since cluster and user come from dropdowns. The original
    /// name goes out as Context and the new trimmed name as Name.
    /// </summary>
    private Task SaveAsync()
    {
        if (!Check(TheName) || Context is not { } context)
            return Task.CompletedTask;

        return OnSave.InvokeAsync(new EditContext
        {
            Context = context.Name,
            Name = _name.Trim(),
            Cluster = _cluster,
            User = _user,
            Namespace = string.IsNullOrWhiteSpace(_namespace) ? null : _namespace.Trim(),
        });
    }

    /// <summary>
    /// The new-context body has a cluster group and a user group, each with an existing-or-new
    /// radio pair, followed by namespace and file. Controls for the unselected option stay rendered
    /// but disabled.
    /// </summary>
    private RenderFragment TheNewGeneral => content =>
    {
        content.OpenComponent<DialogGroup>(0);
        content.AddComponentParameter(1, "Title", Text["ContextDialog_ClusterGroup"].Value);
        content.AddAttribute(2, "ChildContent", (RenderFragment)(group =>
        {
            group.OpenComponent<FieldGroupItem>(0);
            group.AddComponentParameter(1, "Column", FieldGroupColumn.Controls);
            group.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(0, "div");
                item.AddAttribute(1, "class", "context-dialog-choice");
                item.OpenComponent<RadioButton>(2);
                item.AddComponentParameter(3, "data-field", "existing-cluster");
                item.AddComponentParameter(4, "Label", Text["ContextDialog_Existing"].Value);
                item.AddComponentParameter(5, "Name", _clusterGroup);
                item.AddComponentParameter(6, "Checked", !_newCluster);
                // Choices is non-null here because this fragment is passed only in the new-context
                // branch. With no clusters, the existing option cannot be chosen.
                item.AddComponentParameter(7, "Disabled", Choices!.Clusters.Count == 0);
                item.AddComponentParameter(8, "OnSelect", EventCallback.Factory.Create(this, ChooseAnExistingCluster));
                item.CloseComponent();
                item.CloseElement();
            }));
            group.CloseComponent();

            group.OpenComponent<FieldGroupItem>(3);
            group.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(0, "div");
                item.AddAttribute(1, "class", "context-dialog-choice-field");
                item.OpenElement(2, "label");
                item.AddAttribute(3, "class", "visually-hidden");
                item.AddAttribute(4, "for", _clusterId);
                item.AddContent(5, Text["ContextDialog_ExistingCluster"].Value);
                item.CloseElement();
                item.OpenComponent<Dropdown>(6);
                item.AddComponentParameter(7, "data-field", "cluster");
                item.AddComponentParameter(8, "Id", _clusterId);
                item.AddComponentParameter(9, "Options", Clusters);
                item.AddComponentParameter(10, "Value", _cluster);
                item.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseTheCluster));
                item.AddComponentParameter(12, "Label", Text["ContextDialog_ExistingCluster"].Value);
                // Disabled while a new cluster is chosen. _cluster keeps its value in case the
                // user switches back.
                item.AddComponentParameter(13, "Disabled", _newCluster);
                item.CloseComponent();
                item.CloseElement();
            }));
            group.CloseComponent();

            group.OpenComponent<RadioButton>(5);
            group.AddComponentParameter(6, "data-field", "new-cluster");
            group.AddComponentParameter(7, "Label", Text["ContextDialog_NewCluster"].Value);
            group.AddComponentParameter(8, "Name", _clusterGroup);
            group.AddComponentParameter(9, "Checked", _newCluster);
            group.AddComponentParameter(10, "OnSelect", EventCallback.Factory.Create(this, ChooseANewCluster));
            group.CloseComponent();

            group.OpenComponent<LabelledInput>(11);
            group.AddComponentParameter(12, "Label", Text["ContextDialog_Name"].Value);
            group.AddComponentParameter(13, "For", _clusterNameId);
            group.AddComponentParameter(14, "Indented", true);
            group.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<TextField>(0);
                item.AddComponentParameter(1, "data-field", TheClusterName);
                item.AddComponentParameter(2, "data-refusal", ClusterNameRefusal?.Key);
                item.AddComponentParameter(3, "Id", _clusterNameId);
                item.AddComponentParameter(4, "Label", Text["ContextDialog_Name_Name"].Value);
                item.AddComponentParameter(5, "Value", _clusterName);
                item.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeTheClusterName));
                item.AddComponentParameter(7, "Error", Worded(ClusterNameRefusal));
                // Both the refusal key and its text are null when the field has no refusal.
                item.AddComponentParameter(8, "Disabled", !_newCluster);
                item.AddComponentReferenceCapture(9, @field => _clusterNameField = (TextField)@field);
                item.CloseComponent();
            }));
            group.CloseComponent();

            group.OpenComponent<LabelledInput>(16);
            group.AddComponentParameter(17, "Label", Text["ContextDialog_Server"].Value);
            group.AddComponentParameter(18, "For", _serverId);
            group.AddComponentParameter(19, "Indented", true);
            group.AddAttribute(20, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<TextField>(0);
                item.AddComponentParameter(1, "data-field", TheServer);
                item.AddComponentParameter(2, "data-refusal", ServerRefusal?.Key);
                item.AddComponentParameter(3, "Id", _serverId);
                item.AddComponentParameter(4, "Label", Text["ContextDialog_Server_Name"].Value);
                item.AddComponentParameter(5, "Value", _server);
                item.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeTheServer));
                item.AddComponentParameter(7, "Placeholder", Text["ContextDialog_Server_Placeholder"].Value);
                item.AddComponentParameter(8, "Error", Worded(ServerRefusal));
                item.AddComponentParameter(9, "Disabled", !_newCluster);
                item.AddComponentReferenceCapture(10, @field => _serverField = (TextField)@field);
                item.CloseComponent();
            }));
            group.CloseComponent();

            group.OpenComponent<FieldGroupItem>(21);
            group.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Checkbox>(0);
                item.AddComponentParameter(1, "data-field", "insecure");
                item.AddComponentParameter(2, "Label", Text["ContextDialog_Insecure"].Value);
                item.AddComponentParameter(3, "Hint", Text["ContextDialog_Insecure_Hint"].Value);
                item.AddComponentParameter(4, "Checked", _insecure);
                item.AddComponentParameter(5, "CheckedChanged", EventCallback.Factory.Create<bool>(this, TurnTheVerification));
                item.AddComponentParameter(6, "Disabled", !_newCluster);
                item.CloseComponent();

                // The authority has no text field here, so its refusal is drawn as an alert under
                // the insecure checkbox.
                if (AuthorityRefusal is { } refusal)
                {
                    item.OpenElement(7, "div");
                    item.AddAttribute(8, "class", "context-dialog-tls-error");
                    item.AddAttribute(9, "role", "alert");
                    item.OpenComponent<Hint>(10);
                    item.AddComponentParameter(11, "data-message", refusal.Key);
                    item.AddComponentParameter(12, "Text", Worded(refusal));
                    item.AddComponentParameter(13, "Status", HintStatus.Error);
                    item.CloseComponent();
                    item.CloseElement();
                }
            }));
            group.CloseComponent();
        }));
        content.CloseComponent();

        content.OpenComponent<DialogGroup>(3);
        content.AddComponentParameter(4, "Title", Text["ContextDialog_UserGroup"].Value);
        content.AddAttribute(5, "ChildContent", (RenderFragment)(group =>
        {
            group.OpenComponent<FieldGroupItem>(0);
            group.AddComponentParameter(1, "Column", FieldGroupColumn.Controls);
            group.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(0, "div");
                item.AddAttribute(1, "class", "context-dialog-choice");
                item.OpenComponent<RadioButton>(2);
                item.AddComponentParameter(3, "data-field", "existing-user");
                item.AddComponentParameter(4, "Label", Text["ContextDialog_Existing"].Value);
                item.AddComponentParameter(5, "Name", _userGroup);
                item.AddComponentParameter(6, "Checked", !_newUser);
                item.AddComponentParameter(7, "Disabled", Choices!.Users.Count == 0);
                item.AddComponentParameter(8, "OnSelect", EventCallback.Factory.Create(this, ChooseAnExistingUser));
                item.CloseComponent();
                item.CloseElement();
            }));
            group.CloseComponent();

            group.OpenComponent<FieldGroupItem>(3);
            group.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(0, "div");
                item.AddAttribute(1, "class", "context-dialog-choice-field");
                item.OpenElement(2, "label");
                item.AddAttribute(3, "class", "visually-hidden");
                item.AddAttribute(4, "for", _userId);
                item.AddContent(5, Text["ContextDialog_ExistingUser"].Value);
                item.CloseElement();
                item.OpenComponent<Dropdown>(6);
                item.AddComponentParameter(7, "data-field", "user");
                item.AddComponentParameter(8, "Id", _userId);
                item.AddComponentParameter(9, "Options", Users);
                item.AddComponentParameter(10, "Value", _user);
                item.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseTheUser));
                item.AddComponentParameter(12, "Label", Text["ContextDialog_ExistingUser"].Value);
                item.AddComponentParameter(13, "Disabled", _newUser);
                item.CloseComponent();
                item.CloseElement();
            }));
            group.CloseComponent();

            group.OpenComponent<RadioButton>(5);
            group.AddComponentParameter(6, "data-field", "new-user");
            group.AddComponentParameter(7, "Label", Text["ContextDialog_NewUser"].Value);
            group.AddComponentParameter(8, "Name", _userGroup);
            group.AddComponentParameter(9, "Checked", _newUser);
            group.AddComponentParameter(10, "OnSelect", EventCallback.Factory.Create(this, ChooseANewUser));
            group.CloseComponent();

            group.OpenComponent<LabelledInput>(11);
            group.AddComponentParameter(12, "Label", Text["ContextDialog_Name"].Value);
            group.AddComponentParameter(13, "For", _userNameId);
            group.AddComponentParameter(14, "Indented", true);
            group.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<TextField>(0);
                item.AddComponentParameter(1, "data-field", TheUserName);
                item.AddComponentParameter(2, "data-refusal", UserNameRefusal?.Key);
                item.AddComponentParameter(3, "Id", _userNameId);
                item.AddComponentParameter(4, "Label", Text["ContextDialog_Name_Name"].Value);
                item.AddComponentParameter(5, "Value", _userName);
                item.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeTheUserName));
                item.AddComponentParameter(7, "Error", Worded(UserNameRefusal));
                item.AddComponentParameter(8, "Disabled", !_newUser);
                item.AddComponentReferenceCapture(9, @field => _userNameField = (TextField)@field);
                item.CloseComponent();
            }));
            group.CloseComponent();

            group.OpenComponent<LabelledInput>(16);
            group.AddComponentParameter(17, "Label", Text["ContextDialog_Token"].Value);
            group.AddComponentParameter(18, "For", _tokenId);
            group.AddComponentParameter(19, "Indented", true);
            group.AddAttribute(20, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<TextField>(0);
                item.AddComponentParameter(1, "data-field", TheToken);
                item.AddComponentParameter(2, "data-refusal", TokenRefusal?.Key);
                item.AddComponentParameter(3, "Id", _tokenId);
                item.AddComponentParameter(4, "Label", Text["ContextDialog_Token_Name"].Value);
                item.AddComponentParameter(5, "Value", _token);
                item.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeTheToken));
                // The password type masks the token as it is typed.
                item.AddComponentParameter(7, "Type", TextFieldType.Password);
                item.AddComponentParameter(8, "Hint", Text["ContextDialog_Token_Hint"].Value);
                item.AddComponentParameter(9, "Error", Worded(TokenRefusal));
                item.AddComponentParameter(10, "Disabled", !_newUser);
                item.AddComponentReferenceCapture(11, @field => _tokenField = (TextField)@field);
                item.CloseComponent();

                // The client certificate refusal is drawn as an alert under the token field.
                if (ClientCertificateRefusal is { } refusal)
                {
                    item.OpenElement(12, "div");
                    item.AddAttribute(13, "class", "context-dialog-tls-error");
                    item.AddAttribute(14, "role", "alert");
                    item.OpenComponent<Hint>(15);
                    item.AddComponentParameter(16, "data-message", refusal.Key);
                    item.AddComponentParameter(17, "Text", Worded(refusal));
                    item.AddComponentParameter(18, "Status", HintStatus.Error);
                    item.CloseComponent();
                    item.CloseElement();
                }
            }));
            group.CloseComponent();
        }));
        content.CloseComponent();

        content.OpenComponent<LabelledInput>(6);
        content.AddComponentParameter(7, "Label", Text["ContextDialog_Namespace"].Value);
        content.AddComponentParameter(8, "For", _namespaceId);
        content.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<TextField>(0);
            item.AddComponentParameter(1, "data-field", "namespace");
            item.AddComponentParameter(2, "Id", _namespaceId);
            item.AddComponentParameter(3, "Label", Text["ContextDialog_Namespace_Name"].Value);
            item.AddComponentParameter(4, "Value", _namespace);
            item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeTheNamespace));
            item.AddComponentParameter(6, "Placeholder", Text["ContextDialog_Namespace_Placeholder"].Value);
            item.CloseComponent();
        }));
        content.CloseComponent();

        // Offers only the files listed in Choices. In edit mode the file appears as a hint
        // instead.
        content.OpenComponent<LabelledInput>(10);
        content.AddComponentParameter(11, "Label", Text["ContextDialog_File_Choice"].Value);
        content.AddComponentParameter(12, "For", _fileId);
        content.AddAttribute(13, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Dropdown>(0);
            item.AddComponentParameter(1, "data-field", "file");
            item.AddComponentParameter(2, "Id", _fileId);
            item.AddComponentParameter(3, "Options", FileOptions);
            item.AddComponentParameter(4, "Value", _file);
            item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseTheFile));
            item.AddComponentParameter(6, "Label", Text["ContextDialog_File_Choice"].Value);
            item.CloseComponent();
        }));
        content.CloseComponent();
    };

    /// <summary>
    /// The edit body has cluster and user dropdowns, the namespace field, and a hint naming the
    /// context's file path.
    /// </summary>
    private RenderFragment TheEditGeneral => content =>
    {
        content.OpenComponent<LabelledInput>(0);
        content.AddComponentParameter(1, "Label", Text["ContextDialog_Cluster"].Value);
        content.AddComponentParameter(2, "For", _clusterId);
        content.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Dropdown>(0);
            item.AddComponentParameter(1, "data-field", "cluster");
            item.AddComponentParameter(2, "Id", _clusterId);
            item.AddComponentParameter(3, "Options", Clusters);
            item.AddComponentParameter(4, "Value", _cluster);
            item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseTheCluster));
            item.AddComponentParameter(6, "Label", Text["ContextDialog_Cluster"].Value);
            item.CloseComponent();
        }));
        content.CloseComponent();

        content.OpenComponent<LabelledInput>(4);
        content.AddComponentParameter(5, "Label", Text["ContextDialog_User"].Value);
        content.AddComponentParameter(6, "For", _userId);
        content.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Dropdown>(0);
            item.AddComponentParameter(1, "data-field", "user");
            item.AddComponentParameter(2, "Id", _userId);
            item.AddComponentParameter(3, "Options", Users);
            item.AddComponentParameter(4, "Value", _user);
            item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseTheUser));
            item.AddComponentParameter(6, "Label", Text["ContextDialog_User"].Value);
            item.CloseComponent();
        }));
        content.CloseComponent();

        content.OpenComponent<LabelledInput>(8);
        content.AddComponentParameter(9, "Label", Text["ContextDialog_Namespace"].Value);
        content.AddComponentParameter(10, "For", _namespaceId);
        content.AddAttribute(11, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<TextField>(0);
            item.AddComponentParameter(1, "data-field", "namespace");
            item.AddComponentParameter(2, "Id", _namespaceId);
            item.AddComponentParameter(3, "Label", Text["ContextDialog_Namespace_Name"].Value);
            item.AddComponentParameter(4, "Value", _namespace);
            item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeTheNamespace));
            item.AddComponentParameter(6, "Placeholder", Text["ContextDialog_Namespace_Placeholder"].Value);
            item.CloseComponent();
        }));
        content.CloseComponent();

        content.OpenComponent<FieldGroupItem>(12);
        content.AddAttribute(13, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenElement(0, "div");
            item.AddAttribute(1, "class", "context-dialog-file");
            item.OpenComponent<Hint>(2);
            item.AddComponentParameter(3, "data-message", "ContextDialog_File");
            // Context is non-null here because this fragment is passed only in the edit branch.
            item.AddComponentParameter(4, "data-file", Context!.Path);
            item.AddComponentParameter(5, "Text", Text["ContextDialog_File", Context.Path].Value);
            item.CloseComponent();
            item.CloseElement();
        }));
        content.CloseComponent();
    };

    /// <summary>
    /// Pairs a resource key with its localized text.
    /// </summary>
    private sealed record Said(string Key, string Text);
}
