/*
 * Shapes domain resource data into the contract views that the UI renders. `Of` builds one summary
 * from `ResourceSummary.Of` and converts each domain enum to its contract enum by member name
 * through `Enum.Parse`, so every domain member needs a contract member with the same name, or
 * parsing throws. `ListOf` gives either a refusal, when the listing's outcome carries an error, or
 * the summaries sorted by name. `RefusalOf` maps exactly three error codes to refusal kinds and
 * throws on any other code.
 */
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Domain;
using ResourceSnapshot = ZenvoMex.Domain.Resources.ResourceSnapshot;
using AgeUnit = ZenvoMex.Contracts.Resources.AgeUnit;
using ResourceHealth = ZenvoMex.Contracts.Resources.ResourceHealth;

namespace ZenvoMex.Application.Resources;

/// <summary>Shaping kinds and their summaries into contract data, orderings and refusals the views render.</summary>
public static class ResourceViews
{
    /// <summary>The age on the row given, as the views state it.</summary>
    public static ResourceAgeView AgeOf(DateTimeOffset createdAt, TimeProvider time)
    {
        // The domain computes the age from the creation time against the provider's current time.
        var age = ResourceAge.Of(createdAt, time);

        // The unit crosses by the name of its enum member, not by its numeric value.
        return new ResourceAgeView
        {
            Value = age.Value,
            Unit = Enum.Parse<AgeUnit>(age.Unit.ToString()),
        };
    }

    /// <summary>
    /// The time provider feeds only the age; every other field comes from the domain summary.
    /// </summary>
    internal static ResourceSummaryView Of(ResourceKind kind, ResourceSnapshot snapshot, TimeProvider time)
    {
        var summary = ResourceSummary.Of(kind, snapshot);

        // The count and the directions stay null when the domain status has none.
        return new ResourceSummaryView
        {
            Name = summary.Name,
            Namespace = summary.Namespace,
            CreatedAt = summary.CreatedAt,
            Age = AgeOf(summary.CreatedAt, time),
            Health = Enum.Parse<ResourceHealth>(summary.Status.Health.ToString()),
            StatusText = summary.Status.Text,
            StatusKeys = summary.Status.Keys,
            StatusCount = summary.Status.Count is { } count
                ? new()
                {
                    Unit = Enum.Parse<ResourceCountUnit>(count.Unit.ToString()),
                    Value = count.Value,
                    Least = count.Least,
                    Most = count.Most,
                }
                : null,
            StatusDirections = summary.Status.Directions is { } directions
                ? Enum.Parse<ResourcePolicyDirections>(directions.ToString())
                : null,
            StatusPaused = summary.Status.Paused,
            StatusReference = summary.Status.Reference,
        };
    }

    /// <summary>
    /// The error is checked first, so a failed listing drops whatever items it held.
    /// </summary>
    internal static ResourceList ListOf(ResourceKind kind, ResourceListing listing, TimeProvider time) =>
        listing.Outcome.Error is { } error
            ? Refused(error)
            : new ResourceList
            {
                Items = [.. listing.Items.Select(snapshot => Of(kind, snapshot, time)).Order(ResourceOrder.ByName)],
                IsTruncated = listing.IsTruncated,
            };

    /// <summary>The refusal a request of a kind nothing is known of is met with.</summary>
    internal static ResourceList NotServed(string kind) => Refused(new Error
    {
        Code = "resource.not-served",
        Message = $"Telnerix lists no kind named '{kind}'.",
        Subjects = [kind],
    });

    /// <summary>
    /// A refused list leaves `IsTruncated` at its default, false.
    /// </summary>
    private static ResourceList Refused(Error error) => new()
    {
        Items = [],
        Refusal = RefusalOf(error),
    };

    /// <summary>The refusal a listing's error is shown as.</summary>
    internal static ResourceListRefusal RefusalOf(Error error) => new()
    {
        Kind = error.Code switch
        {
            "resource.forbidden" => ResourceListRefusalKind.Forbidden,
            "resource.not-served" => ResourceListRefusalKind.NotServed,
            "resource.failed" => ResourceListRefusalKind.Failed,
            _ => throw new InvalidOperationException(
                    $"The listing failed with '{error.Code}', which is no failure of {nameof(ResourceErrors)}."),
        },
        Message = error.Message,
    };
}
