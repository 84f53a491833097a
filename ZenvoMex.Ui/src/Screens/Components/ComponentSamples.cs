/*
 * Renders a gallery page of interactive component samples, grouped into sections for banners,
 * notifications, alerts, dialogs, a cluster list, a main toolbar, a popup, a context menu and a
 * status bar. Event callbacks only change private fields, and ShowTheSamples copies those fields
 * into one ObservedState per section. Each section is drawn inside an ObservedRegion bound to its
 * state. The section bodies read the fields directly, so each state tuple acts as the signal that
 * decides which regions redraw, not as the data they draw. Fixed sample data, such as the
 * clusters, the namespaces and the names to delete, lives in static members. Derived lists, such
 * as the cluster rows and the popup cells, are cached per instance against the fields they depend
 * on.
 */
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Components;

/// <summary>
/// The samples of the Telnerix components.
/// </summary>
public class ComponentSamples : SamplesOfThePage
{
    /// <summary>
    /// Added as a valueless attribute to every element this class writes by hand, so the page's
    /// scoped style rules can match those elements. Components rendered inside a section do not
    /// receive it from here.
    /// </summary>
    private const string CssScope = "b-inhmltdxlh";

    /// <summary>
    /// The texts of the page.
    /// </summary>
    [Inject] private IStringLocalizer<ComponentsScreen> Text { get; set; } = null!;

    /// <summary>
    /// There is one observed state per section, and each holds only the fields that section draws.
    /// A change to a field used by another section therefore leaves this section's tuple as it was.
    /// </summary>
    private readonly ObservedState<bool> _banners = new(false);
    /// <summary>
    /// Pairs whether the notification stack is shown with whether the error notice is expanded.
    /// </summary>
    private readonly ObservedState<(bool Shown, bool Expanded)> _notifications = new(default);
    private readonly ObservedState<(AlertKind? Open, bool Asking, bool NotAskingAgain)> _alerts = new(default);
    /// <summary>
    /// The three kinds of dialog sample are tracked separately, so opening one kind does not clear
    /// another.
    /// </summary>
    private readonly ObservedState<(DialogSample? Open, DeletionSample? Deleting, ScaleSample? Scaling)> _dialogs = new(default);
    private readonly ObservedState<string?> _clusters = new(default);
    private readonly ObservedState<(string Cluster, string Namespace)> _toolbar = new(default);
    /// <summary>
    /// Includes _namespace because the popup's lines mark the current namespace as checked.
    /// </summary>
    private readonly ObservedState<(bool Open, string Search, string? Namespace)> _popupShown = new(default);
    /// <summary>
    /// Holds the client position of the last right-click, which is null while the menu is closed,
    /// together with the key of the last line picked.
    /// </summary>
    private readonly ObservedState<((double X, double Y)? Position, string? Chosen)> _menuShown = new(default);
    /// <summary>
    /// Holds the same pair as _toolbar because the status bar shows the cluster and the namespace
    /// too. A separate state object lets this region be driven on its own.
    /// </summary>
    private readonly ObservedState<(string Cluster, string Namespace)> _status = new(default);
    /// <summary>
    /// A random prefix in the "N" format of 32 hex digits without hyphens. It makes the status bar
    /// keys, and the namespace anchor built from them, differ between two instances of this
    /// component on one page.
    /// </summary>
    private readonly string _statusBar = $"components-status-{Guid.NewGuid():N}";
    /// <summary>
    /// These plain fields hold the live sample state that the callbacks change. A region only sees
    /// such a change once ShowTheSamples copies it into the observed states above.
    /// </summary>
    private bool _detailed;
    private bool _notified = true;
    private bool _errorExpanded;
    private AlertKind? _alert;
    private bool _asking;
    private bool _notAskingAgain;
    private DialogSample? _dialog;
    private DeletionSample? _deletion;
    private ScaleSample? _scaling;
    /// <summary>
    /// Starts at kind-dev, the first sample context, so the cluster list opens with a row selected;
    /// null means that no row is selected.
    /// </summary>
    private string? _selected = "kind-dev";
    private bool _popup;
    private (double X, double Y)? _menu;
    private string? _chosen;
    /// <summary>
    /// _cluster and _namespace are shared by the toolbar, the popup and the status bar. A choice
    /// made in any of them therefore reaches all three once ShowTheSamples pushes the new pair.
    /// </summary>
    private string _cluster = "kind-dev";
    private string _namespace = "default";
    /// <summary>
    /// The popup's search text. Its empty starting value matches every namespace, because every
    /// string contains the empty string.
    /// </summary>
    private string _popupSearch = string.Empty;

    /// <summary>
    /// The sections of the page first.
    /// </summary>
    protected override void OnInitialized() => ShowTheSamples();

    /// <summary>
    /// Shows the current state of the samples.
    /// </summary>
    protected override void ShowTheSamples()
    {
        // Each Set call replaces a whole tuple. A field that a region reads but that is left out
        // of its tuple would not, by itself, cause that region to redraw.
        _banners.Set(_detailed);
        _notifications.Set((_notified, _errorExpanded));
        _alerts.Set((_alert, _asking, _notAskingAgain));
        _dialogs.Set((_dialog, _deletion, _scaling));
        _clusters.Set(_selected);
        _toolbar.Set((_cluster, _namespace));
        _popupShown.Set((_popup, _popupSearch, _namespace));
        _menuShown.Set((_menu, _chosen));
        // Takes the same pair as _toolbar, so a cluster or namespace chosen in the toolbar also
        // refreshes the status bar.
        _status.Set((_cluster, _namespace));
    }

