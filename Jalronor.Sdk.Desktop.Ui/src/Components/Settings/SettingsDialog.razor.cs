/*
 * Hosts the settings editor. It holds two copies of the desktop settings: the ones in force and
 * the ones being chosen. Each input replaces the chosen copy through a with-expression, and
 * nothing reaches storage until KeepAsync dispatches the save, rereads the culture when it changed
 * and applies every changed host page. A search box narrows the category tree, and Page decides
 * which page is drawn beside it. An update check runs through the injected offer, whose Checked
 * event repaints the dialog. The _saving flag locks every input and button during a save, and
 * _closing cancels any pending work once the dialog is disposed.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// <summary>The settings dialog: its own window, the categories on the left, the chosen page
/// beside them and the buttons. A settings page contributed by the host comes in through
/// <c>Pages</c>.</summary>
public sealed partial class SettingsDialog : ComponentBase, IDisposable
{
    /// <summary>The sizing of the dialog's window; one key, one place to change it.</summary>
    public const string SizeKey = "settings";

    /// <summary>The narrowest the window may be, and opens as.</summary>
    public const int MinimumWidth = 893;

    /// <summary>The shortest the window may be and opens as.</summary>
    public const int MinimumHeight = 655;

    /// <summary>
    /// Dropdown value for the language option that follows the system; ChooseLanguage maps it to a
    /// null Culture, and the language dropdown maps a null Culture back to it.
    /// </summary>
    private const string TheSystem = "";

    /// <summary>The Appearance category's key.</summary>
    private const string TheAppearance = "appearance";

    /// <summary>The Updates category's key.</summary>
    private const string TheUpdates = "updates";

    /// <summary>The Confirmations category's key, registered only when some confirmation is
    /// skippable.</summary>
    private const string TheConfirmations = "confirmations";

    // the scope the dialog's styles are isolated under
    private const string Scope = "b-j7b3ipskh1";

    /// <summary>
    /// CSS custom property that gives both field groups the same label column width.
    /// </summary>
    private const string LabelWidth = "var(--space-settings-label)";

    // distinguishes this dialog's ids from its neighbours', so the labels and the inputs point
    // at their own fields
    private readonly string _ids = $"settings-{Guid.NewGuid():N}";

    /// <summary>
    /// Cancelled and disposed in Dispose, so a save, a culture read or an update check still
    /// awaiting stops when the dialog goes away.
    /// </summary>
    private readonly CancellationTokenSource _closing = new();

    /// <summary>
    /// The settings as last loaded or saved; Changed compares the chosen settings against these.
    /// </summary>
    private DesktopSettings _inForce = DesktopSettings.Default;
    /// <summary>
    /// The user's pending choices; it starts equal to _inForce and is replaced, never mutated, by
    /// the Choose methods.
    /// </summary>
    private DesktopSettings _chosen = DesktopSettings.Default;
    /// <summary>
    /// True only inside KeepAsync; it disables every input and the Cancel, Apply and OK buttons,
    /// and marks the dialog busy.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Message of the last failed save, shown in an error banner; KeepAsync clears it at the start
    /// of each save attempt.
    /// </summary>
    private string? _refusal;
    /// <summary>
    /// Raw search text; Matches trims it on each call, so a search of spaces alone lists every
    /// category.
    /// </summary>
    private string _search = string.Empty;

    // the category shown while the search still lists it
    private string _category = TheAppearance;

    /// <summary>
    /// Guards CheckNowAsync against starting twice, and swaps the Check Now button for a loader
    /// while it is true.
    /// </summary>
    private bool _checking;
    /// <summary>
    /// Result of the last check started from this dialog; ResultText and ResultStatus read it.
    /// </summary>
    private DesktopUpdateCheck? _check;

    /// <summary>The user's confirmations, when the host provides them; their skippable
    /// questions make a category of their own.</summary>
    private DesktopConfirmations? _confirmations;

    /// <summary>How the check box on each skippable question now reads, keyed by the
    /// confirmation's key. Only the ones that differ from what is stored are applied.</summary>
    private Dictionary<string, bool> _asked = new(StringComparer.Ordinal);

    /// <summary>A page the host contributes; each is its own category in the left tree.</summary>
    [Parameter] public IReadOnlyList<SettingsPage> Pages { get; set; } = [];

    /// <summary>Closes the dialog; the host stops rendering it.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Decides whether the demo restrictions apply; see UnavailableInTheDemo.
    /// </summary>
    [Inject] private DesktopHostKind Host { get; set; } = default!;
    [Inject] private IDispatcher Dispatcher { get; set; } = default!;
    [Inject] private DesktopSettingsState State { get; set; } = default!;
    [Inject] private DesktopUpdateOffer Offer { get; set; } = default!;
    [Inject] private TimeProvider Time { get; set; } = default!;
    /// <summary>
    /// Used for optional services, which may be absent: the confirmations, and the stored culture
    /// selection read after a language change.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IStringLocalizer<SettingsDialog> Text { get; set; } = default!;
    [Inject] private IStringLocalizerFactory Localizers { get; set; } = default!;

    /// <summary>
    /// The confirmations page comes first, and only when at least one question is skippable;
    /// otherwise the host's pages are used as given.
    /// </summary>
    private IReadOnlyList<SettingsPage> AllPages
        => _confirmations is { Skippable.Count: > 0 } confirmations
            ? [ConfirmationsSettings(confirmations), .. Pages]
            : Pages;

    // the demo neither checks for updates nor changes its language or channel, and says why
    private string? UnavailableInTheDemo
        => Host is DesktopHostKind.Demo ? Text["SettingsDialog_UnavailableInTheDemo"].Value : null;

    // ids of the labelled fields
    private string PathId => _ids + "-path";
    /// <summary>
    /// Each id appends a suffix to _ids, so that a label's For matches its input's Id within this
    /// dialog instance.
    /// </summary>
    private string ThemeId => _ids + "-theme";
    private string DensityId => _ids + "-density";
    private string LanguageId => _ids + "-language";
    private string ChannelId => _ids + "-channel";

    // the category on display: the chosen one, else the first the search still lists
    private string Page
    {
        get
        {
            // Categories is rebuilt on each access, so it is read once here. If _category is
            // filtered out, the first listed key is shown instead, without changing _category. For
            // example, if Updates was chosen and the search leaves only Appearance, this yields
            // appearance, and clearing the search brings Updates back. When nothing is listed,
            // _category is returned unchanged.
            var categories = Categories;

            return categories.Count != 0 && !categories.Any(category => category.Key == _category)
                ? categories[0].Key
                : _category;
        }
    }

    /// <summary>
    /// Searches all pages, not just the filtered categories, so a host page stays resolvable by key
    /// even when the search hides it from the tree.
    /// </summary>
    private SettingsPage? AppPage => AllPages.FirstOrDefault(page => page.Key == Page);

    /// <summary>
    /// A key that matches neither a built-in category nor any page falls back to the Appearance
    /// title, in step with BuildContent drawing the Appearance fields in that case.
    /// </summary>
    private string PageName => Page switch
    {
        TheAppearance => Text["SettingsDialog_Appearance"].Value,
        TheUpdates => Text["SettingsDialog_Updates"].Value,
        _ => AppPage?.Name ?? Text["SettingsDialog_Appearance"].Value
    };

    /// <summary>
    /// An Available outcome without an Update object, or no check at all, produces no text, so no
    /// result hint is drawn.
    /// </summary>
    private string? ResultText => _check switch
    {
        { Outcome: DesktopUpdateCheckOutcome.Available, Update: { } update }
            => Text["SettingsDialog_Available", update.Version].Value,
        { Outcome: DesktopUpdateCheckOutcome.UpToDate } => Text["SettingsDialog_UpToDate"].Value,
        { Outcome: DesktopUpdateCheckOutcome.Failed } => Text["SettingsDialog_CheckFailed"].Value,
        _ => null
    };

    private HintStatus ResultStatus
        => _check?.Outcome is DesktopUpdateCheckOutcome.Failed ? HintStatus.Error : HintStatus.None;

    /// <summary>
    /// Converts the offer's last check time into the TimeProvider's local zone and formats it with
    /// the "g" pattern (short date and short time) in the current culture. Yields null when no
    /// check has run.
    /// </summary>
    private string? LastCheckText
        => Offer.LastChecked is { } lastChecked
            ? Text["SettingsDialog_LastCheck",
                TimeZoneInfo.ConvertTime(lastChecked, Time.LocalTimeZone).ToString("g", CultureInfo.CurrentCulture)].Value
            : null;

    /// <summary>
    /// True when the desktop choices differ from those in force or any page reports changes; this
    /// enables Apply and lets KeepAsync skip saving when nothing changed.
    /// </summary>
    private bool Changed => _chosen != _inForce || AllPages.Any(page => page.HasChanges());

    /// <summary>
    /// A page without an IsComplete delegate counts as complete; one incomplete page disables Apply
    /// and OK and makes KeepAsync return false.
    /// </summary>
    private bool Complete => AllPages.All(page => page.IsComplete?.Invoke() ?? true);

    /// <summary>
    /// Option values must spell the DesktopTheme member names: the dropdown's Value is the enum's
    /// ToString, and ChooseTheme parses the chosen value back with Enum.Parse.
    /// </summary>
    private IReadOnlyList<DropdownOption> Themes =>
    [
        new DropdownOption { Value = "System", Label = Text["SettingsDialog_Theme_System"].Value },
        new DropdownOption { Value = "Light", Label = Text["SettingsDialog_Theme_Light"].Value },
        new DropdownOption { Value = "Dark", Label = Text["SettingsDialog_Theme_Dark"].Value },
        new DropdownOption { Value = "LightWithLightHeader", Label = Text["SettingsDialog_Theme_LightWithLightHeader"].Value }
    ];

    private IReadOnlyList<SegmentedOption> Densities =>
    [
        new SegmentedOption { Value = "Comfortable", Label = Text["SettingsDialog_Density_Comfortable"].Value },
        new SegmentedOption { Value = "Compact", Label = Text["SettingsDialog_Density_Compact"].Value }
    ];

    /// <summary>
    /// Only these two cultures and the system option are offered; the chosen value goes into
    /// DesktopSettings.Culture.
    /// </summary>
    private IReadOnlyList<DropdownOption> Languages =>
    [
        new DropdownOption { Value = TheSystem, Label = Text["SettingsDialog_Language_System"].Value },
        new DropdownOption { Value = "en-US", Label = Text["SettingsDialog_Language_English"].Value },
        new DropdownOption { Value = "pt-BR", Label = Text["SettingsDialog_Language_Portuguese"].Value }
    ];

    private IReadOnlyList<DropdownOption> Channels =>
    [
        new DropdownOption { Value = "Stable", Label = Text["SettingsDialog_Channel_Stable"].Value },
        new DropdownOption { Value = "Beta", Label = Text["SettingsDialog_Channel_Beta"].Value }
    ];

    // the categories the search leaves standing, in the order they are listed
    private IReadOnlyList<TreeItem> Categories
    {
        get
        {
            // Each built-in category is kept when the search hits its title or one of its field
            // labels. So searching for the channel label lists Updates even though the word
            // "Updates" does not match.
            var categories = new List<TreeItem>();

            if (Matches(
                    Text["SettingsDialog_Appearance"].Value,
                    Text["SettingsDialog_Theme"].Value,
                    Text["SettingsDialog_Density"].Value,
                    Text["SettingsDialog_Language"].Value))
            {
                categories.Add(new TreeItem { Key = TheAppearance, Label = Text["SettingsDialog_Appearance"].Value });
            }

            if (Matches(
                    Text["SettingsDialog_Updates"].Value,
                    Text["SettingsDialog_Channel"].Value,
                    Text["SettingsDialog_CheckNow"].Value))
            {
                categories.Add(new TreeItem { Key = TheUpdates, Label = Text["SettingsDialog_Updates"].Value });
            }

            // Host pages, including the confirmations page, match on their name or any of their
            // keywords and follow the built-in categories in AllPages order.
            categories.AddRange(AllPages
                .Where(page => Matches([page.Name, .. page.Keywords]))
                .Select(page => new TreeItem { Key = page.Key, Label = page.Name }));

            return categories;
        }
    }

    protected sealed override void OnInitialized()
    {
        // Both copies start from the current state, so the dialog opens unchanged and Apply starts
        // disabled.
        _inForce = State.Current;
        _chosen = _inForce;
        _confirmations = Services.GetService<DesktopConfirmations>();
        // Paired with the unsubscribe in Dispose; the handler marshals onto the renderer, because
        // the event may fire outside it.
        Offer.Checked += Repaint;
    }

    public void Dispose()
    {
        // Unsubscribing comes first, so a check completing during disposal cannot call Repaint on
        // a disposed component.
        Offer.Checked -= Repaint;
        _closing.Cancel();
        _closing.Dispose();
    }

    private bool Matches(params IReadOnlyList<string> texts)
    {
        // The list pattern matches a zero-length search, which lets everything through. Otherwise
        // the comparison is culture-aware and ignores case and diacritics, so "cafe" finds "Café".
        var search = _search.Trim();

        return search is [] || texts.Any(text =>
            CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, search, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0);
    }

    private void Search(string search)
    {
        // Only stores the text; Categories and Page are recomputed from it on the next render.
        _search = search;
    }

    private void Select(string category)
    {
        // A null selection keeps the current category.
        _category = category ?? _category;
    }

    /// <summary>
    /// Yields only those confirmations with a check box entry whose state differs from what
    /// ShouldAsk reports. For example, if the stored answer says ask and the box now reads false,
    /// the pair (confirmation, false) is yielded; an untouched box yields nothing.
    /// </summary>
    private IEnumerable<(DesktopConfirmation Confirmation, bool Asked)> ConfirmationsChosen(DesktopConfirmations confirmations)
        => confirmations.Skippable
            .Select(skippable => skippable.Confirmation)
            .Where(confirmation => _asked.TryGetValue(confirmation.Key, out var asked) && asked != confirmations.ShouldAsk(confirmation))
            .Select(confirmation => (confirmation, _asked[confirmation.Key]));

    private void ChooseAsked(ConfirmationAsked asked)
    {
        // Records the check box state; ConfirmationsContent passes this dictionary back to the
        // page on the next render.
        _asked[asked.Confirmation.Key] = asked.Asked;
    }

    // The settings the dialog is changing, before the user decides to keep them.
    private void ChooseTheme(string theme) => _chosen = _chosen with
    {
        Theme = Enum.Parse<DesktopTheme>(theme)
    };

    /// <summary>
    /// Relies on the same name round trip as ChooseTheme, with the density option values and
    /// DesktopDensity.
    /// </summary>
    private void ChooseDensity(string density) => _chosen = _chosen with
    {
        Density = Enum.Parse<DesktopDensity>(density)
    };

    private void ChooseLanguage(string culture) => _chosen = _chosen with
    {
        Culture = culture == TheSystem ? null : culture
    };

    private void ChooseChannel(string channel) => _chosen = _chosen with
    {
        UpdateChannel = Enum.Parse<DesktopUpdateChannel>(channel)
    };

    // Not a user setting: asks for the newest version now; the result shows beside the button.
    private async Task CheckNowAsync()
    {
        // Ignores a second click while a check is running, and any call in the demo, where the
        // button is disabled anyway.
        if (_checking || UnavailableInTheDemo is not null)
        {
            return;
        }

        _checking = true;

        try
        {
            // The check shares the closing token, so disposing the dialog cancels a check that is
            // still pending.
            _check = await Offer.CheckNowAsync(_closing.Token);
        }
        catch (OperationCanceledException) when (_closing.IsCancellationRequested)
        {
            // the dialog closed with the check standing
        }
        finally
        {
            // Runs whether the check succeeded, was cancelled or threw. Any other exception,
            // including a cancellation not caused by closing, still propagates after this reset.
            _checking = false;
        }
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's synchronization context.
    /// </summary>
    private void Repaint() => InvokeAsync(StateHasChanged);

    // Keeps the changes and leaves the dialog open.
    private async Task ApplyAsync() => await KeepAsync();

    /// <summary>
    /// Closes only after a successful keep. With nothing changed, KeepAsync returns true, so OK
    /// simply closes the dialog.
    /// </summary>
    private async Task OkAsync()
    {
        if (await KeepAsync())
        {
            await OnClose.InvokeAsync();
        }
    }

    /// <summary>
    /// Closing is refused while a save is in progress, both from the Cancel button and from the
    /// dialog's own OnCancel.
    /// </summary>
    private Task CancelAsync() => _saving ? Task.CompletedTask : OnClose.InvokeAsync();

    /// <summary>Keeps what the dialog changed: the desktop settings and every changed page's
    /// own settings. A different language is read in at once. Answers false while a page is
    /// incomplete or when saving failed.</summary>
    private async Task<bool> KeepAsync()
    {
        if (!Complete)
        {
            return false;
        }

        if (!Changed)
        {
            return true;
        }

        // Set before any await, so the render that follows the handler's first await shows the
        // dialog busy and its inputs disabled.
        _saving = true;
        _refusal = null;

        try
        {
            // Captured in a local, so the value saved is the same value compared for the culture
            // change and then stored as in force.
            var settings = _chosen;

            if (settings != _inForce)
            {
                // Runs before _inForce is updated. If it throws, _inForce is left unchanged and
                // Changed stays true, so the user can try again.
                await Dispatcher.SendAsync(new SaveDesktopSettings(settings), _closing.Token);

                // a different language is read in again, so the text follows it
                var cultureChanged = settings.Culture != _inForce.Culture;

                // The desktop settings now count as saved, even if a page fails later in this
                // call. A retry then skips this step and only reapplies the pages that still
                // report changes.
                _inForce = settings;

                if (cultureChanged)
                {
                    // The culture selection is optional; without it, the new culture is saved but
                    // not read in during this call.
                    var selection = Services.GetService<Localization.Cultures.StoredCultureSelection>();

                    if (selection is not null)
                    {
                        await selection.ReadAsync(_closing.Token);
                    }
                }
            }

            // ToArray takes the list of changed pages before any is applied, so a page clearing
            // its HasChanges during Apply does not alter the iteration.
            foreach (var page in AllPages.Where(page => page.HasChanges()).ToArray())
            {
                await page.Apply(_closing.Token);
            }

            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // the cause is on screen, and the dialog stays open for the user to decide again
            _refusal = exception.Message;

            return false;
        }
        finally
        {
            _saving = false;
        }
    }

    protected sealed override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so the renderer can diff successive
        // renders. The Buttons fragment starts at 152, past the numbers used by the content
        // fragments.
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Text["SettingsDialog_Title"].Value);
        builder.AddComponentParameter(2, "Sectioned", true);
        builder.AddComponentParameter(3, "SizeKey", SizeKey);
        builder.AddComponentParameter(4, "MinimumWidth", MinimumWidth);
        builder.AddComponentParameter(5, "MinimumHeight", MinimumHeight);
        // The dialog's Busy flag follows _saving, matching the disabled inputs and buttons.
        builder.AddComponentParameter(6, "Busy", _saving);
        builder.AddComponentParameter(7, "OnCancel", EventCallback.Factory.Create(this, CancelAsync));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildContent);
        builder.AddAttribute(152, "Buttons", (RenderFragment)BuildButtons);
        builder.CloseComponent();
    }

    // The categories on the left and the chosen page beside them.
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "settings");
        // Every element gets the Scope attribute, which is what the dialog's scoped styles match
        // on.
        builder.AddAttribute(11, Scope);

        builder.OpenElement(12, "nav");
        builder.AddAttribute(13, "class", "settings-categories");
        builder.AddAttribute(14, "aria-label", Text["SettingsDialog_Categories"].Value);
        builder.AddAttribute(15, Scope);

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "settings-search");
        builder.AddAttribute(18, Scope);
        builder.OpenComponent<SearchField>(19);
        builder.AddComponentParameter(20, "Label", Text["SettingsDialog_Search"].Value);
        builder.AddComponentParameter(21, "Placeholder", Text["SettingsDialog_Search"].Value);
        builder.AddComponentParameter(22, "Value", _search);
        builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, Search));
        builder.CloseComponent();
        builder.CloseElement();

        // Read once, so the empty check and the tree see the same list.
        var categories = Categories;

        if (categories.Count == 0)
        {
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "settings-no-match");
            builder.AddAttribute(26, Scope);
            builder.AddContent(27, Text["SettingsDialog_NoMatch"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<Tree>(28);
            builder.AddComponentParameter(29, "Items", categories);
            builder.AddComponentParameter(30, "Label", Text["SettingsDialog_Categories"].Value);
            // Bound to Page rather than _category, so the highlighted item is always one of the
            // listed ones.
            builder.AddComponentParameter(31, "Selected", Page);
            builder.AddComponentParameter(32, "SelectedChanged", EventCallback.Factory.Create<string>(this, Select));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.AddMarkupContent(33, "\n\n");

        builder.OpenElement(34, "section");
        builder.AddAttribute(35, "class", "settings-page");
        // The heading below carries PathId, so the section is announced by the current page's
        // name.
        builder.AddAttribute(36, "aria-labelledby", PathId);
        builder.AddAttribute(37, Scope);

        builder.OpenElement(38, "h3");
        builder.AddAttribute(39, "class", "settings-path");
        builder.AddAttribute(40, "id", PathId);
        builder.AddAttribute(41, Scope);
        builder.AddContent(42, PageName);
        builder.CloseElement();

        // Drawn above whichever page is shown, so a failed save stays visible even after switching
        // categories.
        if (_refusal is not null)
        {
            builder.OpenComponent<Banner>(43);
            builder.AddComponentParameter(44, "Kind", BannerKind.Error);
            builder.AddComponentParameter(45, "Inline", true);
            builder.AddComponentParameter(46, "Text", Text["SettingsDialog_Unsaved", _refusal].Value);
            builder.CloseComponent();
        }

        // When the search lists nothing, Page still returns _category, so the last chosen page
        // remains beside the no-match note.
        if (Page == TheUpdates)
        {
            BuildUpdates(builder);
        }
        else if (AppPage is { } page)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "settings-group settings-app-page");
            builder.AddAttribute(102, Scope);
            // The busy flag is handed to the host page, so it can disable its own inputs during a
            // save.
            builder.AddContent(103, page.Content(_saving));
            builder.CloseElement();
        }
        else
        {
            // Also the fallback for any key that matches neither Updates nor a page.
            BuildAppearance(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    // The update channel, the check on demand and when the last one ran.
    private void BuildUpdates(RenderTreeBuilder builder)
    {
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "settings-group");
        builder.AddAttribute(49, Scope);

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "settings-fields");
        builder.AddAttribute(52, Scope);
        builder.OpenComponent<FieldGroup>(53);
        builder.AddComponentParameter(54, "LabelWidth", LabelWidth);
        builder.AddAttribute(55, "ChildContent", (RenderFragment)(fields =>
        {
            fields.OpenComponent<LabelledInput>(56);
            fields.AddComponentParameter(57, "Label", Text["SettingsDialog_Channel"].Value);
            fields.AddComponentParameter(58, "For", ChannelId);
            fields.AddAttribute(59, "ChildContent", (RenderFragment)(input =>
            {
                input.OpenComponent<Dropdown>(60);
                input.AddComponentParameter(61, "Id", ChannelId);
                input.AddComponentParameter(62, "Options", Channels);
                // Shows the chosen channel, not the one in force, so an unsaved choice survives a
                // switch of category.
                input.AddComponentParameter(63, "Value", _chosen.UpdateChannel.ToString());
                input.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseChannel));
                input.AddComponentParameter(65, "Label", Text["SettingsDialog_Channel"].Value);
                input.AddComponentParameter(66, "Hint", UnavailableInTheDemo ?? Text["SettingsDialog_Channel_Hint"].Value);
                // Disabled during a save, and always in the demo, where the hint explains why.
                input.AddComponentParameter(67, "Disabled", _saving || UnavailableInTheDemo is not null);
                input.CloseComponent();
            }));
            fields.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(68, "\n");

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "settings-check");
        builder.AddAttribute(71, Scope);

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "settings-check-action");
        builder.AddAttribute(74, Scope);

        // While a check runs, a loader replaces the button, so it cannot be clicked again.
        if (_checking)
        {
            builder.OpenComponent<Loader>(75);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "settings-check-now");
            builder.AddAttribute(78, Scope);
            builder.OpenComponent<Button>(79);
            builder.AddComponentParameter(80, "Label", Text["SettingsDialog_CheckNow"].Value);
            builder.AddComponentParameter(81, "Disabled", UnavailableInTheDemo is not null);
            builder.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create(this, CheckNowAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Read once for both branches below; in the demo the explanation replaces both the result
        // and the last-check line.
        var unavailable = UnavailableInTheDemo;

        if (unavailable is not null)
        {
            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "class", "settings-update-result");
            builder.AddAttribute(85, Scope);
            builder.OpenComponent<Hint>(86);
            builder.AddComponentParameter(87, "Text", unavailable);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!_checking && ResultText is { } result)
        {
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "settings-update-result");
            builder.AddAttribute(90, "role", "status");
            builder.AddAttribute(91, Scope);
            builder.OpenComponent<Hint>(92);
            builder.AddComponentParameter(93, "Status", ResultStatus);
            builder.AddComponentParameter(94, "Text", result);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // LastChecked comes from the offer, not from this dialog, so the line can appear before
        // any check is started here.
        if (unavailable is null && LastCheckText is { } lastCheck)
        {
            builder.OpenElement(95, "span");
            builder.AddAttribute(96, "class", "settings-last-check");
            builder.AddAttribute(97, Scope);
            builder.OpenComponent<Hint>(98);
            builder.AddComponentParameter(99, "Text", lastCheck);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    // Theme, density and language.
    private void BuildAppearance(RenderTreeBuilder builder)
    {
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "settings-group settings-fields");
        builder.AddAttribute(106, Scope);
        builder.OpenComponent<FieldGroup>(107);
        builder.AddComponentParameter(108, "LabelWidth", LabelWidth);
        builder.AddAttribute(109, "ChildContent", (RenderFragment)(rows =>
        {
            rows.OpenElement(110, "div");
            rows.AddAttribute(111, "class", "settings-rows");
            rows.AddAttribute(112, Scope);

            rows.OpenComponent<LabelledInput>(113);
            rows.AddComponentParameter(114, "Label", Text["SettingsDialog_Theme"].Value);
            rows.AddComponentParameter(115, "For", ThemeId);
            rows.AddAttribute(116, "ChildContent", (RenderFragment)(input =>
            {
                input.OpenComponent<Dropdown>(117);
                input.AddComponentParameter(118, "Id", ThemeId);
                input.AddComponentParameter(119, "Options", Themes);
                input.AddComponentParameter(120, "Value", _chosen.Theme.ToString());
                input.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseTheme));
                input.AddComponentParameter(122, "Label", Text["SettingsDialog_Theme"].Value);
                input.AddComponentParameter(123, "Disabled", _saving);
                input.CloseComponent();
            }));
            rows.CloseComponent();
            rows.AddMarkupContent(124, "\n");

            rows.OpenComponent<LabelledInput>(125);
            rows.AddComponentParameter(126, "Label", Text["SettingsDialog_Density"].Value);
            rows.AddComponentParameter(127, "For", DensityId);
            rows.AddAttribute(128, "ChildContent", (RenderFragment)(input =>
            {
                input.OpenElement(129, "div");
                input.AddAttribute(130, "class", "settings-segmented");
                input.AddAttribute(131, Scope);
                input.OpenComponent<SegmentedControl>(132);
                input.AddComponentParameter(133, "Id", DensityId);
                input.AddComponentParameter(134, "Options", Densities);
                input.AddComponentParameter(135, "Value", _chosen.Density.ToString());
                input.AddComponentParameter(136, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseDensity));
                input.AddComponentParameter(137, "Label", Text["SettingsDialog_Density_Name"].Value);
                input.AddComponentParameter(138, "Disabled", _saving);
                input.CloseComponent();
                input.CloseElement();
            }));
            rows.CloseComponent();
            rows.AddMarkupContent(139, "\n");

            rows.OpenComponent<LabelledInput>(140);
            rows.AddComponentParameter(141, "Label", Text["SettingsDialog_Language"].Value);
            rows.AddComponentParameter(142, "For", LanguageId);
            rows.AddAttribute(143, "ChildContent", (RenderFragment)(input =>
            {
                input.OpenComponent<Dropdown>(144);
                input.AddComponentParameter(145, "Id", LanguageId);
                input.AddComponentParameter(146, "Options", Languages);
                // A null Culture selects the system option, mirroring ChooseLanguage.
                input.AddComponentParameter(147, "Value", _chosen.Culture ?? TheSystem);
                input.AddComponentParameter(148, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseLanguage));
                input.AddComponentParameter(149, "Label", Text["SettingsDialog_Language"].Value);
                input.AddComponentParameter(150, "Hint", UnavailableInTheDemo ?? Text["SettingsDialog_Language_Hint"].Value);
                // Like the channel, the language is disabled in the demo as well as during a save.
                input.AddComponentParameter(151, "Disabled", _saving || UnavailableInTheDemo is not null);
                input.CloseComponent();
            }));
            rows.CloseComponent();

            rows.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    // Cancel, Apply and OK.
    private void BuildButtons(RenderTreeBuilder builder)
    {
        // Cancel discards unsaved choices simply by closing; nothing is written back.
        builder.OpenComponent<Button>(153);
        builder.AddComponentParameter(154, "Label", Text["SettingsDialog_Cancel"].Value);
        builder.AddComponentParameter(155, "Disabled", _saving);
        builder.AddComponentParameter(156, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(157, "\n");

        builder.OpenComponent<Button>(158);
        builder.AddComponentParameter(159, "Label", Text["SettingsDialog_Apply"].Value);
        // Apply also needs a change and every page complete; it keeps the dialog open.
        builder.AddComponentParameter(160, "Disabled", _saving || !Changed || !Complete);
        builder.AddComponentParameter(161, "OnClick", EventCallback.Factory.Create(this, ApplyAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(162, "\n");

        builder.OpenComponent<Button>(163);
        builder.AddComponentParameter(164, "Label", Text["SettingsDialog_Ok"].Value);
        builder.AddComponentParameter(165, "Variant", ButtonVariant.Primary);
        // OK stays enabled with nothing changed, since KeepAsync then returns true and the dialog
        // just closes.
        builder.AddComponentParameter(166, "Disabled", _saving || !Complete);
        builder.AddComponentParameter(167, "OnClick", EventCallback.Factory.Create(this, OkAsync));
        builder.CloseComponent();
    }

    // The confirmations page: the skippable questions and how each check box reads.
    private RenderFragment ConfirmationsContent(bool busy) => builder =>
    {
        // The page receives _asked as a read-only dictionary and reports each check box change
        // through ChooseAsked; busy comes from the caller.
        builder.OpenComponent<ConfirmationsPage>(168);
        builder.AddComponentParameter(169, "Asked", (IReadOnlyDictionary<string, bool>)_asked);
        builder.AddComponentParameter(170, "AskedChanged", EventCallback.Factory.Create<ConfirmationAsked>(this, ChooseAsked));
        builder.AddComponentParameter(171, "Busy", busy);
        builder.CloseComponent();
    };
}
