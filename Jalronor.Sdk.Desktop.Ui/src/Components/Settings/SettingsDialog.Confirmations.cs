using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

public sealed partial class SettingsDialog
{
    /// <summary>The Confirmations category: every skippable question with a check box, found by its label too.
    /// Applying keeps only the boxes whose reading differs from what is stored.</summary>
    private SettingsPage ConfirmationsSettings(DesktopConfirmations confirmations) => new()
    {
        Key = TheConfirmations,
        Name = Text["SettingsDialog_Confirmations"].Value,
        Keywords = confirmations.Skippable.Select(skippable => Localizers.LabelOf(skippable)).ToList(),
        Content = ConfirmationsContent,
        HasChanges = () => ConfirmationsChosen(confirmations).Any(),
        Apply = async cancellationToken =>
        {
            // Copied first: each write changes what ShouldAsk answers, and so what is chosen.
            foreach (var (confirmation, asked) in ConfirmationsChosen(confirmations).ToArray())
            {
                await confirmations.SetAskedAsync(confirmation, asked, cancellationToken);
            }
        },
    };
}
