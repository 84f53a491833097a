/*
 * Finds a skippable confirmation's display label by creating a localizer from its Labels resource
 * source and reading the entry named by its Label.
 */
using Jalronor.Sdk.Desktop.Confirmations;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

internal static class ConfirmationLabels
{
    public static string LabelOf(this IStringLocalizerFactory localizers, SkippableConfirmation confirmation)
    {
        return localizers.Create(resourceSource: confirmation.Labels)[name: confirmation.Label];
    }
}
