/*
 * Builds the option list for choosing where metrics come from and turns the chosen option back
 * into a source for the parent. OnParametersSet rebuilds the options only when Sources differs
 * from the view they were last built from. Each option carries a string value: one of the three
 * constants below, or a path that ValueOf derives from a Prometheus endpoint. ChooseAsync takes
 * such a value, raises OnSearchAgain for the search command, and otherwise resolves the value
 * against the same Sources and raises SourceChanged.
 */
using System.CodeDom.Compiler;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Contracts.Metrics;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Metrics;

/// <summary>
/// The metrics source section's dropdown: automatic, the sampled history, every Prometheus
/// service found in the cluster, and the command to search again.
/// </summary>
public sealed partial class MetricsSourceDropdown : ComponentBase
{
    private const string TheAutomatic = "automatic";
    private const string TheSampled = "sampled";
    private const string TheSearch = "search";

    /// <summary>
    /// The Sources view that _options was built from, compared on each parameter set to skip
    /// rebuilding.
    /// </summary>
    private MetricsSourcesView? _optionsOf;
    private IReadOnlyList<DropdownOption> _options = Array.Empty<DropdownOption>();

    [Inject]
    IStringLocalizer<MetricsSourceDropdown> Text
    { get; set; } = default!;

    [Parameter, EditorRequired]
    public required MetricsSourcesView Sources { get; set; }

    [Parameter]
    public EventCallback<MetricsSourceView> SourceChanged { get; set; }

    [Parameter]
    public EventCallback OnSearchAgain { get; set; }

    [Parameter]
    public string? Id { get; set; }

    protected override void OnParametersSet()
    {
        ArgumentNullException.ThrowIfNull(Sources);
        // The comparison uses the type's equality, so an equal view passed again keeps the
        // existing options.
        if (Sources != _optionsOf)
        {
            _optionsOf = Sources;
            _options = OptionsOf(Sources);
        }
    }

    private List<DropdownOption> OptionsOf(MetricsSourcesView sources)
    {
        var options = new List<DropdownOption>();
        // When not searchable, the list holds only the sampled option and a disabled search
        // option.
        if (sources.Searchable)
        {
            options.Add(
                new DropdownOption
                {
                    Value = TheAutomatic,
                    Label = sources.Automatic is { } automatic
                        ? Text["MetricsSourceDropdown_Source_AutomaticPrometheus", automatic.Name]
                        : Text["MetricsSourceDropdown_Source_AutomaticSampled"],
                }
            );

            // The chosen endpoint is appended when it is not among those found, so the current
            // choice still has an option to show.
            var endpoints = sources.Chosen.Prometheus is { } chosen && !sources.Found.Contains(chosen)
                ? sources.Found.Append(chosen)
                : sources.Found;

            options.AddRange(
                endpoints.Select(
                    endpoint =>
                        new DropdownOption
                        {
                            Value = ValueOf(endpoint),
                            Label = Text["MetricsSourceDropdown_Source_Prometheus", endpoint.Name],
                        }
                )
            );
        }

        options.Add(
            new DropdownOption
            {
                Value = TheSampled,
                Label = Text["MetricsSourceDropdown_Source_Sampled"],
            }
        );
        // The search option is always listed, but when search is unavailable it is disabled and
        // carries a hint explaining why.
        options.Add(
            new DropdownOption
            {
                Value = TheSearch,
                Label = Text["MetricsSourceDropdown_Source_SearchAgain"],
                Disabled = !sources.Searchable,
                Hint = sources.Searchable
                    ? null
                    : Text["MetricsSourceDropdown_Source_UnavailableInTheDemo"].Value,
            }
        );
        return options;
    }

    private Task ChooseAsync(string value)
    {
        if (value == TheSearch)
        {
            return OnSearchAgain.InvokeAsync();
        }

        // Values that are not constants are matched by their endpoint path; the chosen endpoint is
        // included because it may be missing from Found.
        var source = value switch
        {
            TheAutomatic => new MetricsSourceView
            {
                Kind = MetricsSourceKind.Automatic,
            },
            TheSampled => new MetricsSourceView { Kind = MetricsSourceKind.Sampled },
            _ => Sources.Found.Append(Sources.Chosen.Prometheus)
                .FirstOrDefault(endpoint => endpoint is not null && ValueOf(endpoint) == value)
                is { } endpoint
                ? new MetricsSourceView { Kind = MetricsSourceKind.Prometheus, Prometheus = endpoint }
                : null,
        };
        // No event is raised for an unmatched value or for choosing the source that is already
        // chosen.
        return source is not null && source != Sources.Chosen
            ? SourceChanged.InvokeAsync(source)
            : Task.CompletedTask;
    }

    private static string ValueOf(MetricsSourceView source) =>
        source.Kind switch
        {
            MetricsSourceKind.Prometheus when source.Prometheus is { } endpoint => ValueOf(endpoint),
            MetricsSourceKind.Sampled => TheSampled,
            _ => TheAutomatic,
        };

    /// <summary>
    /// For example, namespace monitoring, service prometheus and port 9090 give
    /// "prometheus/monitoring/prometheus/9090".
    /// </summary>
    private static string ValueOf(PrometheusEndpointView endpoint) =>
        $"prometheus/{endpoint.Namespace}/{endpoint.Service}/{endpoint.Port}";
}
