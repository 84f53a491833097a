namespace ZenvoMex.Ui.Components.Overlays;

using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Help;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

/// <summary>
/// Rolls a workload back by choosing a revision and confirming. The owner lists the revisions and performs the
/// roll back; the dialog shows them and sends the choice.
/// </summary>
public sealed class RevisionsDialog : ComponentBase
{
    /// <summary>
    /// Prefixes the IDs of this dialog's rows, by which screen readers follow the chosen row.
    /// </summary>
    private readonly string _id = $"revisions-{Guid.NewGuid():N}";
    /// <summary>
    /// The last Revisions instance seen, so that OnParametersSet can tell a new list from a
    /// repeated one.
    /// </summary>
    private IReadOnlyList<WorkloadRevisionView>? _shown;
    private long? _selected;

    /// <summary>
    /// Gets or sets the Kind shown in the dialog title and in the confirmation question.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Kind { get; set; }

    /// <summary>
    /// Gets or sets the Name shown in the dialog title and in the confirmation question.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the revisions the dialog lets be chosen from; when it is <see langword="null"/> the list is still
    /// loading and the dialog shows its wait in their place.
    /// </summary>
    [Parameter]
    public IReadOnlyList<WorkloadRevisionView>? Revisions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the choice has been sent and the dialog waits on the answer.
    /// </summary>
    [Parameter]
    public bool Sending { get; set; }

    /// <summary>
    /// Gets or sets the Refusal from reading the list or from a roll back that was turned down, shown in the
    /// dialog's banner.
    /// </summary>
    [Parameter]
    public string? Refusal { get; set; }

    /// <summary>
    /// Gets or sets the callback run with the chosen revision when it is sent to a roll back.
    /// </summary>
    [Parameter]
    public EventCallback<long> OnRollBack { get; set; }

    /// <summary>
    /// Gets or sets the callback run when the dialog closes without rolling back.
    /// </summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private HelpTopics Topics { get; set; } = null!;

    [Inject]
    private IStringLocalizer<RevisionsDialog> Text { get; set; } = null!;

    /// <summary>
    /// Gets the title the refusal banner opens with, telling a list that could not be read apart from a roll back
    /// that was turned down.
    /// </summary>
    private LocalizedString RefusalTitle => Revisions is null ? this.Text["RevisionsDialog_ListFailed"] : this.Text["RevisionsDialog_RollBackFailed"];

    /// <summary>
    /// Gets a value indicating whether the chosen revision can be rolled back to: It is on offer and it is not the
    /// revision the workload is at.
    /// </summary>
    private bool Choosable => this.Revisions?
        .FirstOrDefault(revision => revision.Number == this._selected) is { Current: false };

    /// <summary>
    /// Preselects the workload's current revision whenever a new list comes in and the chosen revision is not on it.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Compares by reference so that a parent re-render passing the same list instance leaves
        // the user's choice alone. Only a new list instance runs the check below, even if its
        // contents are equal.
        if (ReferenceEquals(this._shown, this.Revisions))
        {
            return;
        }

