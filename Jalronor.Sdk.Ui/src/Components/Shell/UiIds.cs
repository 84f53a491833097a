namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>Element ids that no other element of the page carries.</summary>
public static class UiIds
{
    private static int _given;

    /// <summary>An id that starts with <paramref name="name"/>, folded to what an id may hold, and that is given once.</summary>
    public static string For(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return FormattableString.Invariant($"{ElementName.Of(name)}-{Interlocked.Increment(ref _given)}");
    }
}
