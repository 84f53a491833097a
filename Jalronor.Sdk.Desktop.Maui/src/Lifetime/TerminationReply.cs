namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// The reply to a request of terminating the application.
/// </summary>
internal enum TerminationReply : ulong
{
    /// <summary>
    /// The values are fixed explicitly, so renumbering would change any raw number passed through.
    /// </summary>
    Cancel = 0,
    Now = 1,
    Later = 2,
}
