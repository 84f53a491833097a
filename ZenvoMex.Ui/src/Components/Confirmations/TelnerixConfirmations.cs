using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.DependencyInjection;

namespace ZenvoMex.Ui.Components.Confirmations;

/// <summary>Telnerix's own confirmations, under <c>Telnerix</c>: restarting, and discarding changes.</summary>
public sealed class TelnerixConfirmations
{
    /// <summary>
    /// Private so the type serves only as the holder of these instances and the category for
    /// Register.
    /// </summary>
    private TelnerixConfirmations()
    {
    }

    /// <summary>Asked before restarting; the user may choose not to be asked again.</summary>
    public static DesktopConfirmation Restart { get; } = new()
    {
        Key = "telnerix.restart",
        Skipping = DesktopConfirmationSkipping.Skippable,
    };

    /// <summary>A change the view discards, when the view has changes. Always asked: losing a layout nobody saved is
    /// losing work.</summary>
    public static DesktopConfirmation Discard { get; } = new()
    {
        Key = "telnerix.discard",
        Skipping = DesktopConfirmationSkipping.AlwaysAsked,
    };

    /// <summary>Registers the confirmation the user may skip, with its label, setting and hint.</summary>
    internal static void Register(DesktopConfirmationsBuilder confirmations) =>
        confirmations.Skippable<TelnerixConfirmations>(
            Restart,
            "TelnerixConfirmations_AskBeforeRestart",
            "askBeforeRestart",
            "TelnerixConfirmations_AskBeforeRestart_Hint");
}