    /// <summary>
    /// Every section sits in a region of its own, redrawn only when its state changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Regions are spaced ten sequence numbers apart at this level because Region uses its base
        // number through base plus three. Inside each fragment the numbers start again at zero:
        // OpenGroup takes 0 to 7 and the section body starts at 10. The lambdas ignore their shown
        // argument and read the fields instead.
        Region(builder, 0, _banners, shown => content =>
        {
            // OpenGroup leaves the section element open. The last CloseElement of this fragment
            // closes it, after the div opened just below has been closed.
            OpenGroup(content, "data-banners", Text["Components_Banners"].Value);
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "components-stack");
            content.AddAttribute(12, CssScope);
            content.OpenComponent<Banner>(13);
            // The four banners show inline and non-inline variants of an error and a warning. Only
            // the last banner changes at runtime, through its Detail and Actions.
            content.AddComponentParameter(14, "Kind", BannerKind.Error);
            content.AddComponentParameter(15, "Inline", true);
            content.AddComponentParameter(16, "Text", Text["Components_Banner_Error"].Value);
            content.AddComponentParameter(17, "Detail", Text["Components_Banner_Detail"].Value);
            content.CloseComponent();
            content.OpenComponent<Banner>(18);
            content.AddComponentParameter(19, "Kind", BannerKind.Warning);
            content.AddComponentParameter(20, "Inline", true);
            content.AddComponentParameter(21, "Text", Text["Components_Banner_Warning"].Value);
            content.CloseComponent();
            content.OpenComponent<Banner>(22);
            content.AddComponentParameter(23, "Kind", BannerKind.Error);
            content.AddComponentParameter(24, "Text", Text["Components_Banner_Error"].Value);
            content.CloseComponent();
            content.OpenComponent<Banner>(25);
            content.AddComponentParameter(26, "Kind", BannerKind.Warning);
            content.AddComponentParameter(27, "Text", Text["Components_Banner_Warning"].Value);
            // Detail is null while _detailed is false. The Show and Hide links below set that
            // flag, which feeds _banners.
            content.AddComponentParameter(28, "Detail", _detailed ? Text["Components_Banner_Detail"].Value : null);
            // Actions is a nested fragment with its own sequence numbers, starting at zero.
            content.AddComponentParameter(29, "Actions", (RenderFragment)(links =>
            {
                links.OpenComponent<Link>(0);
                links.AddComponentParameter(1, "Label", Text["Components_Banner_Show"].Value);
                links.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, () => _detailed = true));
                links.CloseComponent();
                links.OpenComponent<Link>(3);
                links.AddComponentParameter(4, "Label", Text["Components_Banner_Hide"].Value);
                links.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, () => _detailed = false));
                links.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
        });

        Region(builder, 10, _notifications, shown => content =>
        {
            OpenGroup(content, "data-notifications", Text["Components_Notifications"].Value);
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "components-notifications");
            content.AddAttribute(12, CssScope);
            // While _notified is false, the stack is replaced by a link that brings it back.
            // Closing either notification hides the whole stack, because OnClose ignores which key
            // was closed.
            if (_notified)
            {
                content.OpenComponent<NotificationStack>(13);
                content.AddComponentParameter(14, "Items", Notices);
                // Keeps _errorExpanded in step with the stack, so Notices rebuilds the error item
                // with the same Expanded value on the next draw.
                content.AddComponentParameter(15, "ExpandedChanged", EventCallback.Factory.Create<NotificationExpansion>(this, Expand));
                content.AddComponentParameter(16, "OnClose", EventCallback.Factory.Create<string>(this, _ => _notified = false));
                content.CloseComponent();
            }
            else
            {
                content.OpenComponent<Link>(17);
                content.AddComponentParameter(18, "Label", Text["Components_Notification_Show"].Value);
                content.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, () => _notified = true));
                content.CloseComponent();
            }
            content.CloseElement();
            content.CloseElement();
        });

        Region(builder, 20, _alerts, shown => content =>
        {
            OpenGroup(content, "data-alerts", Text["Components_Alerts"].Value);
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "components-row");
            content.AddAttribute(12, CssScope);
            // The first two buttons set the kind of the plain alert, and the third opens the alert
            // that offers the do-not-ask-again option. Because the two alerts use separate fields,
            // both can be open at the same time.
            content.OpenComponent<Button>(13);
            content.AddComponentParameter(14, "data-action", "question");
            content.AddComponentParameter(15, "Label", Text["Components_Alert_Question"].Value);
            content.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, () => _alert = AlertKind.Question));
            content.CloseComponent();
            content.OpenComponent<Button>(17);
            content.AddComponentParameter(18, "data-action", "warning");
            content.AddComponentParameter(19, "Label", Text["Components_Alert_Warning"].Value);
            content.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create(this, () => _alert = AlertKind.Warning));
            content.CloseComponent();
            content.OpenComponent<Button>(21);
            content.AddComponentParameter(22, "data-action", "option");
            content.AddComponentParameter(23, "Label", Text["Components_Alert_Option"].Value);
            content.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create(this, () => _asking = true));
            content.CloseComponent();
            // The button row is closed before the alerts, so the alerts render as siblings of the
            // row inside the section.
            content.CloseElement();
            // Any kind other than Question takes the warning title and text. The cancel action and
            // both buttons only set _alert back to null.
            if (_alert is { } kind)
            {
                var question = kind == AlertKind.Question;
                content.OpenComponent<Alert>(25);
                content.AddComponentParameter(26, "Kind", kind);
                content.AddComponentParameter(27, "Title", question ? Text["Components_Alert_Question_Title"].Value : Text["Components_Alert_Warning_Title"].Value);
                content.AddComponentParameter(28, "Text", question ? Text["Components_Alert_Question_Text"].Value : Text["Components_Alert_Warning_Text"].Value);
                content.AddComponentParameter(29, "OnCancel", EventCallback.Factory.Create(this, () => _alert = null));
                content.AddComponentParameter(30, "Buttons", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<Button>(0);
                    buttons.AddComponentParameter(1, "Label", Text["Components_Alert_Cancel"].Value);
                    buttons.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, () => _alert = null));
                    buttons.CloseComponent();
                    buttons.OpenComponent<Button>(3);
                    buttons.AddComponentParameter(4, "Label", Text["Components_Alert_Confirm"].Value);
                    buttons.AddComponentParameter(5, "Variant", ButtonVariant.Primary);
                    buttons.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, () => _alert = null));
                    buttons.CloseComponent();
                }));
                content.CloseComponent();
            }
            if (_asking)
            {
                content.OpenComponent<Alert>(31);
                content.AddComponentParameter(32, "Kind", AlertKind.Question);
                content.AddComponentParameter(33, "Title", Text["Components_Alert_Option_Title"].Value);
                content.AddComponentParameter(34, "Text", Text["Components_Alert_Option_Text"].Value);
                // The checkbox is rebuilt on each draw from _notAskingAgain, and its change
                // callback writes the new value back to that field.
                content.AddComponentParameter(35, "DoNotAskAgain", NotAskingAgain);
                // Wires the help button to whatever HelpTopics returns for the Restart topic.
                content.AddComponentParameter(36, "OnHelp", EventCallback.Factory.Create(this, Topics.HelpFor(TelnerixHelp.Restart)));
                content.AddComponentParameter(37, "OnCancel", EventCallback.Factory.Create(this, () => _asking = false));
                content.AddComponentParameter(38, "Buttons", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<Button>(0);
                    buttons.AddComponentParameter(1, "Label", Text["Components_Alert_Cancel"].Value);
                    buttons.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, () => _asking = false));
                    buttons.CloseComponent();
                    buttons.OpenComponent<Button>(3);
                    buttons.AddComponentParameter(4, "Label", Text["Components_Alert_Option_Confirm"].Value);
                    buttons.AddComponentParameter(5, "Variant", ButtonVariant.Primary);
                    buttons.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, () => _asking = false));
                    buttons.CloseComponent();
                }));
                content.CloseComponent();
            }
            content.CloseElement();
        });

        Region(builder, 30, _dialogs, shown => content =>
        {
            OpenGroup(content, "data-dialogs", Text["Components_Dialogs"].Value);
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "components-row");
            content.AddAttribute(12, CssScope);
            // SampleButton consumes four sequence numbers per call, so the calls step by four from
            // 13 to 41 and the dialogs that follow continue at 45.
            SampleButton(content, 13, "empty", "Components_Dialog_Empty", () => _dialog = DialogSample.Empty);
            SampleButton(content, 17, "invalid", "Components_Dialog_Invalid_State", () => _dialog = DialogSample.Invalid);
            SampleButton(content, 21, "sending", "Components_Dialog_Sending", () => _dialog = DialogSample.Sending);
            SampleButton(content, 25, "delete-many", "Components_Dialog_DeleteMany", () => _deletion = DeletionSample.Asking);
            SampleButton(content, 29, "deleting-many", "Components_Dialog_DeletingMany", () => _deletion = DeletionSample.Deleting);
            SampleButton(content, 33, "parallelism", "Components_Dialog_Parallelism", () => _scaling = ScaleSample.Parallelism);
            SampleButton(content, 37, "owned", "Components_Dialog_Owned", () => _scaling = ScaleSample.Owned);
            SampleButton(content, 41, "autoscaler", "Components_Dialog_Autoscaler", () => _scaling = ScaleSample.Autoscaler);
            content.CloseElement();
            // Parallelism and Owned share one replicas dialog. Parallelism shows backup with 1 and
            // parallelism scaling and no owner, while Owned shows web-5d8f with 2 replicas and the
            // owner Deployment/web.
            if (_scaling is ScaleSample.Parallelism or ScaleSample.Owned)
            {
                var parallelism = _scaling == ScaleSample.Parallelism;
                content.OpenComponent<ReplicasDialog>(45);
                content.AddComponentParameter(46, "Name", parallelism ? "backup" : "web-5d8f");
                content.AddComponentParameter(47, "Current", parallelism ? 1 : 2);
                content.AddComponentParameter(48, "Scaling", parallelism ? ResourceScaling.Parallelism : ResourceScaling.Replicas);
                content.AddComponentParameter(49, "Owner", _scaling == ScaleSample.Owned ? "Deployment/web" : null);
                // Scaling and cancelling both just clear _scaling; the chosen count is discarded.
                content.AddComponentParameter(50, "OnScale", EventCallback.Factory.Create<int>(this, _ => _scaling = null));
                content.AddComponentParameter(51, "OnCancel", EventCallback.Factory.Create(this, () => _scaling = null));
                content.CloseComponent();
            }
            // The autoscaler sample shows web with a least of 1 and a most of 3, and either
            // outcome closes it.
            if (_scaling == ScaleSample.Autoscaler)
            {
                content.OpenComponent<AutoscalerDialog>(52);
                content.AddComponentParameter(53, "Name", "web");
                content.AddComponentParameter(54, "Least", 1);
                content.AddComponentParameter(55, "Most", 3);
                content.AddComponentParameter(56, "OnScale", EventCallback.Factory.Create<(int, int)>(this, _ => _scaling = null));
                content.AddComponentParameter(57, "OnCancel", EventCallback.Factory.Create(this, () => _scaling = null));
                content.CloseComponent();
            }
            // The deletion sample covers the twelve settings names, and Done is 5 in the Deleting
            // state or null while Asking. Confirming moves Asking to Deleting instead of closing
            // the dialog, and only cancel clears it.
            if (_deletion is { } deletion)
            {
                content.OpenComponent<DeleteDialog>(58);
                content.AddComponentParameter(59, "Kind", "ConfigMap");
                content.AddComponentParameter(60, "Kinds", "ConfigMaps");
                content.AddComponentParameter(61, "Named", DeletedNamed);
                content.AddComponentParameter(62, "Count", DeletedNames.Count);
                content.AddComponentParameter(63, "Message", Text["Components_Dialog_DeleteMany_Text"]);
                content.AddComponentParameter(64, "Done", deletion == DeletionSample.Deleting ? 5 : (int?)null);
                content.AddComponentParameter(65, "OnDelete", EventCallback.Factory.Create<DeletionChoice>(this, () => _deletion = DeletionSample.Deleting));
                content.AddComponentParameter(66, "OnCancel", EventCallback.Factory.Create(this, () => _deletion = null));
                content.CloseComponent();
            }
            // The three dialog samples share one dialog. Empty shows an empty field; Invalid shows
            // abc with its error text; Sending shows 5, sets Busy and disables both the field and
            // the confirm button.
            if (_dialog is { } sample)
            {
                var sending = sample == DialogSample.Sending;
                content.OpenComponent<Dialog>(67);
                content.AddComponentParameter(68, "Title", Text["Components_Dialog_Title"].Value);
                content.AddComponentParameter(69, "Busy", sending);
                content.AddComponentParameter(70, "OnHelp", EventCallback.Factory.Create(this, Topics.HelpFor(TelnerixHelp.Scale)));
                content.AddComponentParameter(71, "OnCancel", EventCallback.Factory.Create(this, () => _dialog = null));
                content.AddComponentParameter(72, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<LabelledInput>(0);
                    body.AddComponentParameter(1, "Label", Text["Components_Dialog_Label"].Value);
                    body.AddComponentParameter(2, "For", "components-dialog-field");
                    body.AddComponentParameter(3, "ChildContent", (RenderFragment)(field =>
                    {
                        // refusal is the resource key of the error, or null. The same key is
                        // written to data-refusal and is looked up in Text to give Error.
                        var refusal = sample == DialogSample.Invalid ? "Components_Dialog_Invalid" : null;
                        field.OpenComponent<TextField>(0);
                        field.AddComponentParameter(1, "data-field", "replicas");
                        field.AddComponentParameter(2, "data-refusal", refusal);
                        field.AddComponentParameter(3, "Id", "components-dialog-field");
                        field.AddComponentParameter(4, "Label", Text["Components_Dialog_Label_Name"].Value);
                        field.AddComponentParameter(5, "Value", sample switch
                        {
                            DialogSample.Invalid => "abc",
                            DialogSample.Sending => "5",
                            _ => string.Empty
                        });
                        field.AddComponentParameter(6, "Error", refusal is null ? null : Text[refusal].Value);
                        field.AddComponentParameter(7, "Disabled", sending);
                        field.AddComponentParameter(8, "Hint", Text["Components_Dialog_Hint"].Value);
                        field.CloseComponent();
                    }));
                    body.CloseComponent();
                }));
                content.AddComponentParameter(73, "Buttons", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<Button>(0);
                    buttons.AddComponentParameter(1, "Label", Text["Components_Dialog_Cancel"].Value);
                    buttons.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, () => _dialog = null));
                    buttons.CloseComponent();
                    buttons.OpenComponent<Button>(3);
                    buttons.AddComponentParameter(4, "Label", Text["Components_Dialog_Confirm"].Value);
                    buttons.AddComponentParameter(5, "Variant", ButtonVariant.Primary);
                    buttons.AddComponentParameter(6, "Disabled", sending);
                    buttons.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create(this, () => _dialog = null));
                    buttons.CloseComponent();
                }));
                content.CloseComponent();
            }
            content.CloseElement();
        });

        Region(builder, 40, _clusters, shown => content =>
        {
            OpenGroup(content, "data-clusters", Text["Components_Clusters"].Value);
            content.OpenComponent<ProjectList>(10);
            content.AddComponentParameter(11, "Label", Text["Components_Clusters"].Value);
            content.AddComponentParameter(12, "Lines", ContextRows);
            // Selected is null when _selected is null. Picking a row writes its Project back to
            // _selected, which also makes ContextRows rebuild on its next read.
            content.AddComponentParameter(13, "Selected", _selected is { } selected ? ProjectListSelection.OfProject(selected) : null);
            content.AddComponentParameter(14, "SelectedChanged", EventCallback.Factory.Create<ProjectListSelection>(this, row => _selected = row.Project));
            content.CloseComponent();
            content.CloseElement();
        });

        Region(builder, 50, _toolbar, shown => content =>
        {
            OpenGroup(content, "data-main-toolbar", Text["Components_MainToolbar"].Value);
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "components-window");
            content.AddAttribute(12, CssScope);
            // The switcher takes its initials and colour from the context named _cluster, falling
            // back to the first sample context when no context has that name.
            content.OpenComponent<MainToolbar>(13);
            content.AddComponentParameter(14, "ChildContent", (RenderFragment)(bar =>
            {
                bar.OpenComponent<ProjectSwitcher>(0);
                bar.AddComponentParameter(1, "Name", _cluster);
                bar.AddComponentParameter(2, "Initials", Initials(_cluster));
                bar.AddComponentParameter(3, "Color", Colour(_cluster));
                bar.AddComponentParameter(4, "Title", Text["Components_Clusters"].Value);
                bar.AddComponentParameter(5, "Projects", Switchable);
                bar.AddComponentParameter(6, "Current", _cluster);
                bar.AddComponentParameter(7, "CloseLabel", Text["Components_CloseCluster"].Value);
                bar.AddComponentParameter(8, "OnChoose", EventCallback.Factory.Create<string>(this, Open));
                // Closing the current cluster switches to the first complete context instead of
                // leaving no cluster chosen.
                bar.AddComponentParameter(9, "OnCloseCurrent", EventCallback.Factory.Create(this, CloseCluster));
                bar.CloseComponent();
                bar.OpenComponent<HeaderChoice>(10);
                bar.AddComponentParameter(11, "Title", Text["Components_Namespaces"].Value);
                bar.AddComponentParameter(12, "Options", NamespaceOptions);
                bar.AddComponentParameter(13, "Selected", _namespace);
                bar.AddComponentParameter(14, "NoneLabel", Text["Components_StatusBar_All"].Value);
                bar.AddComponentParameter(15, "Partial", true);
                bar.AddComponentParameter(16, "PartialHint", Text["Components_NamespacesPartial"].Value);
                // Use sets _namespace, which the status bar and the popup also read.
                bar.AddComponentParameter(17, "SelectedChanged", EventCallback.Factory.Create<string>(this, Use));
                bar.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
        });

        Region(builder, 60, _popupShown, shown => content =>
        {
            OpenGroup(content, "data-popup", Text["Components_Popup"].Value);
            content.OpenElement(10, "div");
            // The anchor's id is the same string that is passed to PopupOrigin.Beside below, so
            // the popup is placed beside this div.
            content.AddAttribute(11, "class", ThePopupAnchor);
            content.AddAttribute(12, "id", ThePopupAnchor);
            content.AddAttribute(13, CssScope);
            content.OpenComponent<Button>(14);
            content.AddComponentParameter(15, "Label", Text["Components_Popup_Open"].Value);
            content.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, () => _popup = true));
            content.CloseComponent();
            content.CloseElement();
            if (_popup)
            {
                content.OpenComponent<Popup>(17);
                content.AddComponentParameter(18, "Cells", PopupCells);
                content.AddComponentParameter(19, "Label", Text["Components_Popup"].Value);
                content.AddComponentParameter(20, "Role", PopupRole.Listbox);
                content.AddComponentParameter(21, "Origin", PopupOrigin.Beside(ThePopupAnchor));
                content.AddComponentParameter(22, "Search", _popupSearch);
                // Typing updates _popupSearch. That field is part of _popupShown and of the
                // PopupCells cache key, so the list filters again.
                content.AddComponentParameter(23, "SearchChanged", EventCallback.Factory.Create<string>(this, search => _popupSearch = search));
                // Choose sets the namespace and closes the popup in one callback.
                content.AddComponentParameter(24, "OnChoose", EventCallback.Factory.Create<string>(this, Choose));
                content.AddComponentParameter(25, "OnClose", EventCallback.Factory.Create(this, () => _popup = false));
                content.CloseComponent();
            }
            content.CloseElement();
        });

        Region(builder, 70, _menuShown, shown => content =>
        {
            OpenGroup(content, "data-context-menu", Text["Components_ContextMenu"].Value);
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "components-row");
            content.AddAttribute(12, CssScope);
            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "components-context-target");
            // tabindex 0 lets the target take keyboard focus. Preventing the default action of
            // oncontextmenu stops the browser's own menu from opening over the sample one.
            content.AddAttribute(15, "tabindex", "0");
            content.AddAttribute(16, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, OpenTheMenu));
            content.AddEventPreventDefaultAttribute(17, "oncontextmenu", true);
            content.AddAttribute(18, CssScope);
            content.AddContent(19, Text["Components_ContextMenu_Target"].Value);
            content.CloseElement();
            // _chosen holds the key of the last menu line picked. These keys are resource names,
            // so Text[chosen] localises the key before it is placed into the Chosen message.
            if (_chosen is { } chosen)
            {
                content.OpenComponent<Hint>(20);
                content.AddComponentParameter(21, "data-message", "Components_ContextMenu_Chosen");
                content.AddComponentParameter(22, "data-chosen", chosen);
                content.AddComponentParameter(23, "Text", Text["Components_ContextMenu_Chosen", Text[chosen].Value].Value);
                content.CloseComponent();
            }
            content.CloseElement();
            // While _menu holds a position, the menu is open at that position. Choosing a line or
            // closing the menu sets _menu back to null.
            if (_menu is { } at)
            {
                content.OpenComponent<Popup>(24);
                content.AddComponentParameter(25, "Cells", MenuCells);
                content.AddComponentParameter(26, "Label", Text["Components_ContextMenu"].Value);
                content.AddComponentParameter(27, "Origin", PopupOrigin.At(at.X, at.Y));
                content.AddComponentParameter(28, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseInTheMenu));
                content.AddComponentParameter(29, "OnClose", EventCallback.Factory.Create(this, () => _menu = null));
                content.CloseComponent();
            }
            content.CloseElement();
        });

        Region(builder, 80, _status, shown => content =>
        {
            OpenGroup(content, "data-status-bar", Text["Components_StatusBar"].Value);
            content.OpenComponent<StatusBar>(10);
            content.AddComponentParameter(11, "Breadcrumb", StatusBarLevels);
            content.AddComponentParameter(12, "Label", Text["Components_StatusBar"].Value);
            content.AddComponentParameter(13, "Widgets", StatusBarWidgets);
            content.CloseComponent();
            content.CloseElement();
        });
    }

    /// <summary>
    /// Uses four sequence numbers, from sequence through sequence plus three, which is why callers
    /// space regions ten apart. The region is bound to the given observed state with a Delay of
    /// TimeSpan.Zero.
    /// </summary>
    private static void Region<T>(RenderTreeBuilder builder, int sequence, ObservedState<T> state, RenderFragment<T> content)
    {
        builder.OpenComponent<ObservedRegion<T>>(sequence);
        builder.AddComponentParameter(sequence + 1, "State", state);
        builder.AddComponentParameter(sequence + 2, "Delay", TimeSpan.Zero);
        builder.AddComponentParameter(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens the section of a group with its title; the caller closes the section.
    /// </summary>
    private static void OpenGroup(RenderTreeBuilder builder, string marker, string title)
    {
        // The marker, such as data-banners, becomes a valueless attribute on the section so each
        // group can be found by it. The h3 is closed here, but the section is not.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "components-group");
        builder.AddAttribute(2, marker);
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "components-group-title");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, title);
        builder.CloseElement();
    }

    /// <summary>
    /// label is a resource key that is looked up in Text, and action becomes the data-action
    /// attribute. Each call consumes the numbers from sequence through sequence plus three.
    /// </summary>
    private void SampleButton(RenderTreeBuilder builder, int sequence, string action, string label, Action click)
    {
        builder.OpenComponent<Button>(sequence);
        builder.AddComponentParameter(sequence + 1, "data-action", action);
        builder.AddComponentParameter(sequence + 2, "Label", Text[label].Value);
        builder.AddComponentParameter(sequence + 3, "OnClick", EventCallback.Factory.Create(this, click));
        builder.CloseComponent();
    }

    /// <summary>
    /// The breadcrumb has two entries: the current cluster, and the current namespace with its
    /// chooser popup. The namespace text falls back to the All label when _namespace is null.
    /// </summary>
    private IReadOnlyList<StatusBarEntry> StatusBarLevels => [
        new StatusBarEntry
        {
            Key = $"{_statusBar}-context",
            Text = _cluster
        },
        new StatusBarEntry
        {
            Key = TheNamespace,
            Text = _namespace ?? Text["Components_StatusBar_All"],
            Popup = NamespacesOnTheStatusBar
        }
    ];
    /// <summary>
    /// A single widget showing the localised version text, keyed under the same per-instance
    /// prefix.
    /// </summary>
    private IReadOnlyList<StatusBarEntry> StatusBarWidgets => [
        new StatusBarEntry { Key = $"{_statusBar}-version", Text = Text["Components_StatusBar_Version"] }
    ];
    /// <summary>
    /// This string is used both as the namespace entry's Key and as the popup origin, so the popup
    /// is placed beside that entry.
    /// </summary>
    private string TheNamespace => $"{_statusBar}-namespace";

    /// <summary>
    /// Receives a close callback from the status bar and draws the namespace chooser beside the
    /// namespace entry. Picking an option sets _namespace, and closing is handed to the callback
    /// that was passed in.
    /// </summary>
    private RenderFragment<EventCallback> NamespacesOnTheStatusBar => close => builder =>
    {
        builder.OpenComponent<HeaderChoicePopup>(0);
        builder.AddComponentParameter(1, "Origin", PopupOrigin.Beside(TheNamespace));
        builder.AddComponentParameter(2, "Title", Text["Components_Namespaces"].Value);
        builder.AddComponentParameter(3, "Options", NamespaceOptions);
        builder.AddComponentParameter(4, "Selected", _namespace);
        builder.AddComponentParameter(5, "NoneLabel", Text["Components_StatusBar_All"].Value);
        builder.AddComponentParameter(6, "SelectedChanged", EventCallback.Factory.Create<string?>(this, space => _namespace = space!));
        builder.AddComponentParameter(7, "OnClose", close);
        builder.CloseComponent();
    };

    /// <summary>
    /// The list is rebuilt on every read, and each Message holds the same resource key as its
    /// Title. Only the refused item carries error text, and its Expanded value follows
    /// _errorExpanded.
    /// </summary>
    private IReadOnlyList<NotificationItem> Notices =>
    [
        new NotificationItem
        {
            Key = "applied",
            Message = "Components_Notification_Title",
            Kind = NotificationKind.Success,
            Title = Text["Components_Notification_Title"]
        },
        new NotificationItem
        {
            Key = "refused",
            Message = "Components_Notification_Error_Title",
            Kind = NotificationKind.Error,
            Title = Text["Components_Notification_Error_Title"],
            Error = Text["Components_Notification_Error_Text"],
            Expanded = _errorExpanded
        }
    ];

    /// <summary>
    /// Records only the reported expansion state; the error item is the only item that carries
    /// Expanded.
    /// </summary>
    private void Expand(NotificationExpansion expansion) => _errorExpanded = expansion.Expanded;

    /// <summary>
    /// The help topics backing the help links.
    /// </summary>
    [Inject] private HelpTopics Topics { get; set; } = null!;

    /// <summary>
    /// Open carries a plain shortcut, and Copy opens a submenu of three lines. A separator follows,
    /// then Delete, whose shortcut sets Command. Each line's Key is the resource name of its label,
    /// which the Chosen hint relies on.
    /// </summary>
    private IReadOnlyList<PopupCell> MenuCells => [
        new PopupLine { Key = "Components_ContextMenu_Open", Label = Text["Components_ContextMenu_Open"], Shortcut = new KeyShortcut { Key = Text["Components_ContextMenu_Open_Key"] } },
        new PopupLine { Key = "Components_ContextMenu_Copy", Label = Text["Components_ContextMenu_Copy"], Children = [
            new PopupLine { Key = "Components_ContextMenu_Copy_Name", Label = Text["Components_ContextMenu_Copy_Name"] },
            new PopupLine { Key = "Components_ContextMenu_Copy_NamespacedName", Label = Text["Components_ContextMenu_Copy_NamespacedName"] },
            new PopupLine { Key = "Components_ContextMenu_Copy_Yaml", Label = Text["Components_ContextMenu_Copy_Yaml"] }
        ] },
        new PopupSeparator(),
        new PopupLine { Key = "Components_ContextMenu_Delete", Label = Text["Components_ContextMenu_Delete"], Shortcut = new KeyShortcut { Key = Text["Components_ContextMenu_Delete_Key"], Command = true } }
    ];

    /// <summary>
    /// Stores the client coordinates of the right-click, which become the menu's origin through
    /// PopupOrigin.At.
    /// </summary>
    private void OpenTheMenu(MouseEventArgs pointer) =>
        _menu = (pointer.ClientX, pointer.ClientY);

    /// <summary>
    /// Both changes land in _menuShown, so the menu closes and the hint appears in the same redraw.
    /// </summary>
    private void ChooseInTheMenu(string item)
    {
        _menu = null;
        _chosen = item;
    }

    /// <summary>
    /// Rebuilt on each read, so Checked always reflects _notAskingAgain at render time.
    /// </summary>
    private AlertCheckbox NotAskingAgain => new()
    {
        Label = Text["Components_Alert_DoNotAskAgain"],
        Checked = _notAskingAgain,
        CheckedChanged = EventCallback.Factory.Create<bool>(this, turned => _notAskingAgain = turned)
    };

    /// <summary>
    /// Produces twelve names, settings-01 to settings-12. D2 pads each number to two digits, and
    /// the invariant culture keeps the digits the same under any user culture.
    /// </summary>
    private static IReadOnlyList<string> DeletedNames { get; } = Enumerable.Range(1, 12)
        .Select(number => string.Create(System.Globalization.CultureInfo.InvariantCulture, $"settings-{number:D2}"))
        .ToList();

    /// <summary>
    /// Computed once, by DeleteDialog, from the twelve names above.
    /// </summary>
    private static IReadOnlyList<string> DeletedNamed { get; } = DeleteDialog.NamedOf(DeletedNames);

    private static IReadOnlyList<string> Namespaces { get; } = ["default", "kube-node-lease", "kube-public", "kube-system"];

    /// <summary>
    /// Four sample contexts: orphan has no Server and a Reason naming a missing cluster, and
    /// minikube is marked as current. Order matters, because ContextNamed falls back to the first
    /// entry.
    /// </summary>
    private static IReadOnlyList<ClusterContextView> Contexts { get; } =
    [
        new() { Name = "kind-dev", Cluster = "kind-dev", Server = "https://127.0.0.1:6443", Initials = "KD", Colour = IdentityColor.Sky },
        new() { Name = "minikube", Cluster = "minikube", Server = "https://192.168.49.2:8443", Initials = "MI", Colour = IdentityColor.Plum, IsCurrent = true },
        new() { Name = "orphan", Cluster = "gone", Initials = "OR", Colour = IdentityColor.Amber, Reason = new IncompleteReason { Kind = IncompleteReasonKind.Cluster, Name = "gone" } },
        new() { Name = "prod", Cluster = "prod", Server = "https://prod.example:6443", Initials = "PR", Colour = IdentityColor.Ocean }
    ];

    private static IReadOnlyList<ClusterContextView> s_complete;
    private static IReadOnlyList<ProjectSwitcherEntry> s_switchable;
    private static IReadOnlyList<HeaderChoiceOption> s_namespaceOptions;
    /// <summary>
    /// Caches the cluster rows together with the selection they were built for.
    /// </summary>
    private (string? Selected, ProjectListLines Lines)? _contextRows;

    /// <summary>
    /// Each of these properties fills its own static field from a call to MadeOnce the first time
    /// it is read, and keeps that list afterwards.
    /// </summary>
    private static IReadOnlyList<ClusterContextView> Complete => s_complete ??= MadeOnce().Complete;
    private static IReadOnlyList<ProjectSwitcherEntry> Switchable => s_switchable ??= MadeOnce().Switchable;
    private static IReadOnlyList<HeaderChoiceOption> NamespaceOptions => s_namespaceOptions ??= MadeOnce().NamespaceOptions;

    /// <summary>
    /// Builds the samples that never change, once for the whole application
    /// instead of once for every instance.
    /// </summary>
    private static (IReadOnlyList<ClusterContextView> Complete, IReadOnlyList<ProjectSwitcherEntry> Switchable, IReadOnlyList<HeaderChoiceOption> NamespaceOptions) MadeOnce()
    {
        // Walks Contexts once, skipping incomplete entries, so Complete and Switchable keep the
        // same order and line up entry by entry.
        var complete = new List<ClusterContextView>();
        var switchable = new List<ProjectSwitcherEntry>();
        foreach (var cluster in Contexts)
        {
            if (cluster.IsIncomplete)
            {
                continue;
            }
            complete.Add(cluster);
            // The switcher is keyed by context name, the same value that OnChoose passes to Open.
            switchable.Add(new ProjectSwitcherEntry
            {
                Key = cluster.Name,
                Name = cluster.Name,
                Initials = cluster.Initials,
                Color = cluster.Colour.ToProjectColor()
            });
        }

        // Each namespace name serves as both the key and the label of its option.
        var options = new List<HeaderChoiceOption>();
        foreach (var name in Namespaces)
        {
            options.Add(new HeaderChoiceOption { Key = name, Label = name });
        }

        return (complete, switchable, options);
    }

    /// <summary>
    /// A linear search by Name. An unknown name returns Contexts[0], so an unknown name gets the
    /// same initials, KD, as kind-dev.
    /// </summary>
    private static ClusterContextView ContextNamed(string name)
    {
        foreach (var cluster in Contexts)
        {
            if (cluster.Name == name)
            {
                return cluster;
            }
        }

        return Contexts[0];
    }

    private static string Initials(string name) => ContextNamed(name).Initials;

    private static ProjectColor Colour(string name) => ContextNamed(name).Colour.ToProjectColor();

    /// <summary>
    /// Cached against _selected: a read with an unchanged selection returns the stored lines, while
    /// a new selection rebuilds them. Unlike Complete, these rows include every context, incomplete
    /// ones too.
    /// </summary>
    private ProjectListLines ContextRows
    {
        get
        {
            if (_contextRows is { } memory && memory.Selected == _selected)
            {
                return memory.Lines;
            }

            var contexts = new List<ProjectEntry>();
            foreach (var cluster in Contexts)
            {
                // Detail formats Components_Path with the cluster and the server when a server is
                // known. Otherwise it is the bare cluster name, so orphan shows gone.
                contexts.Add(new ProjectEntry
                {
                    Id = cluster.Name,
                    Name = cluster.Name,
                    Initials = cluster.Initials,
                    Color = cluster.Colour,
                    Detail = cluster.Server is { } server
                        ? Text["Components_Path", cluster.Cluster, server]
                        : cluster.Cluster
                });
            }

            // All entries go on the loose shelf of the saved-project shelves, and the lines are
            // built with the current selection.
            var shelves = SavedProjectShelves<ProjectEntry>.LooseOnly(contexts);
            var lines = ProjectListLines.Of(shelves, selected: _selected is { } chosen ? ProjectListSelection.OfProject(chosen) : null);
            _contextRows = (_selected, lines);
            return lines;
        }
    }

    private void Open(string name) => _cluster = name;

    /// <summary>
    /// Complete[0] is the first context in Contexts that MadeOnce kept.
    /// </summary>
    private void CloseCluster() => _cluster = Complete[0].Name;

    private void Use(string name) => _namespace = name;

    /// <summary>
    /// Chosen from the popup, so besides setting the namespace it also closes the popup.
    /// </summary>
    private void Choose(string name)
    {
        _namespace = name;
        _popup = false;
    }

    private const string ThePopupAnchor = "components-popup-anchor";

    /// <summary>
    /// Caches the popup cells with the search text and the namespace they were built for.
    /// </summary>
    private (string Search, string? Namespace, IReadOnlyList<PopupCell> Cells)? _popupCells;

    /// <summary>
    /// Rebuilds the cells only when the search text or the namespace has changed. The list runs
    /// header, search box, matching namespaces, footer. Matching ignores case, so searching for
    /// KUBE finds the same three names as kube.
    /// </summary>
    private IReadOnlyList<PopupCell> PopupCells
    {
        get
        {
            if (_popupCells is { } memory && memory.Search == _popupSearch && memory.Namespace == _namespace)
            {
                return memory.Cells;
            }

            var cells = new List<PopupCell>
            {
                new PopupHeader { Text = Text["Components_Popup_Header"] },
                new PopupSearch { Placeholder = Text["Components_Popup_Search"] }
            };
            var matched = 0;
            foreach (var name in Namespaces)
            {
                if (!name.Contains(_popupSearch, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // A separator goes before the third match, since the check reads the count before
                // it increments. With an empty search the order is default, kube-node-lease,
                // separator, kube-public, kube-system; with kube it is kube-node-lease,
                // kube-public, separator, kube-system; with public no separator appears.
                if (matched++ == 2)
                {
                    cells.Add(new PopupSeparator());
                }

                // Checked marks the namespace that is currently selected.
                cells.Add(new PopupLine { Key = name, Label = name, Checked = name == _namespace });
            }
            cells.Add(new PopupFooter { Text = Text["Components_Popup_Footer"] });
            _popupCells = (_popupSearch, _namespace, cells);
            return cells;
        }
    }

    /// <summary>
    /// Asking shows the deletion dialog without progress, and Deleting shows it with five items
    /// done.
    /// </summary>
    private enum DeletionSample
    {
        Asking,
        Deleting
    }

    /// <summary>
    /// Selects which value, error and busy state the shared sample dialog shows.
    /// </summary>
    private enum DialogSample
    {
        Empty,
        Invalid,
        Sending
    }

    /// <summary>
    /// Parallelism and Owned open the replicas dialog, and Autoscaler opens the autoscaler dialog.
    /// </summary>
    private enum ScaleSample
    {
        Parallelism,
        Owned,
        Autoscaler
    }
}