        this._shown = this.Revisions;
        // A choice that is still on the new list is kept. A null list is still loading, so it
        // always clears the choice, because FirstOrDefault over a null list yields null.
        if (this.Revisions is null || !this.Revisions.Any(revision => revision.Number == this._selected))
        {
            // With no revision marked Current, the choice becomes null, and the confirm button
            // stays disabled until a row is picked.
            this._selected = this.Revisions?.FirstOrDefault(revision => revision.Current)?.Number;
        }
    }

    /// <summary>
    /// Builds the dialog with its list of revisions and its buttons.
    /// </summary>
    /// <param name="builder">The builder the dialog is rendered into.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", this.Text["RevisionsDialog_Title", this.Kind, this.Name].Value);
        // Busy follows Sending, so the dialog shows it is waiting while the owner performs the
        // roll back.
        builder.AddComponentParameter(2, "Busy", this.Sending);
        // The help button opens the undo topic; the topic key must match a registered help topic.
        builder.AddComponentParameter(3, "OnHelp", EventCallback.Factory.Create(this, this.Topics.HelpFor(TelnerixHelp.Undo)));
        // Closing the dialog by its own close control raises the same OnCancel as the cancel
        // button.
        builder.AddComponentParameter(4, "OnCancel", EventCallback.Factory.Create(this, this.OnCancel));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)this.BuildBody);
        builder.AddComponentParameter(6, "Buttons", (RenderFragment)this.BuildButtons);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the refusal banner and the grid of revisions, or the wait while the list loads.
    /// </summary>
    /// <param name="builder">The builder the body is rendered into.</param>
    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "revisions-dialog");

        if (this.Refusal is not null)
        {
            builder.OpenComponent<Banner>(2);
            // Carries the resource key rather than the localized text, so the banner can be
            // identified in any language.
            builder.AddComponentParameter(3, "data-message", this.RefusalTitle.Name);
            builder.AddComponentParameter(4, "Kind", BannerKind.Error);
            builder.AddComponentParameter(5, "Inline", true);
            builder.AddComponentParameter(6, "Text", this.RefusalTitle.Value);
            builder.AddComponentParameter(7, "Detail", this.Refusal);
            builder.CloseComponent();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "revisions-dialog-table");
        builder.AddAttribute(10, "role", "grid");
        builder.AddAttribute(11, "tabindex", "0");
        builder.AddAttribute(12, "aria-label", this.Text["RevisionsDialog_Table"].Value);
        // Must produce the same ID that IdOf gives the chosen row. A null value leaves the
        // attribute out when nothing is chosen.
        builder.AddAttribute(13, "aria-activedescendant", this._selected is { } chosen ? this.IdOf(chosen) : null);
        builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, this.Key));

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "revisions-dialog-head");
        builder.AddAttribute(17, "role", "row");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "revisions-dialog-cell revisions-dialog-header");
        builder.AddAttribute(20, "role", "columnheader");
        builder.AddContent(21, this.Text["RevisionsDialog_Revision"].Value);
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "revisions-dialog-cell revisions-dialog-header");
        builder.AddAttribute(24, "role", "columnheader");
        builder.AddContent(25, this.Text["RevisionsDialog_Age"].Value);
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "revisions-dialog-cell revisions-dialog-header");
        builder.AddAttribute(28, "role", "columnheader");
        builder.AddContent(29, this.Text["RevisionsDialog_Images"].Value);
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "revisions-dialog-cell");
        builder.AddAttribute(32, "role", "columnheader");
        builder.AddContent(33, this.Text["RevisionsDialog_Cause"].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "revisions-dialog-body");

        if (this.Revisions is null)
        {
            // When reading the list was refused, the banner above stands in for the loader, and
            // the body stays empty.
            if (this.Refusal is null)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "revisions-dialog-state");
                builder.OpenComponent<Loader>(38);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            foreach (var revision in this.Revisions)
            {
                // Sequence numbers 39 to 76 repeat on every pass of the loop; the key set below is
                // what tells the repeated rows apart.
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "id", this.IdOf(revision.Number));
                builder.AddAttribute(41, "class", "revisions-dialog-row");
                builder.AddAttribute(42, "role", "row");
                builder.AddAttribute(43, "data-revision", revision.Number);
                // A null value leaves the attribute off non-current rows instead of writing
                // "false".
                builder.AddAttribute(44, "data-current", revision.Current ? "true" : null);
                builder.AddAttribute(45, "aria-selected", revision.Number == this._selected ? "true" : "false");
                // Each foreach pass has its own revision variable, so each row's click handler
                // selects that row's number.
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.Select(revision.Number)));
                // Keys rows by revision number so rows stay matched to their elements when the
                // list changes. Numbers must be unique within a list, because Blazor throws on
                // duplicate keys among siblings.
                builder.SetKey(revision.Number);

                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "revisions-dialog-cell");
                builder.AddAttribute(49, "role", "gridcell");
                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", "revisions-dialog-number");
                // The displayed number follows the user's culture, unlike the row ID.
                builder.AddContent(52, revision.Number.ToString(CultureInfo.CurrentCulture));
                builder.CloseElement();
                if (revision.Current)
                {
                    builder.OpenComponent<Hint>(53);
                    builder.AddComponentParameter(54, "Text", this.Text["RevisionsDialog_Current"].Value);
                    builder.CloseComponent();
                }

                builder.CloseElement();

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "revisions-dialog-cell");
                builder.AddAttribute(57, "role", "gridcell");
                builder.AddAttribute(58, "data-age", revision.Age.Value);
                builder.AddAttribute(59, "data-unit", revision.Age.Unit);
                builder.AddContent(60, this.AgeOf(revision.Age));
                builder.CloseElement();

                var images = this.ImagesOf(revision);
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "revisions-dialog-cell revisions-dialog-text");
                builder.AddAttribute(63, "role", "gridcell");
                builder.AddAttribute(64, "title", images);
                builder.AddContent(65, images);
                builder.CloseElement();

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "revisions-dialog-cell revisions-dialog-text");
                builder.AddAttribute(68, "role", "gridcell");
                builder.AddAttribute(69, "title", revision.Cause);
                builder.AddContent(70, revision.Cause);
                builder.CloseElement();

                builder.CloseElement();
            }

            // Also shown for an empty list. When the only row is the current revision, that row
            // stays listed above this notice, because there is nothing to roll back to.
            if (!this.Revisions.Any(revision => !revision.Current))
            {
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "revisions-dialog-empty");
                builder.OpenComponent<Icon>(73);
                builder.AddComponentParameter(74, "Name", "general/history");
                builder.CloseComponent();
                builder.OpenElement(75, "span");
                builder.AddContent(76, this.Text["RevisionsDialog_None"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the cancel and confirm buttons.
    /// </summary>
    /// <param name="builder">The builder the buttons are rendered into.</param>
    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(0);
        builder.AddComponentParameter(1, "data-action", "cancel");
        builder.AddComponentParameter(2, "Label", this.Text["RevisionsDialog_Cancel"].Value);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, this.OnCancel));
        builder.CloseComponent();

        builder.OpenComponent<Button>(4);
        builder.AddComponentParameter(5, "data-action", "confirm");
        builder.AddComponentParameter(6, "Label", this.Text["RevisionsDialog_Confirm"].Value);
        builder.AddComponentParameter(7, "Variant", default(ButtonVariant));
        // Disabled while sending, so the user cannot start a second roll back before the owner
        // answers.
        builder.AddComponentParameter(8, "Disabled", this.Sending || !this.Choosable);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, this.RollBackAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Chooses the clicked revision.
    /// </summary>
    /// <param name="number">The number of the revision that was clicked.</param>
    private void Select(long number) => this._selected = number;

    /// <summary>
    /// Moves the choice with the arrow keys, across the list's rows.
    /// </summary>
    /// <param name="key">The keyboard event with the key that was pressed.</param>
    private void Key(KeyboardEventArgs key)
    {
        var rows = this.Revisions;
        // The Count check keeps rows[next] in range, since an empty list would make the clamp
        // below yield index -1 for ArrowDown.
        if (rows is null || rows.Count is 0 || key.Key is not ("ArrowUp" or "ArrowDown"))
        {
            return;
        }

        // FindIndex gives -1 when nothing is chosen or the chosen number is no longer on the list.
        // ToList copies the rows only to get FindIndex.
        var at = rows.ToList().FindIndex(revision => revision.Number == this._selected);

        // The move clamps at the ends rather than wrapping. With 3 rows and no choice, ArrowUp
        // picks index 2 and ArrowDown picks index 0. At index 0, ArrowUp stays at 0; at index 2,
        // ArrowDown stays at 2.
        var next = key.Key == "ArrowUp"
            ? at < 0 ? rows.Count - 1 : Math.Max(at - 1, 0)
            : at < 0 ? 0 : Math.Min(at + 1, rows.Count - 1);
        this._selected = rows[next].Number;
    }

    /// <summary>
    /// Sends the chosen revision to the roll back, when there is a choosable one.
    /// </summary>
    private async Task RollBackAsync()
    {
        // Repeats the button's Disabled rule, so OnRollBack is only ever called with a revision
        // that is on the list and is not the current one, and never while a send is in flight.
        if (this.Sending || !this.Choosable || this._selected is not { } number)
        {
            return;
        }

        await this.OnRollBack.InvokeAsync(number);
    }

    /// <summary>
    /// Gets the ID of a revision's row, by which the list's activedescendant names the chosen row.
    /// </summary>
    /// <param name="number">The number of the revision.</param>
    private string IdOf(long number) => $"{this._id}-{number.ToString(CultureInfo.InvariantCulture)}";

    /// <summary>
    /// Gets the images a revision rolls back to, joined on one column.
    /// </summary>
    private string ImagesOf(WorkloadRevisionView revision) =>
        string.Join(this.Text["RevisionsDialog_ImageSeparator"], revision.Images);

    /// <summary>
    /// Gets the text a revision's age is shown in, in its unit.
    /// </summary>
    private string AgeOf(ResourceAgeView age) => age.Unit switch
    {
        AgeUnit.Seconds => this.Text["RevisionsDialog_Seconds", age.Value],
        AgeUnit.Minutes => this.Text["RevisionsDialog_Minutes", age.Value],
        AgeUnit.Hours => this.Text["RevisionsDialog_Hours", age.Value],
        AgeUnit.Days => this.Text["RevisionsDialog_Days", age.Value],
        _ => this.Text["RevisionsDialog_Years", age.Value],
    };
}
