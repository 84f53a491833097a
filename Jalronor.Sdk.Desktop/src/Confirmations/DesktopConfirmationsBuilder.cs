using Jalronor.Sdk.Desktop.Confirmations;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>Registers the questions the user may choose not to be asked again.</summary>
public sealed class DesktopConfirmationsBuilder
{
    readonly List<SkippableConfirmation> _skippable = [];

    internal IReadOnlyList<SkippableConfirmation> Registered => _skippable;

    /// <summary>
    /// Registers <paramref name="confirmation"/> as skippable, labelled by <paramref name="labelKey"/>
    /// and hinted by <paramref name="hintKey"/> among the strings of <typeparamref name="TLabels"/>,
    /// its answer kept under <paramref name="settingKey"/>.
    /// </summary>
    public DesktopConfirmationsBuilder Skippable<TLabels>(DesktopConfirmation confirmation, string labelKey, string settingKey, string hintKey)
    {
        ArgumentNullException.ThrowIfNull(confirmation);
        ArgumentException.ThrowIfNullOrWhiteSpace(labelKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(settingKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(hintKey);
        if (confirmation.Skipping != DesktopConfirmationSkipping.Skippable)
            throw new ArgumentException($"The confirmation '{confirmation.Key}' is always asked.", nameof(confirmation));
        _skippable.Add(new SkippableConfirmation
        {
            Confirmation = confirmation,
            Labels = typeof(TLabels),
            Label = labelKey,
            Setting = settingKey,
            Hint = hintKey,
        });
        return this;
    }
}
