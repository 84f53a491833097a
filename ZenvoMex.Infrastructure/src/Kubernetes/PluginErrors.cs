namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Holds the stderr a credential helper wrote while it was refusing, so the refusal that
/// surfaces above kubectl can carry the helper's own words instead of only the 401.
/// </summary>
/// <remarks>
/// The language client reports a refusal as <c>KubernetesApiException</c> and discards the
/// body of it, so the helper's explanation would be unrecoverable — and the only remaining
/// words are kubectl's own, which is the output the client owns and the operator cannot act
/// on. The helper's stderr is accumulated on its own task and read only after the call has
/// returned, so begin one of these for every fetch that can speak to it and read it back in
/// the <c>finally</c>; a thread-bound context would lose the pulls that complete later on
/// another task, and a plain accumulator would let two concurrent fetches read each other's
/// failures.
/// </remarks>
internal sealed class PluginErrors
{
    /// <summary>
    /// Each asynchronous flow sees only the accumulator begun in it, and tasks started afterwards
    /// inherit it.
    /// </summary>
    private static readonly AsyncLocal<PluginErrors?> TheOpening = new();

    private readonly Lock _gate = new();
    private readonly System.Text.StringBuilder _written = new();

    private PluginErrors()
    {
    }

    public static PluginErrors Begin()
    {
        var opening = new PluginErrors();
        // Begin is not async, so this assignment stays visible in the caller's flow after it
        // returns.
        TheOpening.Value = opening;
        return opening;
    }

    public static void Heard(string? line)
    {
        // Lines heard in a flow where nothing was begun are dropped, as are null lines.
        if (line is not null)
            TheOpening.Value?.Keep(line);
    }

    /// <summary>
    /// The helper's stderr, with the surrounding blank lines removed but every line kept —
    /// prompts, instructions and the failure itself all need to reach the operator.
    /// </summary>
    public string Written()
    {
        // Keep can run on another thread while this runs, so both of them take the same lock.
        lock (_gate)
            return _written.ToString().Trim();
    }

    private void Keep(string line)
    {
        lock (_gate)
            _written.AppendLine(line);
    }
}
